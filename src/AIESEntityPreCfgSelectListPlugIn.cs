/*
 * List of preset global search object configurations from which rows are imported. After binding
 * it sets its own title. The btnImport button sends the primary keys of the selected rows to the
 * parent window as the JSON "Ids" list and closes, or shows an error and stays open when nothing
 * is selected.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    [Description("选择全局搜索对象预置配置导入列表插件")]
    public class AIESEntityPreCfgSelectListPlugIn : AbstractListPlugIn
    {
        public override void AfterBindData(EventArgs e)
        {
            string caption = ResManager.LoadKDString("全局搜索对象系统预置列表", "00221622030031974", SubSystemType.BOS);
            this.View.SetFormTitle(new LocaleValue(caption));
            base.AfterBindData(e);
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "btnImport"))
            {
                // An empty selection stops here, so the parent never receives an empty Ids list.
                List<string> selectedRowIds = GetSelectedRowIds();
                if(ListUtils.IsEmpty<string>(selectedRowIds))
                {
                    string msg = ResManager.LoadKDString("没有选择任何数据，请先选择数据！", "002012030003253", SubSystemType.BOS);
                    this.View.ShowErrMessage(msg);
                    return;
                }

                var jsonData = new Kingdee.BOS.JSON.JSONObject();
                jsonData.Add("Ids", selectedRowIds);
                // The parent window reads the keys from the Ids property of this object.
                this.View.ReturnToParentWindow(jsonData);

                this.View.Close();
            }
        }

        /// <summary>
        /// Collects PrimaryKeyValue from each selected row in selection order, and returns an empty
        /// list when SelectedRowsInfo is null.
        /// </summary>
        private List<string> GetSelectedRowIds()
        {
            List<string> list = new List<string>();
            ListSelectedRowCollection selectedRowsInfo = this.View.SelectedRowsInfo;
            if (selectedRowsInfo != null)
            {
                foreach (ListSelectedRow item in selectedRowsInfo)
                {
                    list.Add(item.PrimaryKeyValue);
                }
            }

            return list;
        }
    }
}
