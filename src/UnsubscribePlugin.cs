/*
 * Sends an unsubscribe call only when the target record's server URL matches the product's
 * provider URL. It retrieves just that column and builds an UnsubscribeRequest from the product
 * code and the organization in the plugin context. It serializes the request to JSON and passes
 * it, with the product code, to the client chosen in the constructor; a failed result aborts the
 * operation with an error.
 */
using System;

using GarveNo.Xrm.Configuration.Extension.Models;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

public abstract class UnsubscribePlugin : IPlugin
{
    protected readonly RegistrationApiClient Service;

    protected readonly ISolutionInfoProvider ProductInfo;

    /// <summary>
    /// When useSecondaryClient is true (the default), the secondary client is used; otherwise the
    /// primary client is used.
    /// </summary>
    protected UnsubscribePlugin(ISolutionInfoProvider productInfo, bool useSecondaryClient = true)
    {
        ProductInfo = productInfo;
        if (useSecondaryClient)
            Service = new SecondaryRegistrationClient();
        else
            Service = new PrimaryRegistrationClient();
    }

    public void Execute(IServiceProvider serviceProvider)
    {
        var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
        var serviceFactory = (IOrganizationServiceFactory)serviceProvider
            .GetService(typeof(IOrganizationServiceFactory));

        var organizationService = serviceFactory.CreateOrganizationService(context.UserId);

        // Target is an EntityReference here, so the server URL must be fetched with Retrieve
        // rather than read from the input.
        var targetEntityRef = (EntityReference)context.InputParameters["Target"];

        var targetEntity = organizationService.Retrieve(targetEntityRef.LogicalName, targetEntityRef.Id,
            new ColumnSet("new_serverurl"));

        // Records of other providers return without contacting the service; string.Equals compares
        // ordinally and treats two nulls as equal.
        if (!string.Equals(ProductInfo.GetProviderUrl(), targetEntity.GetAttributeValue<string>("new_serverurl")))
            return;

        var packageInfo = new OrgPackageInfo
        {
            ProductCode = ProductInfo.GetProductCode(),
            OrgId = context.OrganizationId,
            OrgUniqueName = context.OrganizationName,
            ServerUrl = "http://latest-solutions.do.am/test.txt"
        };

        var request = new UnsubscribeRequest
        {
            OrgPackageInfo = packageInfo
        };

        var pluginResult = Service.Unsubscribe(JsonSerializerHelper.SerializeToJson(request), ProductInfo.GetProductCode());

        if (!pluginResult.Success)
        {
            throw new InvalidPluginExecutionException("Unsubscribe request failed");
        }
    }
}
