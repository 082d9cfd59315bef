/*
 * Drives the brinozo plug-ins through the organization's service and checks their effects. These
 * effects are how the to party is set, licence refusals that leave records unchanged, removal of
 * bulk duplicates, and the do-not-SMS check on a recipient.
 */
using System;
using System.Linq;
using Crm;
using Microsoft.Xrm.Sdk;
using Xunit;

public class SmsTests
{
    /// <summary>
    /// The exact message that every licence refusal below is compared against.
    /// </summary>
    private const string Refused = "The license key is missing, invalid or has expired";

    /// <summary>
    /// Each case pairs an option value of do_recipienttype with the lookup and entity it selects: 1
    /// selects a contact, 2 a lead and 3 an account.
    /// </summary>
    [Theory]
    [InlineData(1, "do_contactid", "contact")]
    [InlineData(2, "do_leadid", "lead")]
    [InlineData(3, "do_accountid", "account")]
    public void Create_makes_the_recipient_of_its_type_the_to_party(int recipientType, string attribute, string entity)
    {
        var crm = Host.Crm();
        var recipient = new EntityReference(entity, Guid.NewGuid());

        // The Create step is expected to copy the chosen lookup into the to party list, which To
        // then reads back.
        var id = crm.Service().Create(new Entity("brinozo") { ["do_recipienttype"] = new OptionSetValue(recipientType), [attribute] = recipient });

        Assert.Equal(recipient.Id, To(crm, id));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("not a licence")]
    public void Creating_a_pending_sms_without_a_valid_licence_is_refused_and_nothing_is_created(string licence)
    {
        var crm = Host.Crm();
        // With a null licence no configuration record exists at all. With the other case a
        // LicenseStatus setting exists but cannot be decoded.
        if (licence != null)
            crm.Settings(("LicenseStatus", licence));

        var error = Assert.Throws<InvalidPluginExecutionException>(() => crm.Service().Create(Pending("+966500000001")));

        Assert.Equal(Refused, error.Message);
        // All reads the stored records, so an empty result shows that the refused create left
        // nothing behind.
        Assert.Empty(crm.All("brinozo"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void A_bulk_duplicate_is_deleted_before_the_licence_check(bool regarding)
    {
        // The seeded record and the new one share the same bulk reference and phone number. The
        // new one is created without any licence setting.
        var crm = Host.Crm();
        var bulk = new EntityReference("do_bulksms", Guid.NewGuid());
        var first = new Entity("brinozo", Guid.NewGuid()) { ["do_bulksmsid"] = bulk, ["do_mobilephone"] = "+966500000001", ["regardingobjectid"] = new EntityReference("contact", Guid.NewGuid()) };
        crm.Seed(first);
        var duplicate = Pending("+966500000001");
        duplicate["do_bulksmsid"] = bulk;
        if (regarding)
            duplicate["regardingobjectid"] = new EntityReference("contact", Guid.NewGuid());

        // This create is expected not to throw even though no licence exists, which shows the
        // duplicate is removed before the licence check runs.
        crm.Service().Create(duplicate);

        // The seeded record must be the only brinozo left, whether or not the duplicate also
        // carried a regarding object.
        Assert.Equal(first.Id, Assert.Single(crm.All("brinozo")).Id);
    }

    [Fact]
    public void Update_to_pending_send_is_refused_without_a_licence_and_left_as_it_was()
    {
        var crm = Host.Crm();
        var sms = new Entity("brinozo", Guid.NewGuid()) { ["statuscode"] = new OptionSetValue(1), ["do_mobilephone"] = "+966500000001", ["do_message"] = "Hi" };
        crm.Seed(sms);

        // Only statuscode changes, to the same value that Pending uses, and that change alone is
        // enough to trigger the licence check.
        var error = Assert.Throws<InvalidPluginExecutionException>(() => crm.Service().Update(new Entity("brinozo", sms.Id) { ["statuscode"] = new OptionSetValue(936510001) }));

        Assert.Equal(Refused, error.Message);
        // The stored status still reads 1, so the refused update was not applied.
        Assert.Equal(1, crm.Get("brinozo", sms.Id).Status());
    }

    [Fact]
    public void Update_makes_the_contact_the_to_party_before_the_account_and_the_lead()
    {
        var crm = Host.Crm();
        var sms = new Entity("brinozo", Guid.NewGuid());
        crm.Seed(sms);
        var contact = new EntityReference("contact", Guid.NewGuid());

        // All three lookups are set in one update, and the contact must win over both the lead and
        // the account.
        crm.Service().Update(new Entity("brinozo", sms.Id) { ["do_leadid"] = new EntityReference("lead", Guid.NewGuid()), ["do_accountid"] = new EntityReference("account", Guid.NewGuid()), ["do_contactid"] = contact });

        Assert.Equal(contact.Id, To(crm, sms.Id));
    }

    [Fact]
    public void A_recipient_marked_do_not_sms_is_refused()
    {
        var crm = Host.Crm();
        var contact = new Entity("contact", Guid.NewGuid()) { ["do_donotsms"] = true };
        var sms = new Entity("brinozo", Guid.NewGuid()) { ["do_recipienttype"] = new OptionSetValue(1), ["do_contactid"] = contact.ToEntityReference() };
        crm.Seed(contact, sms);

        // The helper is called directly rather than through a plug-in step. It throws because the
        // linked contact has do_donotsms set.
        var error = Assert.Throws<InvalidPluginExecutionException>(() => SmsHelper.EnsureRecipientAllowsSms(crm.Service(), sms.Id));

        Assert.Equal("This recipient is marked as \"Do Not Allow\" SMS.", error.Message);
    }

    /// <summary>
    /// Pending builds the record that the licence tests use: a status value, a phone number and a
    /// message.
    /// </summary>
    private static Entity Pending(string phone) =>
        new Entity("brinozo") { ["statuscode"] = new OptionSetValue(936510001), ["do_mobilephone"] = phone, ["do_message"] = "Hi" };

    /// <summary>
    /// Single throws unless the to list holds exactly one party, so each caller also checks that
    /// only one recipient was added.
    /// </summary>
    private static Guid To(Organization crm, Guid id) =>
        crm.Get("brinozo", id).GetAttributeValue<EntityCollection>("to").Entities.Single().GetAttributeValue<EntityReference>("partyid").Id;
}
