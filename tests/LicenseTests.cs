/*
 * Checks that DecodeLicense returns a result whose IsValid is false, rather than throwing, for a
 * null text, a malformed text and two texts in the dashed layout.
 */
using System;
using Xunit;

public class LicenseTests
{
    [Theory]
    [InlineData(null)]
    [InlineData("not a licence")]
    [InlineData("01-0000-0000-0000-0000-0000-0000-0000-0000-00")]
    [InlineData("02-0000-0000-0000-0000-0000-0000-0000-0000-00")]
    public void DecodeLicense_refuses_a_missing_malformed_or_other_version_text(string text)
    {
        var info = LicenseDecoder.DecodeLicense(new LicenseRequest
        {
            SolutionId = "6f1c2c43-7b7e-4d0e-9a53-0f6f1e1b6c2d",
            LicenseText = text
        });

        Assert.False(info.IsValid);
    }
}
