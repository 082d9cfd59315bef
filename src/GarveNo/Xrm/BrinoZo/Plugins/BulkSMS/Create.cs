/*
 * Fills an empty or whitespace-only do_name on the incoming Target with its do_subject, a space,
 * and the current local time.
 */
using GarveNo.Xrm.BrinoZo.Plugins;
using Microsoft.Xrm.Sdk;
using System;

namespace GarveNo.Xrm.BrinoZo.Plugins.BulkSMS
{
    public class Create : IPlugin
    {
		public void Execute(IServiceProvider serviceProvider)
		{
			Entity entity = (Entity)((IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext))).InputParameters["Target"];


            if (string.IsNullOrWhiteSpace(entity.GetAttributeValue<string>("do_name")))
            {
                // With no subject the name starts with a space, such as " 05-Mar-2024 02:15 PM".
                entity["do_name"] = entity.GetAttributeValue<string>("do_subject") + " " + DateTime.Now.ToString("dd-MMM-yyyy hh:mm tt");
            }
		}

    }
}
