/*
 * Result envelope with a success flag, a message, bit flags and an untyped Data payload; the
 * KnownType attributes let StatusResult or PaymentPageResult be serialized and read back through
 * Data.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    /// <summary>
    /// Serializable class that we use to pass values back and to the callee
    /// </summary>
    [DataContract(Name = "PluginResultWrapper")]
    [KnownType(typeof(StatusResult))]
    [KnownType(typeof(PaymentPageResult))]
    public class PluginResultWrapper
    {
        /// <summary>
        /// As powers of two, these values can be OR-ed in Flags: a local and a remote error
        /// together give 1 | 2 = 3, and FlagEmpty (0) means no bits are set.
        /// </summary>
        public static readonly uint FlagEmpty = 0;
        public static readonly uint FlagLocalError = 1;
        public static readonly uint FlagRemoteError = 2;

        [DataMember(Name = "Success")]
        public bool Success { get; set; }

        [DataMember(Name = "Message")]
        public string Message { get; set; }

        [DataMember(Name = "Flags")]
        public uint Flags { get; set; }

        [DataMember(Name="Type")]
        public string Type { get; set; }

        [DataMember(Name = "Data")]
        public object Data { get; set; }
    }
}
