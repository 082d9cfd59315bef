/*
 * Carries one settable flag, IsValid, describing a validation outcome.
 */
namespace GarveNo.Xrm.Configuration.Extension.Models
{
    class ProductKeyValidationResult
    {
        public bool IsValid { get; set; }
    }
}
