/*
 * One purchasable plan with a code, name, validity period, list price and Selected flag;
 * StatusResult returns an array of these.
 */
using System.Runtime.Serialization;

namespace GarveNo.Xrm.Configuration.Extension.Models
{
    [DataContract(Name = "SolutionPlan")]
    public class SolutionPlan
    {
        [DataMember(Name = "Code")]
        public int Code { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "ValidityPeriod")]
        public int ValidityPeriod { get; set; }

        /// <summary>
        /// The decimal type keeps prices exact, avoiding binary floating-point rounding.
        /// </summary>
        [DataMember(Name = "ListPrice")]
        public decimal ListPrice { get; set; }

        [DataMember(Name = "Selected")]
        public bool Selected { get; set; }
    }
}
