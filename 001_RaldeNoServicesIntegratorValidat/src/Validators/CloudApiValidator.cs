/*
 * Checks that the cloud API can be reached and returns company data. It skips when configuration
 * was not loaded, then calls ApplicationBootStrapper.Initialize and turns any exception into a
 * categorized error from the innermost exception message. On success it stores the company and a
 * reachability flag in the shared ValidationContext, where PmsValidator's guard reads them, so
 * this validator has to run first. It then makes a separate timed, authenticated GET whose outcome
 * only adds a detail line and never changes the Ok result.
 */
using System;
using System.Configuration;
using System.Diagnostics;

using RestSharp;
using RestSharp.Authenticators;

using RaldeNo.Services.Core;
using RaldeNo.Services.IntegratorValidator.Models;
using RaldeNo.Services.IntegratorValidator.Runner;

namespace RaldeNo.Services.IntegratorValidator.Validators
{
    /// <summary>
    /// Valida o canal cloud do Integrator: inicializa o ApplicationBootStrapper, que
    /// devolve os dados da empresa, seguido de um GET de saúde no endpoint da empresa.
    ///
    /// Em caso de falha, classifica a exceção em mensagens que dão para o analista
    /// decidir o próximo passo (DNS / timeout / conexão recusada / SSL / credencial / 404).
    /// A empresa descoberta aqui fica no contexto e é usada pelo PmsValidator.
    /// </summary>
    public class CloudApiValidator : IIntegrationValidator
    {
        public string Name
        {
            get { return "API RaldeNo (cloud)"; }
        }

        public ValidationResult Validate(ValidationContext context)
        {
            // Without configuration, no network call is attempted and the result is Skipped rather
            // than Error.
            if (!context.ConfigLoaded)
            {
                return ValidationResult.Skipped(Name, "Pulado: configuração não foi carregada.");
            }

            try
            {
                // Everything after this reads static ApplicationBootStrapper properties, so
                // Initialize must complete first; any exception it throws is classified instead of
                // propagating to the runner.
                ApplicationBootStrapper.Initialize();
            }
            catch (Exception ex)
            {
                return InterpretBootstrapFailure(ex);
            }

            // Initialize can return normally and still leave Company null, so that case gets its
            // own error, with the endpoint path rebuilt from WebServerUrl and CompanyId for the
            // analyst.
            if (ApplicationBootStrapper.Company == null)
            {
                return ValidationResult.Error(
                    Name,
                    "A API respondeu mas não retornou dados da empresa.",
                    string.Format("Endpoint chamado: {0}/api/integration/companies/{1}. Verifique se a empresa existe e se a senha bate.",
                        ApplicationBootStrapper.WebServerUrl, ApplicationBootStrapper.CompanyId));
            }

            // Both fields are set only after the null check, so PmsValidator skips whenever
            // company data is absent.
            context.CloudReachable = true;
            context.Company = ApplicationBootStrapper.Company;

            // The ping runs only after a successful bootstrap; a null return is left out of
            // Details at the check further down.
            var health = PingHealthEndpoint();

            var result = ValidationResult.Ok(
                Name,
                string.Format("Conectado em {0} como empresa {1}.", ApplicationBootStrapper.WebServerUrl, ApplicationBootStrapper.CompanyId));

            result.Details.Add("WebServerUrl: " + ApplicationBootStrapper.WebServerUrl);
            result.Details.Add("CompanyId:    " + ApplicationBootStrapper.CompanyId);
            // A missing IntegrationConfiguration shows a placeholder instead of throwing on the
            // Pms access.
            result.Details.Add("PMS:          " + (context.Company.IntegrationConfiguration != null
                ? context.Company.IntegrationConfiguration.Pms.ToString()
                : "(não configurado)"));
            // The IP is shown only when the configuration exists and its Ip is non-empty;
            // otherwise the same placeholder is used.
            result.Details.Add("Mikrotik:     " + ((context.Company.MikrotikConfiguration != null && !string.IsNullOrEmpty(context.Company.MikrotikConfiguration.Ip))
                ? context.Company.MikrotikConfiguration.Ip
                : "(não configurado)"));

            if (!string.IsNullOrEmpty(health))
            {
                result.Details.Add(health);
            }

            return result;
        }

        /// <summary>
        /// Exceção vinda do ApplicationBootStrapper.Initialize(). Decide o tom da
        /// mensagem pelo texto da exceção raiz e monta detalhes para o analista triar.
        /// </summary>
        private static ValidationResult InterpretBootstrapFailure(Exception ex)
        {
            // Classification uses only the innermost exception's message, lowercased, against a
            // fixed order of substring tests where the first match wins. For example, a root
            // message of "The operation has timed out" contains "timed out" and gets the timeout
            // message, and a message containing both "timeout" and "certificate" also lands in the
            // timeout branch because that test comes before the SSL one.
            var root = GetRootMessage(ex);
            var rootLower = root.ToLowerInvariant();

            if (rootLower.Contains("no such host") || rootLower.Contains("name or service")
                || rootLower.Contains("could not be resolved") || rootLower.Contains("resolver"))
            {
                return ValidationResult.Error("API RaldeNo (cloud)",
                    "DNS não resolveu o host da RaldeNo.",
                    "Verifique a conexão de internet do servidor e se o domínio em config-internal.ini está correto.",
                    ex);
            }

            if (rootLower.Contains("timeout") || rootLower.Contains("timed out"))
            {
                return ValidationResult.Error("API RaldeNo (cloud)",
                    "Timeout ao contatar a RaldeNo.",
                    "Provável firewall bloqueando saída, internet instável, ou a API está fora do ar.",
                    ex);
            }

            if (rootLower.Contains("connection refused") || rootLower.Contains("actively refused")
                || rootLower.Contains("unable to connect"))
            {
                return ValidationResult.Error("API RaldeNo (cloud)",
                    "Conexão recusada pelo servidor da RaldeNo.",
                    "Servidor possivelmente fora do ar ou em manutenção.",
                    ex);
            }

            if (rootLower.Contains("ssl") || rootLower.Contains("certificate") || rootLower.Contains("trust"))
            {
                return ValidationResult.Error("API RaldeNo (cloud)",
                    "Falha de SSL/TLS ao contatar a RaldeNo.",
                    "Certificado inválido, data do servidor errada, ou TLS antigo bloqueado.",
                    ex);
            }

            if (rootLower.Contains("401") || rootLower.Contains("unauthorized"))
            {
                return ValidationResult.Error("API RaldeNo (cloud)",
                    "Credenciais rejeitadas pela RaldeNo (401).",
                    "A senha (WebServerPassword) em config.ini não confere com a cadastrada no servidor para essa empresa.",
                    ex);
            }

            if (rootLower.Contains("404"))
            {
                return ValidationResult.Error("API RaldeNo (cloud)",
                    "Empresa não encontrada na RaldeNo (404).",
                    "O CompanyId em config.ini não existe no servidor. Verifique se está apontando para o ambiente certo.",
                    ex);
            }

            // When nothing matches, the raw root message becomes the detail text so the analyst
            // still sees the original cause.
            return ValidationResult.Error("API RaldeNo (cloud)",
                "Falha ao inicializar com a RaldeNo.",
                root,
                ex);
        }

        /// <summary>
        /// Bate no endpoint que retorna os dados da empresa — o mesmo que o
        /// ApplicationBootStrapper usa — para validar autenticação + reachability em
        /// um único round-trip e reportar status + tempo de resposta.
        ///
        /// Não retorna payload sensível; expõe apenas status e tempo.
        /// </summary>
        private static string PingHealthEndpoint()
        {
            try
            {
                // The value is read in milliseconds from the CloudHttpTimeoutMs app setting, with
                // a default of 15000.
                var timeoutMs = ReadTimeout("CloudHttpTimeoutMs", 15000);
                // The trailing slash lets the relative resource path built below append under the
                // base URL.
                var client = new RestClient(ApplicationBootStrapper.WebServerUrl + "/");
                // Basic authentication sends CompanyId as the user name and WebServerPassword as
                // the password, the same pair the Error detail text asks the analyst to check.
                client.Authenticator = new HttpBasicAuthenticator(
                    ApplicationBootStrapper.CompanyId.ToString(),
                    ApplicationBootStrapper.WebServerPassword);
                client.Timeout = timeoutMs;

                var request = new RestRequest(string.Format("api/integration/companies/{0}", ApplicationBootStrapper.CompanyId));
                var stopwatch = Stopwatch.StartNew();
                // Whatever status comes back, including error codes, is reported as text; nothing
                // here inspects the response beyond its status code.
                var response = client.Execute(request);
                stopwatch.Stop();

                // Produces a line such as "HTTP GET companies/42 → 200 (153ms)", with the elapsed
                // time measured only around Execute.
                return string.Format("HTTP GET companies/{0} → {1} ({2}ms)",
                    ApplicationBootStrapper.CompanyId, (int)response.StatusCode, stopwatch.ElapsedMilliseconds);
            }
            catch
            {
                // Any exception, including one from reading configuration or building the client,
                // yields null, and the caller then omits the health line.
                return null;
            }
        }

        private static int ReadTimeout(string key, int fallback)
        {
            int value;
            var raw = ConfigurationManager.AppSettings[key];
            // A missing or non-numeric setting falls back to the default, while zero or negative
            // numbers parse and are used as they are.
            return int.TryParse(raw, out value) ? value : fallback;
        }

        private static string GetRootMessage(Exception ex)
        {
            // Walks InnerException to the deepest exception and falls back to a fixed text if its
            // Message is null.
            var current = ex;
            while (current.InnerException != null) current = current.InnerException;
            return current.Message ?? "(sem mensagem)";
        }
    }
}
