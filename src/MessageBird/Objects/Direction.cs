using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    /// <summary>
    /// The EnumMember values "mt" and "mo" are the text forms, used instead of the member names
    /// when the enum is written as a string.
    /// </summary>
    internal enum Direction 
    {
        /// <summary>
        /// A Mobile Terminated message is a message sent by an operator to a mobile phone.
        /// </summary>
        [EnumMember(Value = "mt")]
        MobileTerminated,
        /// <summary>
        /// A Mobile Originated message is a message that is sent to an operator from a mobile phone.
        /// </summary>
        [EnumMember(Value = "mo")]
        MobileOriginated,
    }
}
