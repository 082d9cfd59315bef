/*
 * Tests the bulk SMS plug-ins through the in-memory organization from Host. Creating a do_bulksms
 * record through the service names it. Updating its statuscode to Sending makes the plug-in expand
 * its marketing list into brinozo records, one for each member with a mobile phone. Each test
 * builds its own organization and seeds the service endpoint record, a list and its members as the
 * case needs. It then checks the bulk's status, page counter and error description, and the SMS
 * records left behind.
 */
using System;
using System.Globalization;
using System.Linq;
using Crm;
using GarveNo.Xrm.BrinoZo;
using Microsoft.Xrm.Sdk;
using Xunit;

public class BulkSmsTests
{
    /// <summary>
    /// The statuscode value that starts a send: each sending test sets it with Update rather than
    /// Create, so the send runs on the update path.
    /// </summary>
    private const int Sending = 936510000;

    [Fact]
    public void Create_names_an_unnamed_bulk_after_its_subject_and_the_time()
    {
        var crm = Host.Crm();

        // Created through the service rather than seeded, so the create plug-in runs and fills in
        // do_name from do_subject.
        var id = crm.Service().Create(new Entity("do_bulksms") { ["do_subject"] = "Offers" });

        var name = crm.Get("do_bulksms", id).GetAttributeValue<string>("do_name");
        Assert.StartsWith("Offers ", name);
        // ParseExact throws if the text after "Offers " is not a time in the "dd-MMM-yyyy hh:mm
        // tt" pattern of the current culture, so this line is the assertion.
        DateTime.ParseExact(name.Substring("Offers ".Length), "dd-MMM-yyyy hh:mm tt", CultureInfo.CurrentCulture);
    }

    [Fact]
    public void Sending_to_a_static_list_creates_one_pending_sms_a_member_with_a_phone_over_two_pages()
    {
        var crm = Host.Crm(smsPostOperation: false);
        crm.Seed(Endpoint());
        // Worked numbers: of the 35 contacts, indexes 0, 7, 14, 21 and 28 (i % 7 == 0) have no
        // mobile phone, which leaves 30 with one; hence 30 SMS records are expected below.
        var contacts = Enumerable.Range(0, 35).Select(i => new Entity("contact", Guid.NewGuid()) { ["mobilephone"] = i % 7 == 0 ? null : "+9665000000" + i }).ToArray();
        // Member type 2 is the contact list here; its members are linked by listmember rows, so
        // the static path reads them rather than a query.
        var bulk = Bulk(crm, StaticList(crm, 2, contacts));

        crm.Service().Update(new Entity("do_bulksms", bulk) { ["statuscode"] = new OptionSetValue(Sending) });

        var sent = crm.Get("do_bulksms", bulk);
        Assert.Equal(2, sent.Status());
        // Per the test name the 30 members span two pages, so the page counter on the bulk ends at
        // 2.
        Assert.Equal(2, sent.GetAttributeValue<int>("do_page"));
        var sms = crm.All("brinozo");
        Assert.Equal(30, sms.Length);
        Assert.All(sms, s =>
        {
            // Status values belong to each entity: 936510001 is asserted here for a pending SMS
            // and, at 438, for a failed bulk.
            Assert.Equal(936510001, s.Status());
            // Contacts from a member-type-2 list give recipient type 1; the leads of the
            // dynamic-list test give 2.
            Assert.Equal(1, s.GetAttributeValue<OptionSetValue>("do_recipienttype").Value);
            Assert.Equal(s.GetAttributeValue<EntityReference>("do_contactid").Id, s.GetAttributeValue<EntityCollection>("to").Entities.Single().GetAttributeValue<EntityReference>("partyid").Id);
        });
        // Both sides are ordered by Guid, so only the set of regarding contacts is compared, not
        // the order in which the SMS records were created.
        Assert.Equal(contacts.Where(c => c.GetAttributeValue<string>("mobilephone") != null).Select(c => c.Id).OrderBy(i => i),
            sms.Select(s => s.GetAttributeValue<EntityReference>("regardingobjectid").Id).OrderBy(i => i));
    }

    [Fact]
    public void Sending_to_a_dynamic_list_runs_its_fetchxml_and_skips_members_that_already_have_an_sms()
    {
        var crm = Host.Crm(smsPostOperation: false);
        crm.Seed(Endpoint());
        // Four leads, of which indexes 0, 2 and 3 are in Riyadh; each phone ends in its index.
        var leads = new[] { "Riyadh", "Jeddah", "Riyadh", "Riyadh" }.Select((city, i) => new Entity("lead", Guid.NewGuid()) { ["address1_city"] = city, ["mobilephone"] = "+96650100000" + i }).ToArray();
        crm.Seed(leads);
        // type true marks the list dynamic, so its members come from the FetchXML in query and not
        // from listmember rows.
        var list = new Entity("list", Guid.NewGuid())
        {
            ["type"] = true,
            ["membertype"] = 4,
            ["query"] = "<fetch><entity name=\"lead\"><attribute name=\"leadid\" /><filter type=\"and\"><condition attribute=\"address1_city\" operator=\"eq\" value=\"riyadh\" /></filter></entity></fetch>"
        };
        crm.Seed(list);
        var bulk = Bulk(crm, list.Id);
        // An SMS already tied to this bulk and to lead 0, which the send must skip. It has no
        // do_mobilephone, so the filter at 423 leaves it out and keeps only the records the send
        // creates.
        crm.Seed(new Entity("brinozo", Guid.NewGuid()) { ["do_bulksmsid"] = new EntityReference("do_bulksms", bulk), ["regardingobjectid"] = leads[0].ToEntityReference() });

        crm.Service().Update(new Entity("do_bulksms", bulk) { ["statuscode"] = new OptionSetValue(Sending) });

        Assert.Equal(2, crm.Get("do_bulksms", bulk).Status());
        var created = crm.All("brinozo").Where(s => s.Contains("do_mobilephone")).ToArray();
        // Riyadh matches leads 0, 2 and 3, and lead 0 already has an SMS, so 2 and 3 remain. The
        // comparison is order-sensitive, so it expects them in creation order.
        Assert.Equal(new[] { leads[2].Id, leads[3].Id }, created.Select(s => s.GetAttributeValue<EntityReference>("do_leadid").Id));
        Assert.All(created, s => Assert.Equal(2, s.GetAttributeValue<OptionSetValue>("do_recipienttype").Value));
    }

    [Fact]
    public void A_bulk_without_a_marketing_list_ends_failed_with_the_error()
    {
        var crm = Host.Crm(smsPostOperation: false);
        crm.Seed(Endpoint());
        // A null list id leaves do_marketinglistid null on the bulk.
        var bulk = Bulk(crm, null);

        crm.Service().Update(new Entity("do_bulksms", bulk) { ["statuscode"] = new OptionSetValue(Sending) });

        var failed = crm.Get("do_bulksms", bulk);
        Assert.Equal(936510001, failed.Status());
        Assert.Equal("No marketing list selected", failed.GetAttributeValue<string>("do_errordescription"));
    }

    [Fact]
    public void A_missing_service_endpoint_ends_the_bulk_failed_with_the_error()
    {
        var crm = Host.Crm(smsPostOperation: false);
        // No serviceendpoint record is seeded here, unlike the other sending tests, so the
        // endpoint lookup fails.
        var bulk = Bulk(crm, StaticList(crm, 2));

        crm.Service().Update(new Entity("do_bulksms", bulk) { ["statuscode"] = new OptionSetValue(Sending) });

        var failed = crm.Get("do_bulksms", bulk);
        Assert.Equal(936510001, failed.Status());
        Assert.Equal("ServiceEndpoint " + EndpointConfig.ServiceEndpointName + " not found.", failed.GetAttributeValue<string>("do_errordescription"));
        // No SMS exists afterwards, so the failed endpoint lookup stops the send before any record
        // is created.
        Assert.Empty(crm.All("brinozo"));
    }

    /// <summary>
    /// The endpoint record is found by the name that EndpointConfig.ServiceEndpointName gives.
    /// </summary>
    private static Entity Endpoint() => new Entity("serviceendpoint", Guid.NewGuid()) { ["name"] = EndpointConfig.ServiceEndpointName };

    /// <summary>
    /// Seeds a static list, its members and one listmember row for each member. With no members, as
    /// at 446, the list is empty and no listmember rows are seeded.
    /// </summary>
    private static Guid StaticList(Organization crm, int memberType, params Entity[] members)
    {
        var list = new Entity("list", Guid.NewGuid()) { ["type"] = false, ["membertype"] = memberType };
        crm.Seed(list);
        crm.Seed(members);
        crm.Seed(members.Select(m => new Entity("listmember", Guid.NewGuid()) { ["listid"] = list.ToEntityReference(), ["entityid"] = m.ToEntityReference() }).ToArray());
        return list.Id;
    }

    /// <summary>
    /// Creates through the service so the create plug-in runs, with the subject and message that
    /// every sending test shares.
    /// </summary>
    private static Guid Bulk(Organization crm, Guid? listId) =>
        crm.Service().Create(new Entity("do_bulksms")
        {
            ["do_subject"] = "Offers",
            ["do_message"] = "Half price today",
            ["do_marketinglistid"] = listId == null ? null : new EntityReference("list", listId.Value)
        });
}
