internal class PrimaryRegistrationClient : RegistrationApiClient
{
    /// <summary>
    /// The {0} placeholder receives the action name, such as status or subscribe.
    /// </summary>
    private static readonly string DefaultBaseAddress = "https://api.registration.example/sms/{0}";
    private static readonly string DefaultUserAgent = "sms-registration-client";

    public PrimaryRegistrationClient() : base(DefaultBaseAddress, DefaultUserAgent)
    {
    }
}
