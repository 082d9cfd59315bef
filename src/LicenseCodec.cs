using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The hex arithmetic of a licence text: a text is two hex digits of version and 34 of payload,
/// dashes and case aside.
/// </summary>
internal static class LicenseCodec
{
    private const int PayloadLength = 34;

    public static void Unpack(string text, out LicenseVersion version, out string payload)
    {
        var hex = text.Replace("-", "").Trim().ToUpperInvariant();
        if (hex.Length != PayloadLength + 2 || !hex.All(Uri.IsHexDigit))
        {
            throw new FormatException();
        }

        version = (LicenseVersion)HexHelper.ToInt32(HexHelper.Left(hex, 2), 16);
        payload = hex.Substring(2);
    }

    public static string Hash(string value)
    {
        using (var sha = SHA256.Create())
        {
            return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(b => b.ToString("X2")));
        }
    }

    /// <summary>
    /// XORs two hex strings digit by digit; the result is as long as the first.
    /// </summary>
    public static string Combine(string left, string right) =>
        string.Concat(left.Select((c, i) => (Convert.ToInt32(c.ToString(), 16) ^ Convert.ToInt32(right[i].ToString(), 16)).ToString("X")));

    /// <summary>
    /// Stretches a seed into as many hex digits as asked for by hashing it again and again.
    /// </summary>
    public static string Expand(string seed, int length)
    {
        var stream = new StringBuilder();
        var block = seed;
        while (stream.Length < length)
        {
            block = Hash(block);
            stream.Append(block);
        }
        return HexHelper.Left(stream.ToString(), length);
    }
}
