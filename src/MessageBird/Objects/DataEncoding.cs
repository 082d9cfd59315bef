using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    /// <summary>
    /// Data encoding specifies the way special characters within the message are encoded.
    /// </summary>
    internal enum DataEncoding
    {
        /// <summary>
        /// Special characters will not be encoded.
        /// </summary>
        [EnumMember(Value = "plain")]
        Plain,
        /// <summary>
        /// All special characters are encoded in a 16-bit Unicode character encoding. The maximum length of the message depends on the amount of special characters being used.
        /// </summary>
        [EnumMember(Value = "unicode")]
        Unicode,
        /// <summary>
        /// The encoding will be set automatically depending on the size of the message.
        /// </summary>
        [EnumMember(Value = "auto")]
        Auto,
    }
}
