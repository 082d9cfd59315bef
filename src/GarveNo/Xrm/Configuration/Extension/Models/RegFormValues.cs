/*
 * Bundles a registration form: registrant, CRM credentials, payment method and org/product
 * identity, plus the subscribe choice, an optional plan code and the referrer.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name = "RegFormValues")]
    public class RegFormValues
    {
        [DataMember(Name = "Registrant")]
        public Registrant Registrant { get; set; }

        [DataMember(Name = "CRMLoginCredentials")]
        public CRMLoginCredentials CRMLoginCredentials { get; set; }

        [DataMember(Name = "PaymentMethod")]
        public PaymentMethod PaymentMethod { get; set; }

        [DataMember(Name = "OrgPackageInfo")]
        public OrgPackageInfo OrgPackageInfo { get; set; }

        [DataMember(Name = "Subscribe")]
        public bool Subscribe { get; set; }

        /// <summary>
        /// Nullable, so an omitted plan stays null rather than being read as plan 0.
        /// </summary>
        [DataMember(Name = "PlanCode")]
        public ushort? PlanCode { get; set; }

        [DataMember(Name = "ReferrerUrl")]
        public string ReferrerUrl { get; set; }
    }
}
