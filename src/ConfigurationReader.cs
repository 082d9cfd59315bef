using System.Collections.Generic;
using System.Linq;
using GarveNo.Xrm.Configuration.Extension.Models;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

internal static class ConfigurationReader
{
    /// <summary>
    /// With no keys, no filter is added and every record of the scope's entity is returned. Given
    /// keys are OR-ed as exact name matches.
    /// </summary>
    public static IList<ConfigurationEntry> GetConfigurationEntries(IOrganizationService service, ConfigurationScope context, params string[] keys)
    {
        var entityName = context.GetEntityName();
        var nameField = context.GetNameAttribute();
        var valueField = context.GetValueAttribute();

        var queryExpression = new QueryExpression();
        queryExpression.EntityName = entityName;
        queryExpression.ColumnSet = new ColumnSet(nameField, valueField);

        if (keys.Length != 0)
        {
            var filter = new FilterExpression();
            filter.FilterOperator = LogicalOperator.Or;

            for (int i = 0; i < keys.Length; i++)
            {
                var key = keys[i];
                filter.Conditions.Add(new ConditionExpression(nameField, ConditionOperator.Equal, key));
            }
            queryExpression.Criteria.Filters.Add(filter);
        }

        var configurationEntries = service.RetrieveMultiple(queryExpression)
            .Entities
            .Select(e => new ConfigurationEntry(e.GetAttributeValue<string>(nameField), e.GetAttributeValue<string>(valueField)))
            .Where(e => !string.IsNullOrWhiteSpace(e.Name) && !string.IsNullOrWhiteSpace(e.Value))
            .ToList();
        return configurationEntries;
    }

    public static string GetValue(this IList<ConfigurationEntry> conf, string name)
    {
        // Returns null for a null list or when no entry matches. Matching is exact and
        // case-sensitive, and the first match wins.
        if (conf == null) return null;
        return conf.FirstOrDefault(e => e.Name == name)?.Value;
    }
}
