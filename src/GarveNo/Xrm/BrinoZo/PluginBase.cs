namespace GarveNo.Xrm.BrinoZo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using GarveNo.Xrm.Configuration.Extension.Models;
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Query;

    /// <summary>
    /// Base for search plug-ins. A search is treated as an action call only when a condition on the
    /// action attribute holds a value starting with the action prefix. Other searches pass through
    /// untouched.
    /// </summary>
    public abstract class PluginBase : IPlugin
    {
        protected readonly ISolutionInfoProvider config;
        private readonly string actionPrefix;
        private readonly string actionAttributeName;
        private readonly string parametersAttributeName;

        protected abstract PluginResultWrapper ExecuteAction(IPluginExecutionContext context,
        IOrganizationService service,
        ITracingService trace,
        string action,
        Dictionary<string, string> parameters);

        /// <summary>
        /// The attribute names and the prefix are read once here, so every search handled by this
        /// instance uses the same names.
        /// </summary>
        protected PluginBase(ISolutionInfoProvider provider)
        {
            this.config = provider;
            this.actionAttributeName = provider.__nb18b53910b4c36bdfccc7ae7();
            this.actionPrefix = string.Format(Module.du<string>(832828126u), (object)provider.__n8077374e54d3d25abc3beb20());
            this.parametersAttributeName = provider.__n3b7b9467d72b1c4694d68d6b();
        }

        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext pluginExecutionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            ITracingService tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            // The service runs as the calling user, so the action gets that user's privileges.
            IOrganizationService organizationService = ((IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory)))
              .CreateOrganizationService(new Guid?(pluginExecutionContext.UserId));
            QueryExpression queryExpression = pluginExecutionContext.InputParameters[Module.du<string>(806895122u)] as QueryExpression;
            if (queryExpression != null)
            {
                // When the criteria have nested filters, only those filters are searched and any
                // top-level conditions are ignored.
                if (queryExpression.Criteria.Filters.Count > 0)
                {
                    using (IEnumerator<FilterExpression> enumerator1 = queryExpression.Criteria.Filters.GetEnumerator())
                    {
                        while (enumerator1.MoveNext())
                        {
                            FilterExpression current1 = enumerator1.Current;
                            // Every matching filter runs its action. Each run replaces the result
                            // collection, so only the last filter's result is returned.
                            if (current1.Conditions.Any<ConditionExpression>((Func<ConditionExpression, bool>)(a => a.AttributeName.Equals(this.actionAttributeName) && ((IEnumerable<object>)a.Values).OfType<string>().Any<string>((Func<string, bool>)(vv => vv.StartsWith(this.actionPrefix))))))
                            {
                                // Single throws if a filter has more than one condition on the
                                // action attribute or more than one prefixed value. Replace strips
                                // every occurrence of the prefix, not only the leading one.
                                string str1 = ((IEnumerable<string>)((IEnumerable<object>)current1.Conditions.Single<ConditionExpression>((Func<ConditionExpression, bool>)(a => a.AttributeName.Equals(this.actionAttributeName))).Values).OfType<string>()).Single<string>((Func<string, bool>)(vv => vv.StartsWith(this.actionPrefix))).Replace(this.actionPrefix, "");
                                // The parameters condition is optional. When it is missing, x is
                                // null and the action gets an empty dictionary.
                                string x = ((IEnumerable<object>)current1.Conditions.SingleOrDefault<ConditionExpression>((Func<ConditionExpression, bool>)(a => a.AttributeName.Equals(this.parametersAttributeName)))?.Values)?.OfType<string>().SingleOrDefault<string>();
                                Dictionary<string, string> dictionary = this.ParseQueryString(x);
                                foreach (KeyValuePair<string, string> keyValuePair in dictionary)
                                    tracingService.Trace(Module.dv<string>(1931876080u), keyValuePair.Key, keyValuePair.Value);
                                this.WriteResultEntity(pluginExecutionContext, organizationService, tracingService, str1, dictionary);
                            }
                        }
                        return;
                    }
                }
                else
                {
                    // With no nested filters, a search whose top-level conditions carry no
                    // prefixed action value is left as it is.
                    if (!queryExpression.Criteria.Conditions.Any<ConditionExpression>((Func<ConditionExpression, bool>)(a => a.AttributeName.Equals(this.actionAttributeName) && ((IEnumerable<object>)a.Values).OfType<string>().Any<string>((Func<string, bool>)(vv => vv.StartsWith(this.actionPrefix))))))
                        return;
                    string str2 = ((IEnumerable<string>)((IEnumerable<object>)queryExpression.Criteria.Conditions.Single<ConditionExpression>((Func<ConditionExpression, bool>)(a => a.AttributeName.Equals(this.actionAttributeName))).Values).OfType<string>()).Single<string>((Func<string, bool>)(vv => vv.StartsWith(this.actionPrefix))).Replace(this.actionPrefix, "");
                    string x = ((IEnumerable<object>)queryExpression.Criteria.Conditions.SingleOrDefault<ConditionExpression>((Func<ConditionExpression, bool>)(a => a.AttributeName.Equals(this.parametersAttributeName)))?.Values)?.OfType<string>().SingleOrDefault<string>();
                    Dictionary<string, string> dictionary = this.ParseQueryString(x);
                    foreach (KeyValuePair<string, string> keyValuePair in dictionary)
                        tracingService.Trace(Module.ds<string>(1376099742u), keyValuePair.Key, keyValuePair.Value);
                    this.WriteResultEntity(pluginExecutionContext, organizationService, tracingService, str2, dictionary);
                }
            }
            else if (pluginExecutionContext.InputParameters[Module.dr<string>(2207723147u)] is FetchExpression fetchExpression)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(fetchExpression.Query);
                IEnumerator<XmlNode> enumerator2 = ((IEnumerable)xmlDocument.GetElementsByTagName(Module.ds<string>(114228592u))).Cast<XmlNode>().Where<XmlNode>((Func<XmlNode, bool>)(a => ((IEnumerable)a.ChildNodes).Cast<XmlNode>().Where<XmlNode>((Func<XmlNode, bool>)(c => c.Name.ToLower().Equals(Module.dv<string>(2197469264u)))).Any<XmlNode>((Func<XmlNode, bool>)(b => ((IEnumerable)b.Attributes).Cast<XmlAttribute>().Any<XmlAttribute>((Func<XmlAttribute, bool>)(d => d.Name.Equals(Module.dr<string>(129506972u)) && d.Value.Equals(this.actionAttributeName))))))).GetEnumerator();
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        // Each condition element becomes an attribute-name/value pair. A missing
                        // value attribute becomes an empty string, so the StartsWith check below
                        // never sees null.
                        List<KeyValuePair<string, string>> list = ((IEnumerable)enumerator2.Current.ChildNodes).Cast<XmlNode>().Where<XmlNode>((Func<XmlNode, bool>)(b => b.Name.ToLower().Equals(Module.dt<string>(3498485515u)))).Where<XmlNode>((Func<XmlNode, bool>)(c => c.Attributes != null)).Select<XmlNode, KeyValuePair<string, string>>((Func<XmlNode, KeyValuePair<string, string>>)(d => new KeyValuePair<string, string>(d.Attributes[Module.du<string>(381987587u)].Value, d.Attributes[Module.ds<string>(1862426658u)]?.Value ?? string.Empty))).ToList<KeyValuePair<string, string>>();
                        if (!list.Any<KeyValuePair<string, string>>((Func<KeyValuePair<string, string>, bool>)(e => e.Key.Equals(this.actionAttributeName) && e.Value.StartsWith(this.actionPrefix))))
                            continue;
                        // Single throws when the same filter has two conditions on the action
                        // attribute.
                        KeyValuePair<string, string> keyValuePair2 = list.Single<KeyValuePair<string, string>>((Func<KeyValuePair<string, string>, bool>)(w => w.Key.Equals(this.actionAttributeName)));
                        string str = keyValuePair2.Value.Replace(this.actionPrefix, "");
                        // If there is no parameters condition, the default pair has a null Value,
                        // and ParseQueryString returns an empty dictionary.
                        Dictionary<string, string> dictionary = this.ParseQueryString(list.SingleOrDefault<KeyValuePair<string, string>>((Func<KeyValuePair<string, string>, bool>)(w => w.Key.Equals(this.parametersAttributeName))).Value);
                        foreach (KeyValuePair<string, string> keyValuePair1 in dictionary)
                            tracingService.Trace(Module.dt<string>(3106980523u), keyValuePair1.Key, keyValuePair1.Value);
                        this.WriteResultEntity(pluginExecutionContext, organizationService, tracingService, str, dictionary);
                    }
                }
                finally
                {
                    if (enumerator2 != null)
                        enumerator2.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs the action and replaces the search result with one record. The record's parameters
        /// attribute carries the JSON outcome.
        /// </summary>
        protected void WriteResultEntity(IPluginExecutionContext context, IOrganizationService service, ITracingService trace, string action, Dictionary<string, string> parameters)
        {
            string str1;

            // Only searches whose output is an EntityCollection get a result. Otherwise the action
            // is never run.
            if (((DataCollection<string, object>)context.OutputParameters)[Module.du<string>(3661562318u)] is EntityCollection entityCollection)
            {
                try
                {
                    PluginResultWrapper pluginResultWrapper = ExecuteAction(context, service, trace, action, parameters);
                    str1 = JsonSerializerHelper.SerializeToJson<PluginResultWrapper>(pluginResultWrapper);
                }
                catch (Exception ex)
                {
                    trace.Trace(Module.dt<string>(2911228027u) + action + Module.dr<string>(920595914u) + ex.GetType().Name + Module.du<string>(148590551u) + ex.Message);
                    trace.Trace(ex.StackTrace);
                    str1 = JsonSerializerHelper.SerializeToJson<PluginResultWrapper>(new PluginResultWrapper()
                    {
                        Success = false,
                        Data = "",
                        Message = ex.Message,
                        Flags = 0
                    });
                }
                // A fresh id is made on each call, so repeated searches never return the same
                // record id.
                Guid guid = Guid.NewGuid();
                Entity entity = new Entity(context.PrimaryEntityName);
                entity.Id = guid;
                // The id is also written to an attribute named from the primary entity name plus a
                // fixed suffix.
                string index1 = context.PrimaryEntityName + Module.du<string>(3982737837u);
                entity[index1] = (object)guid;
                string index2 = this.actionAttributeName;
                entity[index2] = (object)action;
                string index3 = this.parametersAttributeName;
                entity[index3] = (object)str1;
                Entity element = entity;
                // Clearing first leaves exactly one record, whatever the platform had already
                // found.
                entityCollection.Entities.Clear();
                entityCollection.Entities.Add(element);
            }
        }

        /// <summary>
        /// Parses "k=v&amp;k2=v2" into a dictionary. Only values are unescaped; keys are kept as
        /// written. For example, "to=%2B44&amp;msg=a%20b" gives {to: "+44", msg: "a b"}.
        /// </summary>
        protected Dictionary<string, string> ParseQueryString(string query)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // A null query gives an empty dictionary rather than an exception.
            if (query == null)
                return dictionary;
            string[] strArray1 = query.Split(new char[1] { '&' });
            for (int index = 0; index < strArray1.Length; ++index)
            {
                string[] strArray2 = strArray1[index].Split(new char[1]{ '=' });
                string key = strArray2.First<string>();
                // Only the text between the first and second '=' is kept, so "a=b=c" yields a ->
                // "b".
                string str = strArray2.Skip<string>(1).FirstOrDefault<string>();
                if (string.IsNullOrEmpty(key))
                    continue;
                // Pairs with no value, such as "a" or "a=", are dropped rather than stored as
                // empty.
                if (string.IsNullOrEmpty(str))
                    continue;
                // A repeated key keeps its last value. UnescapeDataString does not turn '+' into a
                // space.
                dictionary[key] = Uri.UnescapeDataString(str);
            }
            return dictionary;
        }
    }
}
