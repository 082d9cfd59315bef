/*
 * Sends a bulk SMS to the members of a marketing list one page at a time, driven by updates to a
 * do_bulksms record. A status change to Sending, or a written paging cookie, makes Execute post
 * the execution context with the next page number to a named service endpoint through Notify. An
 * update that sets do_Page while the record is Sending runs Send as the record's owning user, and
 * CreateSms turns new members that have a phone number into pending brinozo records. Execute then
 * stores the new paging cookie, which restarts the cycle, or marks the record Sent; any exception
 * marks it Failed.
 */
namespace GarveNo.Xrm.BrinoZo.Plugins.BulkSMS
{
    using DG.XrmContext;
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Client;
    using Microsoft.Xrm.Sdk.Query;
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using XrmContext;

    /// <summary>
    /// Plugin on do_bulksms updates; Execute reads a Target entity and a pre-image named PreUpdate,
    /// and a missing one surfaces as an exception handled by the catch block.
    /// </summary>
    public class Update : IPlugin
    {
        /// <summary>
        /// Number of list members read per page, so one Send call creates at most 30 brinozo
        /// records.
        /// </summary>
        private const int PageSize = 30;

        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // Service for the initiating user; it is used for the updates on the bulk record and
            // for the endpoint lookup in Notify.
            var sysUser = factory.CreateOrganizationService(context.InitiatingUserId);

            try
            {
                var target = ((Entity)context.InputParameters["Target"]).ToEntity<do_bulksms>();
                var pre = context.PreEntityImages["PreUpdate"].ToEntity<do_bulksms>();
                // Target only carries changed attributes, so the status falls back to the
                // pre-image value when this update did not touch statuscode.
                var status = target.statuscode ?? pre.statuscode;

                // A switch to Sending starts the run: the page posted is the stored do_Page, or 1
                // when none is stored.
                if (target.statuscode == do_bulksms_statuscode.Sending)
                {
                    Notify(serviceProvider, context, sysUser, pre.do_Page ?? 1);
                    return;
                }

                // A written cookie comes from the success update below after a page was processed;
                // while the record is still Sending the next page is requested. Example:
                // pre.do_Page 3 posts NextPage 4, and a missing do_Page counts as 0 and posts 1.
                if (target.do_PagingCookie != null)
                {
                    if (status == do_bulksms_statuscode.Sending)
                    {
                        Notify(serviceProvider, context, sysUser, pre.do_Page.GetValueOrDefault() + 1);
                    }

                    return;
                }

                // Only an update that sets do_Page on a Sending record does the sending; the
                // Failed and Sent updates written by this method carry neither page nor cookie and
                // end here, so they do not re-trigger work.
                if (target.do_Page == null || status != do_bulksms_statuscode.Sending)
                {
                    return;
                }

                IOrganizationService svc;
                bool outMore;
                int outNextPage;
                string outPagingCookie;

                // The owning user is looked up so the list is read and the messages are created
                // under the owner's identity, not the initiating user's.
                using (var service = new OrganizationServiceContext(sysUser))
                {
                    var owner = (from e in service.CreateQuery<do_bulksms>()
                                 where e.do_bulksmsId.Value == context.PrimaryEntityId
                                 select new { e.OwningUser }).SingleOrDefault();

                    // A missing record or one without an owning user is an error, reported through
                    // the catch block.
                    if (owner == null)
                        throw new InvalidPluginExecutionException(string.Format("Bulk with id {0} not found", context.PrimaryEntityId));
                    if (owner.OwningUser == null)
                        throw new InvalidPluginExecutionException(string.Format("Bulk with id {0} is not owned by a user", context.PrimaryEntityId));

                    svc = factory.CreateOrganizationService(owner.OwningUser.Id);
                }

                // Send reads and creates with the owner's service; the record update afterwards
                // uses the initiating user's service.
                Send(svc, context.PrimaryEntityId, out outMore, out outNextPage, out outPagingCookie);
                // Clearing do_ErrorDescription on each successful page removes any earlier error
                // text.
                var post = new do_bulksms(context.PrimaryEntityId) { do_ErrorDescription = string.Empty };
                // Writing the cookie re-enters this plugin through the cookie branch above and
                // requests the next page; with no more records the run ends as Inactive/Sent.
                if (outMore)
                {
                    post.do_PagingCookie = outPagingCookie;
                }
                else
                {
                    post.statecode = do_bulksmsState.Inactive;
                    post.statuscode = do_bulksms_statuscode.Sent;
                }

                sysUser.Update(post);
            }
            catch (Exception ex)
            {
                // Any failure ends the run as Inactive/Failed, with the message passed through
                // TextHelper.Truncate with a limit of 500.
                sysUser.Update(
                    new do_bulksms(context.PrimaryEntityId)
                    {
                        do_ErrorDescription = TextHelper.Truncate(ex.Message, 500),
                        statecode = do_bulksmsState.Inactive,
                        statuscode = do_bulksms_statuscode.Failed
                    }
                );
            }
        }

        /// <summary>
        /// Posts the whole execution context to the service endpoint named by
        /// EndpointConfig.ServiceEndpointName, with the requested page in the NextPage shared
        /// variable. The endpoint is looked up by name on each call with SingleOrDefault, so no
        /// match raises a plugin error and more than one match throws.
        /// </summary>
        internal static void Notify(IServiceProvider serviceProvider, IPluginExecutionContext context, IOrganizationService service, int page)
        {
            var sbs = (Microsoft.Xrm.Sdk.IServiceEndpointNotificationService)serviceProvider.GetService(typeof(Microsoft.Xrm.Sdk.IServiceEndpointNotificationService));

            if (sbs == null)
            {
                throw new InvalidPluginExecutionException("Failed to retrieve the service bus service");
            }

            using (var svc = new OrganizationServiceContext(service))
            {
                var e = (from endpoint in svc.CreateQuery<ServiceEndpoint>()
                         where endpoint.Name == EndpointConfig.ServiceEndpointName
                         select new ServiceEndpoint(endpoint.ServiceEndpointId.Value)).SingleOrDefault();

                if (e == null)
                {
                    throw new InvalidPluginExecutionException("ServiceEndpoint " + EndpointConfig.ServiceEndpointName + " not found.");
                }

                // Set before Execute so the page number travels with the posted context.
                context.SharedVariables["NextPage"] = page;
                sbs.Execute(e.ToEntityReference(), context);
            }
        }

        /// <summary>
        /// Processes one page of the bulk record's marketing list: builds the page query, creates
        /// brinozo records for new members and returns whether more pages exist, the next page
        /// number and the result's paging cookie. outPagingCookie holds the stored cookie until the
        /// query result replaces it.
        /// </summary>
        internal static void Send(IOrganizationService service, Guid bulkId, out bool outMore, out int outNextPage, out string outPagingCookie)
        {
            using (var svc = new OrganizationServiceContext(service))
            {
                var bulk = (from e in svc.CreateQuery<do_bulksms>()
                            where e.do_bulksmsId.Value == bulkId
                            select new { e.do_Page, e.do_PagingCookie, e.do_MarketingListid, e.do_Subject, e.do_Message }).FirstOrDefault();

                // do_Page counts from 1; an unset page is treated as the first.
                int page = bulk.do_Page ?? 1;
                outPagingCookie = bulk.do_PagingCookie;

                if (bulk.do_MarketingListid == null)
                {
                    throw new InvalidPluginExecutionException("No marketing list selected");
                }

                // First throws when the referenced list does not exist, which Execute records as a
                // failure.
                var list = (from e in svc.CreateQuery<List>()
                            where e.ListId.Value == bulk.do_MarketingListid.Id
                            select new { e.Id, e.Type, e.MemberType, e.Query, e.MemberCount }).First();

                if (list.MemberType == null)
                {
                    throw new InvalidPluginExecutionException(string.Format("List with id {0} has no member type", list.Id));
                }

                int memberType = list.MemberType.Value;

                // Ids of records this bulk's brinozo rows point to through RegardingObjectId,
                // reading at most 20000 rows, so members already handled for this bulk are not
                // messaged twice when a page is run again.
                var existingRecipients = svc.CreateQuery<brinozo>()
                    .Where(e => e.do_BulkSMSid.Id == bulkId)
                    .Take(20000)
                    .Select(e => e.RegardingObjectId)
                    .AsEnumerable().Select(e => e.Id).Distinct().ToArray();

                QueryBase query;
                // When Type is true the list's stored FetchXML query is run; otherwise members are
                // read through listmember with one of the query builders below.
                if (list.Type == true)
                {
                    var fetchXml = XElement.Parse(list.Query);
                    // The phone column is appended when the stored query lacks it, because
                    // CreateSms reads it from each returned entity and skips members without one.
                    if (memberType == (int)ListMemberType.lead || memberType == (int)ListMemberType.contact)
                    {
                        if (!fetchXml.Element("entity").Elements("attribute").Any(a => a.Attribute("name").Value == "mobilephone"))
                        {
                            var attribute = new XElement("attribute");
                            attribute.SetAttributeValue("name", "mobilephone");
                            fetchXml.Element("entity").Add(attribute);
                        }
                    }
                    else if (memberType == (int)ListMemberType.account)
                    {
                        if (!fetchXml.Element("entity").Elements("attribute").Any(a => a.Attribute("name").Value == "telephone1"))
                        {
                            var attribute = new XElement("attribute");
                            attribute.SetAttributeValue("name", "telephone1");
                            fetchXml.Element("entity").Add(attribute);
                        }
                    }

                    // Paging attributes are set on the fetch root element and replace any with the
                    // same names in the stored query.
                    fetchXml.SetAttributeValue("no-lock", true);
                    fetchXml.SetAttributeValue("count", PageSize);
                    fetchXml.SetAttributeValue("page", page);
                    // The stored cookie belongs to the previous page, so it is sent only past page
                    // 1; on page 1 a cookie left from an earlier run is ignored.
                    if (page > 1 && !string.IsNullOrWhiteSpace(outPagingCookie))
                    {
                        fetchXml.SetAttributeValue("paging-cookie", outPagingCookie);
                    }

                    query = new FetchExpression(fetchXml.ToString());
                }
                else
                {
                    // Only contact, lead and account lists have a query builder; any other member
                    // type is rejected.
                    switch (memberType)
                    {
                        case (int)ListMemberType.contact:
                            query = ContactQuery(list.Id, page, PageSize, outPagingCookie);
                            break;
                        case (int)ListMemberType.lead:
                            query = LeadQuery(list.Id, page, PageSize, outPagingCookie);
                            break;
                        case (int)ListMemberType.account:
                            query = AccountQuery(list.Id, page, PageSize, outPagingCookie);
                            break;
                        default:
                            throw new InvalidPluginExecutionException("Invalid marketing list");
                    }
                }

                // Runs with the owner's service passed in by Execute.
                var members = service.RetrieveMultiple(query);

                // Members whose id is in existingRecipients are dropped before any record is
                // built.
                CreateSms(service, bulkId, bulk.do_Subject, bulk.do_Message, members.Entities
                    .Where(e => !existingRecipients.Contains(e.Id))
                    .ToArray(), memberType);

                // MoreRecords and PagingCookie come from this page's result and decide whether
                // Execute stores the cookie or finishes.
                outMore = members.MoreRecords;
                outPagingCookie = members.PagingCookie;
                outNextPage = page + 1;
            }
        }

        /// <summary>
        /// Builds one brinozo create request per member with a nonblank phone number, marked
        /// PendingSend and linked to the bulk record, to the member by recipient type and through
        /// RegardingObjectId, which existingRecipients reads on the next page. The subject is the
        /// bulk subject prefixed with "Bulk SMS: ".
        /// </summary>
        private static void CreateSms(IOrganizationService service, Guid bulkId, string subject, string msg, Entity[] members, int memberType)
        {
            var requests = new System.Collections.Generic.List<Microsoft.Xrm.Sdk.Messages.CreateRequest>();
            foreach (var item in members)
            {
                var sms = new brinozo
                {
                    Subject = "Bulk SMS: " + subject,
                    do_Message = msg,
                    do_BulkSMSid = new EntityReference(do_bulksms.EntityLogicalName, bulkId),
                    StatusCode = brinozo_StatusCode.PendingSend
                };

                // Accounts use telephone1, contacts and leads mobilephone, matching the columns
                // the queries request; for any other member type the number stays null and the
                // member is skipped.
                String to = null;
                switch (memberType)
                {
                    case (int)ListMemberType.account:
                        to = item.GetAttributeValue<String>("telephone1");
                        sms.do_accountid = item.ToEntityReference();
                        sms.do_RecipientType = brinozo_do_RecipientType.Account;
                        break;
                    case (int)ListMemberType.contact:
                        to = item.GetAttributeValue<String>("mobilephone");
                        sms.do_contactid = item.ToEntityReference();
                        sms.do_RecipientType = brinozo_do_RecipientType.Contact;
                        break;
                    case (int)ListMemberType.lead:
                        to = item.GetAttributeValue<String>("mobilephone");
                        sms.do_leadid = item.ToEntityReference();
                        sms.do_RecipientType = brinozo_do_RecipientType.Lead;
                        break;

                }

                if (string.IsNullOrWhiteSpace(to))
                {
                    continue;
                }

                sms.do_MobilePhone = to;
                sms.RegardingObjectId = item.ToEntityReference();
                requests.Add(new Microsoft.Xrm.Sdk.Messages.CreateRequest { Target = sms });
            }

            // An empty page, or one where no member has a phone number, makes no call to
            // PerformAsBulk.
            if (requests.Count > 0)
                service.PerformAsBulk(requests, true, 1000);
        }

        /// <summary>
        /// Pages through contacts in list id: contact joins listmember on entityid, which joins
        /// list filtered on listid. Only mobilephone is requested, and count, page and cookie fill
        /// PageInfo as given.
        /// </summary>
        private static QueryExpression ContactQuery(Guid id, int page, int count, string cookie)
        {
            var cquery = new QueryExpression();
            cquery.EntityName = "contact";
            cquery.ColumnSet = new ColumnSet(new string[] {
                "mobilephone"
            });
            cquery.NoLock = true;
            cquery.PageInfo = new PagingInfo();
            cquery.PageInfo.Count = count;
            cquery.PageInfo.PageNumber = page;
            cquery.PageInfo.PagingCookie = cookie;
            cquery.LinkEntities.Add(new LinkEntity
            {
                LinkFromEntityName = "contact",
                LinkFromAttributeName = "contactid",
                LinkToEntityName = "listmember",
                LinkToAttributeName = "entityid",
                LinkEntities =
                {
                    new LinkEntity
                    {
                        LinkFromEntityName = "listmember",
                        LinkFromAttributeName = "listid",
                        LinkToEntityName = "list",
                        LinkToAttributeName = "listid",
                        LinkCriteria =
                        {
                            Conditions =
                            {
                                new ConditionExpression
                                {
                                    // The filter sits on the inner list link, so only members of
                                    // this one list are returned.
                                    AttributeName = "listid",
                                    Operator = ConditionOperator.Equal,
                                    Values = { id }
                                }
                            }
                        }
                    }
                }
            });
            return cquery;
        }
        /// <summary>
        /// Same shape as ContactQuery, with lead as the root entity joined to listmember on leadid.
        /// </summary>
        private static QueryExpression LeadQuery(Guid id, int page, int count, string cookie)
        {
            var lquery = new QueryExpression();
            lquery.EntityName = "lead";
            lquery.ColumnSet = new ColumnSet(new string[] {
                "mobilephone"
            });
            lquery.NoLock = true;
            lquery.PageInfo = new PagingInfo();
            lquery.PageInfo.Count = count;
            lquery.PageInfo.PageNumber = page;
            lquery.PageInfo.PagingCookie = cookie;

            lquery.LinkEntities.Add(new LinkEntity
            {
                LinkFromEntityName = "lead",
                LinkFromAttributeName = "leadid",
                LinkToEntityName = "listmember",
                LinkToAttributeName = "entityid",
                LinkEntities =
                {
                    new LinkEntity
                    {
                        LinkFromEntityName = "listmember",
                        LinkFromAttributeName = "listid",
                        LinkToEntityName = "list",
                        LinkToAttributeName = "listid",
                        LinkCriteria =
                        {
                            Conditions =
                            {
                                new ConditionExpression
                                {
                                    AttributeName = "listid",
                                    Operator = ConditionOperator.Equal,
                                    Values = { id }
                                }
                            }
                        }
                    }
                }
            });
            return lquery;
        }
        /// <summary>
        /// Same shape as ContactQuery, with account joined on accountid and requesting telephone1,
        /// the column CreateSms reads for accounts.
        /// </summary>
        private static QueryExpression AccountQuery(Guid id, int page, int count, string cookie)
        {
            var aquery = new QueryExpression();
            aquery.EntityName = "account";
            aquery.ColumnSet = new ColumnSet(new string[] {
                "telephone1"
            });
            aquery.NoLock = true;
            aquery.PageInfo = new PagingInfo();
            aquery.PageInfo.Count = count;
            aquery.PageInfo.PageNumber = page;
            aquery.PageInfo.PagingCookie = cookie;

            aquery.LinkEntities.Add(new LinkEntity
            {
                LinkFromEntityName = "account",
                LinkFromAttributeName = "accountid",
                LinkToEntityName = "listmember",
                LinkToAttributeName = "entityid",
                LinkEntities =
                {
                    new LinkEntity
                    {
                        LinkFromEntityName = "listmember",
                        LinkFromAttributeName = "listid",
                        LinkToEntityName = "list",
                        LinkToAttributeName = "listid",
                        LinkCriteria =
                        {
                            Conditions =
                            {
                                new ConditionExpression
                                {
                                    AttributeName = "listid",
                                    Operator = ConditionOperator.Equal,
                                    Values = { id }
                                }
                            }
                        }
                    }
                }
            });
            return aquery;
        }
    }
}
