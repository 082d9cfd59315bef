/// <summary>
/// Extends ConfigurationScope with a URL, two ushort values limited to 0 through 65535, and more
/// attribute-name getters.
/// </summary>
public interface ISolutionInfoProvider : ConfigurationScope
{
    string GetProviderUrl();
    ushort GetProviderPort();
    ushort GetProductCode();
    string GetEntityLogicalName();
    string GetSubjectAttribute();
    string GetDescriptionAttribute();
    string GetActionAttribute();
    string GetActionPrefixKey();
    string GetParametersAttribute();
}
