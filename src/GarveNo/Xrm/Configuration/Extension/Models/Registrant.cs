/*
 * Contact and address details of the person registering, all free-form strings with no validation;
 * used inside RegFormValues and StatusResult.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name = "Registrant")]
    public class Registrant
    {
        [DataMember(Name = "FirstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "LastName")]
        public string LastName { get; set; }

        [DataMember(Name = "CompanyName")]
        public string CompanyName { get; set; }

        [DataMember(Name = "EmailAddress")]
        public string EmailAddress { get; set; }

        [DataMember(Name = "MainPhone")]
        public string MainPhone { get; set; }

        /// <summary>
        /// A single address string here, unlike PaymentMethod, which splits the address into
        /// AddressLine1 and AddressLine2.
        /// </summary>
        [DataMember(Name = "Address")]
        public string Address { get; set; }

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
