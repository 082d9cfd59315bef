/*
 * Answers a query by running a named action hidden in its criteria and returning the outcome as
 * one synthetic record. Execute reads the query from the input parameters, finds a condition whose
 * value on the action attribute starts with the configured prefix, strips the prefix to get the
 * action name, and parses an optional query string of parameters. WriteResultEntity then calls the
 * subclass's ExecuteAction, serializes its result to JSON and replaces the output collection with
 * one entity carrying that JSON. ParseQueryString builds the parameter dictionary for both
 * QueryExpression and FetchExpression input.
 */
namespace GarveNo.Xrm.BrinoZo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using GarveNo.Xrm.Configuration.Extension.Models;
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Query;

    public abstract class PluginBase : IPlugin
    {
        /// <summary>
        /// Kept for subclasses; this class only reads the provider in the constructor.
        /// </summary>
        protected readonly ISolutionInfoProvider config;
        private readonly string actionPrefix;
        private readonly string actionAttributeName;
        private readonly string parametersAttributeName;

        /// <summary>
        /// Subclasses implement the actual work; action arrives without the prefix and parameters
        /// already URL-decoded, and the returned wrapper is serialized to JSON by
        /// WriteResultEntity.
        /// </summary>
        protected abstract PluginResultWrapper ExecuteAction(IPluginExecutionContext context,
        IOrganizationService service,
        ITracingService trace,
        string action,
        Dictionary<string, string> parameters);

        protected PluginBase(ISolutionInfoProvider provider)
        {
            this.config = provider;
            this.actionAttributeName = provider.GetActionAttribute();
            // The prefix is built once here, so a provider change after construction is not seen
            // by this instance.
            this.actionPrefix = string.Format(Module.du<string>(832828126u), provider.GetActionPrefixKey());
            this.parametersAttributeName = provider.GetParametersAttribute();
        }

        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext pluginExecutionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            ITracingService tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            // The service runs as the calling user, so actions see that user's permissions.
            IOrganizationService organizationService = ((IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory)))
              .CreateOrganizationService(pluginExecutionContext.UserId);
            QueryExpression queryExpression = pluginExecutionContext.InputParameters[Module.du<string>(806895122u)] as QueryExpression;
            if (queryExpression != null)
            {
                // When nested filters exist, only they are searched and top-level conditions are
                // ignored; each matching filter triggers its own action run.
                if (queryExpression.Criteria.Filters.Count > 0)
                {
                    foreach (FilterExpression filter in queryExpression.Criteria.Filters)
                    {
                        if (filter.Conditions.Any(a => a.AttributeName.Equals(this.actionAttributeName) && a.Values.OfType<string>().Any(vv => vv.StartsWith(this.actionPrefix))))
                        {
                            // Single requires exactly one condition on the action attribute and
                            // exactly one prefixed string in it, otherwise it throws; Replace
                            // removes every occurrence of the prefix, so with a prefix of P_ the
                            // value P_Sync becomes Sync.
                            string action = filter.Conditions.Single(a => a.AttributeName.Equals(this.actionAttributeName)).Values.OfType<string>().Single(vv => vv.StartsWith(this.actionPrefix)).Replace(this.actionPrefix, "");
                            // The parameters condition is optional. When it is missing, query is
                            // null and the action gets an empty dictionary.
                            string query = filter.Conditions.SingleOrDefault(a => a.AttributeName.Equals(this.parametersAttributeName))?.Values.OfType<string>().SingleOrDefault();
                            Dictionary<string, string> dictionary = this.ParseQueryString(query);
                            foreach (KeyValuePair<string, string> keyValuePair in dictionary)
                                tracingService.Trace(Module.dv<string>(1931876080u), keyValuePair.Key, keyValuePair.Value);
                            this.WriteResultEntity(pluginExecutionContext, organizationService, tracingService, action, dictionary);
                        }
                    }
                    // Because WriteResultEntity clears the output each time, when several filters
                    // match only the last action's result remains.
                    return;
                }
                else
                {
                    if (!queryExpression.Criteria.Conditions.Any(a => a.AttributeName.Equals(this.actionAttributeName) && a.Values.OfType<string>().Any(vv => vv.StartsWith(this.actionPrefix))))
                        return;
                    string action = queryExpression.Criteria.Conditions.Single(a => a.AttributeName.Equals(this.actionAttributeName)).Values.OfType<string>().Single(vv => vv.StartsWith(this.actionPrefix)).Replace(this.actionPrefix, "");
                    string query = queryExpression.Criteria.Conditions.SingleOrDefault(a => a.AttributeName.Equals(this.parametersAttributeName))?.Values.OfType<string>().SingleOrDefault();
                    Dictionary<string, string> dictionary = this.ParseQueryString(query);
                    foreach (KeyValuePair<string, string> keyValuePair in dictionary)
                        tracingService.Trace(Module.ds<string>(1376099742u), keyValuePair.Key, keyValuePair.Value);
                    this.WriteResultEntity(pluginExecutionContext, organizationService, tracingService, action, dictionary);
                }
            }
            else if (pluginExecutionContext.InputParameters[Module.dr<string>(2207723147u)] is FetchExpression fetchExpression)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(fetchExpression.Query);
                // Selects elements having a child that carries an attribute equal to the action
                // attribute name, so unrelated elements are never parsed.
                foreach (XmlNode filter in xmlDocument.GetElementsByTagName(Module.ds<string>(114228592u)).Cast<XmlNode>().Where(a => a.ChildNodes.Cast<XmlNode>().Where(c => c.Name.ToLower().Equals(Module.dv<string>(2197469264u))).Any(b => b.Attributes.Cast<XmlAttribute>().Any(d => d.Name.Equals(Module.dr<string>(129506972u)) && d.Value.Equals(this.actionAttributeName)))))
                {
                    // Each child becomes a name/value pair; a missing second attribute gives an
                    // empty string rather than null.
                    List<KeyValuePair<string, string>> list = filter.ChildNodes.Cast<XmlNode>().Where(b => b.Name.ToLower().Equals(Module.dt<string>(3498485515u))).Where(c => c.Attributes != null).Select(d => new KeyValuePair<string, string>(d.Attributes[Module.du<string>(381987587u)].Value, d.Attributes[Module.ds<string>(1862426658u)]?.Value ?? string.Empty)).ToList();
                    // Skips elements whose action value lacks the prefix, matching the
                    // QueryExpression branches.
                    if (!list.Any(e => e.Key.Equals(this.actionAttributeName) && e.Value.StartsWith(this.actionPrefix)))
                        continue;
                    // Unlike the QueryExpression branches, Single here matches on the key alone,
                    // so two action pairs in one element throw even if only one is prefixed.
                    string action = list.Single(w => w.Key.Equals(this.actionAttributeName)).Value.Replace(this.actionPrefix, "");
                    // With no parameters pair, SingleOrDefault yields a default pair whose Value
                    // is null, which ParseQueryString turns into an empty dictionary.
                    Dictionary<string, string> dictionary = this.ParseQueryString(list.SingleOrDefault(w => w.Key.Equals(this.parametersAttributeName)).Value);
                    foreach (KeyValuePair<string, string> keyValuePair in dictionary)
                        tracingService.Trace(Module.dt<string>(3106980523u), keyValuePair.Key, keyValuePair.Value);
                    this.WriteResultEntity(pluginExecutionContext, organizationService, tracingService, action, dictionary);
                }
            }
        }

        protected void WriteResultEntity(IPluginExecutionContext context, IOrganizationService service, ITracingService trace, string action, Dictionary<string, string> parameters)
        {
            string result;

            // Only an existing EntityCollection output is replaced; otherwise ExecuteAction is not
            // called and nothing is returned.
            if (context.OutputParameters[Module.du<string>(3661562318u)] is EntityCollection entityCollection)
            {
                try
                {
                    // Any exception from the action is caught so the caller always receives a JSON
                    // result instead of a failed query.
                    result = JsonSerializerHelper.SerializeToJson(ExecuteAction(context, service, trace, action, parameters));
                }
                catch (Exception ex)
                {
                    trace.Trace(Module.dt<string>(2911228027u) + action + Module.dr<string>(920595914u) + ex.GetType().Name + Module.du<string>(148590551u) + ex.Message);
                    trace.Trace(ex.StackTrace);
                    // Failures are reported in the same wrapper shape with Success false and the
                    // exception message, so callers parse one format.
                    result = JsonSerializerHelper.SerializeToJson(new PluginResultWrapper()
                    {
                        Success = false,
                        Data = "",
                        Message = ex.Message,
                        Flags = 0
                    });
                }
                // A fresh id per call means the returned row never matches a stored record.
                Guid guid = Guid.NewGuid();
                Entity entity = new Entity(context.PrimaryEntityName);
                entity.Id = guid;
                entity[context.PrimaryEntityName + Module.du<string>(3982737837u)] = guid;
                entity[this.actionAttributeName] = action;
                entity[this.parametersAttributeName] = result;
                // Clearing first leaves exactly one row, holding the action name and its JSON
                // result in the attributes the request used.
                entityCollection.Entities.Clear();
                entityCollection.Entities.Add(entity);
            }
        }

        /// <summary>
        /// Parses a string such as a=1&amp;b=&amp;c=x%20y&amp;a=2 into a=2 and c=x y: empty keys or
        /// values are dropped, later duplicates overwrite earlier ones, and null input gives an
        /// empty dictionary.
        /// </summary>
        protected Dictionary<string, string> ParseQueryString(string query)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (query == null)
                return dictionary;
            string[] pairs = query.Split('&');
            for (int index = 0; index < pairs.Length; ++index)
            {
                // Text after a second equals sign is lost, so k=a=b yields the value a.
                string[] parts = pairs[index].Split('=');
                string key = parts.First();
                string value = parts.Skip(1).FirstOrDefault();
                if (string.IsNullOrEmpty(key))
                    continue;
                if (string.IsNullOrEmpty(value))
                    continue;
                dictionary[key] = Uri.UnescapeDataString(value);
            }
            return dictionary;
        }
    }
}
