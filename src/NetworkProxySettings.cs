using System.IO;
using Newtonsoft.Json;

namespace LicenseApplication
{
    /// <summary>
    /// The proxy that license activation goes through, as the proxy page shows it.
    /// </summary>
    public class NetworkProxySettings
    {
        public bool Enabled { get; set; }
        public string Address { get; set; } = string.Empty;
        public string Port { get; set; } = string.Empty;
        public bool UseCredentials { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// The saved settings, or the defaults (no proxy) where none are saved.
        /// </summary>
        public static NetworkProxySettings LoadSettings()
        {
            var path = LicenseUtility.GetDataFilePath("NetworkProxySettings.json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<NetworkProxySettings>(File.ReadAllText(path)) : new NetworkProxySettings();
        }

        public void SaveSettings()
        {
            File.WriteAllText(LicenseUtility.GetDataFilePath("NetworkProxySettings.json"), JsonConvert.SerializeObject(this));
        }
    }
}
