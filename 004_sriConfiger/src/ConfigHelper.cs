using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace sriConfiger
{
    /// <summary>
    /// The program's application settings (appSettings of its .config file) by key; the *Crypted pair
    /// stores a value AES-enciphered and reads it back deciphered.
    /// </summary>
    public static class ConfigHelper
    {
        private static readonly byte[] mKey = SHA256.HashData(Encoding.UTF8.GetBytes("sriConfiger.ConfigHelper"));

        /// <summary>
        /// The value of a key; null when the key is not set.
        /// </summary>
        public static string GetAppConfig(string key)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            return config.AppSettings.Settings[key]?.Value;
        }

        /// <summary>
        /// Sets (or adds) a key and saves the config file.
        /// </summary>
        public static void UpdateAppConfig(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// The deciphered value of a key set by UpdateAppConfigCrypted; null when the key is not set.
        /// </summary>
        public static string GetAppConfigCrypted(string key)
        {
            string value = GetAppConfig(key);
            if (value == null)
            {
                return null;
            }
            byte[] data = Convert.FromBase64String(value);
            using Aes aes = Aes.Create();
            aes.Key = mKey;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        /// <summary>
        /// Sets a key to the value enciphered (a random IV before the cipher text, in Base64).
        /// </summary>
        public static void UpdateAppConfigCrypted(string key, string value)
        {
            using Aes aes = Aes.Create();
            aes.Key = mKey;
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
            UpdateAppConfig(key, Convert.ToBase64String(aes.IV.Concat(cipher).ToArray()));
        }
    }
}
