using sydeTro.RevitPlugin.Model.Configuration;
using Newtonsoft.Json;
using System;
using System.IO;

namespace sydeTro.RevitPlugin.Model.Configuration.Store
{
    /// <summary>
    /// Keeps the user's login settings as JSON in a file named "auth" under the roaming application
    /// data folder.
    /// </summary>
    class ConfigurationStore : IConfigurationStore
    {
        private const string USER_CONFIG_FILE = "auth";

        private FileInfo configFile = null;

        public ConfigurationStore()
        {
            configFile = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\sydeTro\\auth");
            if (!configFile.Directory.Exists) configFile.Directory.Create();
        }

        public SydetroUserConfiguration GetConfiguration()
        {
            // FileInfo caches its state, so Refresh is needed for Exists to see a file written
            // since. A missing file gives a default configuration.
            configFile.Refresh();
            if (!configFile.Exists) return new SydetroUserConfiguration();
            using (StreamReader sr = new StreamReader(configFile.OpenRead()) )
            {
                
                return JsonConvert.DeserializeObject<SydetroUserConfiguration>(sr.ReadToEnd());
            }
        }

        public void StoreConfiguration(SydetroUserConfiguration config)
        {
            // FileMode.Create truncates the file, so no bytes from a longer earlier write remain.
            using (StreamWriter sw = new StreamWriter(configFile.Open(FileMode.Create)))
            {
                sw.Write(JsonConvert.SerializeObject(config));
            }
        }
    }
}
