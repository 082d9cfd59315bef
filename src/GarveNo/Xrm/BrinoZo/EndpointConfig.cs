namespace GarveNo.Xrm.BrinoZo
{
    /// <summary>
    /// Settings of the service bus endpoint that pages a bulk SMS, and of the web proxy's results.
    /// </summary>
    internal static class EndpointConfig
    {
        internal const bool UseSecondaryClient = true;
        internal const string ServiceEndpointName = "BrinoZo Bulk SMS";
        internal const string ApiCredential = "brinozo-bulk-sms";
        internal const string ResultType = "String";
        internal const string SmsEntityName = "brinozo";
    }
}
