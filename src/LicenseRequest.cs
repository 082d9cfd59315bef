/// <summary>
/// Carries a solution id together with a licence text.
/// </summary>
internal class LicenseRequest
{
    public string SolutionId { get; set; }
    public string LicenseText { get; set; }
}
