using System;
using System.Configuration;
using Newtonsoft.Json;

namespace Kingdee.BOS.FullTextSearch.Common.Utils
{
    /// <summary>Reads the module's settings from the application's appSettings.</summary>
    public static class EsCfgUtl
    {
        public static string GetString(string key, string defaultValue) => ConfigurationManager.AppSettings[key] ?? defaultValue;
    }

    public static class DtsUtil
    {
        /// <summary>The address of the search service, which the module needs before objects can be configured.</summary>
        public const string ServerUrlKey = "ESServerUrl";

        /// <summary>False, with the reason through onError, when the search-service settings are missing.</summary>
        public static bool CheckESConfig(Action<string> onError)
        {
            if (!string.IsNullOrWhiteSpace(EsCfgUtl.GetString(ServerUrlKey, ""))) return true;
            onError?.Invoke("未配置全文搜索服务，请先在配置文件中设置 " + ServerUrlKey + "。");
            return false;
        }
    }

    public static class EnumUtil
    {
        /// <summary>The member of that name, ignoring case; an unknown name throws.</summary>
        public static T FromName<T>(string name) where T : struct
        {
            if (!string.IsNullOrWhiteSpace(name) && Enum.TryParse(name, true, out T value) && Enum.IsDefined(typeof(T), value)) return value;
            throw new ArgumentException("未知的操作：" + name);
        }
    }

    public static class SerializationUtils
    {
        public static string ConvertToJsonString(object obj) => JsonConvert.SerializeObject(obj);
    }
}
