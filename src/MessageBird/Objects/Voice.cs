using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    /// <summary>
    /// The voice used to read out a voice message.
    /// </summary>
    internal enum Voice
    {
        /// <summary>
        /// Male is 0, so it is the default value.
        /// </summary>
        [EnumMember(Value = "male")]
        Male,
        [EnumMember(Value = "female")]
        Female,
    }
}
