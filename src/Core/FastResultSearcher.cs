/*
 * Builds the fast part of a search result from a type and a text. A Menu area counts matching
 * menus, a CommonBill area holds one category per enabled configured object and counts records
 * whose searchable fields contain the text, and a Help area counts matching help topics. Each
 * category carries one action whose arguments SearchActionExecutor.Execute later parses to open
 * its page. Every lookup goes through QueryForm, which writes SQL over a form's first entity table
 * aliased t and matches the text with LIKE '%text%'.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.FullTextSearch.Core
{
    /// <summary>The categories found by text: menus, the configured objects' records and help topics.</summary>
    public class FastResultSearcher
    {
        public const string MenuFormId = "BOS_CONSOLEFUNCDETAIL";
        public const string HelpFormId = "BOS_HelpTopic";

        /// <summary>
        /// Menus for All and Menu; each enabled configured object for All and CommonBill, or just the
        /// object whose form id is the type; help topics for All.
        /// </summary>
        public List<SearchResponse> Search(string type, string text, List<SearchType> types, IDynamicFormView view)
        {
            var ctx = view.Context;
            var all = StringUtils.EqualsIgnoreCase(type, SearchTypeEnum.All.ToString());
            // Any type other than All, Menu and CommonBill is taken as a configured object's form
            // id, which narrows the CommonBill area to that object.
            var billFormId = SearchTypeManager.IsBuiltIn(type) ? null : type;
            var result = new List<SearchResponse>();
            // The Menu area only counts the menus; the ShowMenuList action queries them again from
            // the text argument.
            if (all || StringUtils.EqualsIgnoreCase(type, SearchTypeEnum.Menu.ToString()))
                result.Add(Area(SearchResultAreaEnum.Menu, Item("Menu", "菜单", SearchTypeEnum.Menu, FindMenus(ctx, text).Count, SearchActionEnum.ShowMenuList, new JSONObject { ["text"] = text })));
            // A form-id type also yields a CommonBill area. The area is added even when no enabled
            // configuration matches and its Data list is empty.
            if (all || billFormId != null || StringUtils.EqualsIgnoreCase(type, SearchTypeEnum.CommonBill.ToString()))
                result.Add(new SearchResponse
                {
                    Key = SearchResultAreaEnum.CommonBill.ToString(),
                    Data = SearchTypeManager.GetEnabledConfigs(ctx)
                        .Where(cfg => billFormId == null || StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(cfg["ObjectTypeId_Id"]), billFormId))
                        .Select(cfg => (object)BillItem(ctx, cfg, text)).ToList()
                });
            // Help topics are counted only for All.
            if (all)
                result.Add(Area(SearchResultAreaEnum.Help, Item("Help", "帮助", SearchTypeEnum.Help, FindHelp(ctx, text).Count, SearchActionEnum.ShowHelpList, new JSONObject { ["text"] = text })));
            return result;
        }

        /// <summary>
        /// Wraps a single item in an area keyed by the area's name.
        /// </summary>
        internal static SearchResponse Area(SearchResultAreaEnum area, SearchResultItem item) =>
            new SearchResponse { Key = area.ToString(), Data = new List<object> { item } };

        /// <summary>
        /// Action is an array holding one SearchAction, whose Key is the action's name and whose
        /// Args are the arguments that Execute parses.
        /// </summary>
        internal static SearchResultItem Item(string id, string name, SearchTypeEnum type, int count, SearchActionEnum action, JSONObject args) =>
            new SearchResultItem { Id = id, Name = name, Type = type.ToString(), Count = count, Action = new object[] { new SearchAction { Key = action.ToString(), Args = args } } };

        private static SearchResultItem BillItem(Context ctx, DynamicObject cfg, string text)
        {
            var formId = ObjectUtils.GetString(cfg["ObjectTypeId_Id"]);
            // The configured object's metadata; its primary-key name and its field lookups drive
            // the SQL below.
            var info = FormMetaDataCache.GetCachedFormMetaData(ctx, formId).BusinessInfo;
            var pk = info.GetForm().PkFieldName;
            // Only entry rows marked IsSuppSearch count, and field keys the form lacks are
            // dropped. A header field becomes a direct LIKE on t. A field of another entity
            // becomes an EXISTS over that entity's table, joined by its FID to t's primary key.
            // Example: header FBillNo and entry FNote with primary key FID give 't.FBillNo LIKE
            // @text OR EXISTS (SELECT 1 FROM <entry table> e WHERE e.FID=t.FID AND e.FNote LIKE
            // @text)'.
            var conditions = ((DynamicObjectCollection)cfg["ESEntityCfgEntry"])
                .Where(r => System.Convert.ToBoolean(r["IsSuppSearch"])).Select(r => info.GetField(ObjectUtils.GetString(r["FieldKey"]))).Where(f => f != null)
                .Select(f => f.Entity is HeadEntity ? $"t.{f.Key} LIKE @text" : $"EXISTS (SELECT 1 FROM {f.Entity.TableName} e WHERE e.FID=t.{pk} AND e.{f.Key} LIKE @text)")
                .ToList();
            // With no searchable field, the object gets an empty id list and a count of zero, and
            // no query with an empty WHERE is run.
            var ids = conditions.Count == 0 ? new List<string>()
                : FindRecords(ctx, formId, string.Join(" OR ", conditions), new SqlParam("@text", KDDbType.String, "%" + text + "%"));
            // The form id serves as both the category id and the list's form id; the name is the
            // referenced object's Name, read as empty when that object is absent.
            return BillListItem(formId, formId, ObjectUtils.GetString((cfg["ObjectTypeId"] as DynamicObject)?["Name"]), SearchTypeEnum.CommonBill, ids);
        }

        /// <summary>A category whose action opens the object's list filtered to these records.</summary>
        internal static SearchResultItem BillListItem(string id, string formId, string name, SearchTypeEnum type, List<string> ids)
        {
            // The ids travel as a JSON array in the action's arguments, and Count is the number of
            // ids, so the count matches the list that opens.
            var idArray = new JSONArray();
            idArray.AddRange(ids);
            return Item(id, name, type, ids.Count, SearchActionEnum.ShowBillList, new JSONObject { ["formId"] = formId, ["ids"] = idArray });
        }

        /// <summary>The ids of the object's records that meet a condition over its table, aliased t.</summary>
        internal static List<string> FindRecords(Context ctx, string formId, string where, params SqlParam[] parameters) =>
            QueryForm(ctx, formId, "", where, parameters).Select(r => ObjectUtils.GetString(r["FID"])).ToList();

        /// <summary>The rows of a form's table, aliased t, that meet a condition: the primary key as FID, then the columns asked for.</summary>
        internal static List<Dictionary<string, object>> QueryForm(Context ctx, string formId, string columns, string where, params SqlParam[] parameters)
        {
            // The query reads the first entity's table. Columns must start with a comma, since
            // they follow 'AS FID'; an empty string selects the key alone.
            var info = FormMetaDataCache.GetCachedFormMetaData(ctx, formId).BusinessInfo;
            return DBUtils.Query(ctx, $"SELECT t.{info.GetForm().PkFieldName} AS FID{columns} FROM {info.Entrys[0].TableName} t WHERE {where}", parameters);
        }

        /// <summary>Menus whose number or name contains the text, as the system menu page reads them.</summary>
        public static JSONArray FindMenus(Context ctx, string text)
        {
            // Each value is read by column name from t.*; id comes from the FID alias of the
            // primary key.
            var menus = new JSONArray();
            menus.AddRange(Query(ctx, MenuFormId, "FNumber LIKE @text OR FName LIKE @text", text).Select(r => new JSONObject
            {
                ["appId"] = r["FAppId"], ["appName"] = r["FAppName"], ["cloudName"] = r["FCloudName"], ["id"] = r["FID"], ["fname"] = r["FName"]
            }));
            return menus;
        }

        /// <summary>Help topics whose title or content contains the text.</summary>
        public static JSONArray FindHelp(Context ctx, string text)
        {
            var topics = new JSONArray();
            topics.AddRange(Query(ctx, HelpFormId, "FTitle LIKE @text OR FContent LIKE @text", text).Select(r => new JSONObject
            {
                ["title"] = r["FTitle"], ["content"] = r["FContent"], ["url"] = r["FUrl"]
            }));
            return topics;
        }

        /// <summary>
        /// Wraps the text in % for a contains match; any % or _ inside the text also acts as a LIKE
        /// wildcard.
        /// </summary>
        private static List<Dictionary<string, object>> Query(Context ctx, string formId, string where, string text) =>
            QueryForm(ctx, formId, ", t.*", where, new SqlParam("@text", KDDbType.String, "%" + text + "%"));
    }
}
