/*
 * Carries CRM sign-in details as a data contract whose serialized member names match the property
 * names; it is nested in RegFormValues and StatusResult.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name = "CRMLoginCredentials")]
    public class CRMLoginCredentials
    {
        /// <summary>
        /// Nullable, so an AuthType absent from the incoming JSON stays null rather than becoming
        /// 0.
        /// </summary>
        [DataMember(Name = "AuthType")]
        public int? AuthType { get; set; }

        [DataMember(Name = "Username")]
        public string Username { get; set; }

        [DataMember(Name = "Password")]
        public string Password { get; set; }

        [DataMember(Name = "ClientId")]
        public string ClientId { get; set; }

        [DataMember(Name = "ClientSecret")]
        public string ClientSecret { get; set; }
    }
}
