/*
 * Drives the help list page of the search results. On initialization, it passes the HelpData
 * opening parameter to the FPanelNLPContent panel through the setResultValue control method.
 * Custom events raised by that panel are turned into SearchActionEnum values by event name and
 * handed to SearchActionExecutor along with the view and the event arguments.
 */
using System;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.FullTextSearch.Common.Utils;
using Kingdee.BOS.FullTextSearch.Core;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;


namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    /// <summary>
    /// 搜索结果页系统帮助列表展示页表单插件
    /// </summary>
    [Description("搜索结果页系统帮助列表展示页表单插件")]
    public class AISearchHelpListPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// 智能搜索相关 区域
        /// </summary>
        private const string FPanelNLPContent = "FPanelNLPContent";

        /// <summary>
        /// 系统帮助 展现数据
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            BindHelpData();
        }


        private void BindHelpData()
        {
            var helpData = this.View.OpenParameter.GetCustomParameter("HelpData") as JSONObject;
            // If HelpData is missing or is not a JSONObject, nothing is sent and the panel gets no
            // result value.
            if (helpData == null)
            {
                return;
            }
            this.View.GetControl(FPanelNLPContent).InvokeControlMethod("setResultValue",helpData);
        }


        public override void CustomEvents(CustomEventsArgs e)
        {
            var key = e.Key;
            var parameter = e.EventArgs;
            var eventName = e.EventName;
            // Events from other controls are ignored.
            if (StringUtils.EqualsIgnoreCase(key, FPanelNLPContent)){ //智能搜索相关 区域
                try{
                    // The event name must match a SearchActionEnum member name. An exception from
                    // resolving the name or running the action is logged with its message and is
                    // not passed on.
                    SearchActionEnum action = EnumUtil.FromName<SearchActionEnum>(eventName);
                    SearchActionExecutor.Execute(View, action, parameter);
                }
                catch (Exception ex){
                    LoggerWithContext.Error(this.Context, "", "智能搜索遇到问题：" + ex.Message, ex);
                }

            }
        }
    }
}
