/*
 * Reads a search text into a route and turns that route into the smart result. IntentClassify
 * picks the configured object whose caption appears in the text. It then adds conditions for the
 * audit phrases, for the today, week, month and year phrases, and for a user name found in the
 * text. AIRecommender runs those conditions as parameterised SQL over the object's table and
 * returns the matching ids as one SmartResult category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.FullTextSearch.Core
{
    /// <summary>
    /// Reads a search text as the search box's placeholder examples put it: the object it names and
    /// the conditions on its document status, creation date and creator.
    /// </summary>
    public class NLUInvoker
    {
        public const string DocumentStatusKey = "FDocumentStatus";
        public const string CreateDateKey = "FCreateDate";
        public const string CreatorKey = "FCreatorId";
        /// <summary>The document status of an audited record.</summary>
        public const string Audited = "C";

        /// <summary>The configured type whose caption the text names, the longest when several do; a configured type restricts it to that one.</summary>
        public NLURoute IntentClassify(string type, List<SearchType> types, string text)
        {
            var route = new NLURoute { Text = text };
            // Built-in types are never targets. A built-in request type lets any configured
            // caption match, while a form-id type allows only itself. When several captions match,
            // the longest wins, so '费用报销单' beats a shorter caption it contains.
            var target = types.Where(t => !SearchTypeManager.IsBuiltIn(t.Id) && !string.IsNullOrEmpty(t.Caption) && text.Contains(t.Caption))
                .Where(t => SearchTypeManager.IsBuiltIn(type) || StringUtils.EqualsIgnoreCase(t.Id, type))
                .OrderByDescending(t => t.Caption.Length).FirstOrDefault();
            // With no caption matched, SearchType stays null, and AIRecommender reads that as no
            // smart result.
            if (target == null) return route;
            route.SearchType = target.Id;
            route.Caption = target.Caption;
            // A context comes only with the SearchTypeList that GetSearchType builds. Any other
            // list yields a route with its type but no conditions.
            var ctx = (types as SearchTypeList)?.Context;
            if (ctx == null) return route;
            var info = FormMetaDataCache.GetCachedFormMetaData(ctx, target.Id).BusinessInfo;

            if (info.GetField(DocumentStatusKey) != null)
            {
                // The unaudited phrase is tested first, so a text holding both phrases gets only
                // the <> condition.
                if (text.Contains("未审核")) route.Conditions.Add(new NLUCondition { FieldKey = DocumentStatusKey, Operator = "<>", Value = Audited });
                else if (text.Contains("已审核")) route.Conditions.Add(new NLUCondition { FieldKey = DocumentStatusKey, Operator = "=", Value = Audited });
            }

            if (info.GetField(CreateDateKey) != null)
            {
                var today = DateTime.Today;
                // The week starts on Monday: Sunday (0) steps back (0+6)%7=6 days, and Wednesday
                // (3) steps back 2. Only the first phrase matched in the order today, week, month,
                // year is used.
                DateTime? start = text.Contains("今天") ? today
                    : text.Contains("本周") ? today.AddDays(-(((int)today.DayOfWeek + 6) % 7))
                    : text.Contains("本月") ? new DateTime(today.Year, today.Month, 1)
                    : text.Contains("本年") ? new DateTime(today.Year, 1, 1) : (DateTime?)null;
                if (start != null)
                {
                    // The end re-tests the phrases in the same order, so it pairs with the chosen
                    // start. It is exclusive: a month start on the 1st ends at the 1st of the next
                    // month.
                    var end = text.Contains("今天") ? start.Value.AddDays(1) : text.Contains("本周") ? start.Value.AddDays(7)
                        : text.Contains("本月") ? start.Value.AddMonths(1) : start.Value.AddYears(1);
                    route.Conditions.Add(new NLUCondition { FieldKey = CreateDateKey, Operator = ">=", Value = start.Value });
                    route.Conditions.Add(new NLUCondition { FieldKey = CreateDateKey, Operator = "<", Value = end });
                }
            }

            // Only a creator field that looks up base data is used. Its looked-up form is read in
            // full, the longest name found in the text wins, and that user's primary key becomes
            // the value.
            if (info.GetField(CreatorKey) is BaseDataField creator)
            {
                var user = FastResultSearcher.QueryForm(ctx, creator.LookUpObjectId, ", t.FName", "1=1")
                    .Where(u => !ObjectUtils.IsNullOrEmpty(u["FName"]) && text.Contains(ObjectUtils.GetString(u["FName"])))
                    .OrderByDescending(u => ObjectUtils.GetString(u["FName"]).Length).FirstOrDefault();
                if (user != null) route.Conditions.Add(new NLUCondition { FieldKey = CreatorKey, Operator = "=", Value = ObjectUtils.GetString(user["FID"]) });
            }
            return route;
        }
    }

    /// <summary>The smart result: the object that the text names, counted over its records that meet the text's conditions.</summary>
    public class AIRecommender
    {
        /// <summary>
        /// Only these operators reach the SQL; a condition with any other operator is dropped
        /// before the query.
        /// </summary>
        private static readonly string[] Operators = { "=", "<>", ">=", "<" };

        /// <summary>The SmartResult area, or null when the text names no configured object.</summary>
        public SearchResponse Search(string type, string text, List<SearchType> types, Kingdee.BOS.Core.DynamicForm.IDynamicFormView view)
        {
            var route = new NLUInvoker().IntentClassify(type, types, text);
            if (route.SearchType == null) return null;
            var conditions = route.Conditions.Where(c => Operators.Contains(c.Operator)).ToList();
            // Conditions are joined with AND, and each value is bound by position to @c0, @c1 and
            // so on; with no conditions, every record of the object matches. Example: a month
            // phrase alone gives 't.FCreateDate >= @c0 AND t.FCreateDate < @c1'.
            var where = conditions.Count == 0 ? "1=1" : string.Join(" AND ", conditions.Select((c, i) => $"t.{c.FieldKey} {c.Operator} @c{i}"));
            // DateTime values are bound as DateTime; every other value, including the audited
            // status and the user id, is bound as a string.
            var ids = FastResultSearcher.FindRecords(view.Context, route.SearchType, where,
                conditions.Select((c, i) => new SqlParam("@c" + i, c.Value is DateTime ? KDDbType.DateTime : KDDbType.String, c.Value)).ToArray());
            // The category's id is SmartResult, but its list opens the named object, filtered to
            // the ids found.
            return FastResultSearcher.Area(SearchResultAreaEnum.SmartResult,
                FastResultSearcher.BillListItem(SearchTypeEnum.SmartResult.ToString(), route.SearchType, "智能推荐：" + text, SearchTypeEnum.SmartResult, ids));
        }
    }
}
