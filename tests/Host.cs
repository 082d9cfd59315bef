/*
 * Builds an in-memory organization with the plug-in steps registered, plus extension helpers used
 * by the tests. Tests call Crm first, may add configuration rows through Settings, then act
 * through the organization's service and check results with Get, All and Status.
 */
using System;
using System.Linq;
using Crm;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

/// <summary>
/// An organization with the plug-in's steps registered as the solution registers them.
/// </summary>
internal static class Host
{
    internal static readonly Guid UserId = new Guid("5d1f0b9e-8f51-4c8e-a1a0-3f2e62a9b1c7");

    /// <summary>
    /// Each Register call binds a plug-in type to a message, an entity and a stage, where 20 and 40
    /// are the platform's pre-operation and post-operation stages. Passing false leaves out only
    /// the post-operation Create step for brinozo.
    /// </summary>
    internal static Organization Crm(bool smsPostOperation = true)
    {
        var organization = new Organization("contoso", new Guid("6f1c2c43-7b7e-4d0e-9a53-0f6f1e1b6c2d"), UserId);
        organization.Register(typeof(GarveNo.Xrm.BrinoZo.Plugins.BulkSMS.Create), "Create", "do_bulksms", 20);
        organization.Register(typeof(GarveNo.Xrm.BrinoZo.Plugins.BulkSMS.Update), "Update", "do_bulksms", 40, "PreUpdate");
        organization.Register(typeof(GarveNo.Xrm.BrinoZo.Plugins.Configuration.Create), "Create", "do_configuration", 40);
        organization.Register(typeof(GarveNo.Xrm.BrinoZo.Plugins.SMS.Create), "Create", "brinozo", 20);
        if (smsPostOperation)
            organization.Register(typeof(GarveNo.Xrm.BrinoZo.Plugins.SMS.Create), "Create", "brinozo", 40);
        organization.Register(typeof(GarveNo.Xrm.BrinoZo.Plugins.SMS.Update), "Update", "brinozo", 20);
        organization.Register(typeof(GarveNo.Xrm.BrinoZo.Plugins.SMS.Update), "Update", "brinozo", 40);
        organization.Register(typeof(GarveNo.Xrm.BrinoZo.Plugins.Solution.Delete), "Delete", "new_registration", 20);
        return organization;
    }

    /// <summary>
    /// Each (Name, Value) pair becomes one do_configuration record with a fresh id, holding the
    /// pair in do_name and do_value.
    /// </summary>
    internal static void Settings(this Organization organization, params (string Name, string Value)[] settings)
    {
        organization.Seed(settings.Select(s => new Entity("do_configuration", Guid.NewGuid()) { ["do_name"] = s.Name, ["do_value"] = s.Value }).ToArray());
    }

    internal static Entity Get(this Organization organization, string entityName, Guid id) =>
        organization.Service().Retrieve(entityName, id, new ColumnSet(true));

    /// <summary>
    /// Reads the organization's Records directly rather than querying through the service.
    /// </summary>
    internal static Entity[] All(this Organization organization, string entityName) =>
        organization.Records.Where(r => r.LogicalName == entityName).ToArray();

    /// <summary>
    /// A record without statuscode makes GetAttributeValue return null, so .Value throws.
    /// </summary>
    internal static int Status(this Entity entity) => entity.GetAttributeValue<OptionSetValue>("statuscode").Value;
}
