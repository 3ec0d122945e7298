/*
 * Keeps the full-text search field configuration for one business object type. Picking a type
 * fills nothing: the field grid is filled from the modal BOS_ESSelectFieldForm, which opens from
 * the toolbar button or a double-click on the field key column, and the keys it returns are added
 * as rows with no duplicates. Changing the type clears all rows. Rows for fields of entry or
 * sub-entry entities get their sync, summary and subtitle editors disabled, both when rows are
 * added and when a saved bill is bound again. Before save, the rows are checked for blanks and for
 * the summary and subtitle limits.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.FullTextSearch.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    [Description("全局搜索对象预置配置表单插件")]
    public class AIESEntityPreCfgFormPlugIn : AbstractBillPlugIn
    {
        /// <summary>
        /// Field keys used by this form; the FIS* keys name per-row editors that GetFieldEditor
        /// finds by row index.
        /// </summary>
        private const string FOBJECTTYPEID = "FObjectTypeId";
        private const string FISENABLE = "FIsEnable";
        private const string FFIELDKEY = "FFieldKey";
        private const string FFIELDNAME = "FFieldName";
        /// <summary>
        /// Key of the field-list entry entity, passed to BusinessInfo.GetEntity to reach its row
        /// collection.
        /// </summary>
        private const string ENTITYNAME = "FEntity";
        private const string FISSYN = "FIsSyn";
        private const string FISSUMMARY = "FIsSummary";
        private const string FISSUBTITLE = "FIsSubTitle";

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            // Rows hold field keys taken from the previously chosen object's metadata, so a new
            // object type drops all of them.
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, FOBJECTTYPEID))
            {
                DynamicObjectCollection entity = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntity(ENTITYNAME));
                if (entity != null && entity.Count > 0)
                {
                    
                    entity.Clear();
                    // Refreshes the view so the grid shows the cleared collection and not the old
                    // rows.
                    this.View.UpdateView();
                }
            }
        }

        public override void EntryBarItemClick(BarItemClickEventArgs e)
        {
            base.EntryBarItemClick(e);
            // The button key is compared case-insensitively, spelled as it stands.
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "btnShowFileds"))
            {
                ShowForm();
            }
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            // Only a double-click on the field key column opens the picker; other columns keep
            // their normal behaviour.
            if (StringUtils.EqualsIgnoreCase(e.ColKey, FFIELDKEY))
            {
                ShowForm();
            }
        }

        public override void AfterBindData(EventArgs e)
        {
            // A bill with a primary key is already saved, so its object type editor is locked and
            // the stored field keys keep matching that object's metadata.
            if (!ObjectUtils.IsNullOrEmpty(this.View.Model.GetPKValue()))
            {
                this.View.GetControl(FOBJECTTYPEID).Enabled = false;

                string objectTypeId = ObjectUtils.GetString(((DynamicObject)this.View.Model.GetValue(FOBJECTTYPEID))["Id"]);

                DynamicObjectCollection entity = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntity(ENTITYNAME));

                // GetFieldEditor addresses rows by position, so index follows the order in which
                // the entry collection is enumerated.
                int index = 0;
                foreach (DynamicObject entryItem in entity)
                {
                    FormMetadata fm = new EntityMetaManager().GetCachedFormMetaData(this.Context, objectTypeId);
                    Field field = fm.BusinessInfo.GetField(ObjectUtils.GetString(entryItem["FieldKey"]));

                    // A key missing from the metadata gives a null field, and that row keeps its
                    // editors enabled; a field on an entry entity, for example, gets all three
                    // flags locked.
                    if (field?.Entity is EntryEntity || field?.Entity is SubEntryEntity)
                    {
                        this.View.GetFieldEditor(FISSYN, index).Enabled = false;
                        this.View.GetFieldEditor(FISSUMMARY, index).Enabled = false;
                        this.View.GetFieldEditor(FISSUBTITLE, index).Enabled = false;
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// 保存前
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            base.BeforeSave(e);
            // The checks run in order; the first one that fails shows its message, cancels the
            // save and stops.
            DynamicObjectCollection entity = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntity(ENTITYNAME));
            if (entity == null || entity.Count == 0)
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("字段列表不能为空。", "00221622030031966", SubSystemType.BOS));
                e.Cancel = true;
                return;
            }
            else if (entity.Any(p => ObjectUtils.IsNullOrEmpty(ObjectUtils.GetString(p["FieldKey"]))))
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("不能有空字段。", "00221622030031967", SubSystemType.BOS));
                e.Cancel = true;
                return;
            }
            else if (entity.Any(p => ObjectUtils.IsNullOrEmpty(ObjectUtils.GetString(p["FieldName"]))))
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("不能有空字段名。", "00221622030031968", SubSystemType.BOS));
                e.Cancel = true;
                return;
            }
            else if (entity.Count(i => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(i["IsSummary"]), "true")) > 3)
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("最多只能设置3个摘要信息！", "00221622000019444", SubSystemType.BOS));
                e.Cancel = true;
                return;
            }
            else if (entity.Count(i => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(i["IsSubTitle"]), "true")) > 1)
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("只能设置一个子标题。", "00221622030031969", SubSystemType.BOS));
                e.Cancel = true;
                return;
            }

            string objectTypeId = ((DynamicObject)this.View.Model.GetValue(FOBJECTTYPEID))["Id"].ToString();
            bool isEnable = Convert.ToBoolean(this.View.Model.GetValue(FISENABLE));
        }

        private void ShowForm()
        {
            object objectType = this.View.Model.GetValue(FOBJECTTYPEID);
            // With no object type chosen there is no metadata to pick from, so a warning is shown
            // instead.
            if (objectType == null)
            {
                this.View.ShowWarnningMessage(ResManager.LoadKDString("请先选择业务对象", "00221622030031972", SubSystemType.BOS));
                return;
            }

            string objectTypeId = ObjectUtils.GetString(((DynamicObject)this.View.Model.GetValue(FOBJECTTYPEID))["Id"]);
            DynamicFormShowParameter showParameter = new DynamicFormShowParameter();
            // A fresh GUID gives each opening of the picker its own page.
            showParameter.PageId = Guid.NewGuid().ToString();
            showParameter.FormId = "BOS_ESSelectFieldForm";
            // The object type id goes to the picker as FORMID, which AISelectFieldDyFormPlugIn
            // reads in OnInitialize to load that object's metadata.
            showParameter.CustomParams.Add("FORMID", objectTypeId);
            showParameter.OpenStyle.ShowType = ShowType.Modal;
            showParameter.Caption = ResManager.LoadKDString("选择字段列表", "00221622030031973", SubSystemType.BOS);
            // With the close button hidden, the picker closes only through its own buttons.
            showParameter.HiddenCloseButton = true;

            this.View.ShowForm(showParameter, delegate (FormResult result)
            {
                // When the picker closes with nothing selected it returns no data, and the
                // callback leaves the grid as it is.
                if (result.ReturnData != null)
                {
                    // Blank rows are dropped first, so that the row count taken below is the index
                    // of each new row.
                    Model.ClearNoDataRow();
                    // FieldKeys is the list the picker builds from its selected rows, in row
                    // order.
                    List<string> fieldKeys = ((JSONObject)result.ReturnData)["FieldKeys"] as List<string>;
                    foreach (string fieldKey in fieldKeys)
                    {
                        FormMetadata fm = new EntityMetaManager().GetCachedFormMetaData(this.Context, objectTypeId);
                        Field field = fm.BusinessInfo.GetField(fieldKey);

                        DynamicObjectCollection entity = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntity(ENTITYNAME));
                        // The count is read before the row is created, so it equals the new row's
                        // index: with two rows present, the new row is row 2.
                        int rowCount = entity.Count();

                        // A key already in the grid, compared case-insensitively, is skipped, so
                        // opening the picker again adds only new fields.
                        if (entity != null && entity.Any(i => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(i["FieldKey"]), fieldKey)))
                        {
                            continue;
                        }

                        this.Model.CreateNewEntryRow(ENTITYNAME);
                        this.Model.SetItemValueByID(FFIELDKEY, fieldKey, rowCount);
                        this.Model.SetItemValueByID(FFIELDNAME, field.Name.ToString(), rowCount);

                        // Header and sub-header fields keep the three flags editable. Other fields
                        // have sync and summary set to "0" and all three editors locked, the same
                        // rule AfterBindData applies to saved rows.
                        if (field.Entity is HeadEntity || field.Entity is SubHeadEntity)
                        {
                            this.View.GetFieldEditor(FISSYN, rowCount).Enabled = true;
                            this.View.GetFieldEditor(FISSUMMARY, rowCount).Enabled = true;
                            this.View.GetFieldEditor(FISSUBTITLE, rowCount).Enabled = true;
                        }
                        else
                        {
                            this.Model.SetItemValueByID(FISSYN, "0", rowCount);
                            this.Model.SetItemValueByID(FISSUMMARY, "0", rowCount);
                            this.View.GetFieldEditor(FISSYN, rowCount).Enabled = false;
                            this.View.GetFieldEditor(FISSUMMARY, rowCount).Enabled = false;
                            this.View.GetFieldEditor(FISSUBTITLE, rowCount).Enabled = false;
                        }
                    }
                }
            });
        }
    }
}
