/*
 * Fires result-panel events on the search box and checks what the menu actions do to the main
 * page, the often-used functions table and the host's call log. Panel wraps an already-encoded
 * JSON array of app id and menu id into the methodParam payload that FormGo and AddToUsualFun
 * read. Shown skips the first form on the main page, so only forms opened by these actions are
 * counted. Each test builds its own host and search box, and Dispose releases the host.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.ServiceHelper;
using Xunit;

namespace Kingdee.BOS.FullTextSearch.Tests
{
    public class MenuTests : IDisposable
    {
        private readonly HostPlatform _host = new HostPlatform();
        private readonly FormView _box;

        public MenuTests() { _box = _host.Open("BOS_AISearch"); }
        public void Dispose() => _host.Dispose();

        /// <summary>The forms shown on the main page after the search box.</summary>
        private System.Collections.Generic.IEnumerable<DynamicFormShowParameter> Shown => _host.MainPage.ShownForms.Skip(1);

        /// <summary>
        /// methodParam is spliced in raw, so callers must pass valid JSON such as ["FIN","M001"].
        /// </summary>
        private void Panel(string action, string methodParam) =>
            _box.FireCustomEvent("FNLPSEARCHRESULTPANEL", action, "{\"methodParam\":" + methodParam + "}");

        /// <summary>
        /// Ordering by FSeq makes Last() the most recently added function.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> OftenFunctions() =>
            DBUtils.Query(_host.Context, "SELECT * FROM T_BAS_OFTENFUNC ORDER BY FSeq");

        [Fact]
        public void FormGoShowsTheMenusFormOnTheMainPage()
        {
            // A known menu opens its form on the main page with the default open type and sends
            // the main-page action.
            Panel("FormGo", "[\"FIN\",\"M001\"]");
            var shown = Shown.Single();
            Assert.Equal("ER_ExpenseReimbursement", shown.FormId);
            Assert.Equal(OpenType.Default, shown.OpenStyle.OpenType);
            Assert.Contains("SendDynamicFormAction MainPage", _host.Calls);
        }

        [Fact]
        public void FormGoIgnoresMissingIdsAndShowsUnknownOnes()
        {
            // A one-element array, an empty menu id and the start page are all ignored. Nothing is
            // shown and no NetWorkCtrl call is made.
            Panel("FormGo", "[\"M001\"]");
            Panel("FormGo", "[\"FIN\",\"\"]");
            Panel("FormGo", "[\"FIN\",\"start_page\"]");
            Assert.Empty(Shown);
            Assert.DoesNotContain(_host.Calls, c => c.StartsWith("NetWorkCtrl"));
            // An unknown menu id shows nothing and reports that id as missing or disabled.
            Panel("FormGo", "[\"FIN\",\"M999\"]");
            Assert.Empty(Shown);
            Assert.Contains("菜单不存在或已被禁用：M999", _box.Messages);
        }

        [Fact]
        public void ShowAppMenuFollowsTheMenusMarks()
        {
            // The menu's marks choose the route. M003 goes through LoginAndNewKDS, and M004
            // reaches ER_OldReport only through OpenQingAnalysisCenter. M103 is opened by the
            // client, so nothing appears on the main page.
            Panel("FormGo", "[\"FIN\",\"M003\"]");
            Assert.Contains("LoginAndNewKDS KDS_Report", _host.Calls);
            Panel("FormGo", "[\"FIN\",\"M004\"]");
            Assert.DoesNotContain(_host.Calls, c => c.Contains("ER_OldReport") && !c.StartsWith("OpenQingAnalysisCenter"));
            Panel("FormGo", "[\"SYS\",\"M103\"]");
            Assert.Contains("OpenByClient BOS_AISearchTest", _host.Calls);
            Assert.Empty(Shown);

            // On a WPF client the same menu is shown on the main page in a new window instead.
            _host.Context.ClientType = ClientType.WPF;
            Panel("FormGo", "[\"SYS\",\"M103\"]");
            var shown = Shown.Single();
            Assert.Equal("BOS_AISearchTest", shown.FormId);
            Assert.Equal(OpenType.NewWindow, shown.OpenStyle.OpenType);
        }

        [Fact]
        public void AddToUsualFunSavesOnceWithTheNextSequence()
        {
            // The added row takes sequence 2, the next after the existing row, with creator 100001
            // and the menu's number and name. It is followed by one refresh call.
            Panel("AddToUsualFun", "[\"FIN\",\"M001\"]");
            var added = OftenFunctions().Last();
            Assert.Equal(new object[] { "M001", "100001", 2L, "ER001", "费用报销单" },
                new[] { added["FSubFuncId"], added["FCreatorid"], added["FSeq"], added["FNumber"], added["FName"] });
            Assert.Equal(new[] { "添加成功！" }, _box.Messages);
            Assert.Single(_host.Calls, "RefreshWhenOftenFunctionChanged");

            // Adding the same menu again is refused with a message and triggers no second refresh.
            Panel("AddToUsualFun", "[\"FIN\",\"M001\"]");
            Assert.Equal(2, OftenFunctions().Count);
            Assert.Equal("该功能已经添加！", _box.Messages.Last());
            Assert.Single(_host.Calls, "RefreshWhenOftenFunctionChanged");

            // An unknown menu and a missing menu id both add nothing and show no message. The row
            // and message counts therefore stay at two.
            Panel("AddToUsualFun", "[\"FIN\",\"M999\"]");
            Panel("AddToUsualFun", "[\"FIN\"]");
            Assert.Equal(2, OftenFunctions().Count);
            Assert.Equal(2, _box.Messages.Count);
        }

        [Fact]
        public void ClickingAMenuCardOpensTheMenu()
        {
            // Opens the result list for the text, loads its tree, opens the Menu page and clicks
            // card M101, which shows the user form on the main page.
            _box.FireCustomEvent("FNLPSEARCHRESULTPANEL", "ShowSearchResult", "{\"type\":\"All\",\"text\":\"用户\"}");
            var list = _box.Children.Last();
            list.LoadTree();
            list.ClickTreeNode("Menu");
            list.Children.Last().ClickButton("M101");
            Assert.Equal("BOS_User", Shown.Single().FormId);
        }
    }
}
