/// <summary>
/// Carries only the pass/fail outcome of a license check.
/// </summary>
internal class LicenseCheckResult
{
    private bool mIsValid;
    public bool IsValid
    {
        get
        {
            return mIsValid;
        }

        set
        {
            mIsValid = value;
        }
    }
}
