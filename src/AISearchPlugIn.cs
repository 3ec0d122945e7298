/*
 * Drives an AI search box on a dynamic form. Before binding, it fills the search-type combo and
 * selects All. After binding, it hides the result panel, focuses the text box, sets rotating
 * placeholder hints, links the text box to the panel and configures the voice control. Text
 * changes, type changes and recognized speech all go through SetSearchTypeBillForm and then
 * GetSearchCondition, which shows the panel and pushes the executor's result into it through
 * SendResult. Custom events from the panel are dispatched by action name: open a result tab, open
 * a menu, add a menu to the user's frequently used functions, or hand off to SearchActionExecutor.
 */
using Kingdee.BOS.Business.PlugIn;
using Kingdee.BOS.ConsoleCommon;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.FullTextSearch.Core;
using Kingdee.BOS.FullTextSearch.Common.Utils;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    /// <summary>
    /// ai搜索框插件
    /// </summary>
    [HotUpdate]
    [Description("AI搜索框插件")]
    public class AISearchPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// The same four keys appear as literals in AISearchResultBuilderPlugIn's switch, which
        /// assigns their client widget types.
        /// </summary>
        private string _nlp_SearchCrtlKey = "FNLPSEARCHRESULTPANEL"; //AI搜索框面板
        private string _nlp_SearchVoicekey = "FNLPVOICE"; //AI搜索框语音输入
        private string _nlp_SearchTypeKey = "FNLPSEARCHTYPE";//AI搜索分组
        private string _nlp_SearchTextKey = "FNLPSEARCHTEXT";//AI搜索输入框

        public override void BeforeBindData(EventArgs e)
        {
            // The search types offered depend on this view; each type's Id becomes both EnumId and
            // Value, so the combo's model value is that Id string.
            SearchTypeManager searchTypeManager = new SearchTypeManager();
            List<SearchType> list = searchTypeManager.GetSearchType(this.View);

            var searchTypeControl = View.GetControl<ComboFieldEditor>(_nlp_SearchTypeKey); //搜索类型控件
            var enumList = new List<EnumItem>();
            foreach (var data in list)
            {
                var item = new EnumItem();
                item.EnumId = data.Id;
                item.Value = data.Id;
                item.Caption = new LocaleValue(data.Caption);
                enumList.Add(item);
            }
            searchTypeControl.SetComboItems(enumList);
            // All is chosen by enum name, so it matches one of the names SetSearchTypeBillForm
            // treats as not being a bill form.
            this.Model.SetValue(_nlp_SearchTypeKey, SearchTypeEnum.All.ToString());
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            // The panel stays hidden until a non-blank search runs; GetSearchCondition is where it
            // is made visible again.
            View.GetControl(_nlp_SearchCrtlKey).Visible = false;
            View.GetControl(_nlp_SearchTextKey).InvokeControlMethod("setDefaultFocus", null);

            // These hint texts are sent to the text field as one JSON array, in this order.
            var placeHolderJson = new JSONArray();
            placeHolderJson.Add(ResManager.LoadKDString("应用菜单可以用 编码/名称 搜索", "00221622030031980", SubSystemType.Search));
            placeHolderJson.Add(ResManager.LoadKDString("智能搜索示例：未审核的费用报销单", "00221622030031981", SubSystemType.Search));
            placeHolderJson.Add(ResManager.LoadKDString("基础资料可以用 编码/名称 搜索", "00221622030031982", SubSystemType.Search));
            placeHolderJson.Add(ResManager.LoadKDString("智能搜索示例：张三本周创建的费用报销单", "00221622030031983", SubSystemType.Search));
            placeHolderJson.Add(ResManager.LoadKDString("智能搜索示例：本月的单据状态是未审核的费用报销单", "00221622030031984", SubSystemType.Search));
            placeHolderJson.Add(ResManager.LoadKDString("单据可以用 单据编号 来搜索", "00221622030031985", SubSystemType.Search));
            View.GetControl(_nlp_SearchTextKey).InvokeControlMethod("setPlaceHodlerTexts", placeHolderJson);

            // Links the text field to the result panel by key, with a height of 400 for the client
            // side.
            var relateProxyObj = new JSONObject();
            relateProxyObj["key"] = this._nlp_SearchCrtlKey;
            relateProxyObj["height"] = 400;
            View.GetControl(_nlp_SearchTextKey).InvokeControlMethod("setRelatedProxy", relateProxyObj);

            InitVoice();
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, this._nlp_SearchTextKey))
            {
                // Blank or whitespace-only input hides the panel without calling the search
                // executor.
                if (string.IsNullOrWhiteSpace(ObjectUtils.GetString(e.NewValue)))
                {
                    View.GetControl(_nlp_SearchCrtlKey).Visible = false;
                    return;
                }

                string searchType = ObjectUtils.Object2String(this.Model.GetValue(this._nlp_SearchTypeKey));
                string billFormId = string.Empty;
                SetSearchTypeBillForm(searchType, ref billFormId);
                // NewValue is non-blank at this point, so ToString yields the typed text.
                GetSearchCondition(searchType, billFormId, e.NewValue.ToString());
            }
            else if (StringUtils.EqualsIgnoreCase(e.Field.Key, this._nlp_SearchTypeKey))
            {
                // A type change reruns the search with the text already in the model, so switching
                // groups refreshes the results; with no text, the panel is just hidden.
                string searchContent = ObjectUtils.Object2String(this.Model.GetValue(this._nlp_SearchTextKey));
                if (string.IsNullOrWhiteSpace(searchContent))
                {
                    View.GetControl(_nlp_SearchCrtlKey).Visible = false;
                    return;
                }

                // The new type comes from the event rather than the model.
                string searchType = e.NewValue.ToString();
                string billFormId = string.Empty;
                SetSearchTypeBillForm(searchType, ref billFormId);
                GetSearchCondition(searchType, billFormId, searchContent);
            }
        }

        /// <summary>
        /// Only a type other than All, Menu or CommonBill is passed on as a bill form id; for
        /// example, "All" leaves billFormId as the caller's string.Empty, while any other type Id
        /// is copied unchanged.
        /// </summary>
        private void SetSearchTypeBillForm(string searchType, ref string billFormId)
        {
            if (!StringUtils.EqualsIgnoreCase(searchType, SearchTypeEnum.All.ToString())
                && !StringUtils.EqualsIgnoreCase(searchType, SearchTypeEnum.Menu.ToString())
                && !StringUtils.EqualsIgnoreCase(searchType, SearchTypeEnum.CommonBill.ToString()))
            {
                billFormId = searchType;
            }
        }

        /// <summary>
        /// 获取搜索结果集
        /// </summary>
        /// <param name="searchType"></param>
        /// <param name="billFormId"></param>
        /// <param name="searchContent"></param>
        private void GetSearchCondition(string searchType, string billFormId, string searchContent)
        {
            // The panel is shown before the request; when the executor returns null, nothing is
            // sent to it.
            View.GetControl(_nlp_SearchCrtlKey).Visible = true;
            var request = new SearchRequest();
            request.Type = searchType;
            request.BillFormId = billFormId;
            request.Text = searchContent;

            object result = new SearchActionExecutor().SearchCondition(View, request);

            if (result != null)
            {
                SendResult(result);
            }
        }

        /// <summary>
        /// Recognized speech is routed back to the search text field through its setSearchText
        /// method; the credentials, host and URL are read from configuration, with empty strings
        /// when absent.
        /// </summary>
        private void InitVoice()
        {
            var voice = View.GetControl(this._nlp_SearchVoicekey);

            var relateProxyObj = new JSONObject();
            relateProxyObj["key"] = this._nlp_SearchTextKey;
            relateProxyObj["valueMethod"] = "setSearchText";

            var configObj = new JSONObject();
            configObj["fireTextBack"] = "True";
            configObj["relatedProxyInfo"] = relateProxyObj;
            configObj["appId"] = EsCfgUtl.GetString("XFYunAppId", "");
            configObj["apiKey"] = EsCfgUtl.GetString("XFYunApiKey", "");
            configObj["apiSecret"] = EsCfgUtl.GetString("XFYunApiSecret", "");
            configObj["iatHost"] = EsCfgUtl.GetString("XFYunHost", "");
            configObj["iatUrl"] = EsCfgUtl.GetString("XFYunUrl", "");
            voice.InvokeControlMethod("updateConfig", configObj);
        }

        /// <summary>
        /// 自定义控件的回调
        /// </summary>
        /// <param name="e"></param>
        public override void CustomEvents(CustomEventsArgs e)
        {
            // Voice events are keyed by the voice control, and result-panel actions by the panel
            // key; events from other keys are ignored.
            string key = e.Key;
            string eventArgs = e.EventArgs;
            string eventName = e.EventName;

            if (StringUtils.EqualsIgnoreCase(key, _nlp_SearchVoicekey) && !StringUtils.IsEmpty(eventName))
            {
                // An Error event only shows a notice; other event names from the voice control
                // fall through with no effect.
                if (StringUtils.EqualsIgnoreCase(eventName, "Kingdee.BOS.XPF.KDVoiceRecProxy.Error"))
                {
                    View.ShowMessage(ResManager.LoadKDString("语音初始化失败，请检查语音服务配置。", "00221622030031986", SubSystemType.Search), MessageBoxType.Notice);
                    return;
                }
                else if (StringUtils.EqualsIgnoreCase(eventName, "Kingdee.BOS.XPF.KDVoiceRecProxy.Text"))
                {
                    // The Text event carries JSON with a "text" member; empty text hides the
                    // panel, as blank typed input does.
                    var speechResult = JSONObject.Parse(eventArgs);
                    var text = ObjectUtils.GetString(speechResult.Get("text"));
                    if (StringUtils.IsEmpty(text))
                    {
                        View.GetControl(_nlp_SearchCrtlKey).Visible = false;
                        return;
                    }

                    // The recognized text is shown in the field, and the search is run here
                    // directly with that text and the current type.
                    View.GetControl(_nlp_SearchTextKey).InvokeControlMethod("setSearchText", text);

                    string searchType = ObjectUtils.Object2String(this.Model.GetValue(this._nlp_SearchTypeKey));
                    string billFormId = string.Empty;
                    SetSearchTypeBillForm(searchType, ref billFormId);
                    GetSearchCondition(searchType, billFormId, text);
                    return;
                }
            }
            else if (StringUtils.EqualsIgnoreCase(key, _nlp_SearchCrtlKey))
            {
                try
                {
                    // The event name is parsed as a SearchActionEnum; exceptions from parsing or
                    // from any action below reach the catch blocks.
                    SearchActionEnum searchActionEnum = EnumUtil.FromName<SearchActionEnum>(eventName);
                    if (searchActionEnum == SearchActionEnum.ShowSearchResult)
                    {
                        ShowSearchResultForm(eventArgs);
                        return;
                    }
                    else if (searchActionEnum == SearchActionEnum.FormGo)
                    {
                        // Both FormGo and AddToUsualFun take the menu id from the second element
                        // of methodParam in the event arguments.
                        var appMenuId = GetAppMenuId(eventArgs);
                        AppMenuUtil appMenuUtil = new AppMenuUtil();
                        appMenuUtil.ShowAppMenu(View, appMenuId);
                        return;
                    }
                    else if (searchActionEnum == SearchActionEnum.AddToUsualFun)
                    {
                        var appMenuId = GetAppMenuId(eventArgs);
                        // The console's frequently used list is refreshed only when a new entry
                        // was actually saved.
                        if (SaveToOftenUseFuntion(appMenuId))
                        {
                            ConsoleCommonPlugin.RefreshWhenOftenFunctionChanged(View, false);
                        }
                        return;
                    }

                    // All remaining actions go to the shared executor; a non-null reply is pushed
                    // back into the result panel.
                    object resp = SearchActionExecutor.Execute(View, searchActionEnum, eventArgs);
                    if (resp != null)
                    {
                        SendResult(resp);
                    }
                }
                catch (KDNotBuyLicenseException) //未购买License异常，向上抛
                {
                    // A missing-license exception is rethrown unchanged instead of being turned
                    // into an error message.
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures are logged with the context, shown on the main page view, and
                    // that view's pending action is sent so the message appears there.
                    Kingdee.BOS.Log.LoggerWithContext.Error(Context, "", "智能搜索遇到问题：" + ex.Message, ex);
                    var mainPageView = ViewUtils.GetMainPageView(View);
                    mainPageView.ShowErrMessage(ex.Message, ex.Message);
                    View.SendDynamicFormAction(mainPageView);
                }
            }
        }
        private void SendResult(object resp)
        {
            var crtl = View.GetControl(this._nlp_SearchCrtlKey);
            // The result object is handed to the panel's client-side setResultValue method as is.
            crtl.InvokeControlMethod("setResultValue", resp);
        }

        private void ShowSearchResultForm(string args)
        {
            DynamicFormShowParameter param = new DynamicFormShowParameter();
            // A new Guid gives each opening its own page id; the raw event arguments reach the
            // result list form as the custom parameter "args".
            param.PageId = Guid.NewGuid().ToString();
            param.FormId = "BOS_AISearchResultList";
            param.OpenStyle.ShowType = ShowType.MainNewTabPage;
            param.OpenStyle.TagetKey = "FMAINTAB";
            param.CustomParams["args"] = args;

            View.ShowForm(param);
        }

        /// <summary>
        /// 获取菜单ID，如果参数中没有菜单ID，返回空
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        private string GetAppMenuId(string eventArgs)
        {
            // The expected shape is {"methodParam":[x, menuId, ...]}; for example, ["a","m1"]
            // returns "m1", while a missing member, a non-array value or fewer than two elements
            // returns null.
            var argObj = JSONObject.Parse(eventArgs);
            var obj = argObj.Get("methodParam");
            if (obj == null)
            {
                return null;
            }

            JSONArray paraArr = obj as JSONArray;
            if (paraArr == null || paraArr.Count < 2)
            {
                return null;
            }

            return ObjectUtils.GetString(paraArr[1]); //第二个元素才是菜单ID
        }

        /// <summary>
        /// 保存菜单到常用功能
        /// </summary>
        /// <param name="pk"></param>
        /// <returns></returns>
        protected bool SaveToOftenUseFuntion(string pk)
        {
            // A null or blank id returns false with no message, which covers the null returned by
            // GetAppMenuId.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(pk))
            {
                return false;
            }

            // The function detail record is loaded by primary key; if nothing is found, false is
            // returned silently.
            var funcMetaData = Kingdee.BOS.ServiceHelper.FormMetaDataCache.GetCachedFormMetaData(View.Context, "BOS_CONSOLEFUNCDETAIL");

            DynamicObject[] funcDetailObjs =
                        BusinessDataServiceHelper.Load(View.Context, new object[] { pk }, funcMetaData.BusinessInfo.GetDynamicObjectType());

            if (funcDetailObjs != null && funcDetailObjs.Length > 0)
            {
                // Looks for an existing frequently used entry with this menu id created by the
                // current user, to avoid a duplicate.
                QueryBuilderParemeter paremeter = new QueryBuilderParemeter();

                //设置查询的顶级表 
                paremeter.FormId = GetOftenFuntionMetaData().BusinessInfo.GetForm().Id;
                //设置过滤条件 
                paremeter.FilterClauseWihtKey = "FSubFuncId=@FSubFuncId AND FCreatorid =@FCreatorid";
                //sql语句参数传递 
                paremeter.SqlParams.Add(new SqlParam("@FSubFuncId", KDDbType.String, pk));
                paremeter.SqlParams.Add(new SqlParam("@FCreatorid", KDDbType.Int64, this.Context.UserId));

                if (BusinessDataServiceHelper.Load(View.Context, GetOftenFuntionMetaData().BusinessInfo.GetDynamicObjectType(), paremeter).Length > 0)
                {
                    // A duplicate only produces a notice and returns false, so the caller skips
                    // the refresh.
                    View.ShowMessage(Kingdee.BOS.Resource.ResManager.LoadKDString("该功能已经添加！", "002014030005239", Kingdee.BOS.Resource.SubSystemType.PERSONALWORK), MessageBoxType.Notice);
                    return false;
                }
                else
                {
                    ConsoleCommonPlugin.GetOftenFuncListIDs(Context);

                    // The new entry is built from the first loaded detail record and saved before
                    // the success notice is shown.
                    DynamicObject oftenFuncObj = this.CreateOftenFuncDynamicObjectData(funcDetailObjs[0]);
                    BusinessDataServiceHelper.Save(View.Context, oftenFuncObj);
                    View.ShowMessage(ResManager.LoadKDString("添加成功！", "002014030005242", Kingdee.BOS.Resource.SubSystemType.PERSONALWORK), MessageBoxType.Notice);
                    return true;
                }
            }
            return false;
        }

        protected FormMetadata GetOftenFuntionMetaData()
        {
            // Metadata for the frequently used function form comes from the cache and is looked up
            // again on each call.
            FormMetadata formMetadata = Kingdee.BOS.ServiceHelper.FormMetaDataCache.GetCachedFormMetaData(this.View.Context,
                "BOS_FunctionNew");
            return formMetadata;
        }

        protected DynamicObject CreateOftenFuncDynamicObjectData(DynamicObject funcDetailObj)
        {
            FormMetadata formMetadata = GetOftenFuntionMetaData();

            DynamicObject oftenFuncObj = new DynamicObject(formMetadata.BusinessInfo.GetDynamicObjectType());
            // The entry copies the menu's ID, FNumber and FName, belongs to the current user,
            // takes the next unused sequence number, and stores the literal string "null" as its
            // thumbnail.
            oftenFuncObj["FSubFuncId_Id"] = funcDetailObj["ID"]; //菜单pk
            oftenFuncObj["FCreatorid_Id"] = this.View.Context.UserId;
            oftenFuncObj["FSeq"] = UserOftenFuncServiceHelper.GetMaxUnUsedSeq(Context);
            oftenFuncObj["FNumber"] = funcDetailObj["FNumber"]; //菜单编码
            oftenFuncObj["FName"] = funcDetailObj["FName"]; //菜单名称
            oftenFuncObj["FThumb"] = "null";

            return oftenFuncObj;
        }
    }
}
