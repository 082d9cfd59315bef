/*
 * Carries a licence's validity, product, edition, version, claims and expiry; an unset ExpiresOn
 * is DateTime.MinValue, so IsExpired reports it as expired.
 */
using System;
using System.Collections.Generic;

internal class LicenseInfo
{
    public bool IsValid { get; set; }
    public bool IsExpired => ExpiresOn < DateTime.UtcNow;
    public int ProductCode { get; set; }
    public int Edition { get; set; }
    public LicenseVersion Version { get; set; }
    public Dictionary<string, int> Claims { get; } = new Dictionary<string, int>();
    public DateTime ExpiresOn { get; set; }
}
