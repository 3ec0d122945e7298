using System.Configuration;
using Kingdee.BOS.FullTextSearch.Common.Utils;
using Xunit;

// The tests share the application's appSettings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kingdee.BOS.FullTextSearch.Tests
{
    internal static class Settings
    {
        /// <summary>Sets or removes the search-service setting in the running application's config file.</summary>
        public static void SearchService(bool configured)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(DtsUtil.ServerUrlKey);
            if (configured) config.AppSettings.Settings.Add(DtsUtil.ServerUrlKey, "http://localhost:9200");
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
