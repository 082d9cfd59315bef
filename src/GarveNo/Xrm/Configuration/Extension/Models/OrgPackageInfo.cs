/*
 * Identifies an organization and product for the registration service; UnsubscribePlugin fills it
 * from the plugin context, and StatusRequest, UnsubscribeRequest and RegFormValues nest it.
 */
using System;
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name = "OrgPackageInfo")]
    public class OrgPackageInfo
    {
        [DataMember(Name = "OrgId")]
        public Guid OrgId { get; set; }

        [DataMember(Name = "OrgUniqueName")]
        public string OrgUniqueName { get; set; }

        [DataMember(Name = "ServerUrl")]
        public string ServerUrl { get; set; }

        [DataMember(Name = "ProductCode")]
        public ushort ProductCode { get; set; }
    }
}
