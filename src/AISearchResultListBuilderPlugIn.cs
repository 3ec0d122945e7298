/*
 * Changes client control definitions while the search result form is built: the tree view gets a
 * custom xtype, the top panel a bottom border and the content panel a style key.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    [Description("搜索结果列表插件构建插件")]
    public class AISearchResultListBuilderPlugIn: AbstractDynamicWebFormBuilderPlugIn
    {
        public override void CreateControl(CreateControlEventArgs e)
        {
            // The == comparison is ordinal and case-sensitive, so the tree key is checked in both
            // spellings the form may use.
            if (e.ControlAppearance.Key == "FTREEVIEW")
            {
                e.Control["xtype"] = "kdtree_nlp_search";
            }
            if (e.ControlAppearance.Key == "FTreeView")
            {
                e.Control["xtype"] = "kdtree_nlp_search";
            }
            if (e.ControlAppearance.Key == "FPanelTop")
            {
                e.Control["InlineStyle"] = "{\"border-bottom\":\"1px solid #ccc\"}";
            }
            if (e.ControlAppearance.Key == "FPanelContent")
            {
                e.Control["stylekey"] = "kd-nlp-dform-container";
            }
        }
    }
}
