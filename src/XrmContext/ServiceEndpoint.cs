/*
 * Early-bound class for the service endpoint entity, with its id and name; setting Id or
 * ServiceEndpointId writes serviceendpointid and the base Id together through SetId.
 */
namespace XrmContext
{
	using System;
	using Microsoft.Xrm.Sdk;
	using Microsoft.Xrm.Sdk.Client;

	[EntityLogicalName("serviceendpoint")]
	public class ServiceEndpoint : ExtendedEntity
	{
		public const string EntityLogicalName = "serviceendpoint";

		public ServiceEndpoint() : base(EntityLogicalName)
		{
		}

		/// <summary>
		/// Sets only the base Id, so ServiceEndpointId stays null until the attribute itself is
		/// set.
		/// </summary>
		public ServiceEndpoint(Guid id) : base(EntityLogicalName, id)
		{
		}

		[AttributeLogicalName("serviceendpointid")]
		public override Guid Id
		{
			get { return base.Id; }
			set { ServiceEndpointId = value; }
		}

		[AttributeLogicalName("serviceendpointid")]
		public Guid? ServiceEndpointId
		{
			get { return GetAttributeValue<Guid?>("serviceendpointid"); }
			set { SetId("serviceendpointid", value); }
		}

		[AttributeLogicalName("name")]
		public string Name
		{
			get { return GetAttributeValue<string>("name"); }
			set { this["name"] = value; }
		}
	}
}
