using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.FullTextSearch.ServiceHelper
{
    /// <summary>The search-object configurations (BOS_ESEntityCfg) and the sync logs of their objects.</summary>
    public static class ESEntityConfigServiceHelper
    {
        public const string CfgFormId = "BOS_ESEntityCfg";
        /// <summary>A log row's status while its record waits to be synchronised.</summary>
        public const string LogPending = "0";

        private static FormMetadata CfgMeta(Context ctx) => FormMetaDataCache.GetCachedFormMetaData(ctx, CfgFormId);
        private static string CfgTable(Context ctx) => CfgMeta(ctx).BusinessInfo.Entrys[0].TableName;

        private static DynamicObject[] Load(Context ctx, string filter, params SqlParam[] parameters)
        {
            var query = new QueryBuilderParemeter { FormId = CfgFormId, FilterClauseWihtKey = filter };
            query.SqlParams.AddRange(parameters);
            return BusinessDataServiceHelper.Load(ctx, CfgMeta(ctx).BusinessInfo.GetDynamicObjectType(), query);
        }

        public static DynamicObject[] GetAllEsEntitySearchCfg(Context ctx) => Load(ctx, null);

        /// <summary>The configuration of a business object, or null.</summary>
        public static DynamicObject GetEsEntitySearchCfg(Context ctx, string objectTypeId) =>
            Load(ctx, "FObjectTypeId=@FObjectTypeId", new SqlParam("@FObjectTypeId", KDDbType.String, objectTypeId)).FirstOrDefault();

        /// <summary>Sets the sync status to "1" (to be synchronised) or "0" (not synchronised).</summary>
        public static void ResetSynStatus(Context ctx, string id, bool toSync) =>
            DBUtils.Execute(ctx, $"UPDATE {CfgTable(ctx)} SET FSynStatus=@status WHERE FID=@id",
                new SqlParam("@status", KDDbType.String, toSync ? "1" : "0"), new SqlParam("@id", KDDbType.String, id));

        /// <summary>The log table of a business table, for a configuration that names none (one from a preset).</summary>
        public static string GetLogTableName(string logTableName, string tableName) =>
            string.IsNullOrWhiteSpace(logTableName) ? tableName + "_ESLOG" : logTableName;

        /// <summary>Creates the log table if missing and fills it with one pending row per record of the business table.</summary>
        public static void InitLogData(Context ctx, string logTableName, string pkFieldName, string tableName)
        {
            var log = GetLogTableName(logTableName, tableName);
            DBUtils.Execute(ctx, $"CREATE TABLE IF NOT EXISTS {log} (FID INTEGER PRIMARY KEY AUTOINCREMENT, FBillId TEXT, FStatus TEXT, FCreateTime TEXT)");
            DBUtils.Execute(ctx, $"DELETE FROM {log}");
            DBUtils.Execute(ctx, $"INSERT INTO {log} (FBillId, FStatus, FCreateTime) SELECT {pkFieldName}, @status, @now FROM {tableName}",
                new SqlParam("@status", KDDbType.String, LogPending), new SqlParam("@now", KDDbType.DateTime, System.DateTime.Now));
        }

        /// <summary>Enables the disabled configurations among the ids and returns how many it enabled.</summary>
        public static int SetEnableBatch(Context ctx, List<string> ids)
        {
            if (ids == null || ids.Count == 0) return 0;
            var parameters = ids.Select((id, i) => new SqlParam("@id" + i, KDDbType.String, id)).ToArray();
            return DBUtils.Execute(ctx, $"UPDATE {CfgTable(ctx)} SET FIsEnable=1, FSynStatus='1' WHERE IFNULL(FIsEnable, 0)=0 AND FID IN ({string.Join(",", parameters.Select(p => p.Name))})", parameters);
        }
    }
}
