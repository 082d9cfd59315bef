/// <summary>
/// Constant route paths for the status, subscribe, unsubscribe, credential-test and payment-update
/// calls, plus an action name and the user-agent string.
/// </summary>
internal static class Routes
{
    internal const string StatusRoute = "$do/Status";
    internal const string SubscribeRoute = "$do/Subscribe";
    internal const string UnsubscribeRoute = "$do/Unsubscribe";
    internal const string TestCrmCredentialsRoute = "$do/TestCrmCredentials";
    internal const string UpdatePaymentMethodRoute = "$do/UpdatePaymentMethod";
    internal const string ActivateAction = "Activate";

    internal static readonly string UserAgent = "GarveNo.Xrm.BrinoZo";
}
