using System;
using System.Globalization;

internal static class LicenseDecoder
{
    /// <summary>
    /// Never throws. Any failure leaves IsValid false, including a null request or text, another
    /// version, a bad checksum or unparsable fields.
    /// </summary>
    public static LicenseInfo DecodeLicense(LicenseRequest request)
    {
        var info = new LicenseInfo();
        try
        {
            LicenseVersion version;
            string payload;
            LicenseCodec.Unpack(request.LicenseText, out version, out payload);

            if (version != LicenseVersion.Version1)
            {
                throw new NotSupportedException();
            }

            // The solution id is lowercased first, so one GUID in any casing derives the same
            // salt.
            var solutionKey = LicenseCodec.Hash(request.SolutionId.ToLowerInvariant());
            solutionKey = LicenseCodec.Combine(HexHelper.Left(solutionKey, 16), HexHelper.Right(solutionKey, 16));
            var solutionSalt = HexHelper.Left(LicenseCodec.Hash(solutionKey), 8);

            var prefix = HexHelper.Left(payload, 8);
            var seed = LicenseCodec.Combine(prefix, solutionSalt);
            // The payload is an 8-character prefix, then a 22-character encrypted body from offset
            // 8, with the checksum in its last 4 characters.
            var encrypted = payload.Substring(8, 22);
            var keyStream = LicenseCodec.Expand(seed, encrypted.Length);
            var body = LicenseCodec.Combine(encrypted, keyStream);

            var checksum = HexHelper.Right(payload, 4);
            // The checksum covers the prefix and the decoded body, so text issued for another
            // solution id fails here.
            var expectedChecksum = HexHelper.Left(LicenseCodec.Hash(prefix + body), 4);
            if (!checksum.Equals(expectedChecksum))
            {
                throw new FormatException();
            }

            // Body layout: product code at 0-1, edition at 2-3, six 2-character claims at 4-15,
            // and expiry hours at 16-21.
            var productCodeText = HexHelper.Left(body, 2);
            var editionText = body.Substring(2, 2);

            int productCode;
            if (!int.TryParse(productCodeText, NumberStyles.HexNumber, null, out productCode))
            {
                throw new FormatException();
            }

            int edition;
            if (!int.TryParse(editionText, NumberStyles.HexNumber, null, out edition))
            {
                throw new FormatException();
            }

            var claim1 = HexHelper.ToInt32(body.Substring(4, 2), 16);
            var claim2 = HexHelper.ToInt32(body.Substring(6, 2), 16);
            var claim3 = HexHelper.ToInt32(body.Substring(8, 2), 16);
            var claim4 = HexHelper.ToInt32(body.Substring(10, 2), 16);
            var claim5 = HexHelper.ToInt32(body.Substring(12, 2), 16);
            var claim6 = HexHelper.ToInt32(body.Substring(14, 2), 16);
            var epoch = EpochDates.Epoch;
            // The six characters are read in base 16 as hours after the epoch. For example, 0000C8
            // adds 200 hours.
            var expiresOn = epoch.AddHours(HexHelper.ToInt64(body.Substring(16, 6), 16));

            info.ExpiresOn = expiresOn;
            info.ProductCode = productCode;
            info.Edition = edition;
            info.Version = version;
            info.Claims.Add("Claim1", claim1);
            info.Claims.Add("Claim2", claim2);
            info.Claims.Add("Claim3", claim3);
            info.Claims.Add("Claim4", claim4);
            info.Claims.Add("Claim5", claim5);
            info.Claims.Add("Claim6", claim6);
            info.IsValid = true;
        }
        catch
        {
            info.IsValid = false;
        }
        return info;
    }
}
