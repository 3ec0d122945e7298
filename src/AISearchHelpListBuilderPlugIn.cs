/*
 * Form builder plugin that, while controls are created, turns the FPanelNLPContent panel into the
 * helpresult_nlp_search client control type.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;


namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    /// <summary>
    /// 搜索结果页系统帮助列表展示页构建插件
    /// </summary>
    [Description("搜索结果页系统帮助列表展示页构建插件")]
    public class AISearchHelpListBuilderPlugIn : AbstractDynamicWebFormBuilderPlugIn
    {
        public override void CreateControl(CreateControlEventArgs e)
        {
            var key = e.ControlAppearance.Key;
            // The control key is matched case-insensitively, and any other control keeps its
            // default type.
            if (StringUtils.EqualsIgnoreCase(key, "FPanelNLPContent"))
            {
                e.Control["xtype"] = "helpresult_nlp_search"; 
            }
        }
    }
}
