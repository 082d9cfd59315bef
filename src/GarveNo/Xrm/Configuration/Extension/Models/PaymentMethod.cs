/*
 * Card and billing-address data, sent inside RegFormValues and returned inside StatusResult as
 * part of a data contract.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name = "PaymentMethod")]
    public class PaymentMethod
    {
        [DataMember(Name = "CCName")]
        public string CCName { get; set; }

        /// <summary>
        /// Card number and CVV are strings, so leading zeros survive; this type enforces no format
        /// or length.
        /// </summary>
        [DataMember(Name = "CCNumber")]
        public string CCNumber { get; set; }

        [DataMember(Name = "CCType")]
        public string CCType { get; set; }

        [DataMember(Name = "CVVNumber")]
        public string CVVNumber { get; set; }

        /// <summary>
        /// Expiry year and month are nullable, so a missing value deserializes to null instead of
        /// 0; no range check is made here.
        /// </summary>
        [DataMember(Name = "CCExpirationYear")]
        public int? CCExpirationYear { get; set; }

        [DataMember(Name = "CCExpirationMonth")]
        public int? CCExpirationMonth { get; set; }

        [DataMember(Name = "AddressLine1")]
        public string AddressLine1 { get; set; }

        [DataMember(Name = "AddressLine2")]
        public string AddressLine2 { get; set; }

        [DataMember(Name = "City")]
        public string City { get; set; }

        [DataMember(Name = "StateOrProvince")]
        public string StateOrProvince { get; set; }

        [DataMember(Name = "Country")]
        public string Country { get; set; }

        [DataMember(Name = "PostalCode")]
        public string PostalCode { get; set; }
    }
}
