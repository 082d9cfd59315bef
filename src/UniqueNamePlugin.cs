/*
 * Keeps one record per name. After a write, it reads the name attribute chosen by the
 * configuration scope and queries every record of the same entity type with exactly that value. It
 * then deletes each match except the target; a blank name aborts with an error.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

public abstract class UniqueNamePlugin : IPlugin
{
    private const int PostOperationStage = 40;

    protected string AttributeName { get; set; }

    public UniqueNamePlugin(ConfigurationScope configEntry)
    {
        AttributeName = configEntry.GetNameAttribute();
    }

    public void Execute(IServiceProvider serviceProvider)
    {
        var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));

        var serviceFactory =
            (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
        
        IOrganizationService orgService = serviceFactory.CreateOrganizationService(context.UserId);

        var target = (Entity)context.InputParameters["Target"];

        // Stage 40 is post-operation, so the target already exists and its Id is known; in any
        // other stage the plugin does nothing.
        if (context.Stage != PostOperationStage)
            return;

        var name = target.GetAttributeValue<string>(AttributeName);

        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidPluginExecutionException(AttributeName + " is blank!");

        var query = new QueryExpression(target.LogicalName);
        var filter = new FilterExpression {FilterOperator = LogicalOperator.And};
        filter.Conditions.Add(new ConditionExpression(AttributeName, ConditionOperator.Equal, name));
        query.Criteria = filter;

        // The target is excluded by Id. Example: saving a record named A while two older A records
        // exist deletes both older ones.
        orgService.RetrieveMultiple(query).Entities.Where(elem => elem.Id != target.Id).ToList()
            .ForEach(val => orgService.Delete(val.LogicalName, val.Id));
    }
}
