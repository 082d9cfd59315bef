/*
 * Asks the service for an organization's status by org identity and product key; ListAllPlans is
 * nullable, so it may be left unset.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name = "StatusRequest")]
    public class StatusRequest
    {
        [DataMember(Name = "OrgPackageInfo")]
        public OrgPackageInfo OrgPackageInfo { get; set; }

        [DataMember(Name = "ProductKey")]
        public string ProductKey { get; set; }

        [DataMember(Name = "ListAllPlans")]
        public bool? ListAllPlans { get; set; }
    }
}
