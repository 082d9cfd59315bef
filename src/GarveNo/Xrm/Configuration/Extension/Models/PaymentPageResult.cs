/*
 * Payment page Url and Id, listed as a known type so the result wrappers can carry it in their
 * object-typed Data member.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name = "PaymentPageResult")]
    public class PaymentPageResult
    {
        [DataMember(Name = "Url")]
        public string Url { get; set; }

        [DataMember(Name = "Id")]
        public string Id { get; set; }
    }
}
