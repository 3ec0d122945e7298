/*
 * Drives the search-entity configuration list through its toolbar buttons and checks the database
 * rows, messages and host calls that result. xUnit builds the class once per test. Each run
 * therefore gets a new HostPlatform and list, and Dispose releases the host afterwards. The
 * constructor writes the search-service setting before opening the list, so the buttons that need
 * it start out configured. Assertions read tables directly through Query, and their expected ids
 * and counts rest on the data the host seeds, which includes exactly one config row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.FullTextSearch.ServiceHelper;
using Kingdee.BOS.ServiceHelper;
using Xunit;

namespace Kingdee.BOS.FullTextSearch.Tests
{
    public class ConfigListTests : IDisposable
    {
        private readonly HostPlatform _host = new HostPlatform();
        private readonly FormView _list;

        public ConfigListTests()
        {
            // This must run before OpenList so the list sees the service as configured. A test
            // that clears the setting does not need to restore it, because the next test's
            // constructor sets it again.
            Settings.SearchService(true);
            _list = _host.OpenList("BOS_ESEntityCfg");
        }

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Returns each row as a column-name-to-value map, so tests can check what the UI wrote
        /// without going through the service helpers.
        /// </summary>
        private List<Dictionary<string, object>> Query(string sql) => DBUtils.Query(_host.Context, sql);

        [Fact]
        public void ReSyncResetsTheStatusAndFillsThePresetConfigsLog()
        {
            // With no rows selected, re-sync only shows the selection prompt and never refreshes
            // the list.
            _list.ClickBarItem("btnReSyn");
            Assert.Equal(new[] { "没有选择任何数据，请先选择数据！" }, _list.Messages);
            Assert.DoesNotContain(_host.Calls, c => c.StartsWith("Refresh"));

            // Moves the config to a status other than '1', so the reset performed by re-sync
            // becomes observable.
            DBUtils.Execute(_host.Context, "UPDATE T_ES_ENTITYCFG SET FSynStatus='2'");
            _list.SelectRows(0);
            _list.ClickBarItem("btnReSyn");
            Assert.Equal("1", Query("SELECT FSynStatus FROM T_ES_ENTITYCFG").Single()["FSynStatus"]);
            // Re-sync fills the bill log with one pending row per bill. Ordering by FBillId lets
            // the five ids compare in sequence.
            var log = Query("SELECT FBillId, FStatus FROM T_ER_EXPENSEREIMB_ESLOG ORDER BY FBillId");
            Assert.Equal(new[] { "1001", "1002", "1003", "1004", "1005" }, log.Select(r => r["FBillId"]));
            Assert.All(log, r => Assert.Equal(ESEntityConfigServiceHelper.LogPending, r["FStatus"]));
            Assert.Equal("重新同步成功！", _list.Messages.Last());
            // After success the list must refresh itself by its own page id.
            Assert.Contains("Refresh " + _list.PageId, _host.Calls);
        }

        [Fact]
        public void EnableCountsTheConfigsItEnabled()
        {
            _list.ClickBarItem("btnEnable");
            Assert.Equal(new[] { "没有选择任何数据，请先选择数据！" }, _list.Messages);
            // Adds a second, disabled config so that two rows can be selected.
            DBUtils.Execute(_host.Context, "INSERT INTO T_ES_ENTITYCFG (FID, FObjectTypeId, FIsEnable, FSynStatus) VALUES ('9', 'BD_Expense', 0, '0')");
            // Refreshes so the new row exists at index 1 before it is selected.
            _list.Refresh();
            _list.SelectRows(0, 1);
            // Two rows are selected but one is reported. A repeat enable of an id counts zero (see
            // the helper test), so the count covers only rows that actually changed.
            _list.ClickBarItem("btnEnable");
            Assert.Equal("成功启用1条记录！", _list.Messages.Last());
            // Afterwards every config row is enabled with sync status '1'. FIsEnable reads back as
            // a long.
            Assert.All(Query("SELECT FIsEnable, FSynStatus FROM T_ES_ENTITYCFG"), r => Assert.Equal((1L, "1"), ((long)r["FIsEnable"], (string)r["FSynStatus"])));
        }

        [Fact]
        public void NewNeedsTheSearchServiceSettings()
        {
            // Without the setting, New shows a message that names ESServerUrl and opens no child
            // form.
            Settings.SearchService(false);
            _list.ClickBarItem("tbSNew");
            Assert.Contains("ESServerUrl", _list.Messages.Single());
            Assert.Empty(_list.Children);
            Settings.SearchService(true);
            _list.ClickBarItem("tbSNew");
            Assert.Equal("BOS_ESEntityCfg", _list.Children.Single().Metadata.Id);
            // Import is clicked once with the setting and once without. Together with New, the
            // list ends up with two child forms.
            _list.ClickBarItem("btnImportPreData");
            Settings.SearchService(false);
            _list.ClickBarItem("btnImportPreData");
            Assert.Equal(2, _list.Children.Count);
        }

        [Fact]
        public void ImportCreatesConfigsFromPresetsAndReportsTheConfiguredOnes()
        {
            // Import preset data opens the preset list as a new main tab with the preset-list
            // title.
            _list.ClickBarItem("btnImportPreData");
            var presets = _list.Children.Single();
            Assert.Equal(ShowType.MainNewTabPage, _list.ShownForms.Single().OpenStyle.ShowType);
            Assert.Equal("全局搜索对象系统预置列表", presets.Title);
            // Importing with nothing selected only prompts and keeps the preset form open.
            presets.ClickBarItem("btnImport");
            Assert.Equal(new[] { "没有选择任何数据，请先选择数据！" }, presets.Messages);
            Assert.False(presets.IsClosed);

            // Imports the first two presets. The reimbursement bill already has a config and is
            // reported as existing, while the expense item is created. The preset form then closes
            // and leaves one message per preset on the parent list, which now shows two rows.
            presets.SelectRows(0, 1);
            presets.ClickBarItem("btnImport");
            Assert.True(presets.IsClosed);
            Assert.Equal(2, _list.Messages.Count);
            Assert.StartsWith("费用报销单：", _list.Messages[0]);
            Assert.Contains("已存在", _list.Messages[0]);
            Assert.Equal("费用项目：导入成功", _list.Messages[1]);
            Assert.Equal(2, _list.Rows.Count);

            // The created config is a system preset, is enabled with sync status '1', takes the
            // expense item's name, and has entry fields FNumber then FName in that order.
            var cfg = ESEntityConfigServiceHelper.GetEsEntitySearchCfg(_host.Context, "BD_Expense");
            Assert.Equal((true, true, "1", "费用项目"), ((bool)cfg["IsSysPreset"], (bool)cfg["IsEnable"], (string)cfg["SynStatus"], (string)cfg["Name"]));
            Assert.Equal(new[] { "FNumber", "FName" }, ((Orm.DataEntity.DynamicObjectCollection)cfg["ESEntityCfgEntry"]).Select(r => r["FieldKey"]));
            // The config that already existed is not duplicated by the import.
            Assert.Single(Query("SELECT 1 FROM T_ES_ENTITYCFG WHERE FObjectTypeId='ER_ExpenseReimbursement'"));
        }

        [Fact]
        public void ServiceHelperWritesLogsAndCountsEnables()
        {
            // The second call for the same log table adds nothing. One row remains per source id,
            // here 200001 and 200002.
            ESEntityConfigServiceHelper.InitLogData(_host.Context, "T_MY_LOG", "FID", "T_BD_EXPENSE");
            ESEntityConfigServiceHelper.InitLogData(_host.Context, "T_MY_LOG", "FID", "T_BD_EXPENSE");
            Assert.Equal(new object[] { "200001", "200002" }, Query("SELECT FBillId FROM T_MY_LOG").Select(r => r["FBillId"]));

            DBUtils.Execute(_host.Context, "INSERT INTO T_ES_ENTITYCFG (FID, FObjectTypeId) VALUES ('9', 'BD_Expense')");
            // An empty id list enables nothing and returns 0.
            Assert.Equal(0, ESEntityConfigServiceHelper.SetEnableBatch(_host.Context, new List<string>()));
            // Only '9' has a config row. The ids with no config row are skipped, so the count is
            // 1.
            Assert.Equal(1, ESEntityConfigServiceHelper.SetEnableBatch(_host.Context, new List<string> { "9", "500001", "x" }));
            // Enabling a config that is already enabled counts 0.
            Assert.Equal(0, ESEntityConfigServiceHelper.SetEnableBatch(_host.Context, new List<string> { "9" }));
            // A form with no config yields null.
            Assert.Null(ESEntityConfigServiceHelper.GetEsEntitySearchCfg(_host.Context, "BOS_User"));
        }
    }
}
