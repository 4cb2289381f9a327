/*
 * Checks that the Mikrotik router configured for the loaded company accepts a login, and turns
 * each failure mode into a ValidationResult. Validate first requires the context (cloud reachable,
 * company loaded), then a complete configuration. It then builds a MikrotikService, calls
 * Initialize, and calls Finalize in the finally block. Error text from the service or from a
 * caught exception goes through BuildMikrotikDiagnosis, which maps known message fragments to
 * support guidance.
 */
using System;
using System.Net.Sockets;
using RaldeNo.Integration.Service.Mikrotik;
using RaldeNo.Services.IntegratorValidator.Models;
using RaldeNo.Services.IntegratorValidator.Runner;

namespace RaldeNo.Services.IntegratorValidator.Validators
{
    public class MikrotikValidator : IIntegrationValidator
    {
        public string Name
        {
            get { return "Conexão com o Mikrotik"; }
        }

        public ValidationResult Validate(ValidationContext context)
        {
            // Without company data there is no configuration to read, so the result is Skipped
            // rather than Error.
            if (!context.CloudReachable || context.Company == null)
            {
                return ValidationResult.Skipped(Name, "Pulado: dados da empresa não foram carregados.");
            }

            var cfg = context.Company.MikrotikConfiguration;
            // A missing configuration or IP is only a Warning, because the hotel may not use a
            // managed router. Missing credentials below are an Error.
            if (cfg == null || string.IsNullOrEmpty(cfg.Ip))
            {
                return ValidationResult.Warning(Name,
                    "Empresa sem MikrotikConfiguration na RaldeNo.",
                    diagnosis: "Se esse hotel não usa Mikrotik gerenciado pelo Integrator, ignore. " +
                               "Caso contrário, configure IP/usuário/senha no portal.");
            }

            if (string.IsNullOrEmpty(cfg.Login) || string.IsNullOrEmpty(cfg.Password))
            {
                return ValidationResult.Error(Name,
                    "MikrotikConfiguration incompleta (login ou senha em branco).",
                    diagnosis: "Configure Login e Password no portal RaldeNo.");
            }

            // Declared outside the try so the finally block can release it whether Initialize
            // returns false or throws.
            MikrotikService service = null;
            try
            {
                service = new MikrotikService(cfg.Ip, cfg.Login, cfg.Password);
                // A false return carries its reason in service.Error, which is mapped the same way
                // as an exception message.
                bool ok = service.Initialize();
                if (!ok)
                {
                    return ValidationResult.Error(Name,
                        "Não foi possível autenticar no Mikrotik.",
                        diagnosis: BuildMikrotikDiagnosis(service.Error, cfg.Ip));
                }

                // The summary is empty on success. Host and login go into Details, and the
                // password is never added.
                var r = ValidationResult.Ok(Name, "");
                r.Details.Add("Host:  " + cfg.Ip);
                r.Details.Add("Login: " + cfg.Login);
                return r;
            }
            catch (SocketException ex)
            {
                // Socket failures are caught before the general handler, so they get a fixed
                // network diagnosis instead of message matching.
                return ValidationResult.Error(Name,
                    "Falha de socket ao contatar o Mikrotik (" + cfg.Ip + ").",
                    diagnosis: "IP errado, roteador desligado, ou porta 8728 bloqueada por firewall.",
                    exception: ex);
            }
            catch (Exception ex)
            {
                return ValidationResult.Error(Name,
                    "Erro ao conectar no Mikrotik.",
                    diagnosis: BuildMikrotikDiagnosis(ex.Message, cfg.Ip),
                    exception: ex);
            }
            finally
            {
                if (service != null)
                {
                    // Errors from Finalize are swallowed so they cannot replace the result already
                    // returned by the try or catch block.
                    try { service.Finalize(); } catch { }
                }
            }
        }

        /// <summary>
        /// Lower-cases the message and checks the fragment groups in order; the first hit wins. For
        /// example, "Connection timed out" gives the timeout text naming the host. A null or empty
        /// message gives generic reachability advice, and a message with no match is returned
        /// unchanged.
        /// </summary>
        private static string BuildMikrotikDiagnosis(string error, string host)
        {
            if (string.IsNullOrEmpty(error))
            {
                return "Sem detalhes do MikrotikService. Verifique se o IP " + host + " está alcançável e se a porta 8728 está liberada.";
            }

            string low = error.ToLowerInvariant();

            if (low.Contains("invalid user name") || low.Contains("invalid login") || low.Contains("cannot log in"))
            {
                return "Login/senha do Mikrotik rejeitados. Confirme o usuário e a senha cadastrados.";
            }
            if (low.Contains("connection refused") || low.Contains("actively refused"))
            {
                return "Mikrotik recusou a conexão. Verifique se a API service está ativa (/ip service enable api).";
            }
            if (low.Contains("timed out") || low.Contains("timeout"))
            {
                return "Timeout ao contatar o Mikrotik em " + host + ". IP errado, roteador desligado ou rede com problema.";
            }
            if (low.Contains("no such host") || low.Contains("name or service"))
            {
                return "Host '" + host + "' não foi resolvido. Verifique o IP no portal.";
            }

            return error;
        }
    }
}
