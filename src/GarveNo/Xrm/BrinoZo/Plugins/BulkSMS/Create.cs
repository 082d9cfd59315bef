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


            while (string.IsNullOrWhiteSpace(entity.GetAttributeValue<string>("do_name")))
            {
                DateTime now = DateTime.Now;
                string str1 = now.ToString("dd-MMM-yyyy hh:mm tt");
                string str2 = entity.GetAttributeValue<string>("do_subject") + " " + str1;
                entity["do_name"] = (object)str2;
            }
		}

    }
}
