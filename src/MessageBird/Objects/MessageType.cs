using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    /// <summary>
    /// Sending messages can be done with 3 different types of messages.
    /// There is only one type of receiving messages: regular SMS messages.
    /// </summary>
    internal enum MessageType
    {
        /// <summary>
        /// Regular SMS messages can contain up to 160 7-bit characters if data_encoding is set to plain and class is set to normal. If data_encoding is unicode or class is flash, the maximum message length is 70 characters.
        /// If you want to send messages longer than the defined values, the message will be split into separate parts, which each count as one SMS.
        /// https://en.wikipedia.org/wiki/SMS
        /// 
        /// Binary messages are normal SMS messages, but instead of containing plain text, they have a body containing binary data. This can be used to send OTA settings, phonebook entries or other binary data to handsets.
        /// https://developers.messagebird.com/docs/binary-messages
        /// </summary>
        [EnumMember(Value = "sms")]
        Sms,
        /// <summary>
        /// Binary messages are normal SMS messages, but instead of containing plain text, they have a body containing binary data. This can be used to send OTA (Over the air) settings, phonebook entries or other binary data to handsets.
        /// </summary>
        [EnumMember(Value = "binary")]
        Binary,
        /// <summary>
        /// Premium messages do not use phone numbers but shortcodes as transmitter. Shortcodes are easier to remember and used for commercial purposes. 
        /// Premium messages are always charged on the sender's account.
        /// </summary>        
        [EnumMember(Value = "premium")]
        Premium,
        /// <summary>
        /// Flash messages will be shown immediately on screen instead of storing the message on the SIM.
        /// </summary>
        [EnumMember(Value = "flash")]
        Flash,
    }
}
