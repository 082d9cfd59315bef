/*
 * Early-bound class for the brinozo entity and its two option sets. It holds the message, phone
 * number and status, the recipient type with one lookup per recipient kind, a bulk SMS lookup and
 * the regarding record. Status and recipient type are read and written as enums through
 * ExtendedEntity, which stores them as OptionSetValue, and the primary id activityid is kept in
 * step with Id.
 */
namespace XrmContext
{
	using System;
	using Microsoft.Xrm.Sdk;
	using Microsoft.Xrm.Sdk.Client;

	[System.Runtime.Serialization.DataContractAttribute()]
	public enum brinozo_StatusCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Open = 1,
		[System.Runtime.Serialization.EnumMember()]
		Sent = 2,
		/// <summary>
		/// These values are sent exactly as written, so they must equal the values the option set
		/// defines; a value not listed here reads back as an unnamed enum value.
		/// </summary>
		[System.Runtime.Serialization.EnumMember()]
		PendingSend = 936510001,
		[System.Runtime.Serialization.EnumMember()]
		Failed = 936510003,
	}

	[System.Runtime.Serialization.DataContractAttribute()]
	public enum brinozo_do_RecipientType
	{
		/// <summary>
		/// These numbers differ from ListMemberType: Account is 3 here but 1 there, and Lead is 2
		/// here but 4 there, so one enum can't simply be cast to the other.
		/// </summary>
		[System.Runtime.Serialization.EnumMember()]
		Contact = 1,
		[System.Runtime.Serialization.EnumMember()]
		Lead = 2,
		[System.Runtime.Serialization.EnumMember()]
		Account = 3,
	}

	/// <summary>
	/// The SMS activity.
	/// </summary>
	[EntityLogicalName("brinozo")]
	public class brinozo : ExtendedEntity
	{
		public const string EntityLogicalName = "brinozo";

		public brinozo() : base(EntityLogicalName)
		{
		}

		[AttributeLogicalName("activityid")]
		public override Guid Id
		{
			get { return base.Id; }
			// Setting Id writes activityid and the base Id together through ActivityId.
			set { ActivityId = value; }
		}

		[AttributeLogicalName("activityid")]
		public Guid? ActivityId
		{
			get { return GetAttributeValue<Guid?>("activityid"); }
			set { SetId("activityid", value); }
		}

		[AttributeLogicalName("subject")]
		public string Subject
		{
			get { return GetAttributeValue<string>("subject"); }
			set { this["subject"] = value; }
		}

		[AttributeLogicalName("do_message")]
		public string do_Message
		{
			get { return GetAttributeValue<string>("do_message"); }
			set { this["do_message"] = value; }
		}

		[AttributeLogicalName("do_mobilephone")]
		public string do_MobilePhone
		{
			get { return GetAttributeValue<string>("do_mobilephone"); }
			set { this["do_mobilephone"] = value; }
		}

		[AttributeLogicalName("statuscode")]
		public brinozo_StatusCode? StatusCode
		{
			get { return GetOptionSetValue<brinozo_StatusCode>("statuscode"); }
			// Assigning null stores null in statuscode instead of an OptionSetValue.
			set { SetOptionSetValue("statuscode", value); }
		}

		[AttributeLogicalName("do_recipienttype")]
		public brinozo_do_RecipientType? do_RecipientType
		{
			get { return GetOptionSetValue<brinozo_do_RecipientType>("do_recipienttype"); }
			set { SetOptionSetValue("do_recipienttype", value); }
		}

		[AttributeLogicalName("do_bulksmsid")]
		public EntityReference do_BulkSMSid
		{
			get { return GetAttributeValue<EntityReference>("do_bulksmsid"); }
			// This lookup has the name do_bulksmsid, the same name that do_bulksms uses for its
			// own primary id.
			set { this["do_bulksmsid"] = value; }
		}

		[AttributeLogicalName("regardingobjectid")]
		public EntityReference RegardingObjectId
		{
			get { return GetAttributeValue<EntityReference>("regardingobjectid"); }
			set { this["regardingobjectid"] = value; }
		}

		/// <summary>
		/// The class doesn't tie do_accountid, do_contactid and do_leadid to do_RecipientType;
		/// keeping them in agreement is up to the code that sets them.
		/// </summary>
		[AttributeLogicalName("do_accountid")]
		public EntityReference do_accountid
		{
			get { return GetAttributeValue<EntityReference>("do_accountid"); }
			set { this["do_accountid"] = value; }
		}

		[AttributeLogicalName("do_contactid")]
		public EntityReference do_contactid
		{
			get { return GetAttributeValue<EntityReference>("do_contactid"); }
			set { this["do_contactid"] = value; }
		}

		[AttributeLogicalName("do_leadid")]
		public EntityReference do_leadid
		{
			get { return GetAttributeValue<EntityReference>("do_leadid"); }
			set { this["do_leadid"] = value; }
		}
	}
}
