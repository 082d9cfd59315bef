/*
 * Base class and bulk helper for the early-bound entities. ExtendedEntity turns option set
 * attributes into enums and back, and keeps the primary id attribute and Id together.
 * PerformAsBulk splits any number of requests into ExecuteMultiple calls. The assembly attribute
 * marks this assembly as holding early-bound types.
 */
[assembly: Microsoft.Xrm.Sdk.Client.ProxyTypesAssembly()]

namespace XrmContext
{
	using System;
	using Microsoft.Xrm.Sdk;

	/// <summary>
	/// Base of the early-bound entities: option sets are read and written as their enums, and
	/// setting the primary id attribute sets Id too.
	/// </summary>
	public abstract class ExtendedEntity : Entity
	{
		protected ExtendedEntity(string logicalName) : base(logicalName)
		{
		}

		protected ExtendedEntity(string logicalName, Guid id) : base(logicalName, id)
		{
		}

		protected T? GetOptionSetValue<T>(string attributeName) where T : struct, Enum
		{
			var value = GetAttributeValue<OptionSetValue>(attributeName);
			// Enum.ToObject accepts numbers that no member names, so an unknown option value such
			// as 5 comes back as (T)5 rather than failing.
			return value == null ? (T?)null : (T)Enum.ToObject(typeof(T), value.Value);
		}

		protected void SetOptionSetValue<T>(string attributeName, T? value) where T : struct, Enum
		{
			this[attributeName] = value == null ? null : new OptionSetValue(Convert.ToInt32(value.Value));
		}

		protected void SetId(string primaryIdAttribute, Guid? id)
		{
			this[primaryIdAttribute] = id;
			// With a null id, the attribute holds null while Id falls back to Guid.Empty.
			base.Id = id ?? Guid.Empty;
		}
	}
}

namespace DG.XrmContext
{
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.Xrm.Sdk;
	using Microsoft.Xrm.Sdk.Messages;

	internal static class XrmExtensions
	{
		/// <summary>
		/// Sends the requests through ExecuteMultiple, chunkSize at a time.
		/// </summary>
		public static void PerformAsBulk<T>(this IOrganizationService service, IEnumerable<T> requests, bool continueOnError = true, int chunkSize = 1000) where T : OrganizationRequest
		{
			// Requests are numbered and grouped by index divided by chunkSize, so 2500 requests at
			// the default size go out as 1000, 1000 and 500. An empty sequence sends nothing, and
			// with any request present a chunkSize of 0 throws DivideByZeroException.
			foreach (var chunk in requests.Select((request, index) => new { request, index }).GroupBy(r => r.index / chunkSize, r => (OrganizationRequest)r.request))
			{
				var bulk = new ExecuteMultipleRequest
				{
					Settings = new ExecuteMultipleSettings { ContinueOnError = continueOnError, ReturnResponses = false },
					Requests = new OrganizationRequestCollection()
				};
				bulk.Requests.AddRange(chunk);
				// Each chunk is one Execute call; no responses are asked for, and the result is
				// not read.
				service.Execute(bulk);
			}
		}
	}
}
