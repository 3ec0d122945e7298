// Stands in for the host platform: its context, database (SQLite in memory) and data services.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Microsoft.Data.Sqlite;

namespace Kingdee.BOS
{
    public class Context
    {
        public long UserId { get; set; }
        public ClientType ClientType { get; set; } = ClientType.HTML;
        /// <summary>The stand-in host this context belongs to.</summary>
        public HostPlatform Host { get; set; }
    }

    /// <summary>
    /// Keeps one plain text with no language attached. The platform's LocaleValue keeps a text for
    /// each locale, and ToString picks the one for the current language.
    /// </summary>
    public class LocaleValue
    {
        private readonly string _text;
        public LocaleValue(string text) { _text = text; }
        public override string ToString() => _text;
    }

    public class KDNotBuyLicenseException : Exception { }

    public enum KDDbType { String, Int32, Int64, Decimal, DateTime, Boolean }

    public class SqlParam
    {
        public SqlParam(string name, KDDbType type, object value) { Name = name; DbType = type; Value = value; }
        public string Name { get; }
        public KDDbType DbType { get; }
        public object Value { get; }
    }

    internal static class FieldValue
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>A value as a field of that kind holds it in a data object.</summary>
        public static object Convert(Field field, object value)
        {
            if (value == null || value is DBNull || (value is string s && s.Length == 0 && !(field is TextField))) return null;
            switch (field)
            {
                case CheckBoxField _:
                    return value is string str ? str == "1" || str.Equals("true", StringComparison.OrdinalIgnoreCase) : System.Convert.ToBoolean(value);
                case DateTimeField _: return value is string d ? DateTime.Parse(d, CultureInfo.InvariantCulture) : System.Convert.ToDateTime(value);
                case DecimalField _: return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case IntegerField _: return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            return value;
        }

        /// <summary>A value as the database column holds it.</summary>
        public static object ToDb(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1 : 0;
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case DynamicObject o: return ToDb(o["Id"]);
            }
            return value;
        }
    }

    /// <summary>
    /// The stand-in host: one start, with its forms, its database in memory filled with the sample
    /// data, the signed-in user and a log of the platform calls that have no visible effect here.
    /// </summary>
    public class HostPlatform : IDisposable
    {
        private long _nextId = 300000;

        public HostPlatform(long userId = 100001)
        {
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            Forms = FormMetadata.LoadAll();
            Context = new Context { UserId = userId, Host = this };
            foreach (var meta in Forms.Values.Where(m => m.BusinessInfo.Entrys[0].TableName != null))
                foreach (var entity in meta.BusinessInfo.Entrys)
                    CreateTable(meta, entity);
            foreach (var meta in Forms.Values)
                Insert("T_META_OBJECTTYPE", new Dictionary<string, object> { ["FID"] = meta.Id, ["FName"] = meta.BusinessInfo.GetForm().Name });
            SampleData.Load(this);
            MainPage = new FormView(this, new FormMetadata(), null, null);
        }

        public SqliteConnection Db { get; }
        public Dictionary<string, FormMetadata> Forms { get; }
        public Context Context { get; }
        public FormView MainPage { get; }
        /// <summary>Platform calls recorded for the reader, such as "OpenByClient BOS_User".</summary>
        public List<string> Calls { get; } = new List<string>();

        public void Record(string call) => Calls.Add(call);
        public string NewId() => (++_nextId).ToString(CultureInfo.InvariantCulture);

        /// <summary>Opens a form by id as the client would, with a bill's record when a key is given.</summary>
        public FormView Open(string formId, object pk = null) =>
            MainPage.Open(new DynamicFormShowParameter { FormId = formId, PKey = pk == null ? null : System.Convert.ToString(pk) }, null);

        /// <summary>Opens the list of a form.</summary>
        public FormView OpenList(string formId) => MainPage.Open(new Core.List.ListShowParameter { FormId = formId }, null);

        private void CreateTable(FormMetadata meta, Entity entity)
        {
            var head = entity is HeadEntity;
            var cols = new List<string> { (head ? meta.BusinessInfo.GetForm().PkFieldName : "FEntryID") + " TEXT PRIMARY KEY" };
            if (!head) cols.Add("FID TEXT, FSeq INTEGER");
            cols.AddRange(entity.Fields.Select(f => f.Key + (f is DecimalField || f is IntegerField ? " NUMERIC" : f is CheckBoxField ? " INTEGER" : " TEXT")));
            DBUtils.Execute(Context, $"CREATE TABLE IF NOT EXISTS {entity.TableName} ({string.Join(", ", cols)})");
        }

        internal void Insert(string table, IDictionary<string, object> values)
        {
            var names = values.Keys.ToList();
            DBUtils.Execute(Context, $"INSERT INTO {table} ({string.Join(",", names)}) VALUES ({string.Join(",", names.Select((n, i) => "@p" + i))})",
                names.Select((n, i) => new SqlParam("@p" + i, KDDbType.String, values[n])).ToArray());
        }

        public void Dispose() => Db.Dispose();
    }
}

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class QueryBuilderParemeter
    {
        public string FormId { get; set; }
        /// <summary>A WHERE clause over field keys.</summary>
        public string FilterClauseWihtKey { get; set; }
        public List<SqlParam> SqlParams { get; } = new List<SqlParam>();
    }
}

namespace Kingdee.BOS.Core.Validation
{
    public class ValidationErrorInfo
    {
        public string Message { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IOperationResult
    {
        bool IsSuccess { get; }
        List<ValidationErrorInfo> ValidationErrors { get; }
    }

    public class OperateResult
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public bool SuccessStatus { get; set; }
    }

    public class OperationResult : IOperationResult
    {
        public bool IsSuccess => ValidationErrors.Count == 0;
        public List<ValidationErrorInfo> ValidationErrors { get; } = new List<ValidationErrorInfo>();
        public List<OperateResult> OperateResult { get; } = new List<OperateResult>();
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    /// <summary>Runs SQL on the host's database with parameter values.</summary>
    public static class DBUtils
    {
        public static int Execute(Context ctx, string sql, params SqlParam[] parameters)
        {
            using (var cmd = Command(ctx, sql, parameters)) return cmd.ExecuteNonQuery();
        }

        public static List<Dictionary<string, object>> Query(Context ctx, string sql, params SqlParam[] parameters)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var cmd = Command(ctx, sql, parameters))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            return rows;
        }

        private static SqliteCommand Command(Context ctx, string sql, IEnumerable<SqlParam> parameters)
        {
            var cmd = ctx.Host.Db.CreateCommand();
            cmd.CommandText = sql;
            // The KDDbType given with each SqlParam is ignored here. Each value goes to SQLite
            // through AddWithValue after FieldValue.ToDb, so the value's own runtime type decides
            // how it binds, while the platform binds parameters by their declared type.
            foreach (var p in parameters ?? Enumerable.Empty<SqlParam>()) cmd.Parameters.AddWithValue(p.Name, FieldValue.ToDb(p.Value));
            return cmd;
        }
    }

    public static class FormMetaDataCache
    {
        public static FormMetadata GetCachedFormMetaData(Context ctx, string formId) =>
            formId != null && ctx.Host.Forms.TryGetValue(formId, out var meta) ? meta : null;
    }

    public static class MetaDataServiceHelper
    {
        /// <summary>Reads the form's metadata afresh from its file.</summary>
        public static object Load(Context ctx, string formId, bool loadReferences = false) =>
            FormMetadata.LoadAll().TryGetValue(formId ?? "", out var meta) ? meta : null;
    }

    /// <summary>Maps data objects to the tables that the form metadata names.</summary>
    public static class BusinessDataServiceHelper
    {
        public static DynamicObject[] Load(Context ctx, object[] pks, DynamicObjectType type)
        {
            var info = type.BusinessInfo;
            var head = info.Entrys[0];
            return pks.SelectMany(pk => DBUtils.Query(ctx, $"SELECT * FROM {head.TableName} WHERE {info.GetForm().PkFieldName}=@pk",
                new SqlParam("@pk", KDDbType.String, pk))).Select(row => ToObject(ctx, type, row, info.GetForm().PkFieldName)).ToArray();
        }

        public static DynamicObject[] Load(Context ctx, DynamicObjectType type, QueryBuilderParemeter parameter)
        {
            var info = type.BusinessInfo;
            var pkName = info.GetForm().PkFieldName;
            var where = string.IsNullOrWhiteSpace(parameter.FilterClauseWihtKey) ? "" : " WHERE " + parameter.FilterClauseWihtKey;
            var pks = DBUtils.Query(ctx, $"SELECT {pkName} FROM {info.Entrys[0].TableName}{where}", parameter.SqlParams.ToArray()).Select(r => r[pkName]);
            return Load(ctx, pks.ToArray(), type);
        }

        private static DynamicObject ToObject(Context ctx, DynamicObjectType type, Dictionary<string, object> row, string pkName)
        {
            var obj = new DynamicObject(type);
            obj["Id"] = row[pkName];
            if (row.TryGetValue("FSeq", out var seq)) obj["Seq"] = seq;
            foreach (var field in type.Entity.Fields)
            {
                var value = row[field.Key];
                if (field is BaseDataField)
                {
                    obj[field.PropertyName + "_Id"] = value;
                    obj[field.PropertyName] = LoadReference(ctx, field, value);
                }
                else obj[field.PropertyName] = FieldValue.Convert(field, value);
            }
            foreach (var prop in type.Properties.Where(p => p.ItemType != null))
            {
                var rows = (DynamicObjectCollection)obj[prop.Name];
                foreach (var r in DBUtils.Query(ctx, $"SELECT * FROM {prop.ItemType.Entity.TableName} WHERE FID=@id ORDER BY FSeq", new SqlParam("@id", KDDbType.String, obj["Id"])))
                    rows.Add(ToObject(ctx, prop.ItemType, r, "FEntryID"));
            }
            return obj;
        }

        /// <summary>The object a base-data field refers to by its id, or null.</summary>
        internal static DynamicObject LoadReference(Context ctx, Field field, object id)
        {
            var refMeta = FormMetaDataCache.GetCachedFormMetaData(ctx, field.LookUpObjectId);
            return id == null || refMeta == null ? null : Load(ctx, new[] { id }, refMeta.BusinessInfo.GetDynamicObjectType()).FirstOrDefault();
        }

        public static IOperationResult Save(Context ctx, DynamicObject obj) => Save(ctx, obj.DynamicObjectType.BusinessInfo, obj);

        /// <summary>Saves the object and its entries; a value that the form marks unique and another record holds fails validation.</summary>
        public static IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject obj)
        {
            var result = new OperationResult();
            var form = info.GetForm();
            var head = info.Entrys[0];
            var meta = FormMetaDataCache.GetCachedFormMetaData(ctx, form.Id);
            var id = KeyOf(obj["Id"]);
            foreach (var field in head.Fields.Where(f => meta.Unique.Contains(f.Key, StringComparer.OrdinalIgnoreCase)))
            {
                var value = ColumnValue(field, obj);
                if (DBUtils.Query(ctx, $"SELECT 1 FROM {head.TableName} WHERE {field.Key}=@v AND {form.PkFieldName}<>@id",
                    new SqlParam("@v", KDDbType.String, value), new SqlParam("@id", KDDbType.String, id ?? "")).Count > 0)
                    result.ValidationErrors.Add(new ValidationErrorInfo { Message = $"{field.Name}“{value}”已存在，不能重复。" });
            }
            if (!result.IsSuccess) return result;
            if (id == null) obj["Id"] = id = ctx.Host.NewId();
            DBUtils.Execute(ctx, $"DELETE FROM {head.TableName} WHERE {form.PkFieldName}=@id", new SqlParam("@id", KDDbType.String, id));
            WriteRow(ctx, head, form.PkFieldName, obj, null);
            foreach (var entry in info.Entrys.Skip(1))
            {
                DBUtils.Execute(ctx, $"DELETE FROM {entry.TableName} WHERE FID=@id", new SqlParam("@id", KDDbType.String, id));
                var seq = 0;
                foreach (var row in (DynamicObjectCollection)obj[entry.PropertyName])
                {
                    if (KeyOf(row["Id"]) == null) row["Id"] = ctx.Host.NewId();
                    row["Seq"] = ++seq;
                    WriteRow(ctx, entry, "FEntryID", row, id);
                }
            }
            return result;
        }

        private static void WriteRow(Context ctx, Entity entity, string pkName, DynamicObject obj, string parentId)
        {
            var values = new Dictionary<string, object> { [pkName] = obj["Id"] };
            if (parentId != null) { values["FID"] = parentId; values["FSeq"] = obj["Seq"]; }
            foreach (var field in entity.Fields) values[field.Key] = ColumnValue(field, obj);
            ctx.Host.Insert(entity.TableName, values);
        }

        private static object ColumnValue(Field field, DynamicObject obj) => field is BaseDataField
            ? obj[field.PropertyName + "_Id"] ?? (obj[field.PropertyName] as DynamicObject)?["Id"]
            : FieldValue.ToDb(FieldValue.Convert(field, obj[field.PropertyName]));

        private static string KeyOf(object o) => o == null || Convert.ToString(o).Length == 0 ? null : Convert.ToString(o);
    }

    public static class UserOftenFuncServiceHelper
    {
        /// <summary>The next sequence after the user's often-used functions.</summary>
        public static long GetMaxUnUsedSeq(Context ctx) =>
            Convert.ToInt64(DBUtils.Query(ctx, "SELECT IFNULL(MAX(FSeq), 0) + 1 AS S FROM T_BAS_OFTENFUNC WHERE FCreatorid=@u",
                new SqlParam("@u", KDDbType.Int64, ctx.UserId))[0]["S"]);
    }
}
