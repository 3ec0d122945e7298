/*
 * Assembles a full search result and carries out the actions its categories hold. Search puts a
 * Header holding the text first, then the fast areas, and for the All type places the smart area
 * just before Help. Execute parses the JSON arguments that an action carries. UpdateTreeViewData
 * returns a fresh result, while the show actions open a page inside the result list's content
 * panel and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.JSON;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.FullTextSearch.Core
{
    /// <summary>Runs a search and the actions of its result categories.</summary>
    public class SearchActionExecutor
    {
        /// <summary>The page of the result list in which a category's page opens.</summary>
        public const string ContentPanelKey = "FPanelContent";

        /// <summary>The search box's result: a configured object's type searches that object alone.</summary>
        public object SearchCondition(IDynamicFormView view, SearchRequest request) =>
            Search(view, string.IsNullOrEmpty(request.BillFormId) ? request.Type : request.BillFormId, request.Text);

        /// <summary>The Header with the text, then the menu, object, smart and help categories that the type asks for.</summary>
        public static List<SearchResponse> Search(IDynamicFormView view, string type, string text)
        {
            // The types are read once and shared by both searchers, so the smart reading sees the
            // same configured objects as the fast areas.
            var types = new SearchTypeManager().GetSearchType(view);
            var result = new List<SearchResponse> { new SearchResponse { Key = SearchResultAreaEnum.Header.ToString(), Data = text } };
            result.AddRange(new FastResultSearcher().Search(type, text, types, view));
            // A smart result comes only for All; a form-id type from SearchCondition gets none.
            var smart = StringUtils.EqualsIgnoreCase(type, SearchTypeEnum.All.ToString()) ? new AIRecommender().Search(type, text, types, view) : null;
            if (smart != null)
            {
                // Inserting at Help's index keeps the order Header, Menu, CommonBill, SmartResult,
                // Help; with no Help area, the smart area goes last.
                var help = result.FindIndex(r => r.Key == SearchResultAreaEnum.Help.ToString());
                result.Insert(help < 0 ? result.Count : help, smart);
            }
            return result;
        }

        /// <summary>Runs an action with its JSON arguments; only UpdateTreeViewData answers, with the search result.</summary>
        public static object Execute(IDynamicFormView view, SearchActionEnum action, string args)
        {
            // Blank arguments, or a parse that gives null, become an empty object, so a missing
            // key reads as absent rather than throwing here.
            var arg = string.IsNullOrWhiteSpace(args) ? new JSONObject() : JSONObject.Parse(args) ?? new JSONObject();
            var text = ObjectUtils.GetString(arg["text"]);
            switch (action)
            {
                case SearchActionEnum.UpdateTreeViewData:
                    var type = ObjectUtils.GetString(arg["type"]);
                    // An empty type means All.
                    return Search(view, type.Length == 0 ? SearchTypeEnum.All.ToString() : type, text);
                case SearchActionEnum.ShowMenuList:
                    // The menus are queried again here from the text; the category's count is not
                    // reused.
                    ShowPage(view, new DynamicFormShowParameter { FormId = "BOS_AISearchResultSysMenu" }, "MenuData", FastResultSearcher.FindMenus(view.Context, text));
                    break;
                case SearchActionEnum.ShowHelpList:
                    ShowPage(view, new DynamicFormShowParameter { FormId = "BOS_AISearchHelpList" }, "HelpData",
                        new JSONObject { ["text"] = text, ["items"] = FastResultSearcher.FindHelp(view.Context, text) });
                    break;
                case SearchActionEnum.ShowBillList:
                    var list = new ListShowParameter { FormId = ObjectUtils.GetString(arg["formId"]), IsShowQuickFilter = false };
                    var ids = (arg["ids"] as JSONArray ?? new JSONArray()).Select(ObjectUtils.GetString).ToList();
                    var pk = FormMetaDataCache.GetCachedFormMetaData(view.Context, list.FormId).BusinessInfo.GetForm().PkFieldName;
                    // An empty id list filters with 1=0, so the list opens empty instead of
                    // unfiltered. Otherwise each id is bound in order as @id0, @id1 and so on,
                    // against the object's primary key.
                    list.ListFilterParameter.Filter = ids.Count == 0 ? "1=0" : $"{pk} IN ({string.Join(",", ids.Select((id, i) => "@id" + i))})";
                    list.ListFilterParameter.SqlParams.AddRange(ids.Select((id, i) => new SqlParam("@id" + i, KDDbType.String, id)));
                    ShowPage(view, list, null, null);
                    break;
            }
            // Actions with no case here, such as FormGo or AddToUsualFun, do nothing and return
            // null.
            return null;
        }

        private static void ShowPage(IDynamicFormView view, DynamicFormShowParameter parameter, string dataKey, object data)
        {
            // Each page gets a fresh page id and opens inside the content panel; data, when given,
            // is passed under dataKey in the custom complex parameters.
            parameter.PageId = Guid.NewGuid().ToString();
            parameter.OpenStyle.ShowType = ShowType.InContainer;
            parameter.OpenStyle.TagetKey = ContentPanelKey;
            if (dataKey != null) parameter.CustomComplexParams[dataKey] = data;
            view.ShowForm(parameter);
        }
    }
}
