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
            IOrganizationService organizationService = null;
            Entity target = null;
            EntityReference RecipientReference = null;
            string error = null;
            int statusCode;
            Entity _publishSMS;

            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            organizationService = serviceFactory.CreateOrganizationService(new Guid?(context.UserId));
            target = (Entity)context.InputParameters["Target"];

            if (context.Stage == (int)PluginStage.PreOperation)
            {
                RecipientReference = null;
                RecipientReference = target.GetAttributeValue<EntityReference>("do_contactid");
                if (RecipientReference == null)
                    RecipientReference = target.GetAttributeValue<EntityReference>("do_accountid");
                if (RecipientReference == null)
                    RecipientReference = target.GetAttributeValue<EntityReference>("do_leadid");

                if (RecipientReference != null)
                {
                    EntityCollection to = new EntityCollection();
                    EntityCollection entityCollection = to;
                    DataCollection<Entity> entities = entityCollection.Entities;
                    Entity item = new Entity("activityparty");
                    item["partyid"] = (object)RecipientReference;
                    entities.Add(item);
                    target["to"] = (object)to;
                }
                else
                {
                    target["to"] = (object)new EntityCollection();
                }
                return;
            }

            if (context.Stage != (int)PluginStage.PostOperation)
                return;

            statusCode = target.GetAttributeValue<OptionSetValue>("statuscode") == null ? -1 : target.GetAttributeValue<OptionSetValue>("statuscode").Value;
            if (statusCode < 0)
                return;
            if (statusCode != (int)MessageDeliveryStatus.PendingSend)
                return;

            SmsHelper.ValidateLicense(organizationService, context.OrganizationId);

            try
            {
                SmsHelper.EnsureRecipientAllowsSms(organizationService, target.Id);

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
                error = ex.Message;

                if (error != null && error.Length > 100)
                    error = error.Substring(0, 100);

            }
            _publishSMS = new Entity(target.LogicalName);
            _publishSMS.Id = target.Id;
            Entity entity1 = _publishSMS;
            if (error != null)
            {
                entity1["do_response"] = (object)error;
                entity1["statecode"] = (object)new OptionSetValue((int)TaskState.Completed);
                entity1["statuscode"] = (object)new OptionSetValue((int)MessageDeliveryStatus.Failed);
                organizationService.Update(entity1);
                return;
            }

            entity1["statecode"] = (object)new OptionSetValue((int)TaskState.Completed);
            entity1["statuscode"] = (object)new OptionSetValue((int)MessageDeliveryStatus.Sent);
            organizationService.Update(entity1);
            return;
        }
    }
}
