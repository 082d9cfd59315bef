using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    /// <summary>
    /// Status of the HLR object.
    /// </summary>
    internal enum HlrStatus
    {
        /// <summary>
        /// An HLR lookup has been sent to the recipient.
        /// </summary>
        [EnumMember(Value = "sent")]
        Sent,
        /// <summary>
        /// The MSISDN is not active on any network. The number is either incorrect or non-existent.
        /// </summary>
        [EnumMember(Value = "absent")]
        Absent,
        /// <summary>
        /// The MSISDN is active on a network.
        /// </summary>
        [EnumMember(Value = "active")]
        Active,
        /// <summary>
        /// Unabled to determine the status of the MSISDN.
        /// </summary>
        [EnumMember(Value = "unknown")]
        Unknown,
        /// <summary>
        /// Failed to request the HLR status. 
        /// </summary>
        [EnumMember(Value = "failed")]
        Failed,
    }
}
