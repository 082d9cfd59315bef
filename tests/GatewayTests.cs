using System;
using System.Net;
using Crm;
using GarveNo.Xrm.BrinoZo;
using Gateways;
using Microsoft.Xrm.Sdk;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// SmsHelper as SMS.Create and SMS.Update call it behind the licence check, with the settings in
/// CRM and each gateway's stand-in behind the proxy.
/// </summary>
public class GatewayTests
{
    /// <summary>
    /// Typed with a plus sign and spaces. By the data below, most gateways receive the digits
    /// alone, 966501234567, while ElBarid and Grapevine receive it exactly as typed.
    /// </summary>
    private const string Phone = "+966 50 123 4567";

    [Theory]
    [InlineData("GlobeSMS", "966501234567")]
    [InlineData("Mobily", "966501234567")]
    [InlineData("MobiShastra", "966501234567")]
    [InlineData("ElBarid", Phone)]
    [InlineData("SmsGlobal", "966501234567")]
    [InlineData("MessageBird", "966501234567")]
    [InlineData("Mitto", "966501234567")]
    [InlineData("MittoV2", "966501234567")]
    [InlineData("Altiria", "966501234567")]
    [InlineData("Grapevine", Phone)]
    public void SendMessage_goes_through_the_configured_gateway(string provider, string recipient)
    {
        var gateway = StandInFor(provider);
        using (new GatewayProxy(gateway))
            SmsHelper.SendMessage(Crm(provider), Phone, "Half price today", Guid.NewGuid().ToString());

        var sent = Assert.Single(gateway.Outbox);
        Assert.Equal(provider == "Grapevine" ? null : "Contoso", sent.Sender);
        Assert.Equal(recipient, sent.Recipient);
        Assert.Equal("Half price today", sent.Text);
        // The account starts at 5 and each accepted message takes one credit, so 4 shows exactly
        // one message was charged.
        Assert.Equal(4, gateway.Accounts[0].Balance);
    }

    [Theory]
    [InlineData("GlobeSMS", "5")]
    [InlineData("Mobily", "5")]
    [InlineData("MobiShastra", "5")]
    [InlineData("ElBarid", "5")]
    [InlineData("SmsGlobal", "5 AUD")]
    [InlineData("MessageBird", "5 credits")]
    [InlineData("Mitto", "5")]
    [InlineData("MittoV2", "5")]
    [InlineData("Altiria", "5.00")]
    public void GetProviderResponse_reads_the_balance_of_the_configured_gateway(string provider, string balance)
    {
        using (new GatewayProxy(StandInFor(provider)))
            Assert.Equal(balance, SmsHelper.GetProviderResponse(Crm(provider)));
    }

    [Theory]
    [InlineData("GlobeSMS", "wrong", 5, Phone, "ERR: Invalid username or password")]
    [InlineData("Mobily", "wrong", 5, Phone, "Password is incorrect")]
    [InlineData("Mobily", "secret", 0, Phone, "Insufficient balance")]
    [InlineData("MobiShastra", "secret", 5, "none", "Invalid Mobile No")]
    [InlineData("ElBarid", "secret", 0, Phone, "2#!#Insufficient balance")]
    [InlineData("SmsGlobal", "wrong", 5, Phone, "The remote server returned an error: (401) Unauthorized.")]
    [InlineData("MessageBird", "secret", 0, Phone, "Not enough balance")]
    [InlineData("Mitto", "secret", 5, "none", "Invalid Receiver")]
    [InlineData("MittoV2", "secret", 0, Phone, "Insufficient Balance")]
    [InlineData("Altiria", "wrong", 5, Phone, "Error en la autentificacion")]
    [InlineData("Grapevine", "wrong", 5, Phone, "Authentication failed")]
    public void A_gateway_refusal_becomes_its_message(string provider, string password, int balance, string phone, string message)
    {
        var gateway = StandInFor(provider, balance);
        using (new GatewayProxy(gateway))
        {
            var error = Assert.Throws<InvalidPluginExecutionException>(() => SmsHelper.SendMessage(Crm(provider, password), phone, "Half price today"));
            Assert.Equal(message, error.Message);
        }
        Assert.Empty(gateway.Outbox);
    }

    [Fact]
    public void Mitto_out_of_reach_reports_the_network_error()
    {
        using (new GatewayProxy())
        {
            Assert.StartsWith("The proxy tunnel request", Assert.Throws<InvalidPluginExecutionException>(() => SmsHelper.SendMessage(Crm("Mitto"), Phone, "Hi")).Message);
            Assert.StartsWith("The proxy tunnel request", Assert.Throws<WebException>(() => SmsHelper.GetProviderResponse(Crm("Mitto"))).Message);
        }
    }

    /// <summary>
    /// The five characters come out as UTF-16 code units in four hex digits each, 20 digits in all;
    /// Mobily's are upper case and ElBarid's lower.
    /// </summary>
    [Theory]
    [InlineData("Mobily", "06450631062D06280627")]
    [InlineData("ElBarid", "06450631062d06280627")]
    public void Unicode_text_is_sent_hex_encoded(string provider, string text)
    {
        var gateway = StandInFor(provider);
        using (new GatewayProxy(gateway))
            SmsHelper.SendMessage(Crm(provider), Phone, "مرحبا");

        Assert.Equal(text, Assert.Single(gateway.Outbox).Text);
    }

    [Theory]
    [InlineData(null, "Missing parameters. Please configure the solution before using it.")]
    [InlineData("Nokia", "Invalid SMS Provider Nokia")]
    [InlineData("0", "Invalid SMS Provider 0")]
    public void A_missing_or_unknown_provider_is_refused(string provider, string message)
    {
        var error = Assert.Throws<InvalidPluginExecutionException>(() => SmsHelper.SendMessage(Crm(provider), Phone, "Hi"));

        Assert.Equal(message, error.Message);
    }

    [Fact]
    public void Deleting_a_registration_of_another_server_leaves_the_registration_service_alone()
    {
        var crm = Host.Crm();
        // The server URL differs from this server's, so the delete goes ahead with no proxy open
        // and the record is gone afterwards.
        var registration = new Entity("new_registration", Guid.NewGuid()) { ["new_serverurl"] = "https://other.example" };
        crm.Seed(registration);

        crm.Service().Delete("new_registration", registration.Id);

        Assert.Empty(crm.All("new_registration"));
    }

    [Fact]
    public void Deleting_the_registration_of_this_server_is_refused_by_the_registration_service()
    {
        var crm = Host.Crm();
        var registration = new Entity("new_registration", Guid.NewGuid()) { ["new_serverurl"] = SolutionInfoProvider.GetInstance().GetProviderUrl() };
        crm.Seed(registration);

        using (new GatewayProxy(new Registration()))
        {
            var error = Assert.Throws<InvalidPluginExecutionException>(() => crm.Service().Delete("new_registration", registration.Id));
            Assert.Equal("Unsubscribe request failed", error.Message);
        }
        Assert.Single(crm.All("new_registration"));
    }

    private static IOrganizationService Crm(string provider, string password = "secret")
    {
        var crm = Host.Crm();
        crm.Settings(("SMS/Provider", provider), ("SMS/Username", "user"), ("SMS/Password", password), ("SMS/SenderName", "Contoso"));
        return crm.Service();
    }

    private static StandIn StandInFor(string provider, int balance = 5)
    {
        var account = new Account("user", "secret", balance);
        switch (provider)
        {
            case "GlobeSMS": return new GlobeSms(account);
            case "Mobily": return new Mobily(account);
            case "MobiShastra": return new MobiShastra(account);
            case "ElBarid": return new Elbarid(account);
            case "SmsGlobal": return new SmsGlobal(account);
            case "MessageBird": return new Gateways.MessageBird(account);
            case "Mitto":
            case "MittoV2": return new Mitto(account);
            case "Altiria": return new Altiria(account);
            default: return new Grapevine(account);
        }
    }
}
