/*
 * Runs the SendSms and SendBulkSms workflow activities against records with no licence configured.
 * It checks that both are refused with the licence message, and that the SMS status stays
 * unchanged.
 */
using System;
using GarveNo.Xrm.BrinoZo.Workflows;
using Microsoft.Xrm.Sdk;
using Xunit;

public class WorkflowTests
{
    [Fact]
    public void SendSms_is_refused_without_a_licence_and_leaves_the_sms_as_it_was()
    {
        var crm = Host.Crm();
        var sms = new Entity("brinozo", Guid.NewGuid()) { ["statuscode"] = new OptionSetValue(1) };
        crm.Seed(sms);

        var error = Assert.Throws<InvalidPluginExecutionException>(() => crm.RunWorkflow(new SendSms(), "brinozo", sms.Id));

        Assert.Equal("The license key is missing, invalid or has expired", error.Message);
        // The status still reads 1, so the refused activity changed nothing on the record.
        Assert.Equal(1, crm.Get("brinozo", sms.Id).Status());
    }

    [Fact]
    public void SendBulkSms_is_refused_without_a_licence()
    {
        var crm = Host.Crm();
        // The bulk record is seeded with no attributes, so the refusal depends only on the missing
        // licence.
        var bulk = new Entity("do_bulksms", Guid.NewGuid());
        crm.Seed(bulk);

        var error = Assert.Throws<InvalidPluginExecutionException>(() => crm.RunWorkflow(new SendBulkSms(), "do_bulksms", bulk.Id));

        Assert.Equal("The license key is missing, invalid or has expired", error.Message);
    }
}
