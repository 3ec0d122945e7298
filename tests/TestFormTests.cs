/*
 * Presses the test form's buttons, each of which reads a text field and writes JSON into a remarks
 * field, and checks that JSON; one test also drives the sync-log filter form. Click sets the
 * input, presses the button and returns the output field. A null result therefore means the button
 * left the output empty for that input. Each test gets its own host and form, and Dispose releases
 * the host.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Kingdee.BOS.FullTextSearch.Tests
{
    public class TestFormTests : IDisposable
    {
        private readonly HostPlatform _host = new HostPlatform();
        private readonly FormView _form;

        public TestFormTests() { _form = _host.Open("BOS_AISearchTest"); }
        public void Dispose() => _host.Dispose();

        private string Click(string button, string field, string value, string result)
        {
            _form.SetValue(field, value);
            _form.ClickButton(button);
            return (string)_form.Model.GetValue(result);
        }

        [Fact]
        public void MetadataButtonWritesTheFormsFields()
        {
            // Null input writes nothing. A form id writes indented metadata JSON with FormId and
            // field keys FNumber then FName, and an unknown id leaves the previous JSON unchanged.
            Assert.Null(Click("FButton", "FText", null, "FRemarks"));
            var json = Click("FButton", "FText", "BD_Expense", "FRemarks");
            Assert.Contains("\n    \"FormId\": \"BD_Expense\"", json);
            Assert.Equal(new[] { "FNumber", "FName" }, JObject.Parse(json)["Fields"].Select(f => (string)f["Key"]));
            Assert.Equal(json, Click("FButton", "FText", "NO_SUCH_FORM", "FRemarks"));
        }

        [Fact]
        public void RecommendationButtonWritesTheSmartResult()
        {
            // Blank text writes nothing, and a sentence writes the SmartResult category with a
            // count of 3.
            Assert.Null(Click("FButton2", "FText1", " ", "FRemarks1"));
            var json = JObject.Parse(Click("FButton2", "FText1", "未审核的费用报销单", "FRemarks1"));
            Assert.Equal("SmartResult", (string)json["Key"]);
            Assert.Equal(3, (int)json["Data"][0]["Count"]);
        }

        [Fact]
        public void NluButtonWritesTheRoute()
        {
            // A creator in the sentence becomes the single condition, with that user's id as its
            // value. Null text still writes a route, but one with no search type.
            var json = JObject.Parse(Click("FButton21", "FText11", "李四创建的费用报销单", "FRemarks2"));
            Assert.Equal("ER_ExpenseReimbursement", (string)json["SearchType"]);
            Assert.Equal("100002", (string)json["Conditions"].Single()["Value"]);
            Assert.Null((string)JObject.Parse(Click("FButton21", "FText11", null, "FRemarks2"))["SearchType"]);
        }

        [Fact]
        public void ResultListButtonOpensTheTreeOfItsText()
        {
            // The result list for the text opens in a new main tab, showing Menu, bill and Help
            // nodes. Null text is passed on as an empty string in the args JSON.
            _form.SetValue("FText1", "报销");
            _form.ClickButton("FButton1");
            Assert.Equal(ShowType.MainNewTabPage, _form.ShownForms.Single().OpenStyle.ShowType);
            var list = _form.Children.Single();
            list.LoadTree();
            Assert.Equal(new[] { "菜单(1)", "费用报销单(0)", "帮助(2)" }, list.GetControl<TreeView>("FTREEVIEW").Nodes.Select(n => n.text));
            _form.SetValue("FText1", null);
            _form.ClickButton("FButton1");
            Assert.Equal("", JObject.Parse((string)_form.ShownForms[1].CustomParams["args"])["text"]);
        }

        [Fact]
        public void FastSearchButtonWritesCompactCategories()
        {
            // Empty text writes nothing. Otherwise the button writes a single-line JSON array of
            // the Menu, CommonBill and Help categories, with no header.
            Assert.Null(Click("FBtnFastSearch", "FFastSearchText", "", "FRemarks3"));
            var json = Click("FBtnFastSearch", "FFastSearchText", "出差", "FRemarks3");
            Assert.DoesNotContain("\n", json);
            Assert.Equal(new[] { "Menu", "CommonBill", "Help" }, JArray.Parse(json).Select(a => (string)a["Key"]));
        }

        [Fact]
        public void SyncLogFilterRefusesAStartAfterTheEnd()
        {
            // OK succeeds with only a start date set. It fails with one message when the start is
            // after the end, and succeeds again once both dates are equal.
            var filter = _host.Open("BOS_ESSynLogFilter");
            filter.SetValue("FStartDate", new DateTime(2026, 5, 2));
            Assert.True(filter.ClickButton("FBTNOK"));
            filter.SetValue("FEndDate", new DateTime(2026, 5, 1));
            Assert.False(filter.ClickButton("FBTNOK"));
            Assert.Equal(new[] { "开始日期不能大于结束日期！" }, filter.Messages);
            filter.SetValue("FEndDate", new DateTime(2026, 5, 2));
            Assert.True(filter.ClickButton("FBTNOK"));
        }
    }
}
