using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LicenseApplication.Stubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LicenseApplication.Tests
{
    public class LicenseTests : IDisposable
    {
        private const string TimebasedKey = "TB-7KQ2M-X9D4P-0RT5B-WW3HC";

        private readonly string appData = Directory.CreateTempSubdirectory().FullName;

        public LicenseTests()
        {
            // The settings and the license go to a folder of the test's own, not the user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            Directory.Delete(appData, true);
        }

        [Theory]
        [InlineData("NL-7KQ2M-X9D4P-0RT5B-WW3HC", LicenseType.Nodelocked)]
        [InlineData(TimebasedKey, LicenseType.Timebased)]
        [InlineData("NL-7KQ2M-X9D4P", LicenseType.Invalid)]
        [InlineData("", LicenseType.Invalid)]
        public void KeyTypeTakesOnlyWholeKeys(string key, LicenseType expected)
        {
            Assert.Equal(expected, License.GetLicenseType(key));
        }

        [Fact]
        public void OnlineActivationRefusedByTheServerIsInvalidAndInstallsNothing()
        {
            using (var server = new LicenseServer())
            {
                LicenseUtility.ActivationUrl = server.Address + "License/Activate";

                var license = LicenseUtility.ActivateLicense(TimebasedKey);

                Assert.Equal(TimebasedKey, license.Key);
                Assert.Equal(LicenseStatus.Invalid, license.Status);
                Assert.Null(LicenseUtility.LoadLicense());
            }
        }

        [Fact]
        public void OnlineActivationWithNoServerIsUnreachableAndPointsToTheProxy()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            LicenseUtility.ActivationUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/License/Activate";
            listener.Stop();

            var license = LicenseUtility.ActivateLicense(TimebasedKey);

            Assert.Equal(LicenseStatus.ServerUnreachable, license.Status);
            Assert.Contains("proxy", LicenseUtility.GetLicenseStatusMessage(license.Status, false));

            new NetworkProxySettings { Enabled = true }.SaveSettings();
            Assert.Equal(LicenseStatus.ServerUnreachable, LicenseUtility.ActivateLicense(TimebasedKey).Status);
        }

        [Fact]
        public void ProxySettingsComeBackAsSaved()
        {
            Assert.False(NetworkProxySettings.LoadSettings().Enabled);
            Assert.Equal(string.Empty, NetworkProxySettings.LoadSettings().Address);

            new NetworkProxySettings { Enabled = true, Address = "proxy.example", Port = "3128", UseCredentials = true, Username = "user", Password = "secret" }.SaveSettings();

            var settings = NetworkProxySettings.LoadSettings();
            Assert.Equal(
                (true, "proxy.example", "3128", true, "user", "secret"),
                (settings.Enabled, settings.Address, settings.Port, settings.UseCredentials, settings.Username, settings.Password));
        }

        [Fact]
        public void OnlineActivationGoesThroughTheSavedProxy()
        {
            using (var server = new LicenseServer())
            {
                new NetworkProxySettings { Enabled = true, Address = "127.0.0.1", Port = server.Port.ToString() }.SaveSettings();
                LicenseUtility.ActivationUrl = "http://license-activation.invalid/License/Activate";

                Assert.Equal(LicenseStatus.Invalid, LicenseUtility.ActivateLicense(TimebasedKey).Status);
            }
        }

        [Fact]
        public void OfflineRequestHoldsTheKeyAndThisComputer()
        {
            var request = JObject.Parse(LicenseUtility.CreateLicenseRequest(TimebasedKey));

            Assert.Equal(TimebasedKey, (string)request["Key"]);
            Assert.Equal(Environment.MachineName, (string)request["Computer"]);
        }

        [Fact]
        public void OnlyASignedLicenseParsesOrLoads()
        {
            var unsigned = new License { Key = TimebasedKey, Type = LicenseType.Timebased.ToString(), ValidToDate = DateTime.Today.AddYears(1), Computer = Environment.MachineName, Signature = "c2lnbmF0dXJl" };

            Assert.Null(LicenseUtility.ParseLicense("not a license"));
            Assert.Null(LicenseUtility.ParseLicense(JsonConvert.SerializeObject(unsigned)));

            LicenseUtility.InstallLicense(unsigned, false);
            Assert.Null(LicenseUtility.LoadLicense());
        }
    }
}
