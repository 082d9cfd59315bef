/*
 * Option sets for activity party records: an instance type enum that starts at 0 and a
 * participation type enum numbered 1 to 11, both serialized by member name.
 */
namespace XrmContext
{
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum ActivityParty_InstanceTypeCode
	{
		[System.Runtime.Serialization.EnumMember()]
		NotRecurring = 0,
		[System.Runtime.Serialization.EnumMember()]
		RecurringMaster = 1,
		[System.Runtime.Serialization.EnumMember()]
		RecurringInstance = 2,
		[System.Runtime.Serialization.EnumMember()]
		RecurringException = 3,
		[System.Runtime.Serialization.EnumMember()]
		RecurringFutureException = 4,
	}
	
	/// <summary>
	/// Despite the Mask in the name, the members are consecutive integers and the enum has no Flags
	/// attribute, so Sender | ToRecipient is 1 | 2 = 3, the value of CCRecipient. Treat each value
	/// as a single choice. Regarding is 8 here but 3 in RecipientType.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum ActivityParty_ParticipationTypeMask
	{
		[System.Runtime.Serialization.EnumMember()]
		Sender = 1,
		[System.Runtime.Serialization.EnumMember()]
		ToRecipient = 2,
		[System.Runtime.Serialization.EnumMember()]
		CCRecipient = 3,
		[System.Runtime.Serialization.EnumMember()]
		BCCRecipient = 4,
		[System.Runtime.Serialization.EnumMember()]
		Requiredattendee = 5,
		[System.Runtime.Serialization.EnumMember()]
		Optionalattendee = 6,
		[System.Runtime.Serialization.EnumMember()]
		Organizer = 7,
		[System.Runtime.Serialization.EnumMember()]
		Regarding = 8,
		[System.Runtime.Serialization.EnumMember()]
		Owner = 9,
		[System.Runtime.Serialization.EnumMember()]
		Resource = 10,
		[System.Runtime.Serialization.EnumMember()]
		Customer = 11,
	}
}
