/*
 * Two workflow activities that run as the calling user, and both check the license first. The
 * single-message one then flags its record for sending.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Workflow;
using System.Activities;

namespace GarveNo.Xrm.BrinoZo.Workflows
{
    public class SendBulkSms : CodeActivity
    {
        protected override void Execute(CodeActivityContext activityContext)
        {
            // The service is built for the user in the workflow context, so reads and updates are
            // made with that user's privileges.
            var context = activityContext.GetExtension<IWorkflowContext>();
            var service = activityContext.GetExtension<IOrganizationServiceFactory>().CreateOrganizationService(context.UserId);

            // When the license check fails, this throws and ends the activity.
            SmsHelper.ValidateLicense(service, context.OrganizationId);
        }
    }
    public class SendSms : CodeActivity
    {
        protected override void Execute(CodeActivityContext activityContext)
        {
            var context = activityContext.GetExtension<IWorkflowContext>();

            var service = activityContext.GetExtension<IOrganizationServiceFactory>().CreateOrganizationService(context.UserId);

            SmsHelper.ValidateLicense(service, context.OrganizationId);

            // A record that is already pending send is left as it is, so running the activity
            // again makes no second update.
            if (service.Retrieve(context.PrimaryEntityName, context.PrimaryEntityId, new Microsoft.Xrm.Sdk.Query.ColumnSet(new string[] { "statuscode" })).GetAttributeValue<OptionSetValue>("statuscode").Value == (int)MessageDeliveryStatus.PendingSend)
            {
                return;
            }

            // Only the two state fields are sent, so the record's other columns keep their values.
            var target = new Entity();
            target.LogicalName = context.PrimaryEntityName;
            target.Id = context.PrimaryEntityId;
            target.Attributes["statecode"] = new OptionSetValue((int)TaskState.Open);
            target.Attributes["statuscode"] = new OptionSetValue((int)MessageDeliveryStatus.PendingSend);
            service.Update(target);
        }
    }
}
