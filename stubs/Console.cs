// Stands in for the host platform: the console, menus, network control, the light-analysis centre,
// the KDS opener and the background worker. Calls with no visible effect here are recorded on the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Core.NetworkCtrl
{
    public class NetworkCtrlResult
    {
        public string ObjectId { get; set; }
        public static string ConvertToString(List<NetworkCtrlResult> list) => string.Join(",", list.Select(r => r.ObjectId));
    }
}

namespace Kingdee.BOS.Business.PlugIn.NetWorkCtrl
{
    public class NetWorkCtrlUtils
    {
        private readonly IDynamicFormView _view;
        public NetWorkCtrlUtils(IDynamicFormView view) { _view = view; }

        /// <summary>No other user holds the object here, so the check always passes with no results.</summary>
        public bool NetWorkCtrl(string objectId, out List<NetworkCtrlResult> results)
        {
            _view.Context.Host.Record("NetWorkCtrl " + objectId);
            results = new List<NetworkCtrlResult>();
            return true;
        }
    }
}

namespace Kingdee.BOS.Business.PlugIn.LightAnalysis
{
    public static class LightAnalysisMenuPlugIn
    {
        /// <summary>The light-analysis centre takes over no form here.</summary>
        public static bool OpenQingAnalysisCenter(IDynamicFormView view, DynamicFormShowParameter parameter)
        {
            view.Context.Host.Record("OpenQingAnalysisCenter " + parameter.FormId);
            return false;
        }
    }
}

namespace Kingdee.BOS.Business.PlugIn.KDS
{
    public class KDSContext
    {
        public string SubSystemName { get; set; }
    }

    public static class KDSCommonFunction
    {
        public static void LoginAndNewKDS(IDynamicFormView view, KDSContext kdsContext, string formId, string parameter, int type) =>
            view.Context.Host.Record("LoginAndNewKDS " + formId);
    }
}

namespace Kingdee.BOS.Business.PlugIn
{
    public static class MainConsoleHelper
    {
        /// <summary>
        /// The show parameter of a menu: its form, a main tab, and the marks kept among the menu's
        /// parameters ("IsOpenWindow=True;OpenByClient=true"). An unknown menu gives null and the error.
        /// </summary>
        public static DynamicFormShowParameter GetDynamicFormShowParameter(string menuId, Context ctx, IDynamicFormModel model, ref string error)
        {
            var meta = FormMetaDataCache.GetCachedFormMetaData(ctx, "BOS_CONSOLEFUNCDETAIL");
            var menu = BusinessDataServiceHelper.Load(ctx, new object[] { menuId }, meta.BusinessInfo.GetDynamicObjectType()).FirstOrDefault();
            if (menu == null)
            {
                error = "菜单不存在或已被禁用：" + menuId;
                return null;
            }
            var parameter = new DynamicFormShowParameter { FormId = Convert.ToString(menu["FormId"]), Caption = Convert.ToString(menu["FName"]) };
            parameter.OpenStyle.ShowType = ShowType.MainNewTabPage;
            parameter.OpenStyle.OpenType = OpenType.NewWindow;
            foreach (var pair in Convert.ToString(menu["Parameters"]).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split('=');
                parameter.CustomParams[kv[0]] = kv.Length > 1 ? kv[1] : "";
            }
            return parameter;
        }

        public static void OpenByClient(DynamicFormShowParameter parameter, IDynamicFormView view) =>
            view.Context.Host.Record("OpenByClient " + parameter.FormId);

        public static IDynamicFormView getMainPageView(IDynamicFormView view) => view.Context.Host.MainPage;
    }
}

namespace Kingdee.BOS.ConsoleCommon
{
    public static class ConsoleCommonPlugin
    {
        public static void RefreshWhenOftenFunctionChanged(IDynamicFormView view, bool all) =>
            view.Context.Host.Record("RefreshWhenOftenFunctionChanged");

        /// <summary>The menu ids of the user's often-used functions.</summary>
        public static List<string> GetOftenFuncListIDs(Context ctx) =>
            DBUtils.Query(ctx, "SELECT FSubFuncId FROM T_BAS_OFTENFUNC WHERE FCreatorid=@u ORDER BY FSeq", new SqlParam("@u", KDDbType.Int64, ctx.UserId))
                .Select(r => Convert.ToString(r["FSubFuncId"])).ToList();
    }
}

namespace Kingdee.BOS.KDThread
{
    public static class MainWorker
    {
        public static void QuequeTask(Context ctx, Action action)
        {
            ctx.Host.Record("QuequeTask");
            Task.Run(action);
        }
    }
}
