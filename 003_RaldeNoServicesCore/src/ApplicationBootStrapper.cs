using System;
using System.Globalization;
using System.Threading;
using RaldeNo.Services.Core.Entities;
using RaldeNo.Services.Core.Repositories;
using StructureMap;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Static holder for settings loaded once at startup from config-internal.ini and config.ini,
    /// which sit in the application base directory.
    /// </summary>
    public class ApplicationBootStrapper
    {
        public static int Port { get; private set; }

        public static string LogsPath { get; private set; }

        public static string TimeToCompress { get; private set; }

        public static string WebServerUrl { get; private set; }

        public static string WebServerPassword { get; private set; }

        public static int CompanyId { get; private set; }

        public static IntegratorMode IntegratorMode { get; private set; }

        public static Company Company { get; private set; }

        /// <summary>Credenciais dos hotéis geridos por esta instância (Integrator.Hotels); vazio no modo legado.</summary>
        public static IntegratorHotelSettings Hotels { get; private set; }

        private static bool _isInitialize = false;

        /// <summary>
        /// On any failure the error is logged and rethrown, and _isInitialize stays false.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // Fixa a cultura pt-BR na thread de inicialização
                Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");

                // IoC must be set up first, because InitializeConfiguration resolves
                // ICompanyRepository through ObjectFactory.
                InitializeIoc();
                InitializeConfiguration();
            }
            catch (Exception e)
            {
                ErrorsLogger.LogError("ApplicationBootStrapper", "Error ao inicializar as configurações em ApplicationBootStrapper. Verifique o arquivo config.ini.", e);
                throw;
            }

            _isInitialize = true;
        }

        private static void InitializeIoc()
        {
            ObjectFactory.Initialize(x => {
                x.For<IAccessRepository>().Use(() => new AccessRepository());
                x.For<ICompanyRepository>().Use(() => new CompanyRepository());
                x.For<ICommandRepository>().Use(() => new CommandRepository());
                x.For<IAccountStatementRepository>().Use(() => new AccountStatementRepository());
            });
        }

        public static void InitializeConfiguration()
        {
            string iniConfigPathInternal = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config-internal.ini");
            string iniConfigPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");

            if (System.IO.File.Exists(iniConfigPathInternal) == false)
            {
                throw new ApplicationException("Arquivo de configuração interno não encontrado.");
            }

            if (System.IO.File.Exists(iniConfigPath) == false)
            {
                throw new ApplicationException("Arquivo de configuração nao encontrado.");
            }

            IniFile iniFileInternal = new IniFile(iniConfigPathInternal);
            IniFile iniFile = new IniFile(iniConfigPath);

            // Only Server comes from the internal file; every other key is read from config.ini.
            WebServerUrl = _getProperty(iniFileInternal, "Server");
            // A missing Port comes back as null, and Convert.ToInt32(null) gives 0.
            Port         = Convert.ToInt32(_getProperty(iniFile, "Port"));
            LogsPath     = _getProperty(iniFile, "LogsPath");
            TimeToCompress = _getProperty(iniFile, "TimeToCompress");

            // Integrator:Mode — Full (padrão) | PmsOnly | MikrotikOnly.
            // Ausência de seção/chave ou valor vazio mantêm o comportamento legado (Full).
            IntegratorMode = IntegratorModeParser.Parse(iniFile.GetSetting("Integrator", "Mode"));

            // Integrator.Hotels (multi-hotel): hotéis geridos por esta instância. Com a seção
            // preenchida o bootstrap NÃO carrega credencial de integração — Company/CompanyId ficam
            // nulos/zero.
            Hotels = IntegratorHotelSettings.Read(iniFile, WebServerUrl);

            // IsConfigured is true even when every entry was rejected, so the legacy Key is
            // skipped and no hotels are loaded.
            if (Hotels.IsConfigured)
            {
                // Modo multi-hotel: o [Key] (id_senha) é ignorado de propósito.
                Company = null;
                CompanyId = 0;
                WebServerPassword = null;

                return;
            }

            var key = _getProperty(iniFile, "Key");
            if (!String.IsNullOrEmpty(key))
            {
                // The key frame is "id_password": "42_abc" gives CompanyId 42 and password "abc";
                // the password is everything after the first underscore ("42_a_b" gives "a_b").
                // Without a Key, CompanyId keeps its current value (0 on first load) and the
                // lookup below still runs.
                CompanyId         = int.Parse(key.Split('_')[0]);
                WebServerPassword = key.Split(new[] { '_' }, 2)[1];
            }

            IntegrationHttpDebugLogger.LogBootstrapTarget(WebServerUrl, CompanyId);

            // Reached only in legacy mode; the multi-hotel branch has already returned.
            Company           = ObjectFactory.GetInstance<ICompanyRepository>().GetById(CompanyId);
        }

        /// <summary>
        /// Reads "System.Config.&lt;property&gt;" from section [System.Config] and decrypts it.
        /// Blank or absent values return null without decrypting.
        /// </summary>
        private static string _getProperty(IniFile iniFile, string property)
        {
            var value = iniFile.GetSetting("System.Config", "System.Config." + property);

            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            return Cripto.Decrypt(value);
        }
    }
}
