/*
 * Opens the form behind an application menu entry from a given view. ShowAppMenu skips empty ids
 * and ids starting with START in any casing, runs the network control check, and builds the show
 * parameters for the app. It then passes them to one opener: the Qing analysis center, a KDS login
 * for three KDS forms, an open by the client, or the main page.
 */
using Kingdee.BOS.Business.PlugIn;
using Kingdee.BOS.Business.PlugIn.KDS;
using Kingdee.BOS.Business.PlugIn.LightAnalysis;
using Kingdee.BOS.Business.PlugIn.NetWorkCtrl;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    public class AppMenuUtil
    {
        private IDynamicFormView _view { get; set; }

        public void ShowAppMenu(IDynamicFormView dyView, string appId)
        {
            if (ObjectUtils.IsNullOrEmpty(appId) || appId.StartsWith("START", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            this._view = dyView;
            string isOpenWindow = "";
            List<NetworkCtrlResult> netCtrlResults = null;
            NetWorkCtrlUtils netWorkCtrlUtils = new NetWorkCtrlUtils(dyView);
            // Nothing opens unless the network control check passes. Its results travel to the
            // opened form as the NetCtrlResult custom parameter.
            if (netWorkCtrlUtils.NetWorkCtrl(appId, out netCtrlResults))
            {
                string errorMessage = "";
                DynamicFormShowParameter dynamicFormShowParameter = MainConsoleHelper.GetDynamicFormShowParameter(appId, dyView.Context, dyView.Model, ref errorMessage);
                // On the HTML client the open type is reset to the default before any opener sees
                // the parameters.
                if (dynamicFormShowParameter != null && dyView.Context.ClientType == ClientType.HTML)
                {
                    dynamicFormShowParameter.OpenStyle.OpenType = OpenType.Default;
                }
                if (dynamicFormShowParameter == null)
                {
                    dyView.ShowErrMessage(errorMessage, "");
                    return;
                }
                if (dynamicFormShowParameter != null && netCtrlResults != null && netCtrlResults.Count > 0)
                {
                    dynamicFormShowParameter.CustomParams["NetCtrlResult"] = NetworkCtrlResult.ConvertToString(netCtrlResults);
                }
                // If the Qing analysis opener handles the parameters, no other path runs.
                if (LightAnalysisMenuPlugIn.OpenQingAnalysisCenter(dyView, dynamicFormShowParameter))
                {
                    return;
                }
                dynamicFormShowParameter.CustomParams.TryGetValue("IsOpenWindow", out isOpenWindow);
                // The comparison is exact, so only the string True takes this branch. A missing
                // key leaves isOpenWindow null, which falls through to the else branch.
                if (isOpenWindow == "True")
                {
                    string formId = dynamicFormShowParameter.FormId;
                    string[] kdsFormIds = new string[]
                    {
                "KDS_Sample",
                "KDS_Report",
                "KDS_CustomReport"
                    };
                    // A form that asks for a window but is not one of the three KDS forms is not
                    // opened at all.
                    if (formId == null || Array.IndexOf(kdsFormIds, formId) == -1)
                    {
                        return;
                    }
                    KDSCommonFunction.LoginAndNewKDS(dyView, new KDSContext
                    {
                        SubSystemName = "KDS"
                    }, dynamicFormShowParameter.FormId, "", 0);
                    return;
                }
                else
                {
                    // On the HTML client, an OpenByClient value of true in any casing hands the
                    // open to the client helper instead of the main page.
                    if (dyView.ClientType == ClientType.HTML && dynamicFormShowParameter.CustomParams.ContainsKey("OpenByClient") && StringUtils.EqualsIgnoreCase(dynamicFormShowParameter.CustomParams["OpenByClient"], "true"))
                    {
                        MainConsoleHelper.OpenByClient(dynamicFormShowParameter, dyView);
                        return;
                    }
                    // A view opened from the console uses the console's main page view. Any other
                    // view uses the page with the main page id. If neither is found, nothing
                    // opens.
                    IDynamicFormView mainView = ViewUtils.IsOpenFromConsole(dyView) ? MainConsoleHelper.getMainPageView(dyView) : dyView.GetView(FormConst.MainPageId);
                    if (mainView != null)
                    {
                        mainView.ShowForm(dynamicFormShowParameter);
                        dyView.SendDynamicFormAction(mainView);
                    }
                }
            }
        }
    }
}
