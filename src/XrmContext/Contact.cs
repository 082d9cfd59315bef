/*
 * Option-set enumerations for contact records, laid out like the account ones: DataContract enums
 * with EnumMember members and explicit values.
 */
namespace XrmContext
{
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum ContactState
	{
		[System.Runtime.Serialization.EnumMember()]
		Active = 0,
		[System.Runtime.Serialization.EnumMember()]
		Inactive = 1,
	}
	
	/// <summary>
	/// Role codes run from 1 to 3, while ContactState above keeps the 0 and 1 numbering of
	/// AccountState.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Contact_AccountRoleCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DecisionMaker = 1,
		[System.Runtime.Serialization.EnumMember()]
		Employee = 2,
		[System.Runtime.Serialization.EnumMember()]
		Influencer = 3,
	}
	
	/// <summary>
	/// Same names and numbers, 1 to 4, as Account_Address1_AddressTypeCode.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Contact_Address1_AddressTypeCode
	{
		[System.Runtime.Serialization.EnumMember()]
		BillTo = 1,
		[System.Runtime.Serialization.EnumMember()]
		ShipTo = 2,
		[System.Runtime.Serialization.EnumMember()]
		Primary = 3,
		[System.Runtime.Serialization.EnumMember()]
		Other = 4,
	}
}
