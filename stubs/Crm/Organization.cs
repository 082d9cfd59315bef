// Stands in for CRM (Dataverse) itself, which can't run here: one organization's records kept in
// memory, the plug-in pipeline that runs the registered steps of every message, the service bus
// endpoint with the listener behind it, and the workflow host.
using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace Crm
{
    public sealed partial class Organization
    {
        private const int MaxDepth = 8;
        private readonly List<Step> steps = new List<Step>();
        private readonly Dictionary<Type, IPlugin> plugins = new Dictionary<Type, IPlugin>();
        private readonly Dictionary<string, Type> proxyTypes = new Dictionary<string, Type>();
        private readonly Dictionary<string, string> primaryIds = new Dictionary<string, string>();
        private readonly Queue<Posted> posted = new Queue<Posted>();
        private Dictionary<string, List<Entity>> tables = new Dictionary<string, List<Entity>>();
        private bool listening;

        public Organization(string name, Guid id, Guid userId)
        {
            Name = name;
            Id = id;
            UserId = userId;
        }

        public string Name { get; }
        public Guid Id { get; }
        public Guid UserId { get; }
        public List<string> Trace { get; } = new List<string>();

        public IEnumerable<Entity> Records => tables.Values.SelectMany(t => t).Select(Copy).ToList();

        public IOrganizationService Service(Guid? userId = null) => new Services(this, null, userId ?? UserId, 0);

        /// <summary>
        /// Registers a step; the plug-in is created once for all its steps, as CRM does, and the
        /// early-bound classes of a ProxyTypesAssembly come back from every query.
        /// </summary>
        public void Register(Type pluginType, string message, string entity, int stage, string preImageName = null)
        {
            if (!plugins.TryGetValue(pluginType, out var plugin))
            {
                try
                {
                    plugin = (IPlugin)Activator.CreateInstance(pluginType);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                plugins[pluginType] = plugin;
                if (pluginType.Assembly.GetCustomAttribute<ProxyTypesAssemblyAttribute>() != null)
                    AddProxyTypes(pluginType.Assembly);
            }
            steps.Add(new Step(plugin, message, entity, stage, preImageName));
        }

        /// <summary>
        /// Stores records that are already there, without running the pipeline.
        /// </summary>
        public void Seed(params Entity[] records)
        {
            foreach (var record in records)
            {
                var copy = Copy(record);
                copy[PrimaryIdName(copy.LogicalName)] = copy.Id;
                Table(copy.LogicalName).Add(copy);
            }
        }

        public void RunWorkflow(CodeActivity activity, string entityName, Guid id, Guid? userId = null)
        {
            var context = new Context(this, "ExecuteWorkflow", userId ?? UserId, 1)
            {
                PrimaryEntityName = entityName,
                PrimaryEntityId = id,
                InputParameters = { ["Target"] = new EntityReference(entityName, id) }
            };
            var invoker = new WorkflowInvoker(activity);
            invoker.Extensions.Add(context);
            invoker.Extensions.Add(new Services(this, context, context.UserId, context.Depth));
            invoker.Invoke();
        }

        internal OrganizationResponse Execute(OrganizationRequest request, Guid userId, int depth)
        {
            switch (request)
            {
                // Only RetrieveMultiple, ExecuteMultiple, Create, Update and Delete are handled
                // here; any other message throws NotSupportedException, while CRM itself runs many
                // more.
                case RetrieveMultipleRequest retrieve:
                    return new RetrieveMultipleResponse { Results = { ["EntityCollection"] = RetrieveMultiple(retrieve.Query) } };
                case ExecuteMultipleRequest multiple:
                    return ExecuteMultiple(multiple, userId, depth);
                case CreateRequest _:
                case UpdateRequest _:
                case DeleteRequest _:
                    return Run(request, userId, depth);
                default:
                    throw new NotSupportedException("The message " + request.RequestName + " is not supported.");
            }
        }

        internal Entity Retrieve(string entityName, Guid id, ColumnSet columns) => Project(Find(entityName, id), columns);

        internal void Post(EntityReference endpoint, IExecutionContext context)
        {
            Find(endpoint.LogicalName, endpoint.Id);
            posted.Enqueue(new Posted(new EntityReference(context.PrimaryEntityName, context.PrimaryEntityId), context.SharedVariables["NextPage"], context.InitiatingUserId));
        }

        private ExecuteMultipleResponse ExecuteMultiple(ExecuteMultipleRequest request, Guid userId, int depth)
        {
            var items = new ExecuteMultipleResponseItemCollection();
            for (var i = 0; i < request.Requests.Count; i++)
            {
                try
                {
                    var response = Execute(request.Requests[i], userId, depth);
                    if (request.Settings.ReturnResponses)
                        items.Add(new ExecuteMultipleResponseItem { RequestIndex = i, Response = response });
                }
                catch (Exception e)
                {
                    items.Add(new ExecuteMultipleResponseItem { RequestIndex = i, Fault = new OrganizationServiceFault { Message = e.Message } });
                    if (!request.Settings.ContinueOnError)
                        break;
                }
            }
            return new ExecuteMultipleResponse { Results = { ["Responses"] = items, ["IsFaulted"] = items.Any(i => i.Fault != null) } };
        }

        /// <summary>
        /// One Create, Update or Delete: its pre-operation steps, the change, its post-operation
        /// steps. A step that throws fails the message and undoes all that it changed.
        /// </summary>
        private OrganizationResponse Run(OrganizationRequest request, Guid userId, int depth)
        {
            if (depth > MaxDepth)
                throw new InvalidPluginExecutionException("This workflow job was canceled because the workflow that started it included an infinite loop. Correct the workflow logic and try again.");

            var context = new Context(this, request.RequestName, userId, depth);
            var target = request["Target"] is Entity entity ? Copy(entity) : null;
            var reference = target?.ToEntityReference() ?? (EntityReference)request["Target"];
            if (string.IsNullOrEmpty(reference.LogicalName))
                throw new InvalidPluginExecutionException("The entity logical name is missing.");
            context.PrimaryEntityName = reference.LogicalName;
            context.InputParameters["Target"] = (object)target ?? reference;

            Entity before = null;
            if (request is CreateRequest)
            {
                // A Create with an id that is already stored adds a second record with that id
                // here, while CRM rejects it as a duplicate key.
                target.Id = target.Id == Guid.Empty ? Guid.NewGuid() : target.Id;
                var owner = new EntityReference("systemuser", userId);
                // Only these four attributes get defaults; CRM also fills system attributes such
                // as createdon and modifiedon, which records here never get.
                foreach (var given in new Dictionary<string, object> { ["statecode"] = new OptionSetValue(0), ["statuscode"] = new OptionSetValue(1), ["ownerid"] = owner, ["owninguser"] = owner })
                {
                    if (!target.Contains(given.Key))
                        target[given.Key] = given.Value;
                }
            }
            else
            {
                if (reference.Id == Guid.Empty)
                    throw new InvalidPluginExecutionException("The entity id is missing.");
                before = Copy(Find(reference.LogicalName, reference.Id));
            }
            context.PrimaryEntityId = target?.Id ?? reference.Id;

            var snapshot = tables.ToDictionary(t => t.Key, t => t.Value.Select(Copy).ToList());
            try
            {
                // Only stages 20 and 40 run, so a step registered for stage 10, CRM's
                // pre-validation stage, is never called here.
                RunSteps(context, 20, before);
                OrganizationResponse response;
                switch (request)
                {
                    case CreateRequest _:
                        Validate(target);
                        target[PrimaryIdName(target.LogicalName)] = target.Id;
                        Table(target.LogicalName).Add(target);
                        context.OutputParameters["id"] = target.Id;
                        response = new CreateResponse { Results = { ["id"] = target.Id } };
                        break;
                    case UpdateRequest _:
                        Validate(target);
                        var stored = Find(target.LogicalName, target.Id);
                        foreach (var attribute in target.Attributes)
                            stored[attribute.Key] = attribute.Value;
                        response = new UpdateResponse();
                        break;
                    default:
                        Table(reference.LogicalName).Remove(Find(reference.LogicalName, reference.Id));
                        response = new DeleteResponse();
                        break;
                }
                RunSteps(context, 40, before);
                if (depth == 1)
                    Listen();
                return response;
            }
            catch
            {
                tables = snapshot;
                if (depth == 1)
                    posted.Clear();
                throw;
            }
        }

        private void RunSteps(Context context, int stage, Entity before)
        {
            foreach (var step in steps.Where(s => s.Message == context.MessageName && s.Entity == context.PrimaryEntityName && s.Stage == stage).ToList())
            {
                context.Stage = stage;
                context.PreEntityImages = new EntityImageCollection();
                if (step.PreImageName != null && before != null)
                    context.PreEntityImages[step.PreImageName] = Typed(Copy(before));
                step.Plugin.Execute(new Services(this, context, context.UserId, context.Depth));
            }
        }

        /// <summary>
        /// The listener behind the service bus endpoint: it moves each posted bulk SMS to the page
        /// that was posted with it.
        /// </summary>
        private void Listen()
        {
            if (listening)
                return;
            listening = true;
            try
            {
                while (posted.Count > 0)
                {
                    var post = posted.Dequeue();
                    try
                    {
                        Execute(new UpdateRequest { Target = new Entity(post.Record.LogicalName, post.Record.Id) { ["do_page"] = post.Page } }, post.UserId, 1);
                    }
                    catch (Exception e)
                    {
                        Trace.Add("listener: " + e.Message);
                    }
                }
            }
            finally
            {
                listening = false;
            }
        }

        /// <summary>
        /// Only lookups without an entity name are refused; CRM also rejects attributes the entity
        /// doesn't define, which this stub stores as given.
        /// </summary>
        private static void Validate(Entity entity)
        {
            foreach (var attribute in entity.Attributes)
            {
                if (attribute.Value is EntityReference reference && string.IsNullOrEmpty(reference.LogicalName))
                    throw new InvalidPluginExecutionException("The lookup " + attribute.Key + " has no entity logical name.");
            }
        }

        private List<Entity> Table(string entityName)
        {
            if (!tables.TryGetValue(entityName, out var table))
                tables[entityName] = table = new List<Entity>();
            return table;
        }

        private Entity Find(string entityName, Guid id) =>
            Table(entityName).FirstOrDefault(e => e.Id == id) ?? throw new InvalidPluginExecutionException(entityName + " With Id = " + id + " Does Not Exist");

        /// <summary>
        /// Learns each early-bound class of the assembly, and its primary id attribute from the
        /// attribute on its Id.
        /// </summary>
        private void AddProxyTypes(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => typeof(Entity).IsAssignableFrom(t)))
            {
                var name = type.GetCustomAttribute<EntityLogicalNameAttribute>()?.LogicalName;
                if (name == null)
                    continue;
                proxyTypes[name] = type;
                var primaryId = type.GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetCustomAttribute<AttributeLogicalNameAttribute>()?.LogicalName;
                if (primaryId != null)
                    primaryIds[name] = primaryId;
            }
        }

        private string PrimaryIdName(string entityName) => primaryIds.TryGetValue(entityName, out var primaryId) ? primaryId : entityName + "id";

        private Entity Project(Entity record, ColumnSet columns)
        {
            var copy = new Entity(record.LogicalName, record.Id);
            var primaryId = PrimaryIdName(record.LogicalName);
            foreach (var attribute in record.Attributes.Where(a => columns.AllColumns || columns.Columns.Contains(a.Key) || a.Key == primaryId))
                copy[attribute.Key] = attribute.Value;
            return Typed(copy);
        }

        private Entity Typed(Entity entity)
        {
            if (!proxyTypes.TryGetValue(entity.LogicalName, out var type))
                return entity;
            var typed = (Entity)Activator.CreateInstance(type);
            typed.Attributes = entity.Attributes;
            typed.Id = entity.Id;
            return typed;
        }

        private static Entity Copy(Entity entity)
        {
            var copy = new Entity(entity.LogicalName, entity.Id);
            foreach (var attribute in entity.Attributes)
                copy[attribute.Key] = attribute.Value;
            return copy;
        }

        private sealed record Step(IPlugin Plugin, string Message, string Entity, int Stage, string PreImageName);

        private sealed record Posted(EntityReference Record, object Page, Guid UserId);
    }
}
