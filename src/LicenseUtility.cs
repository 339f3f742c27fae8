using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace LicenseApplication
{
    /// <summary>
    /// Activates, checks, installs and loads the license of this computer.
    /// </summary>
    public static class LicenseUtility
    {
        // The vendor's RSA public key (XML) that signs licenses.
        private const string LicensePublicKey = "YOUR_LICENSE_PUBLIC_KEY";

        /// <summary>
        /// The license server's activation address.
        /// </summary>
        public static string ActivationUrl = "https://license-activation.example/License/Activate";

        /// <summary>
        /// A file in the program's folder under the user's application data. The folder is
        /// created when missing.
        /// </summary>
        internal static string GetDataFilePath(string fileName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LicenseApplication");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// The request that the license server activates: the key and this computer's name. The
        /// offline page shows it, the online activation posts it.
        /// </summary>
        public static string CreateLicenseRequest(string key)
        {
            return JsonConvert.SerializeObject(new { Key = key, Computer = Environment.MachineName });
        }

        /// <summary>
        /// Posts the license request to the license server through the saved proxy settings. The
        /// reply is the license; a refusal gives Invalid, no answer ServerUnreachable.
        /// </summary>
        public static License ActivateLicense(string key)
        {
            try
            {
                // A proxy address that is no address fails here and counts as no answer.
                var networkProxySettings = NetworkProxySettings.LoadSettings();
                var handler = new HttpClientHandler();
                if (networkProxySettings.Enabled == true)
                {
                    handler.Proxy = new WebProxy($"{networkProxySettings.Address}:{networkProxySettings.Port}");
                    if (networkProxySettings.UseCredentials == true)
                    {
                        handler.Proxy.Credentials = new NetworkCredential(networkProxySettings.Username, networkProxySettings.Password);
                    }
                }

                using (var client = new HttpClient(handler))
                {
                    var response = client.PostAsync(ActivationUrl, new StringContent(CreateLicenseRequest(key))).Result;
                    if (response.IsSuccessStatusCode == true)
                    {
                        var license = ParseLicense(response.Content.ReadAsStringAsync().Result);
                        if (license != null)
                        {
                            return license;
                        }
                    }

                    return new License { Key = key, Status = LicenseStatus.Invalid };
                }
            }
            catch (Exception)
            {
                return new License { Key = key, Status = LicenseStatus.ServerUnreachable };
            }
        }

        /// <summary>
        /// The license that the text holds, or null where it is no license, its signature is not
        /// the vendor's or it is bound to another computer.
        /// </summary>
        public static License ParseLicense(string text)
        {
            try
            {
                var license = JsonConvert.DeserializeObject<License>(text);
                var signedData = Encoding.UTF8.GetBytes($"{license.Key}|{license.Type}|{license.ValidToDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}|{license.Computer}");

                using (var rsa = RSA.Create())
                {
                    rsa.FromXmlString(LicensePublicKey);
                    if (rsa.VerifyData(signedData, Convert.FromBase64String(license.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) == false || license.Computer != Environment.MachineName)
                    {
                        return null;
                    }
                }

                license.Status = (license.ValidToDate < DateTime.Today) ? LicenseStatus.Expired : LicenseStatus.Valid;
                return license;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the license to the license file. activatedOnline tells the online activation from
        /// a pasted response.
        /// </summary>
        public static void InstallLicense(License license, bool activatedOnline)
        {
            File.WriteAllText(GetDataFilePath("License.json"), JsonConvert.SerializeObject(license));
        }

        /// <summary>
        /// The installed license, or null where none is installed or it does not verify.
        /// </summary>
        public static License LoadLicense()
        {
            var path = GetDataFilePath("License.json");
            return File.Exists(path) ? ParseLicense(File.ReadAllText(path)) : null;
        }

        public static string GetLicenseStatusMessage(LicenseStatus status, bool detailed)
        {
            switch (status)
            {
                case LicenseStatus.Valid:
                    return "The license is valid.";
                case LicenseStatus.Expired:
                    return "The license has expired.";
                case LicenseStatus.ServerUnreachable:
                    return "The license server could not be reached. Check the network proxy settings.";
                default:
                    return "The license key is not valid.";
            }
        }
    }
}
