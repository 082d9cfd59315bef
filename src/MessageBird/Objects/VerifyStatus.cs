using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    /// <summary>
    /// Status of the verification object.
    /// </summary>
    internal enum VerifyStatus
    {
        /// <summary>
        /// A token has been sent.
        /// </summary>
        [EnumMember(Value = "sent")]
        Sent,
        /// <summary>
        /// The verification has been completed successfully and the token was valid.
        /// </summary>
        [EnumMember(Value = "verified")]
        Verified,
        /// <summary>
        /// Telephone call is in progress
        /// </summary>
        [EnumMember(Value = "active")]
        Active,
        /// <summary>
        /// The token has expired without having been verified.
        /// </summary>
        [EnumMember(Value = "expired")]
        Expired,
        /// <summary>
        /// A failure occured during verification. (e.g. carrier blocking SMS)
        /// </summary>
        [EnumMember(Value = "failed")]
        Failed,
    }
}
