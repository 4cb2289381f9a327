using ICSharpCode.SharpZipLib.Zip;
using RaldeNo.Services.Core;
using RestSharp;
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;

namespace RaldeNo.Services.Background
{
    public class UpdateService
    {
        private readonly RestClient _client;
        private readonly string _newVersionUrl = ConfigurationManager.AppSettings["UpdateUrl"] ?? "https://downloads.updates.example/files";
        private readonly string _newVersionsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "versions");
        private readonly string _executingPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "services");
        private readonly object _servicesLock;

        public UpdateService(object servicesLock)
        {
            _client = new RestClient(_newVersionUrl);
            _servicesLock = servicesLock;
        }

        public void Update()
        {
            var currentVersion = loadCurrentVersion();
            var newVersion = getNewVersionNumber();

            if (currentVersion != null && currentVersion == newVersion)
            {
                return;
            }

            if (!Directory.Exists(_newVersionsPath))
            {
                Directory.CreateDirectory(_newVersionsPath);
            }

            if (!Directory.Exists(_executingPath))
            {
                Directory.CreateDirectory(_executingPath);
            }

            var zipLocation = downloadNewVersion(newVersion);
            replaceCurrentVersion(zipLocation);
            saveNewVersionToConfig(newVersion);
        }

        //Realiza a chamada para o arquivo de txt que contem a versão do controlador.
        private string getNewVersionNumber()
        {
            using (var client = new HttpClient())
            {
                using (var response = client.GetAsync($"{_newVersionUrl}/version.txt").Result)
                {
                    response.EnsureSuccessStatusCode();
                    // The file may end in a newline; the version goes into the zip's name and the config.
                    return response.Content.ReadAsStringAsync().Result.Trim();
                }
            }
        }

        //Realiza a chamada para baixar o arquivo zip da nova versão.
        private string downloadNewVersion(string newVersionNumber)
        {
            var destination = Path.Combine(_newVersionsPath, $"{newVersionNumber}.zip");
            using (var client = new HttpClient())
            {
                DownloadZip(client, $"{_newVersionUrl}/{newVersionNumber}.zip", destination);
            }
            return destination;
        }

        // Baixa o pacote para um arquivo temporário, valida o conteúdo e só depois disso
        // o grava em <paramref name="destination" />.
        internal static void DownloadZip(HttpClient client, string url, string destination)
        {
            var temporary = destination + ".tmp";

            try
            {
                using (var response = client.GetAsync(url).Result)
                {
                    response.EnsureSuccessStatusCode();
                    using (var source = response.Content.ReadAsStreamAsync().Result)
                    using (var output = new FileStream(temporary, FileMode.Create, FileAccess.Write))
                    {
                        source.CopyTo(output);
                    }
                }

                using (var zip = new ZipFile(temporary))
                {
                    if (!zip.TestArchive(true))
                    {
                        throw new InvalidDataException($"O pacote baixado de {url} está corrompido.");
                    }
                }

                if (File.Exists(destination))
                {
                    File.Delete(destination);
                }

                File.Move(temporary, destination);
            }
            finally
            {
                if (File.Exists(temporary))
                {
                    File.Delete(temporary);
                }
            }
        }

        // A extração só ocorre com os serviços encerrados; ao final eles são iniciados de novo.
        private void replaceCurrentVersion(string newVersionLocation)
        {
            var processController = new ProcessController();
            var targetDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services");

            lock (_servicesLock)
            {
                ApplyWithServicesStopped(
                    processController.StopAllProcesses,
                    () => ExtractWithRetry(
                        () => new FastZip().ExtractZip(newVersionLocation, targetDir, null),
                        ExtractAttempts,
                        () => Thread.Sleep(ExtractRetryDelay)),
                    processController.ToProcessForStoppedProcess);
            }
        }

        internal static void ApplyWithServicesStopped(Func<bool> stopAll, Action extract, Action startStopped)
        {
            try
            {
                if (!stopAll())
                {
                    throw new InvalidOperationException(
                        "Algum serviço continua em execução; a atualização fica para a próxima verificação.");
                }

                extract();
            }
            finally
            {
                startStopped();
            }
        }

        internal static void ExtractWithRetry(Action extract, int attempts, Action waitBeforeRetry)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    extract();
                    return;
                }
                catch (Exception exception) when ((exception is IOException || exception is UnauthorizedAccessException) && attempt < attempts)
                {
                    waitBeforeRetry();
                }
            }
        }

        //Carrega a versão atual que está configurada no arquivo do serviço.
        private string loadCurrentVersion()
        {
            var servicesConfig = $@"{AppDomain.CurrentDomain.BaseDirectory}\services\config-internal.ini";

            if (!File.Exists(servicesConfig))
                return null;

            var iniFile = new IniFile(servicesConfig);
            var version = iniFile.GetSetting("System.Config", "System.Config.Version");

            return string.IsNullOrEmpty(version) ? null : Cripto.Decrypt(version);
        }

        //Salva a nova versão do arquivo de configuração dos serviços.
        private void saveNewVersionToConfig(string newVersionNumber)
        {
            var servicesConfig = $@"{AppDomain.CurrentDomain.BaseDirectory}\services\config-internal.ini";
            var iniFile = new IniFile(servicesConfig);
            iniFile.AddSetting("System.Config", "System.Config.Version", Cripto.Encrypt(newVersionNumber));
            iniFile.SaveSettings(servicesConfig);
        }

        private static readonly TimeSpan ExtractRetryDelay = TimeSpan.FromSeconds(10);

        private const int ExtractAttempts = 5;
    }
}
