/*
 * Early-bound class for the list entity and its member types. Id, ListId and the listid attribute
 * stay in step through SetId. MemberType is a plain int, so it must be compared with
 * ListMemberType by casting, and MemberCount has only a getter.
 */
namespace XrmContext
{
	using System;
	using Microsoft.Xrm.Sdk;
	using Microsoft.Xrm.Sdk.Client;

	/// <summary>
	/// The member type is the object type code of the list's members.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum ListMemberType
	{
		[System.Runtime.Serialization.EnumMember()]
		account = 1,
		[System.Runtime.Serialization.EnumMember()]
		contact = 2,
		[System.Runtime.Serialization.EnumMember()]
		lead = 4,
	}

	[EntityLogicalName("list")]
	public class List : ExtendedEntity
	{
		public const string EntityLogicalName = "list";

		public List() : base(EntityLogicalName)
		{
		}

		[AttributeLogicalName("listid")]
		public override Guid Id
		{
			get { return base.Id; }
			// Assigning Id goes through ListId, which writes listid and the base Id together.
			set { ListId = value; }
		}

		[AttributeLogicalName("listid")]
		public Guid? ListId
		{
			get { return GetAttributeValue<Guid?>("listid"); }
			// A null stores null in listid and sets Id to Guid.Empty.
			set { SetId("listid", value); }
		}

		/// <summary>
		/// True for a dynamic list, whose members are the results of Query.
		/// </summary>
		[AttributeLogicalName("type")]
		public bool? Type
		{
			get { return GetAttributeValue<bool?>("type"); }
			set { this["type"] = value; }
		}

		[AttributeLogicalName("membertype")]
		public int? MemberType
		{
			get { return GetAttributeValue<int?>("membertype"); }
			set { this["membertype"] = value; }
		}

		[AttributeLogicalName("query")]
		public string Query
		{
			get { return GetAttributeValue<string>("query"); }
			set { this["query"] = value; }
		}

		[AttributeLogicalName("membercount")]
		public int? MemberCount
		{
			// There is no setter, so the count only ever comes from data read from the
			// organization.
			get { return GetAttributeValue<int?>("membercount"); }
		}
	}
}
