/*
 * Shared SMS helpers read the gateway settings and send a message or query the balance through the
 * configured gateway. They also turn a bulk message into one queued SMS per recipient, check the
 * license and enforce a recipient's opt-out flag. SendMessage and GetProviderResponse use the same
 * lookup: they read configuration entries by name, require the provider, parse it into GatewayKind
 * and resolve a gateway from GatewayRegistry. Every failure is raised as
 * InvalidPluginExecutionException, so the platform shows its message to the user.
 */
using GarveNo.Xrm.Configuration.Extension.Models;
using GarveNo.Xrm.BrinoZo;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;

internal static class SmsHelper
{
    /// <summary>
    /// Sends one message through the configured gateway. Only the provider setting is required, so
    /// a missing username, password or sender name reaches the gateway as null.
    /// </summary>
    internal static void SendMessage(IOrganizationService service, string phoneNumber, string message, string reference = null)
    {
        GatewayKind providerName;

        var entries = ConfigurationReader.GetConfigurationEntries(service, SolutionInfoProvider.GetInstance(),
            "SMS/Provider",
            "SMS/Username",
            "SMS/Password",
            "SMS/SenderName"
        );

        var username = entries.FirstOrDefault(e => e.Name == "SMS/Username")?.Value;
        var password = entries.FirstOrDefault(e => e.Name == "SMS/Password")?.Value;
        var senderName = entries.FirstOrDefault(e => e.Name == "SMS/SenderName")?.Value;
        var providerString = entries.FirstOrDefault(e => e.Name == "SMS/Provider")?.Value;

        ParameterValidator.RequireParameters(providerString);

        // Enum.TryParse also accepts a numeric string, even one that names no member, which is one
        // way to reach the null check below.
        if (!Enum.TryParse(providerString, out providerName))
        {
            throw new InvalidPluginExecutionException("Invalid SMS Provider " + providerString);
        }

        ISmsGateway provider = GatewayRegistry.GetProvider(providerName);
        if (provider == null)
        {
            throw new InvalidPluginExecutionException(string.Format("Invalid SMS Provider {0}", providerName));
        }

        provider.SendSms(username, password, senderName, phoneNumber, message, reference);
    }

    /// <summary>
    /// Creates one pending sms record per recipient, copying the subject and message from the bulk
    /// record named by regardingEntityReference. recipientType decides which lookup and which phone
    /// column are used: for example, a Contact gets do_contactid and its mobilephone, and an
    /// Account gets do_accountid and its telephone1.
    /// </summary>
    internal static void QueueBulkSms(
        IOrganizationService service,
        IList<Entity> bulkSmsEntities,
        EntityReference regardingEntityReference,
        RecipientType recipientType
    )
    {
        Entity bulkSms = service.Retrieve(regardingEntityReference.LogicalName, regardingEntityReference.Id, new ColumnSet(new string[]
        {
            "do_subject",
            "do_message"
        }));
        string subject = bulkSms.GetAttributeValue<string>("do_subject");
        string bulkMessage = bulkSms.GetAttributeValue<string>("do_message");
        foreach (Entity entity in bulkSmsEntities)
        {
            Entity sms = new Entity("sms");
            // The subject is prefixed, so a bulk subject of Promo becomes "Bulk SMS: Promo".
            sms["subject"] = "Bulk SMS: " + subject;
            sms["do_message"] = bulkMessage;
            sms["do_bulksmsid"] = bulkSms.ToEntityReference();
            sms["statuscode"] = new OptionSetValue((int)MessageDeliveryStatus.PendingSend);
            string phoneNumber = null;
            switch (recipientType)
            {
                case RecipientType.Account:
                    {
                        sms.Attributes.Add("do_accountid", entity.ToEntityReference());
                        sms.Attributes.Add("do_recipienttype", new OptionSetValue((int)RegardingObjectType.Account));
                        phoneNumber = entity.GetAttributeValue<string>("telephone1");
                        break;
                    }
                case RecipientType.Contact:
                    {
                        sms["do_contactid"] = entity.ToEntityReference();
                        sms["do_recipienttype"] = new OptionSetValue((int)RegardingObjectType.Contact);
                        phoneNumber = entity.GetAttributeValue<string>("mobilephone");
                        break;
                    }
                case RecipientType.Regarding:
                    {
                        sms["regardingobjectid"] = entity.ToEntityReference();
                        break;
                    }
                case RecipientType.Lead:
                    {
                        sms.Attributes.Add("do_leadid", entity.ToEntityReference());
                        sms.Attributes.Add("do_recipienttype", new OptionSetValue((int)RegardingObjectType.Lead));
                        phoneNumber = entity.GetAttributeValue<string>("mobilephone");
                        break;
                    }
                // An unknown recipient type ends the whole method, not just this iteration, so no
                // later recipient in the list is queued.
                default:
                    return;
            }
            // A recipient without a phone number gets no SMS and costs no query.
            if (string.IsNullOrWhiteSpace(phoneNumber))
                continue;
            // Looks for any existing sms of this bulk send that either targets this record or goes
            // to the same number. Only existence matters, so TopCount 1 and an empty ColumnSet are
            // enough, and NoLock reads without waiting on locks.
            var queryExpression = new QueryExpression();
            queryExpression.EntityName = "sms";
            queryExpression.ColumnSet = new ColumnSet();
            queryExpression.NoLock = true;
            queryExpression.TopCount = 1;
            var criteria = queryExpression.Criteria;
            criteria.FilterOperator = LogicalOperator.Or;
            var regardingFilter = new FilterExpression();
            regardingFilter.FilterOperator = LogicalOperator.And;
            regardingFilter.Conditions.Add(new ConditionExpression("regardingobjectid", ConditionOperator.Equal, entity.Id));
            regardingFilter.Conditions.Add(new ConditionExpression("do_bulksmsid", ConditionOperator.Equal, bulkSms.Id));
            criteria.AddFilter(regardingFilter);
            var phoneFilter = new FilterExpression();
            phoneFilter.FilterOperator = LogicalOperator.And;
            phoneFilter.Conditions.Add(new ConditionExpression("do_mobilephone", ConditionOperator.Equal, phoneNumber));
            phoneFilter.Conditions.Add(new ConditionExpression("do_bulksmsid", ConditionOperator.Equal, bulkSms.Id));
            criteria.AddFilter(phoneFilter);
            // The number is stored and the record created only when no match exists, so rerunning
            // the send or two recipients sharing a number still yields one message per number.
            if (service
                .RetrieveMultiple(queryExpression)
                .Entities.Count <= 0)
            {
                sms["do_mobilephone"] = phoneNumber;
                service.Create(sms);
            }
        }
    }

    /// <summary>
    /// Returns the gateway's balance text for the configured credentials. The sender name is not
    /// read because the balance call does not take it.
    /// </summary>
    internal static string GetProviderResponse(IOrganizationService service)
    {
        GatewayKind providerName;

        var entries = ConfigurationReader.GetConfigurationEntries(service, SolutionInfoProvider.GetInstance(),
            "SMS/Provider",
            "SMS/Username",
            "SMS/Password"
        );

        var username = entries.FirstOrDefault(e => e.Name == "SMS/Username")?.Value;
        var password = entries.FirstOrDefault(e => e.Name == "SMS/Password")?.Value;
        var providerString = entries.FirstOrDefault(e => e.Name == "SMS/Provider")?.Value;

        ParameterValidator.RequireParameters(providerString);

        if (!Enum.TryParse(providerString, out providerName))
        {
            throw new InvalidPluginExecutionException("Invalid SMS Provider " + providerString);
        }

        ISmsGateway provider = GatewayRegistry.GetProvider(providerName);
        if (provider == null)
        {
            throw new InvalidPluginExecutionException(string.Format("Invalid SMS Provider {0}", providerName));
        }

        // A gateway that throws NotImplementedException has no balance call, and that case is
        // turned into a message the user can read.
        try
        {
            return provider.GetBalance(username, password);
        }
        catch (System.NotImplementedException)
        {
            throw new InvalidPluginExecutionException("Unavailable for the selected SMS provider.");
        }            
    }
    /// <summary>
    /// Passes when LicenseValidator reports the key as valid. Any other result stops the caller
    /// with one message that covers missing, invalid and expired keys.
    /// </summary>
    internal static void ValidateLicense(IOrganizationService service, Guid licenseKey)
    {
        var response = LicenseValidator.CheckLicense(service, licenseKey, SolutionInfoProvider.GetInstance());
        if (!response.IsValid) 
        { throw new InvalidPluginExecutionException("The license key is missing, invalid or has expired"); }
    }

    /// <summary>
    /// Throws when the recipient of the brinozo record has do_donotsms set. do_recipienttype
    /// selects whether the contact, lead or account lookup holds the recipient.
    /// </summary>
    internal static void EnsureRecipientAllowsSms(IOrganizationService service, Guid targetSmsId)
    {
        EntityReference recipient = null;
        var targetSMS = service.Retrieve("brinozo", targetSmsId, new ColumnSet(new string[] { "do_recipienttype", "do_accountid", "do_contactid", "do_leadid" }));
        // A missing type becomes -1, which matches no case and leaves recipient null, so the check
        // is skipped, just as when the chosen lookup is empty.
        int recipientType = targetSMS.GetAttributeValue<OptionSetValue>("do_recipienttype")?.Value ?? -1;
        switch (recipientType) 
        {
            case (int)RegardingObjectType.Contact:
                recipient = targetSMS.GetAttributeValue<EntityReference>("do_contactid");
                break;
            case (int)RegardingObjectType.Lead:
                recipient = targetSMS.GetAttributeValue<EntityReference>("do_leadid");
                break;
            case (int)RegardingObjectType.Account:
                recipient = targetSMS.GetAttributeValue<EntityReference>("do_accountid");
                break;
        }
        if (recipient is null)
            return;
        // GetAttributeValue<bool> yields false when the column has no value, so an unset flag
        // allows sending.
        if (service.Retrieve(recipient.LogicalName, recipient.Id, new ColumnSet("do_donotsms")).GetAttributeValue<bool>("do_donotsms"))
            throw new InvalidPluginExecutionException("This recipient is marked as \"Do Not Allow\" SMS.");
    }
}
internal static class ParameterValidator
{
    /// <summary>
    /// Throws on the first null or empty value. Whitespace-only strings pass, and so does a call
    /// with no arguments.
    /// </summary>
    public static void RequireParameters(params string[] parameterValues)
    {
        foreach (var value in parameterValues)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidPluginExecutionException("Missing parameters. Please configure the solution before using it.");
            }
        }
    }
}
