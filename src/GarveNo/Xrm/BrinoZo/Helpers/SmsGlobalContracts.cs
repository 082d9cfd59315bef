/*
 * Data contracts that map C# properties to lowercase, underscore-separated member names for
 * serialization. They cover an account balance with its currency, a single outgoing message
 * (destination, origin, text), the details of one message as reported back (ids and a status
 * string), and a send response that wraps an array of those details.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.BrinoZo.Helpers
{
    [DataContract]
    public sealed class CreditBalance
    {
        [DataMember(Name = "balance")]
        public double Balance { get; set; }

        [DataMember(Name = "currency")]
        public string Currency { get; set; }
    }

    [DataContract]
    public sealed class SmsDetails
    {
        /// <summary>
        /// Both ids are 64-bit, so values above Int32 range still deserialize.
        /// </summary>
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "outgoing_id")]
        public long OutgoingId { get; set; }

        [DataMember(Name = "origin")]
        public string Origin { get; set; }

        [DataMember(Name = "destination")]
        public string Destination { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        /// <summary>
        /// Status is kept as free text rather than an enum, so any value the service reports can be
        /// stored.
        /// </summary>
        [DataMember(Name = "status")]
        public string Status { get; set; }
    }

    [DataContract]
    public sealed class Sms
    {
        [DataMember(Name = "destination")]
        public string Destination { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "origin")]
        public string Origin { get; set; }
    }

    [DataContract]
    public sealed class SendResponse
    {
        /// <summary>
        /// A single send can report several message entries, one per element.
        /// </summary>
        [DataMember(Name = "messages")]
        public SmsDetails[] Messages { get; set; }
    }
}
