using System;
using System.IO;
using System.Text;
using RaldeNo.Services.Core;
using Xunit;

namespace RaldeNo.Tests.Core
{
    /// <summary>
    /// ApplicationBootStrapper keeps static state, so each test writes its own config and Dispose
    /// deletes it.
    /// </summary>
    public class ApplicationBootStrapperTests : IDisposable
    {
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Grava config-internal.ini e config.ini (valores com Cripto) na pasta base.</summary>
        internal static void WriteConfig(string server, string key, Action<IniFile> extra = null)
        {
            var internalIni = new IniFile(Path.Combine(BaseDir, "none.ini"));
            // The server goes in config-internal.ini and the key in config.ini, both encrypted.
            internalIni.AddSetting("System.Config", "System.Config.Server", Cripto.Encrypt(server));
            internalIni.SaveSettings(Path.Combine(BaseDir, "config-internal.ini"));

            var ini = new IniFile(Path.Combine(BaseDir, "none.ini"));
            ini.AddSetting("System.Config", "System.Config.Key", Cripto.Encrypt(key));
            extra?.Invoke(ini);
            ini.SaveSettings(Path.Combine(BaseDir, "config.ini"));
        }

        internal static void DeleteConfig()
        {
            File.Delete(Path.Combine(BaseDir, "config-internal.ini"));
            File.Delete(Path.Combine(BaseDir, "config.ini"));
        }

        public void Dispose()
        {
            DeleteConfig();
        }

        [Fact]
        public void LegacyKeyFetchesTheCompanyWithBasicAuth()
        {
            string authorization = null;
            using (var server = new LoopbackServer((request, body) =>
            {
                authorization = request.Headers["Authorization"];
                return Tuple.Create(200, "{\"Id\":42,\"PreCheckinModuleEnabled\":true,\"IntegrationConfiguration\":{\"Pms\":1}}");
            }))
            {
                // The key "42_pw" gives company id 42 and password pw, sent as Basic auth "42:pw".
                WriteConfig(server.Url, "42_pw");
                ApplicationBootStrapper.Initialize();

                string request;
                Assert.True(server.Requests.TryDequeue(out request));
                Assert.StartsWith("GET /api/integration/companies/42", request);
            }

            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("42:pw")), authorization);
            Assert.Equal(42, ApplicationBootStrapper.CompanyId);
            Assert.Equal(42, ApplicationBootStrapper.Company.Id);
            // Pms 1 in the JSON maps to IntegrationPms.Cm.
            Assert.Equal(RaldeNo.Services.Core.Entities.IntegrationPms.Cm, ApplicationBootStrapper.Company.IntegrationConfiguration.Pms);
            Assert.False(ApplicationBootStrapper.Hotels.IsConfigured);
        }

        [Fact]
        public void HotelsSectionSkipsTheKeyAndInvalidModeFails()
        {
            // Nothing listens on port 1, so any company fetch would fail; with a hotels section
            // none is made and Company stays null.
            WriteConfig("http://127.0.0.1:1", "42_pw", ini =>
            {
                ini.AddSetting("Integrator", "Mode", "PmsOnly");
                IntegratorHotelSettings.Write(ini, new[] { new System.Collections.Generic.KeyValuePair<int, string>(7, "s=") });
            });
            ApplicationBootStrapper.Initialize();

            Assert.Null(ApplicationBootStrapper.Company);
            Assert.Equal(0, ApplicationBootStrapper.CompanyId);
            Assert.Equal(IntegratorModeParser.Parse("PmsOnly"), ApplicationBootStrapper.IntegratorMode);
            Assert.Equal(7, Assert.Single(ApplicationBootStrapper.Hotels.Hotels).CompanyId);

            // "Tudo" is not a valid mode, and the error names the value.
            WriteConfig("http://127.0.0.1:1", "42_pw", ini => ini.AddSetting("Integrator", "Mode", "Tudo"));
            var error = Assert.Throws<ApplicationException>(() => ApplicationBootStrapper.Initialize());
            Assert.Contains("Tudo", error.Message);

            DeleteConfig();
            // With no config files Initialize throws.
            Assert.Throws<ApplicationException>(() => ApplicationBootStrapper.Initialize());
        }
    }
}
