/*
 * Sets the client widget type for the AI search form's controls. Keys are upper-cased before
 * matching. The result panel and voice control get their own xtypes. The type combo and text box
 * get an inner item xtype and an outer container xtype. FSPEAKING gets an inline background-image
 * style instead, and other keys are left unchanged.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    [Description("AI搜索框构造插件")]
    public class AISearchResultBuilderPlugIn : AbstractDynamicWebFormBuilderPlugIn
    {
        public override void CreateControl(CreateControlEventArgs e)
        {
            // Upper-casing lets a key match whatever letter case it was defined with.
            string key = e.ControlAppearance.Key.ToUpper();
            switch (key)
            {
                case "FNLPSEARCHRESULTPANEL":
                    e.Control["xtype"] = "resultpanel_nlp_search";
                    break;
                case "FNLPSEARCHTYPE":
                    ((JSONObject)e.Control["item"])["xtype"] = "kdcombo_nlp_search";
                    e.Control["xtype"] = "kditemcontainer_nlp_search";
                    break;
                case "FNLPSEARCHTEXT":
                    ((JSONObject)e.Control["item"])["xtype"] = "textfield_nlp_search";
                    e.Control["xtype"] = "kditemcontainer_nlp_search";
                    break;
                case "FNLPVOICE":
                    e.Control["xtype"] = "kdvoicerec_iflytek";
                    break;
                case "FSPEAKING":
                    // Sizes the image with "contain" and no repeat so it fits the control's box.
                    var style = new JSONObject();
                    style["background-repeat"] = "no-repeat";
                    style["background-image"] = "url(../images/mobile/kd-speaking.png)";
                    style["background-size"] = "contain";
                    e.Control["InlineStyle"] = style;
                    break;
            }
        }
    }
}
