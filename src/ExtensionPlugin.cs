/*
 * Routes named plugin actions to a licensing registration client, and hands any action it does not
 * recognise to a subclass handler. ExecuteAction calls InternalExecuteAction. Its switch builds an
 * OrgPackageInfo from the execution context and ProductCode, serialises a request to JSON and
 * passes it to Licensing. The result is copied into a PluginResultWrapper, which is flagged as a
 * remote error when unsuccessful. A NotImplementedException hands control to OnExecuteAction, and
 * any other exception becomes a failed wrapper flagged as a local error. Licensing is chosen once
 * in the constructor and shared by every action.
 */
using GarveNo.Xrm.BrinoZo;
using GarveNo.Xrm.Configuration.Extension.Models;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Specialized;
using System.Linq;

public abstract class ExtensionPlugin : PluginBase
{
    /// <summary>
    /// Set once by the constructor; every licensing action in InternalExecuteAction calls through
    /// this instance.
    /// </summary>
    protected RegistrationApiClient Licensing;

    /// <summary>
    /// Called for any action InternalExecuteAction does not handle; exceptions thrown here are
    /// caught by ExecuteAction and reported with FlagLocalError.
    /// </summary>
    public abstract PluginResultWrapper OnExecuteAction(IPluginExecutionContext context,
        IOrganizationService service, ITracingService trace, string action,
        System.Collections.Generic.Dictionary<string, string> parameters);

    /// <summary>
    /// When useSecondaryClient is true (the default) the secondary client is used, otherwise the
    /// primary one.
    /// </summary>
    protected ExtensionPlugin(ISolutionInfoProvider solutionInfo, bool useSecondaryClient = true) : base(solutionInfo) =>
        Licensing = useSecondaryClient ? (RegistrationApiClient)new SecondaryRegistrationClient() : new PrimaryRegistrationClient();

    /// <summary>
    /// Read from config on every access; the value is stamped into each OrgPackageInfo and also
    /// passed separately to each licensing call.
    /// </summary>
    protected ushort ProductCode => config.GetProductCode();

    protected override PluginResultWrapper ExecuteAction(IPluginExecutionContext context,
        IOrganizationService service, ITracingService trace, string action,
        System.Collections.Generic.Dictionary<string, string> parameters)
    {
        try
        {
            PluginResultWrapper resultWrapper;
            // This inner catch takes only NotImplementedException, so one thrown from inside a
            // licensing call for a known action is also rerouted to OnExecuteAction, not just the
            // default case.
            try
            {
                var result = InternalExecuteAction(context, service, trace, action, parameters);
                // Example: a licensing result with Success false yields Flags equal to
                // FlagRemoteError, while a successful one leaves Flags at 0.
                var flags = 0u;
                if (!result.Success)
                    flags |= PluginResultWrapper.FlagRemoteError;

                resultWrapper = new PluginResultWrapper
                {
                    Success = result.Success,
                    Flags = flags,
                    Message = result.Message,
                    Type = result.Type,
                    Data = result.Data
                };
            }
            catch (NotImplementedException)
            {
                resultWrapper = OnExecuteAction(context, service, trace, action, parameters);
            }

            return resultWrapper;
        }
        catch (Exception e)
        {
            // Reached for every other exception, including the InvalidPluginExecutionException
            // thrown for missing parameters and anything thrown by OnExecuteAction, so the caller
            // gets a failed wrapper instead of an exception; the trace line has the form
            // action:ExceptionType:message.
            trace.Trace($"{action}:{e.GetType().Name}:{e.Message}");
            return new PluginResultWrapper
            {
                Success = false,
                Message = e.Message,
                Data = null,
                Flags = PluginResultWrapper.FlagLocalError
            };
        }
    }

    private ApiResultWrapper InternalExecuteAction(IPluginExecutionContext context, IOrganizationService service, ITracingService trace,
        string action, System.Collections.Generic.Dictionary<string, string> parameters)
    {
        ApiResultWrapper result;
        switch (action)
        {
            case "Subscribe":
                {
                    // Both keys must exist, but their values are not checked for emptiness; a
                    // Serialized value that cannot be deserialised surfaces as a local error.
                    if (!parameters.ContainsKey("Serialized") || !parameters.ContainsKey("Server-Url"))
                    {
                        trace.Trace("Subscribe: required parameters are missing");
                        throw new InvalidPluginExecutionException("Serialized data must be passed parameter");
                    }

                    var json = parameters["Serialized"];
                    var serverUrl = parameters["Server-Url"];

                    var regValues = JsonSerializerHelper.DeserializeFromJson<RegFormValues>(json);
                    // Replaces any OrgPackageInfo carried in the submitted JSON with values from
                    // the execution context and the caller's Server-Url.
                    regValues.OrgPackageInfo = new OrgPackageInfo
                    {
                        OrgId = context.OrganizationId, //Guid  
                        ServerUrl = serverUrl, //string
                        OrgUniqueName = context.OrganizationName, //string
                        ProductCode = ProductCode
                    };

                    // The header value is whatever GetCurrentUser returns, which is a record count
                    // from a systemuser query.
                    var headers = new NameValueCollection { ["DYN-ORG-USERID"] = GetCurrentUser(service).ToString() };

                    result = Licensing.Subscribe(JsonSerializerHelper.SerializeToJson(regValues), ProductCode, headers);
                } break;
            case "TestCrmCredentials":
                {
                    // Uses a fixed ServerUrl instead of a caller parameter, so this action reads
                    // nothing from parameters.
                    var orgPackageInfo = new OrgPackageInfo
                    {
                        OrgId = context.OrganizationId,
                        OrgUniqueName = context.OrganizationName,
                        ProductCode = ProductCode,
                        ServerUrl = "https://service-test.example"
                    };
                    result = Licensing.TestCrmCredentials(JsonSerializerHelper.SerializeToJson(orgPackageInfo), ProductCode);
                } break;
            case "UpdatePaymentMethod":
                {
                    var orgPackageInfo = new OrgPackageInfo
                    {
                        OrgId = context.OrganizationId,
                        OrgUniqueName = context.OrganizationName,
                        ProductCode = ProductCode,
                        ServerUrl = "https://service-test.example"
                    };
                    result = Licensing.UpdatePaymentMethod(JsonSerializerHelper.SerializeToJson(orgPackageInfo), ProductCode);
                }
                break;
            case "Status":
                {
                    if (!parameters.ContainsKey("Server-Url"))
                    {
                        trace.Trace("Status: Server-Url parameter is missing");
                        throw new InvalidPluginExecutionException("Required parameter is missing");
                    }

                    // The null-conditional chain leaves productKey null when no ProductKey entry
                    // comes back, and the Status request is still sent with it.
                    var productKey = ConfigurationReader.GetConfigurationEntries(service, config, new[] { "ProductKey" })
                        ?.FirstOrDefault()?.Value;

                    // Unlike the other actions, Status wraps OrgPackageInfo together with the
                    // product key and asks for all plans to be listed.
                    var requestStatus = JsonSerializerHelper.SerializeToJson(new StatusRequest
                    {
                        OrgPackageInfo = new OrgPackageInfo
                        {
                            OrgUniqueName = context.OrganizationName,
                            OrgId = context.OrganizationId,
                            ServerUrl = parameters["Server-Url"],
                            ProductCode = ProductCode
                        },
                        ProductKey = productKey,
                        ListAllPlans = true
                    });

                    result = Licensing.Status(requestStatus, ProductCode);
                }
                break;
            case "Unsubscribe":
                {
                    var unsub = new UnsubscribeRequest
                    {
                        OrgPackageInfo = new OrgPackageInfo
                        {
                            OrgId = context.OrganizationId,
                            ServerUrl = "https://service-test.example",
                            OrgUniqueName = context.OrganizationName,
                            ProductCode = ProductCode
                        }
                    };
                    result = Licensing.Unsubscribe(JsonSerializerHelper.SerializeToJson(unsub), ProductCode);
                } break;
            case "TestConnection":
                {
                    // Rejects a Message that is absent, empty or whitespace only.
                    if (!parameters.ContainsKey("Message") || string.IsNullOrWhiteSpace(parameters["Message"]))
                    {
                        trace.Trace("TestConnection: Message parameter is missing");
                        throw new InvalidPluginExecutionException("Required parameter is missing");
                    }

                    var message = parameters["Message"];
                    // Writes a record to the entity named by config instead of contacting
                    // Licensing; success is reported as soon as Create returns, and a failing
                    // Create becomes a local error in ExecuteAction.
                    var entity = new Entity(config.GetEntityLogicalName()) {[config.GetSubjectAttribute()] = "Test SMS", [config.GetDescriptionAttribute()] = message};
                    service.Create(entity);
                    result = new ApiResultWrapper {Success = true, Message = "", Type = "", Data = null};
                }
                break;
            default:
                // Signals ExecuteAction to fall back to the subclass's OnExecuteAction.
                throw new NotImplementedException();
        }

        return result;
    }

    /// <summary>
    /// Counts systemuser records whose domainname is not equal to true. The query fetches one
    /// record per page with the total count enabled, and the returned int is that TotalRecordCount
    /// rather than any column of a record.
    /// </summary>
    private static int GetCurrentUser(IOrganizationService service)
    {
        const string username = "domainname";
        var systemUserQuery = new QueryExpression("systemuser")
        {
            ColumnSet = new ColumnSet(false),
            Criteria = new FilterExpression
            {
                FilterOperator = LogicalOperator.And,
                Conditions =
                {
                    new ConditionExpression(username, ConditionOperator.NotEqual, true)
                }
            },
            PageInfo = new PagingInfo
            {
                ReturnTotalRecordCount = true,
                PageNumber = 1,
                PagingCookie = null,
                Count = 1
            }
        };

        // TotalRecordCount is populated because ReturnTotalRecordCount is set; the returned
        // entities themselves are not read.
        var count = service.RetrieveMultiple(systemUserQuery).TotalRecordCount;
        return count;
    }
}
