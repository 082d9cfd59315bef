/*
 * Handles creation of an SMS activity record in two plugin stages. In pre-operation it fills the
 * "to" party list from whichever recipient lookup the recipient type selects. In post-operation it
 * acts only on records whose status is PendingSend. A record that belongs to a bulk send is
 * deleted if the same bulk send already holds a record with the same phone or the same regarding
 * record. Otherwise the message is sent through SmsHelper, and the record is marked completed as
 * either Sent or Failed, with the error text saved.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace GarveNo.Xrm.BrinoZo.Plugins.SMS
{
    public class Create : IPlugin
    {
        private static readonly object @lock = new object();

        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            ITracingService tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            IOrganizationService orgService = serviceFactory.CreateOrganizationService(context.UserId);
            Entity entity = (Entity)context.InputParameters["Target"];
            // A missing status becomes -1, which can never equal PendingSend, so the
            // post-operation step then sends nothing.
            int statusCode = entity.GetAttributeValue<OptionSetValue>("statuscode")?.Value ?? -1;
            EntityReference bulkSms = entity.GetAttributeValue<EntityReference>("do_bulksmsid");
            EntityReference regarding = entity.GetAttributeValue<EntityReference>("regardingobjectid");
            string mobilePhone = entity.GetAttributeValue<string>("do_mobilephone");
            // A missing or unknown recipient type gives -1, matches no case below, and leaves the
            // recipient null.
            int recipientType = entity.GetAttributeValue<OptionSetValue>("do_recipienttype")?.Value ?? -1;
            EntityReference recipient = null;
            switch (recipientType)
            {
                case (int)RegardingObjectType.Contact: recipient = entity.GetAttributeValue<EntityReference>("do_contactid"); break;
                case (int)RegardingObjectType.Lead: recipient = entity.GetAttributeValue<EntityReference>("do_leadid"); break;
                case (int)RegardingObjectType.Account: recipient = entity.GetAttributeValue<EntityReference>("do_accountid"); break;
            }
            // Pre-operation changes to the Target are saved with the create itself, so the party
            // list is written without a separate update.
            if (context.Stage == (int)PluginStage.PreOperation)
            {
                if (recipient == null)
                {
                    // With no recipient the "to" list is set to an empty collection rather than
                    // left as the caller supplied it.
                    entity["to"] = new EntityCollection();
                    return;
                }
                EntityCollection to = new EntityCollection();
                Entity party = new Entity("activityparty");
                party["partyid"] = recipient;
                to.Entities.Add(party);
                entity["to"] = to;
                return;
            }
            // Every stage other than pre- and post-operation ends here, and so does any
            // post-operation record that is not PendingSend.
            if (context.Stage != (int)PluginStage.PostOperation || statusCode != (int)MessageDeliveryStatus.PendingSend)
            {
                return;
            }
            if (bulkSms != null && !string.IsNullOrWhiteSpace(mobilePhone))
            {
                // A static lock makes executions in the same process run this check and delete one
                // at a time. Otherwise two records in the same bulk send could each query before
                // the other is deleted.
                lock (@lock)
                {
                    // The top-level filter ANDs its two children, giving (phone = mobilePhone OR
                    // regarding = regarding id) AND bulk = bulkSms. When regarding is null,
                    // Guid.Empty is passed in its place. NoLock reads without waiting on row
                    // locks.
                    QueryExpression query = new QueryExpression()
                    {
                        NoLock = true,
                        EntityName = EndpointConfig.SmsEntityName,
                        TopCount = 2,
                        Criteria = new FilterExpression()
                        {
                            Filters =
                            {
                                new FilterExpression()
                                {
                                    FilterOperator = LogicalOperator.Or,
                                    Conditions =
                                    {
                                        new ConditionExpression("do_mobilephone", ConditionOperator.Equal, mobilePhone),
                                        new ConditionExpression("regardingobjectid", ConditionOperator.Equal, regarding?.Id ?? Guid.Empty)
                                    }
                                },
                                new FilterExpression()
                                {
                                    FilterOperator = LogicalOperator.And,
                                    Conditions =
                                    {
                                        new ConditionExpression("do_bulksmsid", ConditionOperator.Equal, bulkSms.Id)
                                    }
                                }
                            }
                        }
                    };
                    // Example: if bulk B already holds a record for phone P, a new B record for P
                    // finds that other id here and deletes itself, so its message is never sent.
                    if (orgService.RetrieveMultiple(query).Entities.Any(a => !a.Id.Equals(context.PrimaryEntityId)))
                    {
                        orgService.Delete(context.PrimaryEntityName, context.PrimaryEntityId);
                        return;
                    }
                }
            }
            // This call sits outside the try, so a license exception is not turned into a Failed
            // status and reaches the caller instead.
            SmsHelper.ValidateLicense(orgService, context.OrganizationId);
            string msg = null;
            try
            {
                SmsHelper.EnsureRecipientAllowsSms(orgService, entity.Id);
                if (string.IsNullOrWhiteSpace(mobilePhone))
                {
                    throw new InvalidPluginExecutionException("Mobile phone number is empty");
                }
                string message = entity.GetAttributeValue<string>("do_message");
                if (string.IsNullOrWhiteSpace(message))
                {
                    throw new InvalidPluginExecutionException("Message is empty");
                }
                SmsHelper.SendMessage(orgService, mobilePhone, message, entity.Id.ToString());
            }
            catch (Exception ex)
            {
                // The error text is cut to 100 characters before being stored; a 150-character
                // message keeps its first 100.
                msg = ex.Message;
                if (msg != null)
                {
                    if (msg.Length > 100)
                    {
                        msg = msg.Substring(0, 100);
                    }
                }
            }
            // The update carries only the id plus the fields set below, so no other column of the
            // record is rewritten.
            Entity update = new Entity(entity.LogicalName)
            {
                Id = entity.Id
            };
            if (msg != null)
            {
                // Status and state are set together so the record becomes completed with a Failed
                // reason.
                update["statuscode"] = new OptionSetValue((int)MessageDeliveryStatus.Failed);
                update["statecode"] = new OptionSetValue((int)TaskState.Completed);
                update["do_response"] = msg;
                orgService.Update(update);
                return;
            }
            update["statecode"] = new OptionSetValue((int)TaskState.Completed);
            update["statuscode"] = new OptionSetValue((int)MessageDeliveryStatus.Sent);
            orgService.Update(update);
        }
    }
}
