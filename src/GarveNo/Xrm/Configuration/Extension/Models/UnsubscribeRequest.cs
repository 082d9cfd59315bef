/*
 * Unsubscribe payload; UnsubscribePlugin serializes it to JSON before calling the service.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name="UnsubscribeRequest")]
    public class UnsubscribeRequest
    {
        [DataMember(Name = "OrgPackageInfo")]
        public OrgPackageInfo OrgPackageInfo { get; set; }
    }
}
