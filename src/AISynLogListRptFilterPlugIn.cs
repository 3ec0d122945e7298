/*
 * Validates the sync log report's filter box. When OK is pressed, a start date later than the end
 * date shows a message and cancels the click.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Resource;
using System;
using System.ComponentModel;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.CommonFilter.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    /// <summary>
    /// 同步日志报表过滤框插件
    /// </summary>
    [HotUpdate]
    [Description("同步日志报表过滤框插件")]
    public class AISynLogListRptFilterPlugIn : AbstractCommonFilterPlugIn
    {
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);

        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            // The check is skipped if a base handler already cancelled. The key is upper-cased, so
            // FBTNOK matches in any casing.
            if (!e.Cancel && e.Key.ToUpperInvariant() == "FBTNOK")
            {
                e.Cancel = !this.CheckDate();
            }
        }

        private bool CheckDate()
        {
            // If either date is empty, the range counts as open and passes. Equal dates pass, but
            // a start one day after the end fails.
            if (this.Model.GetValue("FStartDate") != null && this.Model.GetValue("FEndDate") != null)
            {
                var st = Convert.ToDateTime(this.Model.GetValue("FStartDate"));
                var end = Convert.ToDateTime(this.Model.GetValue("FEndDate"));
                if (st > end)
                {
                    View.ShowMessage(ResManager.LoadKDString("开始日期不能大于结束日期！", "0025669000006552", SubSystemType.BOS));
                    return false;
                }
                
            }

            return true;
        }
    }
}
