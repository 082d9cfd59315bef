/*
 * Early-bound class for the bulk SMS entity, with its state and status option sets. Besides
 * subject, message, marketing list and error description, it keeps a page number and a paging
 * cookie. State and status go through ExtendedEntity as enums, and OwningUser can only be read.
 */
namespace XrmContext
{
	using System;
	using Microsoft.Xrm.Sdk;
	using Microsoft.Xrm.Sdk.Client;

	[System.Runtime.Serialization.DataContractAttribute()]
	public enum do_bulksmsState
	{
		[System.Runtime.Serialization.EnumMember()]
		Active = 0,
		[System.Runtime.Serialization.EnumMember()]
		Inactive = 1,
	}

	[System.Runtime.Serialization.DataContractAttribute()]
	public enum do_bulksms_statuscode
	{
		[System.Runtime.Serialization.EnumMember()]
		Draft = 1,
		[System.Runtime.Serialization.EnumMember()]
		Sent = 2,
		/// <summary>
		/// Failed here is 936510001, the same number as PendingSend in brinozo_StatusCode, so
		/// values of the two status enums must not be mixed.
		/// </summary>
		[System.Runtime.Serialization.EnumMember()]
		Sending = 936510000,
		[System.Runtime.Serialization.EnumMember()]
		Failed = 936510001,
	}

	[EntityLogicalName("do_bulksms")]
	public class do_bulksms : ExtendedEntity
	{
		public const string EntityLogicalName = "do_bulksms";

		public do_bulksms() : base(EntityLogicalName)
		{
		}

		/// <summary>
		/// Sets only the base Id, not do_bulksmsid, so do_bulksmsId reads null on a record built
		/// this way.
		/// </summary>
		public do_bulksms(Guid id) : base(EntityLogicalName, id)
		{
		}

		[AttributeLogicalName("do_bulksmsid")]
		public override Guid Id
		{
			get { return base.Id; }
			set { do_bulksmsId = value; }
		}

		[AttributeLogicalName("do_bulksmsid")]
		public Guid? do_bulksmsId
		{
			get { return GetAttributeValue<Guid?>("do_bulksmsid"); }
			set { SetId("do_bulksmsid", value); }
		}

		[AttributeLogicalName("statecode")]
		public do_bulksmsState? statecode
		{
			get { return GetOptionSetValue<do_bulksmsState>("statecode"); }
			// statecode and statuscode are separate attributes; setting one leaves the other as it
			// was.
			set { SetOptionSetValue("statecode", value); }
		}

		[AttributeLogicalName("statuscode")]
		public do_bulksms_statuscode? statuscode
		{
			get { return GetOptionSetValue<do_bulksms_statuscode>("statuscode"); }
			set { SetOptionSetValue("statuscode", value); }
		}

		[AttributeLogicalName("owninguser")]
		public EntityReference OwningUser
		{
			// There is no setter, so the owner comes only from data read from the organization.
			get { return GetAttributeValue<EntityReference>("owninguser"); }
		}

		[AttributeLogicalName("do_page")]
		public int? do_Page
		{
			get { return GetAttributeValue<int?>("do_page"); }
			// A null stores null, which clears the page number.
			set { this["do_page"] = value; }
		}

		[AttributeLogicalName("do_pagingcookie")]
		public string do_PagingCookie
		{
			get { return GetAttributeValue<string>("do_pagingcookie"); }
			set { this["do_pagingcookie"] = value; }
		}

		[AttributeLogicalName("do_marketinglistid")]
		public EntityReference do_MarketingListid
		{
			get { return GetAttributeValue<EntityReference>("do_marketinglistid"); }
			set { this["do_marketinglistid"] = value; }
		}

		[AttributeLogicalName("do_subject")]
		public string do_Subject
		{
			get { return GetAttributeValue<string>("do_subject"); }
			set { this["do_subject"] = value; }
		}

		[AttributeLogicalName("do_message")]
		public string do_Message
		{
			get { return GetAttributeValue<string>("do_message"); }
			set { this["do_message"] = value; }
		}

		[AttributeLogicalName("do_errordescription")]
		public string do_ErrorDescription
		{
			get { return GetAttributeValue<string>("do_errordescription"); }
			set { this["do_errordescription"] = value; }
		}
	}
}
