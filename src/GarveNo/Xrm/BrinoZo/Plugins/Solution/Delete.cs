/*
 * Unsubscribe plugin whose only code is a constructor that passes this solution's info instance
 * and the secondary-client flag from EndpointConfig to UnsubscribePlugin.
 */
using GarveNo.Xrm.Configuration.Extension.Models;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;

namespace GarveNo.Xrm.BrinoZo.Plugins.Solution
{
    public class Delete : UnsubscribePlugin
    {
        public Delete()
            : base(SolutionInfoProvider.GetInstance(), EndpointConfig.UseSecondaryClient)
        {
        }
    }
}
