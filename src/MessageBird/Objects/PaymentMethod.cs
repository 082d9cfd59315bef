using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    /// <summary>
    /// Payment method specifies your account type.
    /// </summary>
    internal enum PaymentMethod
    {
        /// <summary>
        /// A prepaid account is billed in advance by means of a credit balance. 
        /// The credit balance needs to be replenished when it runs out.
        /// </summary>
        [EnumMember(Value = "prepaid")]
        Prepaid,
        /// <summary>
        /// With a postpaid account incurred charges will be invoiced at the end of the month. 
        /// This option will only be possible if your account has been approved for postpaid credit.
        /// </summary>
        [EnumMember(Value = "postpaid")]
        Postpaid,
    }
}
