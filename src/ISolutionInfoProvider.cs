public interface ISolutionInfoProvider : ConfigurationScope
{
    string GetProviderUrl();
    /// <summary>
    /// ushort keeps the port in 0 to 65535, the TCP port range, so it can never be negative.
    /// </summary>
    ushort GetProviderPort();
    ushort GetProductCode();
    string GetEntityLogicalName();
    string GetSubjectAttribute();
    string GetDescriptionAttribute();
    string __nb18b53910b4c36bdfccc7ae7();
    string __n8077374e54d3d25abc3beb20();
    string __n3b7b9467d72b1c4694d68d6b();
}
