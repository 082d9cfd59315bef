/*
 * Answers fixed names and values about the solution from one shared instance: the configuration
 * entity with its name and value attributes, the SMS entity with its subject and description
 * attributes, and registration details. The action and parameters answers reuse the configuration
 * attributes, and the action prefix reuses the provider key, so changing one of those changes
 * both.
 */
namespace GarveNo.Xrm.BrinoZo
{
    /// <summary>
    /// The solution's fixed settings: where its configuration is kept, its SMS entity and the
    /// product it registers as.
    /// </summary>
    internal sealed class SolutionInfoProvider : ISolutionInfoProvider
    {
        private static readonly SolutionInfoProvider Instance = new SolutionInfoProvider();

        public static SolutionInfoProvider GetInstance() => Instance;

        public string GetProviderName() => "BrinoZo";
        public string GetProviderCode() => "brinozo";
        public string GetProviderKey() => "do";
        public string GetEntityName() => "do_configuration";
        public string GetNameAttribute() => "do_name";
        public string GetValueAttribute() => "do_value";
        public string GetProviderUrl() => "https://api.registration.example";
        public ushort GetProviderPort() => 443;
        public ushort GetProductCode() => 17;
        public string GetEntityLogicalName() => EndpointConfig.SmsEntityName;
        public string GetSubjectAttribute() => "subject";
        public string GetDescriptionAttribute() => "do_message";
        public string GetActionAttribute() => GetNameAttribute();
        public string GetActionPrefixKey() => GetProviderKey();
        public string GetParametersAttribute() => GetValueAttribute();
    }
}
