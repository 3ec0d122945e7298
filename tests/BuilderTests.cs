/*
 * Checks that opening each search form gives client control JSON with the expected xtype, nested
 * item xtype, style key or inline style for particular control keys. Every lookup goes through
 * Built, so each assertion opens its form anew in a fresh HostPlatform and reads one control's
 * JSON by key.
 */
using Kingdee.BOS.JSON;
using Xunit;

namespace Kingdee.BOS.FullTextSearch.Tests
{
    public class BuilderTests
    {
        /// <summary>
        /// Builds and disposes its own HostPlatform on each call, so a test with several lookups
        /// opens the form several times; only the returned JSONObject is used after the host is
        /// gone.
        /// </summary>
        private static JSONObject Built(string formId, string key)
        {
            using var host = new HostPlatform();
            return host.Open(formId).ControlJson[key];
        }

        [Fact]
        public void SearchBoxControlsGetTheSearchTypes()
        {
            Assert.Equal("resultpanel_nlp_search", Built("BOS_AISearch", "FNLPSEARCHRESULTPANEL")["xtype"]);
            var type = Built("BOS_AISearch", "FNLPSEARCHTYPE");
            Assert.Equal("kditemcontainer_nlp_search", type["xtype"]);
            // The combo sits under the container's "item" key as a nested JSONObject, so the
            // indexer's object result has to be cast before its xtype can be read.
            Assert.Equal("kdcombo_nlp_search", ((JSONObject)type["item"])["xtype"]);
            Assert.Equal("textfield_nlp_search", ((JSONObject)Built("BOS_AISearch", "FNLPSEARCHTEXT")["item"])["xtype"]);
            Assert.Equal("kdvoicerec_iflytek", Built("BOS_AISearch", "FNLPVOICE")["xtype"]);
            // Here InlineStyle is a nested object of CSS properties, whereas for the result list's
            // top panel it is read as one string.
            Assert.Equal("contain", ((JSONObject)Built("BOS_AISearch", "FSPEAKING")["InlineStyle"])["background-size"]);
        }

        [Fact]
        public void ResultListTreeAndPanelsAreStyled()
        {
            Assert.Equal("kdtree_nlp_search", Built("BOS_AISearchResultList", "FTREEVIEW")["xtype"]);
            Assert.Contains("border-bottom", (string)Built("BOS_AISearchResultList", "FPanelTop")["InlineStyle"]);
            Assert.Equal("kd-nlp-dform-container", Built("BOS_AISearchResultList", "FPanelContent")["stylekey"]);
        }

        [Fact]
        public void HelpPanelIsTheHelpResultControl() =>
            Assert.Equal("helpresult_nlp_search", Built("BOS_AISearchHelpList", "FPanelNLPContent")["xtype"]);

        [Fact]
        public void SystemMenuLayoutIsTheConsoleMenu() =>
            Assert.Equal("kdconsolerightmenu", Built("BOS_AISearchResultSysMenu", "FH5CardMainSystemMenuFlowLayout")["xtype"]);
    }
}
