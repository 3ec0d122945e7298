/*
 * Backs the modal field picker opened by AIESEntityPreCfgFormPlugIn. OnInitialize reads the FORMID
 * parameter and keeps that object's BusinessInfo, which every later handler depends on; without it
 * the tree stays empty and clicks do nothing. The tree lists the object's entities as one flat
 * level. Clicking an entity fills FAllEntity with its usable fields. The add and delete buttons
 * move rows into and out of FSelectedEntity, skipping duplicates, and submit returns the selected
 * keys as FieldKeys and closes.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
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
using System.Text;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    [Description("单据字段选择插件")]
    public class AISelectFieldDyFormPlugIn : AbstractDynamicFormPlugIn
    {
        const string CONS_FALLENTITY = "FAllEntity";
        const string CONS_FSELECTEDENTITY = "FSelectedEntity";
        /// <summary>
        /// Stays empty when no FORMID is passed.
        /// </summary>
        string strFormId = string.Empty;
        /// <summary>
        /// Remains null until OnInitialize loads metadata; TreeNodeClick and GetTreeView test it.
        /// </summary>
        BusinessInfo businessInfo;

        /// <summary>
        /// 插件初始化
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);

            object objFormId = e.Paramter.GetCustomParameter("FORMID");
            if (objFormId != null)
            {
                strFormId = objFormId.ToString();
            }

            // A missing id shows an error and returns early, leaving businessInfo null.
            if (string.IsNullOrWhiteSpace(strFormId))
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("没有传递单据的唯一标识！", "002014030005245", SubSystemType.BOS));
                return;
            }

            FormMetadata fm = new EntityMetaManager().GetCachedFormMetaData(this.Context, strFormId);
            businessInfo = fm.BusinessInfo;
        }

        /// <summary>
        /// 单击节点
        /// </summary>
        /// <param name="e"></param>
        public override void TreeNodeClick(TreeNodeArgs e)
        {
            base.TreeNodeClick(e);
            if (businessInfo == null)
            {
                return;
            }

            // Node ids are entity keys set in GetTreeView; an id that matches no entity is
            // ignored.
            Entity entity = businessInfo.Entrys.FirstOrDefault(i => i.Key.Equals(e.NodeId));
            if (entity == null)
            {
                return;
            }

            // Both grids are cleared, so fields already selected from another entity are dropped
            // as well.
            this.View.Model.DeleteEntryData(CONS_FALLENTITY);
            this.View.Model.DeleteEntryData(CONS_FSELECTEDENTITY);

            foreach (var field in entity.Fields)
            {
                // Image, file, attachment, flow, color, XML, encrypted, base property, proxy and
                // flex value fields are never listed.
                if (!(field is ImageField) && !(field is FileServerField) && !(field is AttachmentField) && !(field is AttachmentCountField) 
                    && !(field is BusinessFlowField) && !(field is ColorField) && !(field is MultiXMLField) && !(field is TextDBEncryptField) && !(field is AmountDBEncryptField) 
                    && !(field is XMLField) && !(field is BasePropertyField) && !(field is ProxyField) && !(field is FlexValueField))
                {
                    this.View.Model.CreateNewEntryRow(CONS_FALLENTITY);
                    // The new row is the last one, so its index is the count minus one: after
                    // three rows, it is row 2.
                    int rowCount = this.View.Model.GetEntryRowCount(CONS_FALLENTITY);
                    this.View.Model.SetItemValueByID("FFieldKey", field.Key, rowCount - 1);
                    this.View.Model.SetItemValueByID("FFieldName", field.ToString(), rowCount - 1);
                }
            }
            // 更新fullentity
            this.View.UpdateView(CONS_FALLENTITY);
        }

        /// <summary>
        /// 左移过滤单据字段
        /// </summary>
        /// <param name="e"></param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // Upper-casing the key makes the button match case-insensitive.
            string itemKey = e.Key.ToUpperInvariant();
            if (!string.IsNullOrEmpty(itemKey))
            {
                if (itemKey.Equals("FBTNADD"))
                {
                    // Reads the current row of the all-fields grid; nothing happens when there is
                    // none.
                    DynamicObject dyObj = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntity(CONS_FALLENTITY), this.Model.GetEntryCurrentRowIndex(CONS_FALLENTITY));
                    if (dyObj != null)
                    {
                        string key = dyObj["FieldKey"].ToString();
                        // Selected keys are compared case-insensitively, so the same field is
                        // never added twice.
                        bool alreadySelected = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntity(CONS_FSELECTEDENTITY)).Any(i => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(i["SelectedFieldKey"]), key));
                        if (alreadySelected)
                        {
                            return;
                        }

                        this.View.Model.CreateNewEntryRow(CONS_FSELECTEDENTITY);
                        int rowCount = this.View.Model.GetEntryRowCount(CONS_FSELECTEDENTITY);

                        this.View.Model.SetItemValueByID("FSelectedFieldKey", key, rowCount - 1);
                        this.View.Model.SetItemValueByID("FSelectedFieldName", dyObj["FieldName"], rowCount - 1);
                    }
                }

                if (itemKey.Equals("FBTNDEL"))
                {
                    // Removes the row that is current in the selected-fields grid.
                    int rowIndex = this.Model.GetEntryCurrentRowIndex(CONS_FSELECTEDENTITY);
                    this.View.Model.DeleteEntryRow(CONS_FSELECTEDENTITY, rowIndex);
                }

                if (itemKey.Equals("FBTNSUBMIT"))
                {
                    ReturnData();
                }
            }
        }

        /// <summary>
        /// 树加载数据
        /// </summary>
        /// <param name="treeNodeArgs"></param>
        /// <returns></returns>
        public override List<TreeNode> GetTreeViewData(TreeNodeArgs treeNodeArgs)
        {
            // The tree has one level, so only the root request, with an empty id or "0", builds
            // nodes; child requests get null.
            if (!string.IsNullOrWhiteSpace(treeNodeArgs.NodeId) && !treeNodeArgs.NodeId.Equals("0"))
            {
                return null;
            }

            return GetTreeView();
        }

        private List<TreeNode> GetTreeView()
        {
            List<TreeNode> dynamicTreeNodeList = new List<TreeNode>();
            if (businessInfo == null)
            {
                return dynamicTreeNodeList;
            }

            TreeNode treeNode;
            var entrys = businessInfo.Entrys;
            for (int index = 0; index < entrys.Count; index++)
            {
                // Each entity becomes a root-level node whose id is its key, which TreeNodeClick
                // matches against.
                treeNode = new TreeNode
                {
                    parentid = "0",
                    id = entrys[index].Key,
                    text = entrys[index].Name
                };

                dynamicTreeNodeList.Add(treeNode);
            }

            return dynamicTreeNodeList;
        }

        // 返回数据到父窗口
        private void ReturnData()
        {
            // With nothing selected the picker closes without returning data, and the caller's
            // callback skips its work.
            if (this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntity(CONS_FSELECTEDENTITY)).Count == 0)
            {
                this.View.Close();
                return;
            }

            JSONObject jsonData = new JSONObject();
            var entry = this.Model.GetEntityDataObject(this.Model.BusinessInfo.GetEntity(CONS_FSELECTEDENTITY));

            // Keys keep the order of the selected rows, and the caller adds them in this order.
            List<string> fieldKeys = entry.Select(i => ObjectUtils.GetString(i["SelectedFieldKey"])).ToList();
            jsonData.Add("FieldKeys", fieldKeys);

            this.View.ReturnToParentWindow(jsonData);
            this.View.Close();
        }
    }
}
