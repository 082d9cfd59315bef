/*
 * Serves two SMS actions through the ExtensionPlugin entry point. "SMS/Balance" returns
 * SmsHelper's provider response as the result data. "SMS/SetSASKey" writes the configured API
 * credential into the saskey field of the serviceendpoint record whose name is set in
 * EndpointConfig. Any other action throws. OnExecuteAction catches every exception from this
 * dispatch and returns it as a failed PluginResultWrapper, so callers look at Success rather than
 * catching errors. The static helpers at the end each wrap one SDK or string operation used by
 * these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GarveNo.Xrm.Configuration.Extension.Models;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace GarveNo.Xrm.BrinoZo.Plugins
{
    public class WebProxy : ExtensionPlugin
    {
        public WebProxy()
            : base(SolutionInfoProvider.GetInstance(), EndpointConfig.UseSecondaryClient)
        {
        }

        /// <summary>
        /// The action's string result becomes Data on success. For SetSASKey that result is null.
        /// On failure, Data is an empty string, Message holds the exception text, and Type is left
        /// unset.
        /// </summary>
        public override PluginResultWrapper OnExecuteAction(IPluginExecutionContext context, IOrganizationService service, ITracingService tracing, string action, Dictionary<string, string> parameters)
        {
            PluginResultWrapper result;
            try
            {
                string jsonResponse = HandleAction(service, action);
                result = new PluginResultWrapper
                {
                    Success = true,
                    Type = EndpointConfig.ResultType,
                    Data = jsonResponse,
                    Message = "",
                    Flags = 0
                };
            }
            catch (Exception exception)
            {
                result = new PluginResultWrapper
                {
                    Success = false,
                    Data = "",
                    Message = GetErrorMessage(exception),
                    Flags = 0
                };
            }
            return result;
        }

        private string HandleAction(IOrganizationService organizationService, string action)
        {
            // Action names are compared with ==, which is ordinal and case-sensitive, so
            // "sms/balance" is rejected as an invalid action.
            if (!IsEqual(action, "SMS/Balance"))
            {
                if (!IsEqual(action, "SMS/SetSASKey"))
                {
                    throw CreatePluginException("Invalid Action");
                }
                UpdateServiceEndpointKey(organizationService);
                return null;
            }
            else
            {
                return SmsHelper.GetProviderResponse(organizationService);
            }
        }

        /// <summary>
        /// The query filters only on name. If several endpoints share that name, the first one
        /// returned is updated; if none does, an exception names the missing endpoint.
        /// </summary>
        private void UpdateServiceEndpointKey(IOrganizationService organizationService)
        {
            QueryExpression queryExpression = CreateQueryExpression();
            SetEntityName(queryExpression, "serviceendpoint");
            FilterExpression filterExpression = CreateFilterExpression();
            GetConditions(filterExpression).Add(CreateCondition("name", ConditionOperator.Equal, EndpointConfig.ServiceEndpointName));
            SetCriteria(queryExpression, filterExpression);
            // Calling FirstOrDefault on the retrieved collection gives null when no row matches,
            // which the check below turns into an error.
            Entity entity = GetEntities(RetrieveEntities(organizationService, queryExpression)).FirstOrDefault<Entity>();
            if (entity == null)
            {
                throw CreatePluginException(ConcatStrings("ServiceEndpoint ", EndpointConfig.ServiceEndpointName, " not found"));
            }
            // The retrieved entity is changed in place and sent back whole, along with whatever
            // columns the query returned.
            SetAttribute(entity, "saskey", EndpointConfig.ApiCredential);
            UpdateEntity(organizationService, entity);
        }

        internal static string GetErrorMessage(Exception exception)
        {
            return exception.Message;
        }
        internal static bool IsEqual(string text, string other)
        {
            // The == operator on strings treats two nulls as equal, and null as unequal to any
            // non-null string.
            return text == other;
        }
        internal static InvalidPluginExecutionException CreatePluginException(string message)
        {
            return new InvalidPluginExecutionException(message);
        }
        internal static QueryExpression CreateQueryExpression()
        {
            return new QueryExpression();
        }
        internal static void SetEntityName(QueryExpression queryExpression, string entity)
        {
            queryExpression.EntityName = entity;
        }
        internal static FilterExpression CreateFilterExpression()
        {
            return new FilterExpression();
        }
        internal static DataCollection<ConditionExpression> GetConditions(FilterExpression filterExpression)
        {
            return filterExpression.Conditions;
        }
        internal static ConditionExpression CreateCondition(string name, ConditionOperator @operator, object value)
        {
            return new ConditionExpression(name, @operator, value);
        }
        internal static void SetCriteria(QueryExpression queryExpression, FilterExpression criteria)
        {
            queryExpression.Criteria = criteria;
        }
        internal static EntityCollection RetrieveEntities(IOrganizationService organizationService, QueryBase query)
        {
            return organizationService.RetrieveMultiple(query);
        }
        internal static DataCollection<Entity> GetEntities(EntityCollection entityCollection)
        {
            return entityCollection.Entities;
        }
        /// <summary>
        /// String + turns a null part into an empty string, so a null endpoint name gives
        /// "ServiceEndpoint  not found".
        /// </summary>
        internal static string ConcatStrings(string first, string second, string third)
        {
            return first + second + third;
        }
        internal static void SetAttribute(Entity entity, string attributeName, object value)
        {
            entity[attributeName] = value;
        }
        internal static void UpdateEntity(IOrganizationService organizationService, Entity entity)
        {
            organizationService.Update(entity);
        }
    }
}
