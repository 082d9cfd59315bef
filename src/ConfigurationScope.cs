/// <summary>
/// Read-only string getters for a provider and an entity's name and value attributes.
/// </summary>
public interface ConfigurationScope
{
    string GetProviderName();
    string GetProviderCode();
    string GetProviderKey();
    string GetEntityName();
    string GetNameAttribute();
    string GetValueAttribute();
}
