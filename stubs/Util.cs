// Stands in for the host platform: its string, object and resource helpers, logging and JSON types.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Kingdee.BOS.Util
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HotUpdateAttribute : Attribute { }

    public static class StringUtils
    {
        public static bool EqualsIgnoreCase(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        public static bool IsEmpty(string s) => string.IsNullOrEmpty(s);
    }

    public static class ObjectUtils
    {
        public static string GetString(object o) => o == null || o is DBNull ? string.Empty : Convert.ToString(o);
        public static string Object2String(object o) => GetString(o);
        public static bool IsNullOrEmpty(object o) => o == null || o is DBNull || GetString(o).Length == 0;
        public static bool IsNullOrEmptyOrWhiteSpace(object o) => IsNullOrEmpty(o) || GetString(o).Trim().Length == 0;
    }

    public static class ListUtils
    {
        public static bool IsEmpty<T>(IEnumerable<T> list) => list == null || !list.Any();
    }
}

namespace Kingdee.BOS.Resource
{
    public enum SubSystemType { BOS, Search, PERSONALWORK, FULLTEXTSEARCH }

    public static class ResManager
    {
        /// <summary>
        /// Returns the given text unchanged and ignores the id, subsystem and args; the platform's
        /// version looks the text up by its resource id for the user's language.
        /// </summary>
        public static string LoadKDString(string text, string id, SubSystemType subSystem, params object[] args) => text;
    }
}

namespace Kingdee.BOS.Log
{
    public static class LoggerWithContext
    {
        public static void Error(Context ctx, string category, string message, Exception ex)
            => ctx?.Host?.Record("Log.Error " + message);
    }
}

namespace Kingdee.BOS.JSON
{
    /// <summary>A JSON object as the client exchanges it: a dictionary of names and values.</summary>
    public class JSONObject : Dictionary<string, object>
    {
        public JSONObject() : base(StringComparer.OrdinalIgnoreCase) { }

        public new object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }

        public object Get(string key) => this[key];
        public void Put(string key, object value) => this[key] = value;
        public string ToJSONString() => JsonConvert.SerializeObject(this);

        public static JSONObject Parse(string text) => KDObjectConverter.DeserializeObject<JSONObject>(text);
    }

    public class JSONArray : List<object> { }

    public static class KDObjectConverter
    {
        public static T DeserializeObject<T>(string text) where T : class => ToKD(Newtonsoft.Json.Linq.JToken.Parse(text ?? "null")) as T;

        private static object ToKD(Newtonsoft.Json.Linq.JToken token)
        {
            switch (token)
            {
                case Newtonsoft.Json.Linq.JObject o:
                    var obj = new JSONObject();
                    foreach (var p in o.Properties()) obj[p.Name] = ToKD(p.Value);
                    return obj;
                case Newtonsoft.Json.Linq.JArray a:
                    var arr = new JSONArray();
                    arr.AddRange(a.Select(ToKD));
                    return arr;
                case Newtonsoft.Json.Linq.JValue v:
                    return v.Value;
            }
            return null;
        }
    }
}
