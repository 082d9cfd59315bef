/*
 * Checks the plug-in that runs on creating a do_configuration record. A new setting replaces older
 * records of the same name, and a name of only whitespace is refused with nothing stored.
 */
using System;
using Microsoft.Xrm.Sdk;
using Xunit;

public class ConfigurationTests
{
    [Fact]
    public void A_new_setting_removes_the_older_ones_with_the_same_name()
    {
        var crm = Host.Crm();
        crm.Settings(("SMS/Provider", "Mobily"), ("SMS/Username", "966500000000"));

        var id = crm.Service().Create(new Entity("do_configuration") { ["do_name"] = "SMS/Provider", ["do_value"] = "Altiria" });

        var provider = Assert.Single(crm.All("do_configuration"), c => c.GetAttributeValue<string>("do_name") == "SMS/Provider");
        Assert.Equal(id, provider.Id);
        // Three records existed after the create, one of them the old SMS/Provider, so two are
        // left: the new provider and SMS/Username.
        Assert.Equal(2, crm.All("do_configuration").Length);
    }

    [Fact]
    public void A_setting_with_a_blank_name_is_refused()
    {
        var crm = Host.Crm();

        var error = Assert.Throws<InvalidPluginExecutionException>(() => crm.Service().Create(new Entity("do_configuration") { ["do_name"] = " ", ["do_value"] = "x" }));

        Assert.Equal("do_name is blank!", error.Message);
        // The throw leaves no record stored.
        Assert.Empty(crm.All("do_configuration"));
    }
}
