/*
 * Backs a bill form that configures which fields of a chosen business object are used for
 * full-text search. The user picks the object type and then adds field rows to the FEntity entry,
 * either through the toolbar button or by double-clicking the field key cell. Both paths open the
 * same modal field picker, whose callback appends rows that are not already present. Changing the
 * object type empties the entry, so every row always belongs to the currently selected object's
 * metadata. Before saving, the rows and settings are validated and FSynStatus is derived from the
 * FIsEnable flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.FullTextSearch.Common.Utils;
using Kingdee.BOS.FullTextSearch.Core;
using Kingdee.BOS.FullTextSearch.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    /// <summary>
    /// 全局搜索对象配置表单插件
    /// </summary>
    [Description("全局搜索对象配置表单插件")]
    public class AIESEntityCfgObjFormPlugIn : AbstractBillPlugIn
    {
        /// <summary>
        /// The form and editor APIs take these F-prefixed keys. The row DynamicObjects are read by
        /// property names such as FieldKey, IsSummary and IsSubTitle instead.
        /// </summary>
        private const string FOBJECTTYPEID = "FObjectTypeId";
        private const string FISENABLE = "FIsEnable";
        private const string FSYNSTATUS = "FSynStatus";
        private const string FFIELDKEY = "FFieldKey";
        private const string FFIELDNAME = "FFieldName";
        private const string ENTITYNAME = "FEntity";
        private const string FLOGTABLENAME = "FLogTableName";
        private const string FISSYN = "FIsSyn";
        private const string FISSUMMARY = "FIsSummary";
        private const string FISSUBTITLE = "FIsSubTitle";


        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            // Existing rows hold field keys from the previous object's metadata, so they are
            // discarded when the object type changes. UpdateView runs only when rows were actually
            // removed.
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, FOBJECTTYPEID))
            {

                var entryDyc = Model.GetEntityDataObject(Model.BusinessInfo.GetEntity(ENTITYNAME));
                if (entryDyc != null && entryDyc.Count > 0)
                {
                    entryDyc.Clear();
                    View.UpdateView();
                }
            }

        }

        public override void EntryBarItemClick(BarItemClickEventArgs e)
        {
            base.EntryBarItemClick(e);
            // The field picker opens both from this entry toolbar button and from a double-click
            // on the field key column.
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "btnShowFileds"))
            {
                this.ShowForm();

            }

        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            if (StringUtils.EqualsIgnoreCase(e.ColKey, FFIELDKEY))
            {
                this.ShowForm();
            }
        }

        public override void AfterBindData(EventArgs e)
        {
            // FIsEnable is recomputed from the stored status on every bind. Only "0" yields false,
            // so an empty or null status (Convert.ToString gives "") shows as enabled.
            View.Model.SetValue(FISENABLE, !Convert.ToString(View.Model.GetValue(FSYNSTATUS)).Equals("0"));
            // A record with a primary key has already been saved, so its object type is locked.
            // System preset records also lock the whole entry grid and its toolbar buttons, and
            // they return before the per-row locking below.
            if (!ObjectUtils.IsNullOrEmpty(View.Model.GetPKValue()))
            {
                View.GetControl(FOBJECTTYPEID).Enabled = false;
                if (StringUtils.EqualsIgnoreCase("true", 
                    ObjectUtils.GetString(View.Model.GetValue("FIsSysPreset"))))
                {
                    View.GetControl(ENTITYNAME).Enabled = false;
                    View.GetBarItem(ENTITYNAME, "tbDeleteEntry").Enabled = false;
                    View.GetBarItem(ENTITYNAME, "tbNewList").Enabled = false;
                    View.GetBarItem(ENTITYNAME, "btnShowFileds").Enabled = false;
                    return;
                }

                // Each row's field is resolved in the selected object's cached metadata, and index
                // tracks the row position for GetFieldEditor. Fields that live on an entry or
                // sub-entry entity get their sync, summary and subtitle editors disabled, matching
                // what ShowForm applies to newly added rows. A key that cannot be resolved gives a
                // null field, so its editors stay enabled.
                var formid = ObjectUtils.GetString(((DynamicObject)View.Model.GetValue(FOBJECTTYPEID))["Id"]);
                var entryDyc = Model.GetEntityDataObject(Model.BusinessInfo.GetEntity(ENTITYNAME));
                int index = 0;
                foreach (var entryRow in entryDyc)
                {
                    var metadata = new EntityMetaManager().GetCachedFormMetaData(this.Context, formid);
                    var field = metadata.BusinessInfo.GetField(ObjectUtils.GetString(entryRow["FieldKey"]));
                    if (field?.Entity is EntryEntity || field?.Entity is SubEntryEntity)
                    {

                        View.GetFieldEditor(FISSYN, index).Enabled = false;
                        View.GetFieldEditor(FISSUMMARY, index).Enabled = false;
                        View.GetFieldEditor(FISSUBTITLE, index).Enabled = false;
                    }

                    index++;
                }
            }
        }

        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            base.BeforeSave(e);
            // The check reports its problems through the callback, which shows them as an error
            // message. Each failed check below cancels the save and returns, so at most one
            // message appears per save.
            if (!DtsUtil.CheckESConfig(msg => View.ShowErrMessage(msg)))
            {
                e.Cancel = true;
                return;
            }

            var entryDyc = Model.GetEntityDataObject(Model.BusinessInfo.GetEntity(ENTITYNAME));
            if (entryDyc == null || entryDyc.Count == 0)
            {
                View.ShowErrMessage(ResManager.LoadKDString("字段列表不能为空。",
                      "00221622030031966", SubSystemType.FULLTEXTSEARCH));
                e.Cancel = true;
                return;
            }
            // A row counts as empty here if the GetString of its FieldKey is empty, which includes
            // rows whose key was never set.
            if (entryDyc.Any(p => ObjectUtils.IsNullOrEmpty(ObjectUtils.GetString(p["FieldKey"]))))
            {
                View.ShowErrMessage(ResManager.LoadKDString("不能有空字段。",
                  "00221622030031967", SubSystemType.FULLTEXTSEARCH));
                e.Cancel = true;
                return;
            }
            if (entryDyc.Any(p => ObjectUtils.IsNullOrEmpty(ObjectUtils.GetString(p["FieldName"]))))
            {
                View.ShowErrMessage(ResManager.LoadKDString("不能有空字段名。",
                   "00221622030031968", SubSystemType.FULLTEXTSEARCH));
                e.Cancel = true;
                return;
            }

            // Counts rows whose IsSummary value reads "true" case-insensitively. For example, four
            // such rows cancel the save and three pass.
            if (entryDyc.Count(i => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(i["IsSummary"]), "true")) > 3)
            {
                View.ShowErrMessage(ResManager.LoadKDString("最多只能设置3个摘要信息！",
                   "00221622000019444", SubSystemType.FULLTEXTSEARCH));
                e.Cancel = true;
                return;
            }
            // At most one row may be flagged as the subtitle. Two rows with IsSubTitle set to
            // "true" fail this check.
            if (entryDyc.Count(i => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(i["IsSubTitle"]), "true")) > 1)
            {
                View.ShowErrMessage(ResManager.LoadKDString("只能设置一个子标题。",
                  "00221622030031969", SubSystemType.FULLTEXTSEARCH));
                e.Cancel = true;
                return;
            }
            var objectTypeId = ((DynamicObject)View.Model.GetValue(FOBJECTTYPEID))["Id"].ToString();
            var enable = Convert.ToBoolean(View.Model.GetValue(FISENABLE));
            // For a new record there is no id yet, so any existing configuration with the same
            // object type is a duplicate. Status then becomes "1" if enabled and "0" if not.
            if (ObjectUtils.IsNullOrEmpty(View.Model.GetPKValue()))
            {
                var objs = ESEntityConfigServiceHelper.GetAllEsEntitySearchCfg(this.Context);
                if (objs != null)
                {
                    if (objs.Any(obj => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(obj["ObjectTypeId_Id"]), objectTypeId)))
                    {
                        View.ShowErrMessage(ResManager.LoadKDString("此实体对象已配置。",
                               "00221622030031970", SubSystemType.FULLTEXTSEARCH));
                        e.Cancel = true;
                        return;
                    }
                }

                View.Model.SetValue(FSYNSTATUS, enable ? "1" : "0");

            }
            else
            {
                // Disabling always writes status "0". When enabled, the duplicate check and the
                // move to "1" run only if the model reports changes or the stored status is still
                // "0". Otherwise the status is left untouched.
                if (!enable)
                {
                    View.Model.SetValue(FSYNSTATUS, "0");
                }
                else
                {
                    if (View.Model.DataChanged || (Convert.ToString(View.Model.GetValue(FSYNSTATUS)).Equals("0") && enable != false))
                    {
                        var objs = ESEntityConfigServiceHelper.GetAllEsEntitySearchCfg(this.Context);
                        // The record's own id is excluded, so re-saving an existing configuration
                        // does not match itself.
                        if (objs.Any(obj => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(obj["ObjectTypeId_Id"]), objectTypeId)
                        && !StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(obj["id"]), ObjectUtils.GetString(View.Model.GetPKValue()))))
                        {
                            View.ShowErrMessage(ResManager.LoadKDString("同一个实体对象只允许配置一条记录！",
                                "00221622030031971", SubSystemType.FULLTEXTSEARCH));
                            e.Cancel = true;
                            return;
                        }

                        View.Model.SetValue(FSYNSTATUS, "1");
                    }

                }
            }


        }

        /// <summary>
        /// Warns and stops if no object type is chosen. Otherwise it opens BOS_ESSelectFieldForm
        /// modally with the object id in FORMID and the close button hidden. The callback acts only
        /// when data is returned.
        /// </summary>
        private void ShowForm()
        {
            var objecttype = View.Model.GetValue(FOBJECTTYPEID);
            if (objecttype == null)
            {
                View.ShowWarnningMessage(ResManager.LoadKDString("请先选择业务对象",
                    "00221622030031972", SubSystemType.FULLTEXTSEARCH));
                return;
            }
            string objectTypeId = ObjectUtils.GetString(((DynamicObject)View.Model.GetValue(FOBJECTTYPEID))["Id"]);
            var showParameter = new DynamicFormShowParameter
            {
                PageId = Guid.NewGuid().ToString(),
                FormId = "BOS_ESSelectFieldForm"
            };
            showParameter.CustomParams.Add("FORMID", objectTypeId);
            showParameter.OpenStyle.ShowType = ShowType.Modal;
            showParameter.Caption = ResManager.LoadKDString("选择字段列表", "00221622030031973", SubSystemType.FULLTEXTSEARCH);
            showParameter.HiddenCloseButton = true;
            View.ShowForm(showParameter, result =>
            {
                if (result.ReturnData != null)
                {
                    // Blank rows are cleared first, so the row count equals the index of the row
                    // that CreateNewEntryRow appends. For example, with two filled rows count is
                    // 2, and the new row's values are written at index 2.
                    Model.ClearNoDataRow();
                    var returnData = result.ReturnData as JSON.JSONObject;
                    var fieldKeys = returnData["FieldKeys"] as List<string>;
                    foreach (var fieldKey in fieldKeys)
                    {
                        var metadata = new EntityMetaManager().GetCachedFormMetaData(this.Context, objectTypeId);
                        var field = metadata.BusinessInfo.GetField(fieldKey);
                        var entryDyc = Model.GetEntityDataObject(Model.BusinessInfo.GetEntity(ENTITYNAME));
                        var count = entryDyc.Count();
                        // Field keys already in the entry are skipped (compared
                        // case-insensitively), so re-picking a field never duplicates a row.
                        if (entryDyc != null && entryDyc.Any(i => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(i["FieldKey"]), fieldKey)))
                        {
                            continue;
                        }

                        Model.CreateNewEntryRow(ENTITYNAME);
                        Model.SetItemValueByID(FFIELDKEY, fieldKey, count);

                        Model.SetItemValueByID(FFIELDNAME, field.Name.ToString(), count);
                        // Head and sub-head fields keep all three editors enabled. Any other field
                        // has sync and summary set to "0", and its sync, summary and subtitle
                        // editors are disabled.
                        if (field.Entity is HeadEntity || field.Entity is SubHeadEntity)
                        {
                            View.GetFieldEditor(FISSYN, count).Enabled = true;
                            View.GetFieldEditor(FISSUMMARY, count).Enabled = true;
                            View.GetFieldEditor(FISSUBTITLE, count).Enabled = true;
                        }
                        else
                        {
                            Model.SetItemValueByID(FISSYN, "0", count);
                            Model.SetItemValueByID(FISSUMMARY, "0", count);
                            View.GetFieldEditor(FISSYN, count).Enabled = false;
                            View.GetFieldEditor(FISSUMMARY, count).Enabled = false;
                            View.GetFieldEditor(FISSUBTITLE, count).Enabled = false;
                        }
                    }
                }

            });
        }

    }
}
