/*
 * Option-set enumerations for account records. Each enum is marked DataContract, and each member
 * is marked EnumMember and has an explicit integer value. EnumMember without a Value makes
 * DataContractSerializer write the member name, so renaming a member changes the serialized text
 * but keeps the integer. Because every value is written out, reordering lines never renumbers
 * anything. AccountState and the appointment day codes start at 0, and the other enums start at 1.
 */
namespace XrmContext
{
	/// <summary>
	/// AccountState uses 0 and 1, the same numbers as RecordState in Enums.cs, so a cast through
	/// int keeps Active and Inactive aligned.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum AccountState
	{
		[System.Runtime.Serialization.EnumMember()]
		Active = 0,
		[System.Runtime.Serialization.EnumMember()]
		Inactive = 1,
	}
	
	/// <summary>
	/// Values are 1 and 2 and 0 has no name, so default(Account_AccountCategoryCode) prints as 0
	/// rather than as a member name.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_AccountCategoryCode
	{
		[System.Runtime.Serialization.EnumMember()]
		PreferredCustomer = 1,
		[System.Runtime.Serialization.EnumMember()]
		Standard = 2,
	}
	
	/// <summary>
	/// A single DefaultValue member: any other integer cast to this type still compiles and runs,
	/// but it has no name, so ToString returns its digits.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_AccountClassificationCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_AccountRatingCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
	
	/// <summary>
	/// Uses the same names and numbers, 1 to 4, as Contact_Address1_AddressTypeCode, so a cast
	/// through int maps BillTo to BillTo.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_Address1_AddressTypeCode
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
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_Address1_FreightTermsCode
	{
		[System.Runtime.Serialization.EnumMember()]
		FOB = 1,
		[System.Runtime.Serialization.EnumMember()]
		NoCharge = 2,
	}
	
	/// <summary>
	/// Seven consecutive values from 1 to 7. Account_Address2_ShippingMethodCode and
	/// Account_ShippingMethodCode name only 1, so casting UPS (4) to either of them gives an
	/// unnamed 4.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_Address1_ShippingMethodCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Airborne = 1,
		[System.Runtime.Serialization.EnumMember()]
		DHL = 2,
		[System.Runtime.Serialization.EnumMember()]
		FedEx = 3,
		[System.Runtime.Serialization.EnumMember()]
		UPS = 4,
		[System.Runtime.Serialization.EnumMember()]
		PostalMail = 5,
		[System.Runtime.Serialization.EnumMember()]
		FullLoad = 6,
		[System.Runtime.Serialization.EnumMember()]
		WillCall = 7,
	}
	
	/// <summary>
	/// The Address2 enums name only 1, so the same number means different things: 1 is BillTo for
	/// Address1 but DefaultValue here.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_Address2_AddressTypeCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_Address2_FreightTermsCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_Address2_ShippingMethodCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_BusinessTypeCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_CustomerSizeCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
	
	/// <summary>
	/// Twelve values with no gaps, with Other last at 12, so a value v is named when 1 &lt;= v
	/// &lt;= 12.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_CustomerTypeCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Competitor = 1,
		[System.Runtime.Serialization.EnumMember()]
		Consultant = 2,
		[System.Runtime.Serialization.EnumMember()]
		Customer = 3,
		[System.Runtime.Serialization.EnumMember()]
		Investor = 4,
		[System.Runtime.Serialization.EnumMember()]
		Partner = 5,
		[System.Runtime.Serialization.EnumMember()]
		Influencer = 6,
		[System.Runtime.Serialization.EnumMember()]
		Press = 7,
		[System.Runtime.Serialization.EnumMember()]
		Prospect = 8,
		[System.Runtime.Serialization.EnumMember()]
		Reseller = 9,
		[System.Runtime.Serialization.EnumMember()]
		Supplier = 10,
		[System.Runtime.Serialization.EnumMember()]
		Vendor = 11,
		[System.Runtime.Serialization.EnumMember()]
		Other = 12,
	}
	
	/// <summary>
	/// 33 members numbered 1 to 33 with no gaps and sorted by name, so a value v is named when 1
	/// &lt;= v &lt;= 33.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_IndustryCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Accounting = 1,
		[System.Runtime.Serialization.EnumMember()]
		AgricultureandNonpetrolNaturalResourceExtraction = 2,
		[System.Runtime.Serialization.EnumMember()]
		BroadcastingPrintingandPublishing = 3,
		[System.Runtime.Serialization.EnumMember()]
		Brokers = 4,
		[System.Runtime.Serialization.EnumMember()]
		BuildingSupplyRetail = 5,
		[System.Runtime.Serialization.EnumMember()]
		BusinessServices = 6,
		[System.Runtime.Serialization.EnumMember()]
		Consulting = 7,
		[System.Runtime.Serialization.EnumMember()]
		ConsumerServices = 8,
		[System.Runtime.Serialization.EnumMember()]
		DesignDirectionandCreativeManagement = 9,
		[System.Runtime.Serialization.EnumMember()]
		DistributorsDispatchersandProcessors = 10,
		[System.Runtime.Serialization.EnumMember()]
		DoctorsOfficesandClinics = 11,
		[System.Runtime.Serialization.EnumMember()]
		DurableManufacturing = 12,
		[System.Runtime.Serialization.EnumMember()]
		EatingandDrinkingPlaces = 13,
		[System.Runtime.Serialization.EnumMember()]
		EntertainmentRetail = 14,
		[System.Runtime.Serialization.EnumMember()]
		EquipmentRentalandLeasing = 15,
		[System.Runtime.Serialization.EnumMember()]
		Financial = 16,
		[System.Runtime.Serialization.EnumMember()]
		FoodandTobaccoProcessing = 17,
		[System.Runtime.Serialization.EnumMember()]
		InboundCapitalIntensiveProcessing = 18,
		[System.Runtime.Serialization.EnumMember()]
		InboundRepairandServices = 19,
		[System.Runtime.Serialization.EnumMember()]
		Insurance = 20,
		[System.Runtime.Serialization.EnumMember()]
		LegalServices = 21,
		[System.Runtime.Serialization.EnumMember()]
		NonDurableMerchandiseRetail = 22,
		[System.Runtime.Serialization.EnumMember()]
		OutboundConsumerService = 23,
		[System.Runtime.Serialization.EnumMember()]
		PetrochemicalExtractionandDistribution = 24,
		[System.Runtime.Serialization.EnumMember()]
		ServiceRetail = 25,
		[System.Runtime.Serialization.EnumMember()]
		SIGAffiliations = 26,
		[System.Runtime.Serialization.EnumMember()]
		SocialServices = 27,
		[System.Runtime.Serialization.EnumMember()]
		SpecialOutboundTradeContractors = 28,
		[System.Runtime.Serialization.EnumMember()]
		SpecialtyRealty = 29,
		[System.Runtime.Serialization.EnumMember()]
		Transportation = 30,
		[System.Runtime.Serialization.EnumMember()]
		UtilityCreationandDistribution = 31,
		[System.Runtime.Serialization.EnumMember()]
		VehicleRetail = 32,
		[System.Runtime.Serialization.EnumMember()]
		Wholesale = 33,
	}
	
	/// <summary>
	/// Four values from 1 to 4, with Other last.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_OwnershipCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Public = 1,
		[System.Runtime.Serialization.EnumMember()]
		Private = 2,
		[System.Runtime.Serialization.EnumMember()]
		Subsidiary = 3,
		[System.Runtime.Serialization.EnumMember()]
		Other = 4,
	}
	
	/// <summary>
	/// _210Net30 = 2 sits between Net30 = 1 and Net45 = 3. Its leading underscore is part of the
	/// member name, so it also appears in the serialized text.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_PaymentTermsCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Net30 = 1,
		[System.Runtime.Serialization.EnumMember()]
		_210Net30 = 2,
		[System.Runtime.Serialization.EnumMember()]
		Net45 = 3,
		[System.Runtime.Serialization.EnumMember()]
		Net60 = 4,
	}
	
	/// <summary>
	/// Sunday = 0 through Saturday = 6 matches System.DayOfWeek, so (DayOfWeek)(int)Wednesday gives
	/// DayOfWeek.Wednesday, both 3. Here 0 is named, so the default value is Sunday.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_PreferredAppointmentDayCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Sunday = 0,
		[System.Runtime.Serialization.EnumMember()]
		Monday = 1,
		[System.Runtime.Serialization.EnumMember()]
		Tuesday = 2,
		[System.Runtime.Serialization.EnumMember()]
		Wednesday = 3,
		[System.Runtime.Serialization.EnumMember()]
		Thursday = 4,
		[System.Runtime.Serialization.EnumMember()]
		Friday = 5,
		[System.Runtime.Serialization.EnumMember()]
		Saturday = 6,
	}
	
	/// <summary>
	/// Three values from 1 to 3, and 0 has no name.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_PreferredAppointmentTimeCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Morning = 1,
		[System.Runtime.Serialization.EnumMember()]
		Afternoon = 2,
		[System.Runtime.Serialization.EnumMember()]
		Evening = 3,
	}
	
	/// <summary>
	/// Five values from 1 to 5, with Any first at 1.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_PreferredContactMethodCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Any = 1,
		[System.Runtime.Serialization.EnumMember()]
		Email = 2,
		[System.Runtime.Serialization.EnumMember()]
		Phone = 3,
		[System.Runtime.Serialization.EnumMember()]
		Fax = 4,
		[System.Runtime.Serialization.EnumMember()]
		Mail = 5,
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_ShippingMethodCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
	
	/// <summary>
	/// Active is 1 here but 0 in AccountState, so compare each value only with its own type:
	/// converting AccountState.Inactive (1) through int to this type gives Active.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_StatusCode
	{
		[System.Runtime.Serialization.EnumMember()]
		Active = 1,
		[System.Runtime.Serialization.EnumMember()]
		Inactive = 2,
	}
	
	/// <summary>
	/// A single DefaultValue = 1, like the other one-member enums in this namespace.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum Account_TerritoryCode
	{
		[System.Runtime.Serialization.EnumMember()]
		DefaultValue = 1,
	}
}
