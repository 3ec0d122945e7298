/*
 * Drives the search configuration bill BOS_ESEntityCfg and its preset form BOS_ESEntityPreCfg.
 * Each test chooses a business object, opens the field picker form BOS_ESSelectFieldForm, moves
 * fields between its grids and submits them back as entry rows, then saves. Each test gets its own
 * host, since xUnit makes a new instance per test, and that host is disposed afterwards. The
 * search service setting is switched on first, and any test that switches it off switches it back
 * on. Refused saves are read from the bill's last message, and the sync status is read straight
 * from T_ES_ENTITYCFG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Xunit;

namespace Kingdee.BOS.FullTextSearch.Tests
{
    public class ConfigBillTests : IDisposable
    {
        /// <summary>
        /// One host per test instance, shared by every form the test opens, so a picker and its
        /// bill see the same database.
        /// </summary>
        private readonly HostPlatform _host = new HostPlatform();

        /// <summary>
        /// The save checks refuse on this setting before they look at the rows. Starting from "on"
        /// lets each test reach the row checks it means to test.
        /// </summary>
        public ConfigBillTests() { Settings.SearchService(true); }
        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Passing null leaves FObjectTypeId unset, and the picker test needs that to get the
        /// "choose a business object first" message.
        /// </summary>
        private FormView NewBill(string objectTypeId, string formId = "BOS_ESEntityCfg")
        {
            var bill = _host.Open(formId);
            if (objectTypeId != null) bill.SetValue("FObjectTypeId", objectTypeId);
            return bill;
        }

        /// <summary>
        /// The tests edit this collection in place before saving. Rows added later by
        /// CreateNewEntryRow also show up in it, so one call early in a test still indexes new
        /// rows.
        /// </summary>
        private static DynamicObjectCollection Rows(FormView bill) => bill.Model.GetEntityDataObject(bill.Model.BusinessInfo.GetEntity("FEntity"));

        /// <summary>Picks rows of one entity's fields in the field picker and submits them.</summary>
        private static FormView Pick(FormView bill, string entity, params int[] rows)
        {
            // Assumes the picker is the bill's newest child form. The row numbers index the
            // FAllEntity grid after the tree click has filled it with that entity's fields, and
            // each selected row is added before the next is chosen. The picker is returned so
            // callers can check whether submitting closed it.
            bill.ClickEntryBarItem("FEntity", "btnShowFileds");
            var picker = bill.Children.Last();
            picker.ClickTreeNode(entity);
            foreach (var row in rows)
            {
                picker.SelectEntryRow("FAllEntity", row);
                picker.ClickButton("FBTNADD");
            }
            picker.ClickButton("FBTNSUBMIT");
            return picker;
        }

        /// <summary>
        /// Single throws unless exactly one stored configuration has this id, so the check also
        /// fails on a missing or duplicated record.
        /// </summary>
        private string SynStatus(object id) => (string)DBUtils.Query(_host.Context, "SELECT FSynStatus FROM T_ES_ENTITYCFG WHERE FID=@id",
            new SqlParam("@id", KDDbType.String, id)).Single()["FSynStatus"];

        [Fact]
        public void FieldListOpensThePickerForTheChosenObject()
        {
            var bill = NewBill(null);
            bill.ClickEntryBarItem("FEntity", "btnShowFileds");
            // With no object chosen, the button only shows this message and opens no form.
            Assert.Equal(new[] { "请先选择业务对象" }, bill.Messages);
            Assert.Empty(bill.ShownForms);

            bill.SetValue("FObjectTypeId", "BD_Expense");
            bill.ClickEntryBarItem("FEntity", "btnShowFileds");
            bill.DoubleClickEntryCell("FEntity", "FFieldKey", 0);
            // ShownForms keeps a record of every form shown, so this count of 2 covers the toolbar
            // button and the double-click on a FFieldKey cell. Both opened the picker as a modal
            // form with FORMID set to the chosen object.
            Assert.Equal(2, bill.ShownForms.Count);
            Assert.All(bill.ShownForms, p => Assert.Equal(("BOS_ESSelectFieldForm", ShowType.Modal, "BD_Expense"), (p.FormId, p.OpenStyle.ShowType, p.CustomParams["FORMID"])));
        }

        [Fact]
        public void PickerListsEntitiesAndMovesFieldsBetweenGrids()
        {
            var bill = NewBill("ER_ExpenseReimbursement");
            bill.ClickEntryBarItem("FEntity", "btnShowFileds");
            var picker = bill.Children.Last();
            var nodes = picker.LoadTree("0");
            // Loading the root "0" lists the head and each entry as nodes whose parent is "0".
            // Loading a node below that gives nothing, so the tree is one level deep.
            Assert.Equal(new[] { "FBillHead|费用报销单|0", "FEntity|费用明细|0" }, nodes.Select(n => n.id + "|" + n.text + "|" + n.parentid));
            Assert.Null(picker.LoadTree("FBillHead").FirstOrDefault());

            picker.ClickTreeNode("FEntity");
            var all = picker.Model.GetEntityDataObject(picker.Model.BusinessInfo.GetEntity("FAllEntity"));
            Assert.Equal(new[] { "FExpenseItem", "FAmount" }, all.Select(r => r["FieldKey"]));
            Assert.Equal("金额", all[1]["FieldName"]);

            picker.SelectEntryRow("FAllEntity", 1);
            picker.ClickButton("FBTNADD");
            // Adding FAmount a second time leaves the selected grid unchanged, so the later
            // assertion finds FAmount once, followed by FExpenseItem.
            picker.ClickButton("FBTNADD");
            picker.SelectEntryRow("FAllEntity", 0);
            picker.ClickButton("FBTNADD");
            var selected = picker.Model.GetEntityDataObject(picker.Model.BusinessInfo.GetEntity("FSelectedEntity"));
            Assert.Equal(new[] { "FAmount", "FExpenseItem" }, selected.Select(r => r["SelectedFieldKey"]));
            picker.SelectEntryRow("FSelectedEntity", 0);
            picker.ClickButton("FBTNDEL");
            Assert.Equal(new[] { "FExpenseItem" }, selected.Select(r => r["SelectedFieldKey"]));

            picker.ClickButton("FBTNSUBMIT");
            Assert.True(picker.IsClosed);
            Assert.Equal(new[] { "FExpenseItem" }, Rows(bill).Select(r => r["FieldKey"]));

            // Submitting with nothing picked still closes the picker, and the bill keeps its one
            // earlier row rather than being emptied.
            var empty = Pick(bill, "FBillHead");
            Assert.True(empty.IsClosed);
            Assert.Single(Rows(bill));

            // Opened without a parent bill, the picker reports the missing bill id and its tree
            // stays empty.
            var orphan = _host.Open("BOS_ESSelectFieldForm");
            Assert.Equal(new[] { "没有传递单据的唯一标识！" }, orphan.Messages);
            Assert.Empty(orphan.LoadTree("0"));
        }

        [Fact]
        public void ReturnedKeysBecomeRowsOnceAndEntryFieldsAreLocked()
        {
            var bill = NewBill("ER_ExpenseReimbursement");
            // Head rows 0 and 4 give FBillNo and FRemark. Picking row 4 again in the second call
            // adds nothing, and the entry field FAmount is appended third.
            Pick(bill, "FBillHead", 0, 4);
            Pick(bill, "FBillHead", 4);
            Pick(bill, "FEntity", 1);
            Assert.Equal(new[] { "FBillNo|单据编号", "FRemark|事由", "FAmount|金额" }, Rows(bill).Select(r => r["FieldKey"] + "|" + r["FieldName"]));
            Assert.Equal(new object[] { false, false }, new[] { Rows(bill)[2]["IsSyn"], Rows(bill)[2]["IsSummary"] });
            // The three flag editors are locked only on the row holding an entry field (row 2,
            // FAmount) and stay editable on head-field rows such as row 1.
            Assert.All(new[] { "FIsSyn", "FIsSummary", "FIsSubTitle" }, key =>
            {
                Assert.False(bill.GetFieldEditor(key, 2).Enabled);
                Assert.True(bill.GetFieldEditor(key, 1).Enabled);
            });
        }

        [Fact]
        public void ChoosingAnotherObjectEmptiesTheFields()
        {
            var bill = NewBill("ER_ExpenseReimbursement");
            Pick(bill, "FBillHead", 0);
            bill.SetValue("FObjectTypeId", "BD_Expense");
            Assert.Empty(Rows(bill));
        }

        [Fact]
        public void SavingSetsTheStatusAndReopeningLocks()
        {
            var bill = NewBill("BD_Expense");
            Pick(bill, "FBillHead", 0, 1);
            // With FIsEnable false the saved status is "0". Enabling and saving again gives "1",
            // and disabling gives "0" again, so the status follows the enable flag on each save.
            bill.SetValue("FIsEnable", false);
            Assert.True(bill.Save());
            var id = bill.Model.GetPKValue();
            Assert.Equal("0", SynStatus(id));

            var saved = _host.Open("BOS_ESEntityCfg", id);
            // Once the bill is saved, the business object can no longer be changed on reopening.
            Assert.False(saved.GetControl("FObjectTypeId").Enabled);
            Assert.False((bool)saved.Model.GetValue("FIsEnable"));
            saved.SetValue("FIsEnable", true);
            Assert.True(saved.Save());
            Assert.Equal("1", SynStatus(id));
            saved = _host.Open("BOS_ESEntityCfg", id);
            saved.SetValue("FIsEnable", false);
            Assert.True(saved.Save());
            Assert.Equal("0", SynStatus(id));

            // The record 500001 opens with its entry grid and its delete, new-row and field-list
            // bar items all disabled.
            var preset = _host.Open("BOS_ESEntityCfg", "500001");
            Assert.False(preset.GetControl("FEntity").Enabled);
            Assert.All(new[] { "tbDeleteEntry", "tbNewList", "btnShowFileds" }, key => Assert.False(preset.GetBarItem("FEntity", key).Enabled));
            var entry = NewBill("ER_ExpenseReimbursement");
            // Removes any stored configuration of this object, so the one-record-per-object check
            // cannot refuse the save that follows.
            DBUtils.Execute(_host.Context, "DELETE FROM T_ES_ENTITYCFG WHERE FObjectTypeId='ER_ExpenseReimbursement'");
            Pick(entry, "FEntity", 1);
            Assert.True(entry.Save());
            // This bill never touched FIsEnable, yet it saves with status "1".
            Assert.Equal("1", SynStatus(entry.Model.GetPKValue()));
            var reopened = _host.Open("BOS_ESEntityCfg", entry.Model.GetPKValue());
            Assert.False(reopened.GetFieldEditor("FIsSubTitle", 0).Enabled);
            Assert.True(reopened.GetControl("FEntity").Enabled);
            // Once the stored key no longer names any field of the object, the lock on FIsSubTitle
            // is lifted. This shows the lock comes from looking the key up in the object's
            // entities each time the bill opens.
            DBUtils.Execute(_host.Context, "UPDATE T_ES_ENTITYCFGENTRY SET FFieldKey='FGone'");
            Assert.True(_host.Open("BOS_ESEntityCfg", entry.Model.GetPKValue()).GetFieldEditor("FIsSubTitle", 0).Enabled);
        }

        [Fact]
        public void SaveChecksRunInOrderAndStopTheSave()
        {
            // Asserts that the save is refused and returns the message it produced. The checks
            // below go in this order: empty list, search server URL, empty key, empty name,
            // summary count, subtitle count, then duplicate object.
            string Refused(FormView bill)
            {
                Assert.False(bill.Save());
                return bill.Messages.Last();
            }
            var bill = NewBill("BD_Expense");
            Assert.Equal("字段列表不能为空。", Refused(bill));
            Pick(bill, "FBillHead", 0, 1);
            Settings.SearchService(false);
            Assert.Contains("ESServerUrl", Refused(bill));
            Settings.SearchService(true);
            var rows = Rows(bill);
            rows[0]["FieldKey"] = "";
            Assert.Equal("不能有空字段。", Refused(bill));
            rows[0]["FieldKey"] = "FNumber";
            rows[1]["FieldName"] = null;
            Assert.Equal("不能有空字段名。", Refused(bill));
            rows[1]["FieldName"] = "名称";
            bill.Model.CreateNewEntryRow("FEntity");
            bill.Model.CreateNewEntryRow("FEntity");
            // The two picked rows plus two created ones make four. Setting IsSummary to i > 0
            // gives false, true, true, true, which is three summaries, the most allowed, so this
            // save passes. Turning on row 0 then makes four and is refused.
            for (var i = 0; i < 4; i++) { rows[i]["FieldKey"] = "K" + i; rows[i]["FieldName"] = "N" + i; rows[i]["IsSummary"] = i > 0; }
            Assert.True(bill.Save());
            rows[0]["IsSummary"] = true;
            Assert.Equal("最多只能设置3个摘要信息！", Refused(bill));
            rows[0]["IsSummary"] = false;
            rows[0]["IsSubTitle"] = rows[1]["IsSubTitle"] = true;
            Assert.Equal("只能设置一个子标题。", Refused(bill));

            var twin = NewBill("BD_Expense");
            Pick(twin, "FBillHead", 0);
            // A second new bill for an object that already has a saved configuration is refused
            // before any flags are checked.
            Assert.Equal("此实体对象已配置。", Refused(twin));
            // Adds a second stored record for the same object. When the original bill is then
            // enabled, it gets the one-record-per-object message instead of the already-configured
            // one given to the new bill.
            DBUtils.Execute(_host.Context, "INSERT INTO T_ES_ENTITYCFG (FID, FObjectTypeId, FSynStatus) VALUES ('9', 'BD_Expense', '1')");
            rows[1]["IsSubTitle"] = false;
            bill.SetValue("FIsEnable", true);
            Assert.Equal("同一个实体对象只允许配置一条记录！", Refused(bill));
        }

        [Fact]
        public void PresetBillPicksFieldsAndChecksItsRows()
        {
            var preset = NewBill("BD_Expense", "BOS_ESEntityPreCfg");
            Assert.False(preset.Save());
            Assert.Equal("字段列表不能为空。", preset.Messages.Last());
            // Head row 1 of BD_Expense is FName. FNumber is then added by hand so that two rows
            // can both claim the subtitle.
            Pick(preset, "FBillHead", 1);
            Rows(preset)[0]["IsSubTitle"] = true;
            preset.Model.CreateNewEntryRow("FEntity");
            Rows(preset)[1]["FieldKey"] = "FNumber";
            Rows(preset)[1]["FieldName"] = "编码";
            Rows(preset)[1]["IsSubTitle"] = true;
            Assert.False(preset.Save());
            Assert.Equal("只能设置一个子标题。", preset.Messages.Last());
            Rows(preset)[1]["IsSubTitle"] = false;
            // The preset form saves with the search service off, so its checks skip the server URL
            // test that the main bill runs.
            Settings.SearchService(false);
            Assert.True(preset.Save());
            Settings.SearchService(true);
            var reopened = _host.Open("BOS_ESEntityPreCfg", preset.Model.GetPKValue());
            Assert.False(reopened.GetControl("FObjectTypeId").Enabled);
            Assert.Equal(new[] { "FName", "FNumber" }, Rows(reopened).Select(r => r["FieldKey"]));
            // Unlike the main bill, the preset keeps rows whose key no longer names a field, so
            // both rows still load after the keys are renamed.
            DBUtils.Execute(_host.Context, "UPDATE T_ES_ENTITYPRECFGENTRY SET FFieldKey='FGone'");
            Assert.Equal(2, Rows(_host.Open("BOS_ESEntityPreCfg", preset.Model.GetPKValue())).Count);
        }
    }
}
