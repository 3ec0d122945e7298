// Stands in for the host platform: fills its database with the sample rows of SampleData.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS
{
    internal static class SampleData
    {
        /// <summary>
        /// Rows by form id, values by field key, entry rows under the entry key. A value "@today-N"
        /// is the date N days before today, so the sample always has records of this week and month.
        /// </summary>
        public static void Load(HostPlatform host)
        {
            var file = Path.Combine(Path.GetDirectoryName(typeof(SampleData).Assembly.Location), "SampleData.json");
            foreach (var form in JObject.Parse(File.ReadAllText(file)).Properties())
            {
                var info = host.Forms[form.Name].BusinessInfo;
                foreach (JObject row in form.Value)
                {
                    var id = (string)row[info.GetForm().PkFieldName] ?? host.NewId();
                    host.Insert(info.Entrys[0].TableName, Values(row, info.Entrys[0].Fields.Select(f => f.Key), info.GetForm().PkFieldName, id));
                    foreach (var entry in info.Entrys.Skip(1))
                    {
                        var seq = 0;
                        foreach (JObject r in row[entry.Key] ?? new JArray())
                        {
                            var values = Values(r, entry.Fields.Select(f => f.Key), "FEntryID", host.NewId());
                            values["FID"] = id;
                            values["FSeq"] = ++seq;
                            host.Insert(entry.TableName, values);
                        }
                    }
                }
            }
        }

        private static Dictionary<string, object> Values(JObject row, IEnumerable<string> keys, string pkName, string id)
        {
            var values = new Dictionary<string, object> { [pkName] = id };
            foreach (var key in keys.Where(k => row[k] != null))
            {
                var v = ((JValue)row[key]).Value;
                if (v is string s && s.StartsWith("@today"))
                    v = DateTime.Today.AddDays(-int.Parse(s.Substring(7), CultureInfo.InvariantCulture)).ToString(FieldValue.DateFormat, CultureInfo.InvariantCulture);
                values[key] = v is bool b ? (b ? 1 : 0) : v;
            }
            return values;
        }
    }
}
