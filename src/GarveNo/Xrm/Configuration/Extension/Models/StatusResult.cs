/*
 * Status reply from the registration service. It holds a code and text, a retry hint, the stored
 * registrant, payment and CRM credentials, the key state, the available plans and EULA details.
 * The nested KeyStatus is serialized under the contract name StatusResult.KeyStatus.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    #region Service data contracts

    [DataContract(Name = "StatusResult")]
    public class StatusResult
    {
        [DataMember(Name = "StatusCode")]
        public int StatusCode { get; set; }

        [DataMember(Name = "StatusText")]
        public string StatusText { get; set; }

        [DataMember(Name = "Message")]
        public string Message { get; set; }

        [DataMember(Name = "CanTry")]
        public bool CanTry { get; set; }

        [DataMember(Name = "Registrant")]
        public Registrant Registrant { get; set; }

        [DataMember(Name = "PaymentMethod")]
        public PaymentMethod PaymentMethod { get; set; }

        [DataMember(Name = "CRMLoginCredentials")]
        public CRMLoginCredentials CRMLoginCredentials { get; set; }

        [DataMember(Name = "Key")]
        public KeyStatus Key { get; set; }

        /// <summary>
        /// When this member is absent from the reply, it deserializes to null rather than an empty
        /// array.
        /// </summary>
        [DataMember(Name = "Plans")]
        public SolutionPlan[] Plans { get; set; }

        [DataMember(Name = "EulaUrl")]
        public string EulaUrl { get; set; }

        [DataMember(Name = "EulaAccepted")]
        public bool EulaAccepted { get; set; }

        [DataContract(Name = "StatusResult.KeyStatus")]
        public class KeyStatus
        {
            [DataMember(Name = "Key")]
            public string Key { get; set; }

            [DataMember(Name = "ProductCode")]
            public int ProductCode { get; set; }

            /// <summary>
            /// Held as a long, not a DateTime; this type does no conversion, and Expired is sent
            /// alongside it rather than computed from it.
            /// </summary>
            [DataMember(Name = "ExpiryDate")]
            public long ExpiryDate { get; set; }

            [DataMember(Name = "Expired")]
            public bool Expired { get; set; }
        }
    }

    #endregion
}
