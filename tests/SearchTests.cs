/*
 * Exercises the search box form from input to results. Setting the text or type runs a search, and
 * the panel receives its categories through setResultValue. Custom events reach result-list pages,
 * voice input and a fallback for unknown actions. Result reads the last value pushed to the panel,
 * whose first entry is a header holding the query text, and Item looks up an item by id among the
 * other categories. ResultList fires ShowSearchResult and loads the tree of the list it opens,
 * which the list tests then click through. The final test calls SearchTypeManager and NLUInvoker
 * directly, without the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.FullTextSearch.Core;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.JSON;
using Xunit;

namespace Kingdee.BOS.FullTextSearch.Tests
{
    public class SearchTests : IDisposable
    {
        private const string Bill = "ER_ExpenseReimbursement";
        private readonly HostPlatform _host = new HostPlatform();
        private readonly FormView _box;

        public SearchTests() { _box = _host.Open("BOS_AISearch"); }
        public void Dispose() => _host.Dispose();

        private Control Panel => _box.GetControl("FNLPSEARCHRESULTPANEL");
        private List<SearchResponse> Result => (List<SearchResponse>)Panel.LastCall("setResultValue");

        /// <summary>
        /// Skips the header, flattens each category's Data into SearchResultItems, and returns the
        /// first item with the id, or null when there is none.
        /// </summary>
        private static SearchResultItem Item(List<SearchResponse> result, string id) =>
            result.Skip(1).SelectMany(r => (List<object>)r.Data).Cast<SearchResultItem>().FirstOrDefault(i => i.Id == id);

        private FormView ResultList(string text)
        {
            // JSONObject builds the argument so the text is encoded as JSON rather than
            // concatenated into it.
            _box.FireCustomEvent("FNLPSEARCHRESULTPANEL", "ShowSearchResult", new JSONObject { ["type"] = "All", ["text"] = text }.ToJSONString());
            var list = _box.Children.Last();
            list.LoadTree();
            return list;
        }

        [Fact]
        public void SearchBoxOpensWithTypesAndHiddenPanel()
        {
            var combo = _box.GetControl<ComboFieldEditor>("FNLPSEARCHTYPE");
            // The type list holds the three fixed types followed by one per configured bill,
            // captioned with the bill's name, and All is selected.
            Assert.Equal(new[] { "All", "Menu", "CommonBill", Bill }, combo.Items.Select(i => i.EnumId));
            Assert.Equal("费用报销单", combo.Items[3].Caption.ToString());
            Assert.Equal("All", _box.Model.GetValue("FNLPSEARCHTYPE"));
            Assert.False(Panel.Visible);
            var text = _box.GetControl("FNLPSEARCHTEXT");
            // Six placeholder texts are set, and the text box is linked to the result panel as its
            // proxy.
            Assert.Equal(6, ((JSONArray)text.LastCall("setPlaceHodlerTexts")).Count);
            Assert.Equal("FNLPSEARCHRESULTPANEL", ((JSONObject)text.LastCall("setRelatedProxy"))["key"]);
            // Voice is configured with an empty appId and writes recognised text back through
            // setSearchText.
            var voice = (JSONObject)_box.GetControl("FNLPVOICE").LastCall("updateConfig");
            Assert.Equal("", voice["appId"]);
            Assert.Equal("setSearchText", ((JSONObject)voice["relatedProxyInfo"])["valueMethod"]);
        }

        [Fact]
        public void TypingSearchesAndBlankHides()
        {
            // Non-blank text shows the panel with header, Menu, CommonBill and Help. This text
            // matches 3 bills and no menus.
            _box.SetValue("FNLPSEARCHTEXT", "出差");
            Assert.True(Panel.Visible);
            Assert.Equal(new[] { "Header", "Menu", "CommonBill", "Help" }, Result.Select(r => r.Key));
            Assert.Equal("出差", Result[0].Data);
            Assert.Equal(3, Item(Result, Bill).Count);
            Assert.Equal(0, Item(Result, "Menu").Count);
            _box.SetValue("FNLPSEARCHTEXT", "费用");
            Assert.Equal(4, Item(Result, "Menu").Count);
            Assert.Equal(2, Item(Result, "Help").Count);
            // Whitespace-only text hides the panel instead of searching.
            _box.SetValue("FNLPSEARCHTEXT", " ");
            Assert.False(Panel.Visible);
        }

        [Fact]
        public void ChangingTypeSearchesAgainWithinThatType()
        {
            _box.SetValue("FNLPSEARCHTEXT", "BX0001");
            // Changing the type reruns the current text within that type. Menu returns only the
            // Menu category, while a bill id returns CommonBill holding that bill's one match.
            _box.SetValue("FNLPSEARCHTYPE", "Menu");
            Assert.Equal(new[] { "Header", "Menu" }, Result.Select(r => r.Key));
            _box.SetValue("FNLPSEARCHTYPE", Bill);
            Assert.Equal(new[] { "Header", "CommonBill" }, Result.Select(r => r.Key));
            Assert.Equal(1, Item(Result, Bill).Count);
        }

        [Fact]
        public void VoiceTextSearchesAndEmptyOrErrorDoNot()
        {
            // Recognised voice text is written into the box and searched. Empty text hides the
            // panel, and the error event shows the voice-initialisation failure message.
            _box.FireCustomEvent("FNLPVOICE", "Kingdee.BOS.XPF.KDVoiceRecProxy.Text", "{\"text\":\"用户\"}");
            Assert.Equal("用户", _box.GetControl("FNLPSEARCHTEXT").LastCall("setSearchText"));
            Assert.Equal(1, Item(Result, "Menu").Count);
            _box.FireCustomEvent("FNLPVOICE", "Kingdee.BOS.XPF.KDVoiceRecProxy.Text", "{\"text\":\"\"}");
            Assert.False(Panel.Visible);
            _box.FireCustomEvent("FNLPVOICE", "Kingdee.BOS.XPF.KDVoiceRecProxy.Error", "{}");
            Assert.Contains("语音初始化失败，请检查语音服务配置。", _box.Messages);
        }

        [Theory]
        [InlineData("未审核的费用报销单", 3)]
        [InlineData("张三本周创建的费用报销单", 2)]
        [InlineData("本月的单据状态是未审核的费用报销单", 2)]
        public void SmartSearchCountsThePlaceholderExamples(string text, int count)
        {
            // Each sentence yields a SmartResult item whose Count is the number of bills it
            // matches.
            _box.SetValue("FNLPSEARCHTEXT", text);
            Assert.Equal(count, Item(Result, "SmartResult").Count);
        }

        [Fact]
        public void ResultListShowsOneNodePerCategoryAndSelectsTheFirst()
        {
            // The result list opens as a new main tab titled with the quoted text. Each category
            // node shows its count, and the first node, Menu, is selected.
            var list = ResultList("费用报销单");
            var shown = _box.ShownForms.Last();
            Assert.Equal("BOS_AISearchResultList", shown.FormId);
            Assert.Equal(ShowType.MainNewTabPage, shown.OpenStyle.ShowType);
            Assert.Equal("\"费用报销单\"", list.GetControl("FLabelTitle").Text);
            var tree = list.GetControl<TreeView>("FTREEVIEW");
            Assert.Equal(new[] { "菜单(1)", "费用报销单(0)", "智能推荐：费用报销单(5)", "帮助(2)" }, tree.Nodes.Select(n => n.text));
            Assert.Equal("Menu", tree.LastCall("select"));
        }

        [Fact]
        public void ZeroCountSmartResultIsHiddenButOtherZeroCountsStay()
        {
            // A smart-result node appears only when its count is nonzero, while the Menu, bill and
            // Help nodes remain even at (0).
            var list = ResultList("已审核的费用报销单");
            Assert.Contains("智能推荐：已审核的费用报销单(2)", list.GetControl<TreeView>("FTREEVIEW").Nodes.Select(n => n.text));
            list = ResultList("李四今天创建的已审核的费用报销单");
            Assert.Equal(new[] { "菜单(0)", "费用报销单(0)", "帮助(0)" }, list.GetControl<TreeView>("FTREEVIEW").Nodes.Select(n => n.text));
        }

        [Fact]
        public void ClickingNodesOpensTheirPages()
        {
            // Node pages open inside FPanelContent. The Menu page groups the four matching menus
            // under a single row.
            var list = ResultList("费用");
            list.ClickTreeNode("Menu");
            var menuPage = list.Children.Last();
            Assert.Equal("FPanelContent", list.ShownForms.Last().OpenStyle.TagetKey);
            var rows = (JSONArray)((JSONObject)menuPage.GetControl("FH5CardMainSystemMenuFlowLayout").LastCall("setRightPanelData"))["children"];
            var row = (JSONObject)Assert.Single(rows);
            Assert.Equal("费用报销", row["title"]);
            Assert.Equal(new[] { "费用报销单", "费用项目", "费用分析报表", "费用旧版报表" }, ((JSONArray)row["children"]).Cast<JSONObject>().Select(c => c["text"]));

            // The bill node lists only the matching bills, 1001, 1003 and 1005 for this text.
            var bills = ResultList("出差");
            bills.ClickTreeNode(Bill);
            Assert.Equal(new[] { "1001", "1003", "1005" }, bills.Children.Last().Rows.Select(r => r["FID"]));

            // The Help page receives its two items through setResultValue.
            list.ClickTreeNode("Help");
            var help = (JSONObject)list.Children.Last().GetControl("FPanelNLPContent").LastCall("setResultValue");
            Assert.Equal(2, ((JSONArray)help["items"]).Count);
        }

        [Fact]
        public void RecordCountRefreshUpdatesTheSelectedNode()
        {
            var list = ResultList("费用报销单");
            list.ClickTreeNode(Bill);
            // A record count sent from the client replaces the count in the selected node's
            // caption, so (0) becomes (7).
            list.FireCustomEvent("FTREEVIEW", "AIRefreshRecordCount", "{\"recordcount\":7}");
            Assert.Contains("费用报销单(7)", list.GetControl<TreeView>("FTREEVIEW").Nodes.Select(n => n.text));
        }

        [Fact]
        public void OtherPanelEventsGoToTheExecutor()
        {
            // UpdateTreeViewData searches like typing does. An unknown action ends up as a
            // main-page message that names it.
            _box.FireCustomEvent("FNLPSEARCHRESULTPANEL", "UpdateTreeViewData", "{\"type\":\"Menu\",\"text\":\"用户\"}");
            Assert.Equal(1, Item(Result, "Menu").Count);
            _box.FireCustomEvent("FNLPSEARCHRESULTPANEL", "NoSuchAction", "{}");
            Assert.Contains(_host.MainPage.Messages, m => m.Contains("NoSuchAction"));

            var list = ResultList("费用");
            list.ClickTreeNode("Help");
            var help = list.Children.Last();
            // On a Help page, ShowMenuList opens the system-menu result page, while an unknown
            // action is logged as an error instead of shown.
            help.FireCustomEvent("FPanelNLPContent", "ShowMenuList", "{\"text\":\"用户\"}");
            Assert.Equal("BOS_AISearchResultSysMenu", help.ShownForms.Last().FormId);
            help.FireCustomEvent("FPanelNLPContent", "NoSuchAction", "{}");
            Assert.Contains(_host.Calls, c => c.StartsWith("Log.Error") && c.Contains("NoSuchAction"));
        }

        [Fact]
        public void NluReadsStatusPeriodCreatorAndTheLongestCaption()
        {
            var types = new SearchTypeManager().GetSearchType(_box);
            // Adds a type whose caption is a shorter part of the bill's caption. The bill must
            // still win, because the longest matching caption is chosen.
            types.Add(new SearchType { Id = "BD_Expense", Caption = "报销单" });
            var route = new NLUInvoker().IntentClassify("All", types, "张三本月已审核的费用报销单");
            Assert.Equal(Bill, route.SearchType);
            // Conditions come in the order status, period start, period end, creator. The month
            // wording starts the period on the first of the current month, and the creator name
            // maps to user id 100001.
            Assert.Equal(new[] { "FDocumentStatus =", "FCreateDate >=", "FCreateDate <", "FCreatorId =" }, route.Conditions.Select(c => c.FieldKey + " " + c.Operator));
            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), route.Conditions[1].Value);
            Assert.Equal("100001", route.Conditions[3].Value);
            // With type Menu no search type is routed. With a specific type the route keeps that
            // type even when the text names another bill.
            Assert.Null(new NLUInvoker().IntentClassify("Menu", types, "菜单").SearchType);
            Assert.Equal("BD_Expense", new NLUInvoker().IntentClassify("BD_Expense", types, "费用报销单").SearchType);
        }
    }
}
