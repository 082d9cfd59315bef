using System;
using System.Linq;
using Microsoft.Xrm.Sdk;

internal static class LicenseValidator
{
    public static LicenseCheckResult CheckLicense(IOrganizationService service, Guid solutionGuid, ISolutionInfoProvider context)
    {
        // Only the first LicenseStatus entry is used. If none exists, null is passed as the
        // license text.
        var conf = ConfigurationReader.GetConfigurationEntries(service, context, "LicenseStatus").FirstOrDefault()?.Value;

        var result = LicenseDecoder.DecodeLicense(new LicenseRequest { SolutionId = solutionGuid.ToString(), LicenseText = conf });
        // Passes only if decoding succeeded, the license has not expired, and its product code
        // matches the context's.
        return new LicenseCheckResult
        {
            IsValid = result.IsValid && !result.IsExpired && result.ProductCode == context.GetProductCode()
        };
    }
}
