using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    /// <summary>
    /// Generic, serializable wrapper for an API call results that should not force inheritance for the data items
    /// </summary>
    [DataContract(Name = "ApiResultWrapper")]
    [KnownType(typeof(StatusResult))]
    [KnownType(typeof(PaymentPageResult))]
    public class ApiResultWrapper
    {
        /// <summary>
        /// False signals a failed call; Message then carries the reason.
        /// </summary>
        [DataMember(Name = "Success")]
        public bool Success { get; set; }

        [DataMember(Name = "Message")]
        public string Message { get; set; }

        [DataMember(Name = "Type")]
        public string Type { get; set; }

        /// <summary>
        /// Data can only be deserialized as one of the KnownType classes listed above.
        /// </summary>
        [DataMember(Name = "Data")]
        public object Data { get; set; }
    }
}
