using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace LicenseApplication
{
    public enum LicenseType
    {
        Nodelocked,
        Timebased,
        Invalid
    }

    public enum LicenseStatus
    {
        Valid,
        // The license server refused the key.
        Invalid,
        // The valid-to date has passed.
        Expired,
        // No answer from the license server: network or proxy.
        ServerUnreachable
    }

    /// <summary>
    /// A license as the license server issues it and the license file holds it. The signature
    /// covers the key, type, valid-to date and the computer that the license is bound to.
    /// </summary>
    public class License
    {
        private static readonly Regex KeyPattern = new Regex("^(NL|TB)(-[A-Z0-9]{5}){4}$");

        public string Key { get; set; }

        /// <summary>
        /// A LicenseType name.
        /// </summary>
        public string Type { get; set; }

        public DateTime ValidToDate { get; set; }

        public string Computer { get; set; }

        public string Signature { get; set; }

        /// <summary>
        /// Computed when the license is parsed or activated, never stored in the license.
        /// </summary>
        [JsonIgnore]
        public LicenseStatus Status { get; set; }

        /// <summary>
        /// A key is NL (node-locked) or TB (time-based) and four groups of five capital letters or
        /// digits, all joined by '-'. Any other text is Invalid.
        /// </summary>
        public static LicenseType GetLicenseType(string key)
        {
            var match = KeyPattern.Match(key ?? string.Empty);
            if (match.Success == false)
            {
                return LicenseType.Invalid;
            }

            return (match.Groups[1].Value == "NL") ? LicenseType.Nodelocked : LicenseType.Timebased;
        }
    }
}
