/*
 * Replays a JSON scenario, whose path is the first argument, against an in-memory Organization. It
 * registers each step from the plug-in assembly, seeds the records, runs each operation inside the
 * scope of a GatewayProxy, then prints every record. Records and operations share one JSON shape:
 * Record reads it, Value maps its values, and Show turns stored values back into text. A step that
 * can't be registered and an operation that fails are both reported, and the run carries on.
 */
using System;
using System.Activities;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Crm;
using Gateways;
using Microsoft.Xrm.Sdk;

/// <summary>
/// Plays CRM's part for a scenario file: registers the plug-in's steps, seeds the records, runs
/// each operation through the pipeline and prints its outcome, its trace and the records after.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        var scenario = JsonDocument.Parse(File.ReadAllText(args[0])).RootElement;
        var org = scenario.GetProperty("organization");
        var crm = new Organization(org.GetProperty("name").GetString(), org.GetProperty("id").GetGuid(), org.GetProperty("userId").GetGuid());
        // Only WebProxy's assembly is used here; step and activity types are looked up in it by
        // their full names.
        var assembly = typeof(GarveNo.Xrm.BrinoZo.Plugins.WebProxy).Assembly;

        foreach (var step in scenario.GetProperty("steps").EnumerateArray())
        {
            var name = step.GetProperty("plugin").GetString();
            // GetType with true throws when the name isn't found, so a misspelt plug-in name is
            // reported here just as a plug-in whose constructor fails is.
            try
            {
                crm.Register(assembly.GetType(name, true), step.GetProperty("message").GetString(), step.GetProperty("entity").GetString(),
                    step.GetProperty("stage").GetInt32(), step.TryGetProperty("preImage", out var image) ? image.GetString() : null);
            }
            catch (Exception e)
            {
                Console.WriteLine("step " + name + " can't be created: " + e.Message);
            }
        }

        // When the plug-in assembly holds early-bound classes, Register learns their primary id
        // names and Seed writes them into each record. Seeded before registration, a brinozo
        // record would get brinozoid instead of activityid.
        crm.Seed(scenario.GetProperty("records").EnumerateArray().Select(Record).ToArray());

        using (new GatewayProxy(new Registration()))
        {
            foreach (var operation in scenario.GetProperty("operations").EnumerateArray())
                Run(crm, assembly, operation);
        }

        Console.WriteLine("records:");
        foreach (var record in crm.Records.OrderBy(r => r.LogicalName))
            Console.WriteLine("  " + record.LogicalName + " " + record.Id + " " + string.Join(", ", record.Attributes.OrderBy(a => a.Key).Select(a => a.Key + "=" + Show(a.Value))));
        return 0;
    }

    private static void Run(Organization crm, Assembly assembly, JsonElement operation)
    {
        var record = Record(operation);
        var kind = operation.GetProperty("do").GetString();
        Console.WriteLine("> " + kind + " " + record.LogicalName + " " + record.Id);
        // Trace only grows, so its length before the operation lets the loop below print just the
        // lines this operation added, even when it failed.
        var traced = crm.Trace.Count;
        try
        {
            switch (kind)
            {
                case "create": crm.Service().Create(record); break;
                case "update": crm.Service().Update(record); break;
                case "delete": crm.Service().Delete(record.LogicalName, record.Id); break;
                // The activity type is named by the operation's activity property and needs a
                // public parameterless constructor; the record supplies the workflow's primary
                // entity.
                case "workflow": crm.RunWorkflow((CodeActivity)Activator.CreateInstance(assembly.GetType(operation.GetProperty("activity").GetString(), true)), record.LogicalName, record.Id); break;
                default: throw new NotSupportedException("Unknown operation " + kind);
            }
            Console.WriteLine("  ok");
        }
        catch (Exception e)
        {
            // Any exception, including one for an unknown operation kind, is printed as one line,
            // and the next operation still runs.
            Console.WriteLine("  error: " + e.Message);
        }
        foreach (var line in crm.Trace.Skip(traced))
            Console.WriteLine("  trace: " + line);
    }

    /// <summary>
    /// Without an id, the Id stays Guid.Empty; Create then gives the record a new id, while Update
    /// and Delete reject it.
    /// </summary>
    private static Entity Record(JsonElement element)
    {
        var record = new Entity(element.GetProperty("entity").GetString(), element.TryGetProperty("id", out var id) ? id.GetGuid() : Guid.Empty);
        if (element.TryGetProperty("attributes", out var attributes))
        {
            foreach (var attribute in attributes.EnumerateObject())
                record[attribute.Name] = Value(attribute.Value);
        }
        return record;
    }

    /// <summary>
    /// A number that fits an int stays int and any other becomes decimal, so 5 gives 5 but 5.5
    /// gives a decimal. An object with option becomes an OptionSetValue, and one with entity
    /// becomes an EntityReference that also needs id. Any other object must carry guid, and null or
    /// arrays give null.
    /// </summary>
    private static object Value(JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.String: return value.GetString();
            case JsonValueKind.Number: return value.TryGetInt32(out var number) ? number : (object)value.GetDecimal();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            case JsonValueKind.Object:
                if (value.TryGetProperty("option", out var option))
                    return new OptionSetValue(option.GetInt32());
                if (value.TryGetProperty("entity", out var entity))
                    return new EntityReference(entity.GetString(), value.GetProperty("id").GetGuid());
                return value.GetProperty("guid").GetGuid();
            default: return null;
        }
    }

    /// <summary>
    /// A collection shows the partyid reference of each of its entities; any other value goes
    /// through Convert.ToString, which turns null into an empty string.
    /// </summary>
    private static string Show(object value)
    {
        switch (value)
        {
            case EntityReference reference: return reference.LogicalName + ":" + reference.Id;
            case OptionSetValue option: return "option " + option.Value;
            case EntityCollection parties: return "[" + string.Join(", ", parties.Entities.Select(p => Show(p.GetAttributeValue<EntityReference>("partyid")))) + "]";
            default: return Convert.ToString(value);
        }
    }
}
