/*
 * Builds the search result page's system menu area: the control keyed
 * FH5CardMainSystemMenuFlowLayout is given a different client type.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using System.ComponentModel;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    /// <summary>
    /// 搜索结果页系统应用菜单展示页构建插件
    /// </summary>
    [Description("搜索结果页系统应用菜单展示页构建插件")]
    public class AISearchResultSysMenuBuilderPlugIn : AbstractDynamicWebFormBuilderPlugIn
    {
        public override void CreateControl(CreateControlEventArgs e)
        {
            var key = e.ControlAppearance.Key;
            // The key match ignores case, and every other control is left unchanged.
            if (StringUtils.EqualsIgnoreCase(key, "FH5CardMainSystemMenuFlowLayout"))
            {
                e.Control["xtype"] = "kdconsolerightmenu";
            }
        }
    }
}
