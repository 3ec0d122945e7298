/*
 * Drives the list of full-text search object configurations. Its toolbar buttons reset the sync
 * state of selected objects, enable selected configs in a batch, guard the new button, and import
 * preset configurations. Reset reads each selected row's object form id, looks up the search
 * config for it, resets that config's sync status, and sets up its log table from the business
 * form's key field and root table. Import first checks the search service config and opens a
 * preset selection list. When ids come back, it loads those presets, turns each into a config
 * entity through CreateEntity and saves it, then shows one result line per success or per
 * validation error.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.FullTextSearch.ServiceHelper;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.FullTextSearch.Core;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.FullTextSearch.Common.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;



namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    /// <summary>
    /// 全局搜索对象列表插件
    /// </summary>
    [Description("全局搜索对象列表插件")]
    public class AIGlobalSearchListPlugIn : AbstractListPlugIn
    {
        //同步状态
        private const string FSYNSTATUS = "FSynStatus";
        /// <summary>
        /// Key in the search config that holds the log table name passed to InitLogData.
        /// </summary>
        private const string LOGTABLENAME = "LOGTABLENAME";
        /// <summary>
        /// Column of a selected list row holding the business object's form id, used both to find
        /// its search config and to load its form metadata.
        /// </summary>
        private const string FOBJECTTYPEID_ID = "FOBJECTTYPEID_ID";

        /// <summary>
        /// 单据体工具栏按钮单击事件
        /// </summary>
        /// <param name="e"></param>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);

            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "btnReSyn"))
            {
                // The reset and enable branches both stop here with a warning when nothing is
                // selected, so the service calls below never get an empty selection.
                if (ListView.SelectedRowsInfo == null || ListView.SelectedRowsInfo.Count == 0)
                {
                    this.View.ShowWarnningMessage(ResManager.LoadKDString("没有选择任何数据，请先选择数据！", "002012030003253", SubSystemType.BOS), "");
                    return;
                }

                ListSelectedRowCollection list = ListView.SelectedRowsInfo;
            
                // Rows are handled one at a time. A row whose object has no search config is
                // skipped without notice, and the success message below is still shown.
                foreach (var sel in list)
                {
                    
                    var searchCfg = ESEntityConfigServiceHelper.GetEsEntitySearchCfg(base.Context, ObjectUtils.GetString(sel.DataRow[FOBJECTTYPEID_ID]));
                    
                    if (searchCfg != null)
                    {
                        // The config's own id, not the form id, picks which sync status is reset.
                        ESEntityConfigServiceHelper.ResetSynStatus(base.Context, ObjectUtils.GetString(searchCfg["id"]), true);
                        // The business form's metadata supplies the primary key field name and
                        // root table name, so the log setup follows that object's real table.
                        var bizMetaObj = new EntityMetaManager().GetFormMetaData(base.Context, ObjectUtils.GetString(sel.DataRow[FOBJECTTYPEID_ID]));
                        //初始化日志配置
                        ESEntityConfigServiceHelper.InitLogData(base.Context,
                            ObjectUtils.GetString(searchCfg[LOGTABLENAME]),
                                bizMetaObj.BusinessInfo.GetForm().PkFieldName, bizMetaObj.BusinessInfo.RootTable.Entity.TableName);

                    }
                }


                this.View.Refresh();
                this.View.ShowMessage(ResManager.LoadKDString("重新同步成功！", "00221622030031975", SubSystemType.BOS));
                return;
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "btnEnable"))
            {
                if (ListView.SelectedRowsInfo == null || ListView.SelectedRowsInfo.Count == 0)
                {
                    this.View.ShowWarnningMessage(ResManager.LoadKDString("没有选择任何数据，请先选择数据！", "002012030003253", SubSystemType.BOS), "");
                    return;
                }
                ListSelectedRowCollection list = ListView.SelectedRowsInfo;
                List<string> ids = new List<string>();
                // Each row's fid is the config record id. The service returns how many it enabled,
                // and that count, not the selection size, goes into the message.
                ids.AddRange(list.Select(i => ObjectUtils.GetString(i.DataRow["fid"])));
                var enabledCount = ESEntityConfigServiceHelper.SetEnableBatch(base.Context, ids);

                this.View.Refresh();
                this.View.ShowMessage(string.Format(ResManager.LoadKDString("成功启用{0}条记录！", "00221622030031976", SubSystemType.BOS), enabledCount));
                return;
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbSNew") )
            {
                // CheckESConfig reports any problem through this callback as an error message and
                // returns false.
                var ret = DtsUtil.CheckESConfig( msg => {
                    this.View.ShowErrMessage(msg);
                });
                if (!ret)
                {
                    // Cancelling the event stops the default new action, so no config can be
                    // created while the search service config fails the check.
                    e.Cancel = true;
                    return;
                }
            }
            else if(StringUtils.EqualsIgnoreCase(e.BarItemKey, "btnImportPreData"))
            {
                // Unlike the new button, this branch only returns on a failed check, because
                // opening the selection form is its only action.
                var ret = DtsUtil.CheckESConfig(msg =>
                {
                    this.View.ShowErrMessage(msg);
                });
                if (!ret)
                {
                    return;
                }
            //选择添加
            ListShowParameter listShowParameter = new ListShowParameter();
                // Opens the preset selection list as a child of this page in a new main tab. The
                // callback below runs only once that form closes.
                listShowParameter.FormId = "BOS_ESEntityPreCfgSelectList";
                listShowParameter.ParentPageId = this.View.PageId;
                listShowParameter.OpenStyle.ShowType = ShowType.MainNewTabPage;
                listShowParameter.IsShowQuickFilter = false;
                listShowParameter.Width = 700;
                listShowParameter.Height = 550;

                this.View.ShowForm(listShowParameter, result =>
                {
                    // If the form closes with no return data, nothing is imported.
                    if (result.ReturnData != null)
                    {
                        // The selection list returns a dictionary whose Ids entry holds the chosen
                        // preset FIDs.
                        var ids = ((Dictionary<string, object>)result.ReturnData)["Ids"] as List<string>;

                        //添加
                         
                        var preMeta = MetaDataServiceHelper.Load(this.Context, "BOS_ESEntityPreCfg", true) as FormMetadata;
                        // Presets and configs are separate forms. Presets are read with the
                        // BOS_ESEntityPreCfg type and copied into the BOS_ESEntityCfg type before
                        // saving.
                        var ormMeta = MetaDataServiceHelper.Load(this.Context, "BOS_ESEntityCfg", true) as FormMetadata;
                        // The ids are quoted and joined into an IN list, with each single quote
                        // doubled and null turned into an empty string. For ids A and B'C the
                        // clause is FID IN ('A','B''C').
                        var preobjs = BusinessDataServiceHelper.Load(this.Context, preMeta.BusinessInfo.GetDynamicObjectType(),
                            new QueryBuilderParemeter()
                            {
                                FormId = "BOS_ESEntityPreCfg",
                                FilterClauseWihtKey = " FID IN ('"+string.Join("','", ids.Select(id => (id ?? "").Replace("'", "''")).ToArray())+"') "
                            });


                        // Collects per-preset outcomes for the BOS_BatchTips result form.
                        var newResult = new OperationResult();
                        foreach (var preobj in preobjs)     
                        {
                            var entity = CreateEntity(preobj, ormMeta.BusinessInfo.GetDynamicObjectType());
                            // Each preset is saved on its own, so one failed save does not stop
                            // the others.
                            var oper = BusinessDataServiceHelper.Save(this.Context, ormMeta.BusinessInfo, entity);
                            if (oper.IsSuccess)
                            {
                                // A success adds one line named after the preset's object type
                                // NAME.
                                newResult.OperateResult.Add(new OperateResult
                                {
                                    Name = (preobj["OBJECTTYPEID"] as DynamicObject)["NAME"].ToString(),
                                    Message = ResManager.LoadKDString("导入成功", "00221622030031977", SubSystemType.BOS),
                                    SuccessStatus = true
                                });
                            }
                            else
                            {
                                // A failed save adds one line per validation error, all under the
                                // same object name, so one preset can produce several lines.
                                foreach (ValidationErrorInfo valinfo in oper.ValidationErrors)
                                {
                                    newResult.OperateResult.Add(new OperateResult
                                    {
                                        Name = (preobj["OBJECTTYPEID"] as DynamicObject)["NAME"].ToString(),
                                        Message = valinfo.Message,
                                        SuccessStatus = false
                                    });
                                }
                            }
                            
                        }

                        this.View.ShowOperateResult(newResult.OperateResult, "BOS_BatchTips");
                        // The list is refreshed only when at least one preset saved.
                        if (newResult.OperateResult.Count(i => i.SuccessStatus) > 0)
                        {
                            //刷新数据
                            this.View.InvokeFormOperation("Refresh");
                        }
                    }
                });
            }
        }

        private void ShowProgressBar(bool isShowRate)
        {//跳转界面
            ViewUtils.ShowProcessForm(View: this.View, callBack: delegate (Kingdee.BOS.Core.DynamicForm.FormResult formResult)
            {
            }, isShowRate: isShowRate, message: ResManager.LoadKDString("正在执行xxx", "00221622030031978", SubSystemType.BOS));

            MainWorker.QuequeTask(this.View.Context, () =>
            {//后台定时执行任务
                try
                {
                    for (decimal i = 1; i < 30; i++)
                    {
                        Thread.Sleep(2000);
                        //新增当前进度值
                        this.View.Session["ProcessRateValue"] = Convert.ToInt32((i / 30 * 100));
                    }
                    this.View.ShowMessage(ResManager.LoadKDString("操作已完成。", "00221622030031979", SubSystemType.BOS));
                }
                catch (Exception ex)
                {
                    this.View.ShowErrMessage(ex.Message);
                }
                finally
                {
                    this.View.Session["ProcessRateValue"] = 100;
                    this.View.SendDynamicFormAction(this.View);
                };
            });
        }

        //新建一个实体
        private DynamicObject CreateEntity(DynamicObject existsObj, DynamicObjectType newEntityType)
        {     
            // Builds a config entity of the given type from a preset. It copies the object type
            // reference, its id and the name, marks the entity as preset and enabled with
            // SYNSTATUS "1", then copies the preset's field rows.
            DynamicObject entity = new DynamicObject(newEntityType);
            entity["OBJECTTYPEID_ID"] = existsObj["OBJECTTYPEID_ID"];
            entity["OBJECTTYPEID"] = existsObj["OBJECTTYPEID"];
            entity["NAME"] = existsObj["NAME"];
            entity["ISSYSPRESET"] = true;
            entity["ISENABLE"] = true;
            entity["SYNSTATUS"] = "1";




            //源不为空 且有单据体，进行单据体复制
            var ormentityList = existsObj["FENTITY"] as DynamicObjectCollection;
            // The target entry is cleared and refilled only when the preset has rows. Otherwise
            // the new entity keeps its default entry.
            if (ormentityList != null && ormentityList.Count > 0)
            {
                var entryRows = (DynamicObjectCollection)entity["ESENTITYCFGENTRY"];
                entryRows.Clear();

                foreach(var preentityDyObj in ormentityList)
                {
                    // Each row is built with the entry collection's item type so it fits the
                    // target entry. Eight values, SEQ included, are then copied key by key from
                    // the preset row.
                    var ormentityDyObj = new DynamicObject(entryRows.DynamicCollectionItemPropertyType);
                    ormentityDyObj["SEQ"] = preentityDyObj["SEQ"];
                    ormentityDyObj["FIELDKEY"] = preentityDyObj["FIELDKEY"];
                    ormentityDyObj["FIELDNAME"] = preentityDyObj["FIELDNAME"];
                    ormentityDyObj["ISSYN"] = preentityDyObj["ISSYN"];
                    ormentityDyObj["ISSUPPSEARCH"] = preentityDyObj["ISSUPPSEARCH"];
                    ormentityDyObj["ISSUMMARY"] = preentityDyObj["ISSUMMARY"];
                    ormentityDyObj["ORDERNUM"] = preentityDyObj["ORDERNUM"];
                    ormentityDyObj["ISSUBTITLE"] = preentityDyObj["ISSUBTITLE"];

                    entryRows.Add(ormentityDyObj);
                }
            }

            

            return entity;
        }
    }
}
