/*
 * GetConfiguration reads the JSON file back and decrypts the password, returning a default
 * configuration when no file exists yet. StoreConfiguration writes a copy of the given settings
 * with only the password encrypted, so the caller's object keeps its plain value. Protect and
 * Unprotect pass null or empty passwords through unchanged.
 */
using sydeTro.RevitPlugin.Model.Configuration;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace sydeTro.RevitPlugin.Model.Configuration.Store
{
    /// <summary>
    /// Keeps the user's login settings as JSON in a file named "auth" under the roaming application
    /// data folder, the password encrypted for the current Windows user.
    /// </summary>
    class ConfigurationStore : IConfigurationStore
    {
        private const string USER_CONFIG_FILE = "auth";

        private FileInfo configFile = null;

        public ConfigurationStore()
        {
            // The folder is created up front so that StoreConfiguration can open the file without
            // checking the path first.
            configFile = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\sydeTro\\" + USER_CONFIG_FILE);
            if (!configFile.Directory.Exists) configFile.Directory.Create();
        }

        public SydetroUserConfiguration GetConfiguration()
        {
            // FileInfo caches its state, so Refresh is needed to see a file written since the last
            // check.
            configFile.Refresh();
            if (!configFile.Exists) return new SydetroUserConfiguration();
            using (StreamReader sr = new StreamReader(configFile.OpenRead()) )
            {
                
                var config = JsonConvert.DeserializeObject<SydetroUserConfiguration>(sr.ReadToEnd());
                config.Password = Unprotect(config.Password);
                return config;
            }
        }

        public void StoreConfiguration(SydetroUserConfiguration config)
        {
            // FileMode.Create truncates any earlier content before the new JSON is written.
            using (StreamWriter sw = new StreamWriter(configFile.Open(FileMode.Create)))
            {
                sw.Write(JsonConvert.SerializeObject(new SydetroUserConfiguration { UserName = config.UserName, Password = Protect(config.Password), MemoriseUsername = config.MemoriseUsername, MemorisePassword = config.MemorisePassword }));
            }
        }

        private static string Protect(string password)
        {
            if (string.IsNullOrEmpty(password)) return password;
            // CurrentUser scope ties the ciphertext to the Windows account; for another user
            // decryption fails, and Unprotect then returns the stored text as is.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        private static string Unprotect(string stored)
        {
            if (string.IsNullOrEmpty(stored)) return stored;
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                // A file written before the password was encrypted holds it as plain text.
                return stored;
            }
        }
    }
}
