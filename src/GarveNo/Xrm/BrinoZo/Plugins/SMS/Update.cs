/*
 * Plugin for record updates that works at two stages. Before the save, it rebuilds the "to" party
 * list from whichever recipient lookup the update carries. After the save, an update that sets
 * statuscode to PendingSend sends the stored message to the stored phone number through SmsHelper.
 * It then writes back Completed with either Sent or Failed and the error text. Any other stage
 * does nothing.
 */
using GarveNo.Xrm.BrinoZo.Plugins;
using Microsoft.Xrm.Sdk;
using System;

namespace GarveNo.Xrm.BrinoZo.Plugins.SMS
{
    public class Update : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IOrganizationService organizationService = serviceFactory.CreateOrganizationService(context.UserId);
            Entity target = (Entity)context.InputParameters["Target"];

            // Changes made to Target at pre-operation are saved as part of the same update, so no
            // Update call is needed here.
            if (context.Stage == (int)PluginStage.PreOperation)
            {
                // Order of precedence is contact, then account, then lead, and only lookups
                // present in this update count; the first non-null one becomes the single
                // recipient party.
                EntityReference recipientReference = target.GetAttributeValue<EntityReference>("do_contactid");
                if (recipientReference == null)
                    recipientReference = target.GetAttributeValue<EntityReference>("do_accountid");
                if (recipientReference == null)
                    recipientReference = target.GetAttributeValue<EntityReference>("do_leadid");

                if (recipientReference != null)
                {
                    EntityCollection to = new EntityCollection();
                    Entity item = new Entity("activityparty");
                    item["partyid"] = recipientReference;
                    to.Entities.Add(item);
                    target["to"] = to;
                }
                else
                {
                    target["to"] = new EntityCollection();
                }
                return;
            }

            if (context.Stage != (int)PluginStage.PostOperation)
                return;

            // A statuscode absent from the update maps to -1, so updates that leave status
            // unchanged stop here.
            int statusCode = target.GetAttributeValue<OptionSetValue>("statuscode")?.Value ?? -1;
            if (statusCode < 0)
                return;
            if (statusCode != (int)MessageDeliveryStatus.PendingSend)
                return;

            // This call sits outside the try, so an exception here is not written to the record
            // and goes back to the caller.
            SmsHelper.ValidateLicense(organizationService, context.OrganizationId);

            string error = null;
            try
            {
                SmsHelper.EnsureRecipientAllowsSms(organizationService, target.Id);

                // Target on update holds only the changed columns, so the phone number and message
                // are read from the saved record.
                Entity sms = organizationService.Retrieve("brinozo", target.Id,
                    new Microsoft.Xrm.Sdk.Query.ColumnSet(new string[] { "do_message", "do_mobilephone", "do_recipienttype", "do_contactid", "do_leadid", "do_accountid"     }));

                string mobilephone = sms.GetAttributeValue<string>("do_mobilephone");
                string message = sms.GetAttributeValue<string>("do_message");

                if (string.IsNullOrWhiteSpace(mobilephone))
                    throw new InvalidPluginExecutionException("Mobile phone number is empty");

                if (string.IsNullOrWhiteSpace(message))
                    throw new InvalidPluginExecutionException("Message is empty");

                SmsHelper.SendMessage(organizationService, mobilephone, message, target.Id.ToString());

            }
            catch (Exception ex)
            {
                // Any exception from the try block, including the empty-field checks, is cut to at
                // most 100 characters before being stored in do_response.
                error = ex.Message;

                if (error != null && error.Length > 100)
                    error = error.Substring(0, 100);

            }
            Entity update = new Entity(target.LogicalName);
            update.Id = target.Id;
            if (error != null)
            {
                update["do_response"] = error;
                update["statecode"] = new OptionSetValue((int)TaskState.Completed);
                update["statuscode"] = new OptionSetValue((int)MessageDeliveryStatus.Failed);
                // This update fires the plugin again, but the new status is Failed or Sent rather
                // than PendingSend, so that run ends at the status check.
                organizationService.Update(update);
                return;
            }

            update["statecode"] = new OptionSetValue((int)TaskState.Completed);
            update["statuscode"] = new OptionSetValue((int)MessageDeliveryStatus.Sent);
            organizationService.Update(update);
        }
    }
}
