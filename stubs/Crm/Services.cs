// Stands in for the services CRM hands a plug-in or a workflow activity: the organization service
// at the caller's depth, its factory, tracing, the service bus endpoint, and the execution context.
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Workflow;

namespace Crm
{
    internal sealed class Services : IServiceProvider, IOrganizationService, IOrganizationServiceFactory, ITracingService, IServiceEndpointNotificationService
    {
        private readonly Organization organization;
        private readonly Context context;
        private readonly Guid userId;
        private readonly int depth;

        public Services(Organization organization, Context context, Guid userId, int depth)
        {
            this.organization = organization;
            this.context = context;
            this.userId = userId;
            this.depth = depth;
        }

        public object GetService(Type serviceType) =>
            serviceType == typeof(IPluginExecutionContext) ? context : serviceType.IsInstanceOfType(this) ? this : null;

        /// <summary>
        /// A null user keeps the context's user here, whereas CRM runs a service created with null
        /// as the SYSTEM user.
        /// </summary>
        public IOrganizationService CreateOrganizationService(Guid? user) => new Services(organization, context, user ?? context.UserId, depth);

        public void Trace(string format, params object[] args) => organization.Trace.Add(args.Length == 0 ? format : string.Format(format, args));

        public string Execute(EntityReference serviceEndpoint, IExecutionContext executionContext)
        {
            organization.Post(serviceEndpoint, executionContext);
            // This always returns an empty string, while in CRM the reply of a two-way or REST
            // endpoint is returned.
            return string.Empty;
        }

        public Guid Create(Entity entity) => (Guid)Execute(new CreateRequest { Target = entity }).Results["id"];

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) => organization.Retrieve(entityName, id, columnSet);

        public void Update(Entity entity) => Execute(new UpdateRequest { Target = entity });

        public void Delete(string entityName, Guid id) => Execute(new DeleteRequest { Target = new EntityReference(entityName, id) });

        public OrganizationResponse Execute(OrganizationRequest request) => organization.Execute(request, userId, depth + 1);

        public EntityCollection RetrieveMultiple(QueryBase query) => organization.RetrieveMultiple(query);

        /// <summary>
        /// Associate and Disassociate throw here, while CRM links or unlinks the related records.
        /// </summary>
        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => throw new NotSupportedException();

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => throw new NotSupportedException();
    }

    internal sealed class Context : IPluginExecutionContext, IWorkflowContext
    {
        public Context(Organization organization, string messageName, Guid userId, int depth)
        {
            OrganizationId = organization.Id;
            OrganizationName = organization.Name;
            MessageName = messageName;
            UserId = InitiatingUserId = userId;
            Depth = depth;
        }

        public int Stage { get; set; }
        public string MessageName { get; }
        public string PrimaryEntityName { get; set; }
        public Guid PrimaryEntityId { get; set; }
        public Guid UserId { get; }
        public Guid InitiatingUserId { get; }
        public Guid OrganizationId { get; }
        public string OrganizationName { get; }
        public int Depth { get; }
        public ParameterCollection InputParameters { get; } = new ParameterCollection();
        public ParameterCollection OutputParameters { get; } = new ParameterCollection();
        public ParameterCollection SharedVariables { get; } = new ParameterCollection();
        public EntityImageCollection PreEntityImages { get; set; } = new EntityImageCollection();
        public EntityImageCollection PostEntityImages { get; } = new EntityImageCollection();
        public int Mode => 0;
        public int IsolationMode => 2;
        public Guid? RequestId => null;
        public string SecondaryEntityName => "none";
        public Guid BusinessUnitId => Guid.Empty;
        public EntityReference OwningExtension => null;
        public Guid CorrelationId { get; } = Guid.NewGuid();
        public bool IsExecutingOffline => false;
        public bool IsOfflinePlayback => false;
        public bool IsInTransaction => true;
        public Guid OperationId => Guid.Empty;
        public DateTime OperationCreatedOn { get; } = DateTime.UtcNow;
        public string StageName => null;
        public int WorkflowCategory => 0;
        public int WorkflowMode => 0;
        /// <summary>
        /// This is always null, even at a depth above one, while CRM gives the context of the
        /// triggering operation.
        /// </summary>
        IPluginExecutionContext IPluginExecutionContext.ParentContext => null;
        IWorkflowContext IWorkflowContext.ParentContext => null;
    }
}
