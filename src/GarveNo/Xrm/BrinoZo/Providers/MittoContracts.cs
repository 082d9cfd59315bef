using System.Runtime.Serialization;

namespace GarveNo.Xrm.BrinoZo.Providers
{
    /// <summary>
    /// A class that represents a SMS send task.
    /// </summary>
    [DataContract]
    public class MittoMessage
    {
        /// <summary>
        /// The names given to DataMember set the lowercase JSON keys that the send endpoint reads.
        /// </summary>
        [DataMember(Name = "key")]
        public string Key;

        [DataMember(Name = "message")]
        public string Message;

        [DataMember(Name = "from")]
        public string From;

        [DataMember(Name = "to")]
        public string To;

        [DataMember(Name = "type")]
        public string Type;
    }

    /// <summary>
    /// A class that represents a balance result from Mitto.
    /// </summary>
    [DataContract]
    public class MittoBalanceResult
    {
        /// <summary>
        /// The member name must match the JSON key exactly; if the key is missing, deserialization
        /// leaves the value at 0.
        /// </summary>
        [DataMember(Name = "RemainingBalance")]
        public double RemainingBalance;
    }
}
