using Newtonsoft.Json;
using System.Runtime.Serialization.Json;

namespace GarveNo.Xrm.BrinoZo.Plugins.Configuration
{
    /// <summary>
    /// Plugin development guide: https://docs.microsoft.com/powerapps/developer/common-data-service/plug-ins
    /// Best practices and guidance: https://docs.microsoft.com/powerapps/developer/common-data-service/best-practices/business-logic/
    /// </summary>
    public class Create : UniqueNamePlugin
    {
        public Create()
            : base(SolutionInfoProvider.GetInstance())
        {

        }
    }
}
