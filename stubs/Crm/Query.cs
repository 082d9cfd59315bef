// Stands in for CRM's query engine: QueryExpression and FetchXML over the records in memory, with
// the conditions, filters, inner joins and paging that the plug-ins' queries use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Crm
{
    public sealed partial class Organization
    {
        internal EntityCollection RetrieveMultiple(QueryBase query)
        {
            var expression = query as QueryExpression ?? FromFetchXml(((FetchExpression)query).Query);
            // Only the criteria and the joins narrow the rows. The query's Orders, and any order
            // elements in FetchXML, are never applied, unlike CRM, which sorts the results by
            // them.
            var rows = Table(expression.EntityName).Where(r => Matches(r, expression.Criteria) && expression.LinkEntities.All(l => Joins(r, l))).ToList();
            var result = new EntityCollection { EntityName = expression.EntityName };
            IEnumerable<Entity> page = rows;
            var paging = expression.PageInfo;
            if (expression.TopCount != null)
            {
                page = rows.Take(expression.TopCount.Value);
            }
            else if (paging != null && paging.Count > 0)
            {
                var pageNumber = Math.Max(paging.PageNumber, 1);
                var skip = (pageNumber - 1) * paging.Count;
                var cookie = string.IsNullOrEmpty(paging.PagingCookie) ? null : XElement.Parse(paging.PagingCookie);
                if ((int?)cookie?.Attribute("page") == pageNumber - 1)
                    skip = rows.FindIndex(r => r.Id == (Guid)cookie.Elements().Single().Attribute("last")) + 1;
                page = rows.Skip(skip).Take(paging.Count).ToList();
                result.MoreRecords = skip + paging.Count < rows.Count;
                if (page.Any())
                {
                    result.PagingCookie = new XElement("cookie", new XAttribute("page", pageNumber),
                        new XElement(PrimaryIdName(expression.EntityName), new XAttribute("last", page.Last().Id.ToString("B")), new XAttribute("first", page.First().Id.ToString("B")))).ToString(SaveOptions.DisableFormatting);
                }
            }
            if (paging != null && paging.ReturnTotalRecordCount)
                result.TotalRecordCount = rows.Count;
            result.Entities.AddRange(page.Select(r => Project(r, expression.ColumnSet)));
            return result;
        }

        private bool Matches(Entity record, FilterExpression filter)
        {
            var parts = filter.Conditions.Select(c => Holds(record, c)).Concat(filter.Filters.Select(f => Matches(record, f))).ToList();
            return filter.FilterOperator == LogicalOperator.And ? parts.All(p => p) : !parts.Any() || parts.Any(p => p);
        }

        private bool Holds(Entity record, ConditionExpression condition)
        {
            var value = Value(record, condition.AttributeName);
            switch (condition.Operator)
            {
                case ConditionOperator.Equal:
                    return condition.Values.Any(v => Same(value, v));
                case ConditionOperator.NotEqual:
                    return value != null && !Same(value, condition.Values.Single());
                // Only Equal and NotEqual are handled in this stub. Any other operator throws
                // NotSupportedException, unlike CRM, which evaluates the full ConditionOperator
                // set.
                default:
                    throw new NotSupportedException("The condition operator " + condition.Operator + " is not supported.");
            }
        }

        private bool Joins(Entity record, LinkEntity link)
        {
            // Outer and natural joins throw here. CRM also supports them, for example a left outer
            // join.
            if (link.JoinOperator != JoinOperator.Inner)
                throw new NotSupportedException("The join " + link.JoinOperator + " is not supported.");
            var from = Value(record, link.LinkFromAttributeName);
            return Table(link.LinkToEntityName).Any(r => Same(from, Value(r, link.LinkToAttributeName)) && Matches(r, link.LinkCriteria) && link.LinkEntities.All(l => Joins(r, l)));
        }

        private object Value(Entity record, string attributeName) =>
            attributeName == PrimaryIdName(record.LogicalName) ? record.Id : record.GetAttributeValue<object>(attributeName);

        /// <summary>
        /// Lookups compare by id, option sets by value, text without regard to case.
        /// </summary>
        private static bool Same(object left, object right)
        {
            left = Plain(left);
            right = Plain(right);
            if (left == null || right == null)
                return false;
            if (left is Guid || right is Guid)
                return Guid.TryParse(left.ToString(), out var l) && Guid.TryParse(right.ToString(), out var r) && l == r;
            if (left is bool || right is bool)
                return Flag(left) == Flag(right);
            return string.Equals(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        private static object Plain(object value)
        {
            switch (value)
            {
                case EntityReference reference: return reference.Id;
                case OptionSetValue option: return option.Value;
                case Money money: return money.Value;
                case Enum number: return Convert.ToInt32(number);
                default: return value;
            }
        }

        private static bool Flag(object value) => value is bool flag ? flag : value.ToString() == "1" || "true".Equals(value.ToString(), StringComparison.OrdinalIgnoreCase);

        private static QueryExpression FromFetchXml(string fetchXml)
        {
            var fetch = XElement.Parse(fetchXml);
            var entity = fetch.Element("entity");
            var query = new QueryExpression((string)entity.Attribute("name")) { ColumnSet = Columns(entity), Criteria = Criteria(entity) };
            query.LinkEntities.AddRange(entity.Elements("link-entity").Select(l => Link(l, query.EntityName)));
            // The fetch element's top, distinct and aggregate attributes are not read here, while
            // CRM applies them.
            var count = (int?)fetch.Attribute("count");
            if (count != null)
                query.PageInfo = new PagingInfo { Count = count.Value, PageNumber = (int?)fetch.Attribute("page") ?? 1, PagingCookie = (string)fetch.Attribute("paging-cookie") };
            return query;
        }

        private static ColumnSet Columns(XElement entity) =>
            entity.Element("all-attributes") != null ? new ColumnSet(true) : new ColumnSet(entity.Elements("attribute").Select(a => (string)a.Attribute("name")).ToArray());

        private static FilterExpression Criteria(XElement parent)
        {
            var criteria = new FilterExpression();
            criteria.Filters.AddRange(parent.Elements("filter").Select(Filter));
            return criteria;
        }

        private static FilterExpression Filter(XElement filter)
        {
            var expression = new FilterExpression((string)filter.Attribute("type") == "or" ? LogicalOperator.Or : LogicalOperator.And);
            expression.Conditions.AddRange(filter.Elements("condition").Select(c => new ConditionExpression((string)c.Attribute("attribute"), Operator((string)c.Attribute("operator")), (string)c.Attribute("value"))));
            expression.Filters.AddRange(filter.Elements("filter").Select(Filter));
            return expression;
        }

        private static ConditionOperator Operator(string name)
        {
            switch (name)
            {
                case "eq": return ConditionOperator.Equal;
                case "ne":
                case "neq": return ConditionOperator.NotEqual;
                default: throw new NotSupportedException("The condition operator " + name + " is not supported.");
            }
        }

        private static LinkEntity Link(XElement link, string parentName)
        {
            // Every link-entity becomes an inner join whatever its link-type attribute says,
            // unlike CRM, where link-type outer gives a left outer join.
            var expression = new LinkEntity(parentName, (string)link.Attribute("name"), (string)link.Attribute("to"), (string)link.Attribute("from"), JoinOperator.Inner)
            {
                LinkCriteria = Criteria(link)
            };
            expression.LinkEntities.AddRange(link.Elements("link-entity").Select(l => Link(l, expression.LinkToEntityName)));
            return expression;
        }
    }
}
