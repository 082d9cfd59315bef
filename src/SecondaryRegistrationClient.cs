internal class SecondaryRegistrationClient : RegistrationApiClient
{
    /// <summary>
    /// This is the same client on the v2 path. {0} again takes the action name.
    /// </summary>
    private static readonly string DefaultBaseAddress = "https://api.registration.example/v2/sms/{0}";
    private static readonly string DefaultUserAgent = "sms-registration-client";

    public SecondaryRegistrationClient() : base(DefaultBaseAddress, DefaultUserAgent)
    {
    }
}
