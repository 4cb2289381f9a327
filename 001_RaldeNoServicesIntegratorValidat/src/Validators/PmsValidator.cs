/*
 * Checks the connection from this server to the PMS configured for the company that
 * CloudApiValidator stored in the shared context. Validate skips when that context is missing,
 * then switches on IntegrationConfiguration.Pms to one probe per technology. Database probes open
 * a real connection, capture server metadata, run a one-row scalar query with a configured command
 * timeout, and report the connection string with its password masked. REST probes send an
 * unauthenticated GET and sort the outcome by transport status and HTTP code. File-based probes
 * confirm that the input and output directories exist. Each probe catches its own exceptions and
 * maps them through shared diagnose helpers, so Validate returns a ValidationResult instead of
 * throwing for failures inside a probe.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

using Oracle.ManagedDataAccess.Client;

using FirebirdSql.Data.FirebirdClient;

using RestSharp;

using RaldeNo.Services.Core.Entities;
using RaldeNo.Services.IntegratorValidator.Models;
using RaldeNo.Services.Integrator.Integration.Repositories;
using RaldeNo.Services.IntegratorValidator.Runner;

namespace RaldeNo.Services.IntegratorValidator.Validators
{
    /// <summary>
    /// Valida a conexão do Integrator com o PMS configurado para a empresa, a partir
    /// da empresa que o CloudApiValidator guardou no contexto.
    ///
    /// Cada tecnologia de PMS tem um probe específico:
    ///   - Oracle (CmNet):                Oracle.ManagedDataAccess, SELECT 1 FROM DUAL
    ///   - SQL Server (Fusion, InnMaster): SqlConnection, SELECT 1
    ///   - Firebird (Lotus):              FirebirdSql.Data.FirebirdClient, SELECT 1
    ///   - REST (LotusApi, DesbravadorLight, Anhembi, Synchro, Erbon, Silbeck): GET HTTP na URL de integração
    ///   - App Hits:                      consulta intermediada pelo JalbeZo
    ///   - TXT (Volare, Wincash, DUO, Sencinet, Hosting, Totvs...): valida InputPath/OutputPath
    /// </summary>
    public class PmsValidator : IIntegrationValidator
    {
        public string Name
        {
            get { return "Conexão com o PMS"; }
        }

        public ValidationResult Validate(ValidationContext context)
        {
            // Both flags come from CloudApiValidator; if either is missing the PMS check is
            // Skipped rather than failed, so a cloud failure is not reported twice.
            if (!context.CloudReachable || context.Company == null)
            {
                return ValidationResult.Skipped(Name, "Pulado: dados da empresa não foram carregados.");
            }

            var integration = context.Company.IntegrationConfiguration;

            // A company without integration parameters is a Warning, not an Error, and no probe
            // runs.
            if (integration == null)
            {
                return ValidationResult.Warning(Name,
                    "A empresa não possui IntegrationConfiguration na RaldeNo.",
                    null);
            }

            // Several enum members share a probe, and any value not listed here falls to the
            // default branch, which returns a Warning asking for manual verification.
            switch (integration.Pms)
            {
                case IntegrationPms.Cm:
                    return TestOracle(integration);

                case IntegrationPms.Fusion:
                case IntegrationPms.InnMaster:
                    // The enum value is passed on only to label messages and details, since both
                    // systems use the same SQL Server probe.
                    return TestSqlServer(integration, integration.Pms);

                case IntegrationPms.Lotus:
                    return TestFirebird(integration);

                case IntegrationPms.LotusApi:
                    return TestLotusApi(integration);

                case IntegrationPms.AppHits:
                    return TestAppHitsIntermediated();

                case IntegrationPms.DesbravadorLightWeb:
                    // When the nested configuration object is null, the URL passed is null and
                    // TestRestEndpoint returns its "not configured" error instead of throwing
                    // here.
                    return TestRestEndpoint(integration.Pms.ToString(), integration.DesbravadorLightWebApi != null ? integration.DesbravadorLightWebApi.IntegrationUrl : null);

                case IntegrationPms.Anhembi:
                case IntegrationPms.Synchro:
                    // These two read the top-level IntegrationUrl instead of a nested per-PMS
                    // object.
                    return TestRestEndpoint(integration.Pms.ToString(), integration.IntegrationUrl);

                case IntegrationPms.Erbon:
                    return TestRestEndpoint(integration.Pms.ToString(), integration.Erbon != null ? integration.Erbon.Url : null);

                case IntegrationPms.Silbeck:
                    return TestRestEndpoint(integration.Pms.ToString(), integration.Silbeck != null ? integration.Silbeck.IntegrationUrl : null);

                case IntegrationPms.Volare:
                case IntegrationPms.Wincash:
                case IntegrationPms.DUO:
                case IntegrationPms.Sencinet:
                case IntegrationPms.Hosting:
                case IntegrationPms.HDTotvs:
                case IntegrationPms.TotvsPms:
                case IntegrationPms.Princess:
                case IntegrationPms.EVO:
                case IntegrationPms.OpenHotel:
                    // All file-based integrations share one directory check; the enum value is
                    // passed so the details can name it and add the extra Volare line.
                    return TestTxt(integration, integration.Pms);

                default:
                    return ValidationResult.Warning(Name,
                        string.Format("PMS '{0}' não tem validador automático implementado.", integration.Pms),
                        "Esse tipo de PMS não roda no Integrator atual ou ainda não foi mapeado pelo Validator. Verifique manualmente.");
            }
        }

        /// <summary>
        /// Abre a conexão Oracle real, executa SELECT 1 FROM DUAL e fecha. A
        /// ConnectionString vem do `IntegrationConfiguration.ConnectionString` da
        /// empresa. Para listener errado/host inalcançável/credencial inválida
        /// reporta a mensagem exata do Oracle (ORA-xxxxx) para o analista investigar.
        /// </summary>
        private ValidationResult TestOracle(IntegrationConfiguration integration)
        {
            // An empty connection string is reported before any driver call, so no connection
            // attempt is made.
            var connectionString = integration.ConnectionString;

            if (string.IsNullOrEmpty(connectionString))
            {
                return ValidationResult.Error(Name,
                    "ConnectionString do CmNet (Oracle) não configurada.",
                    "Configure a ConnectionString nos parâmetros de integração da empresa na RaldeNo.");
            }

            try
            {
                // Metadata is copied into locals inside the using blocks so it can still be
                // reported after the connection is disposed.
                string serverVersion = null;
                string dataSource = null;
                string database = null;
                object pingResult;

                using (var connection = new OracleConnection(connectionString))
                {
                    // Open is where an unreachable host, a wrong listener or bad credentials
                    // throw; the catch below turns those into a diagnosed error.
                    connection.Open();
                    serverVersion = connection.ServerVersion;
                    dataSource = connection.DataSource;
                    database = connection.Database;

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "select 1 from dual";
                        // DbCommand.CommandTimeout is in seconds, taken from
                        // DbCommandTimeoutSeconds with a default of 10.
                        command.CommandTimeout = ReadDbTimeout();
                        pingResult = command.ExecuteScalar();
                    }
                }

                // The message is left empty; all information goes into Details, which the
                // following lines fill in a fixed order.
                var result = ValidationResult.Ok(Name, "");
                result.Details.Add("Tipo: Oracle / CmNet");
                // Mask replaces password values so the connection string can be shown in the
                // report.
                result.Details.Add("ConnectionString: " + Mask(connectionString));
                // Each metadata line is added only when the driver returned a non-empty value.
                if (!string.IsNullOrEmpty(dataSource)) result.Details.Add("DataSource: " + dataSource);
                if (!string.IsNullOrEmpty(database)) result.Details.Add("Database: " + database);
                if (!string.IsNullOrEmpty(serverVersion)) result.Details.Add("ServerVersion: " + serverVersion);
                // A null scalar is printed as "(null)" rather than throwing on ToString.
                result.Details.Add("Resultado 'select 1 from dual': " + (pingResult != null ? pingResult.ToString() : "(null)"));
                return result;
            }
            catch (Exception ex)
            {
                // DiagnoseDb receives the driver name so its timeout and fallback texts name the
                // right database.
                return ValidationResult.Error(Name,
                    "Falha ao conectar no Oracle do CmNet.",
                    DiagnoseDb(ex, "Oracle"),
                    ex);
            }
        }

        /// <summary>
        /// SQL Server (Fusion, InnMaster). Abre SqlConnection com a
        /// connection string dos params de integração da empresa, roda `select 1`
        /// para confirmar que credenciais e rede estão OK.
        /// </summary>
        private ValidationResult TestSqlServer(IntegrationConfiguration integration, IntegrationPms pms)
        {
            // Follows the same steps as the Oracle probe: empty check, open, metadata, scalar,
            // masked details.
            var connectionString = integration.ConnectionString;

            if (string.IsNullOrEmpty(connectionString))
            {
                return ValidationResult.Error(Name,
                    "ConnectionString do " + pms + " (SQL Server) não configurada.",
                    "Configure a ConnectionString nos parâmetros de integração da empresa na RaldeNo.");
            }

            try
            {
                string serverVersion = null;
                string dataSource = null;
                string database = null;
                object pingResult;

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    serverVersion = connection.ServerVersion;
                    dataSource = connection.DataSource;
                    database = connection.Database;

                    // SQL Server accepts a SELECT without FROM, so "select 1" is enough to prove
                    // the session works.
                    using (var command = new SqlCommand("select 1", connection))
                    {
                        command.CommandTimeout = ReadDbTimeout();
                        pingResult = command.ExecuteScalar();
                    }
                }

                var result = ValidationResult.Ok(Name, "");
                result.Details.Add("Tipo: SQL Server / " + pms);
                result.Details.Add("ConnectionString: " + Mask(connectionString));
                if (!string.IsNullOrEmpty(dataSource)) result.Details.Add("DataSource: " + dataSource);
                if (!string.IsNullOrEmpty(database)) result.Details.Add("Database: " + database);
                if (!string.IsNullOrEmpty(serverVersion)) result.Details.Add("ServerVersion: " + serverVersion);
                result.Details.Add("Resultado 'select 1': " + (pingResult != null ? pingResult.ToString() : "(null)"));
                return result;
            }
            catch (Exception ex)
            {
                return ValidationResult.Error(Name,
                    "Falha ao conectar no SQL Server.",
                    DiagnoseDb(ex, "SQL Server"),
                    ex);
            }
        }

        /// <summary>
        /// Firebird do Lotus. FbConnection a partir da connection string salva na
        /// configuração, ExecScalar de `select 1 from rdb$database` (padrão Firebird)
        /// para confirmar.
        /// </summary>
        private ValidationResult TestFirebird(IntegrationConfiguration integration)
        {
            // Same shape as the other database probes, with Firebird driver types.
            var connectionString = integration.ConnectionString;

            if (string.IsNullOrEmpty(connectionString))
            {
                return ValidationResult.Error(Name,
                    "ConnectionString do Lotus (Firebird) não configurada.",
                    "Configure a ConnectionString nos parâmetros de integração da empresa na RaldeNo.");
            }

            try
            {
                string serverVersion = null;
                string dataSource = null;
                string database = null;
                object pingResult;

                using (var connection = new FbConnection(connectionString))
                {
                    connection.Open();
                    serverVersion = connection.ServerVersion;
                    dataSource = connection.DataSource;
                    database = connection.Database;

                    // Firebird needs a FROM clause, and rdb$database is the standard one-row
                    // system table used for this kind of check.
                    using (var command = new FbCommand("select 1 from rdb$database", connection))
                    {
                        command.CommandTimeout = ReadDbTimeout();
                        pingResult = command.ExecuteScalar();
                    }
                }

                var result = ValidationResult.Ok(Name, "");
                result.Details.Add("Tipo: Firebird / Lotus");
                result.Details.Add("ConnectionString: " + Mask(connectionString));
                if (!string.IsNullOrEmpty(dataSource)) result.Details.Add("DataSource: " + dataSource);
                if (!string.IsNullOrEmpty(database)) result.Details.Add("Database: " + database);
                if (!string.IsNullOrEmpty(serverVersion)) result.Details.Add("ServerVersion: " + serverVersion);
                result.Details.Add("Resultado 'select 1 from rdb$database': " + (pingResult != null ? pingResult.ToString() : "(null)"));
                return result;
            }
            catch (Exception ex)
            {
                return ValidationResult.Error(Name,
                    "Falha ao conectar no Firebird do Lotus.",
                    DiagnoseDb(ex, "Firebird"),
                    ex);
            }
        }

        /// <summary>
        /// LotusApi (variante REST do Lotus). Faz GET simples, sem autenticação, em
        /// GetGuestsApiUrl através do TestRestEndpoint.
        /// </summary>
        private ValidationResult TestLotusApi(IntegrationConfiguration integration)
        {
            var lotus = integration.LotusApi;

            // A null LotusApi object and an empty GetGuestsApiUrl give the same "not configured"
            // error.
            if (lotus == null || string.IsNullOrEmpty(lotus.GetGuestsApiUrl))
            {
                return ValidationResult.Error(Name,
                    "URL da API do LotusApi não configurada.",
                    "Configure GetGuestsApiUrl em IntegrationConfiguration.LotusApi.");
            }

            // The label is fixed as "LotusApi" and appears in every message and detail that
            // TestRestEndpoint produces.
            return TestRestEndpoint("LotusApi", lotus.GetGuestsApiUrl);
        }

        /// <summary>
        /// App Hits opera em modo intermediado: JalbeZo é quem chama a App Hits e a
        /// Internal API toma a decisão de imprimir baseado nos registros de status
        /// na rooming list. A pergunta de validação do Integrator não é "consigo
        /// alcançar a App Hits?" (não chamo), é "consigo alcançar o JalbeZo, e o JalbeZo
        /// tem o que precisa para eu confiar na decisão dele?".
        ///
        /// Este teste chama exatamente o caminho que a App Hits usa em runtime
        /// (api/integration/pms/apphits/rooming-list via Internal API) e interpreta
        /// o resultado em cinco ramos: sucesso, host inalcançável da LAN, 401/403
        /// sobre credenciais de integração, PMS do BaseAddress não bate, e JalbeZo
        /// alcançado mas erro do lado dele consultando a App Hits.
        /// </summary>
        private ValidationResult TestAppHitsIntermediated()
        {
            try
            {
                // Only the Outcome, StatusCode and ErrorMessage of the check result are used
                // below.
                var repository = new AppHitsRepository();
                var check = repository.CheckRoomingList();
                ValidationResult result;

                // Only the Ok outcome produces an Ok result; every named failure outcome maps to
                // an Error with its own next step.
                switch (check.Outcome)
                {
                    case AppHitsRoomingListOutcome.Ok:
                        result = ValidationResult.Ok(Name, "");
                        break;

                    case AppHitsRoomingListOutcome.Unreachable:
                        result = ValidationResult.Error(Name,
                            "Não foi possível alcançar o JalbeZo para consultar a App Hits.",
                            "A consulta à App Hits passa pela Internal API do JalbeZo. Verifique a internet do servidor do hotel e o WebServerUrl.");
                        break;

                    case AppHitsRoomingListOutcome.Unauthorized:
                        result = ValidationResult.Error(Name,
                            "O JalbeZo recusou a credencial de integração da empresa.",
                            "Confira o CompanyId e a senha de integração configurados neste servidor.");
                        break;

                    case AppHitsRoomingListOutcome.PmsMismatch:
                        result = ValidationResult.Error(Name,
                            "O JalbeZo não reconhece esta empresa como integrada à App Hits.",
                            "Confira o PMS configurado para a empresa na RaldeNo.");
                        break;

                    case AppHitsRoomingListOutcome.UpstreamError:
                        result = ValidationResult.Error(Name,
                            "O JalbeZo não conseguiu consultar a App Hits.",
                            "O hotel alcança o JalbeZo; a falha está entre o JalbeZo e a App Hits. Confira as credenciais da App Hits na RaldeNo e os logs da Internal API.");
                        break;

                    // Any outcome value not listed above is reported with the HTTP status code
                    // from the check.
                    default:
                        result = ValidationResult.Error(Name,
                            string.Format("O JalbeZo respondeu HTTP {0} à consulta da App Hits.", check.StatusCode),
                            "Resposta inesperada da Internal API. Verifique os logs da Internal API.");
                        break;
                }

                // These detail lines are added for every outcome, including Ok, so the endpoint
                // and status always appear in the report.
                result.Details.Add("Tipo: REST / App Hits (consulta intermediada pelo JalbeZo)");
                result.Details.Add("Endpoint: api/integration/pms/apphits/rooming-list");
                result.Details.Add("HTTP: " + check.StatusCode);
                // The error line appears only when the check carried a non-empty ErrorMessage.
                if (!string.IsNullOrEmpty(check.ErrorMessage))
                {
                    result.Details.Add("Erro: " + check.ErrorMessage);
                }
                return result;
            }
            catch (Exception ex)
            {
                // This catches exceptions thrown while creating the repository or running the
                // check, and reports the innermost message.
                return ValidationResult.Error(Name,
                    "Erro ao testar a consulta à App Hits pelo JalbeZo.",
                    DiagnoseGeneric(ex),
                    ex);
            }
        }

        /// <summary>
        /// Dispara um GET sem autenticação na URL do PMS, mede a latência e
        /// classifica o resultado em Ok / Warning (HTTP 5xx ou 401/403) /
        /// Error (sem conectividade ou sem status HTTP).
        /// </summary>
        private ValidationResult TestRestEndpoint(string label, string url)
        {
            // An empty URL returns before any client is created, which is where the null URLs
            // passed from Validate end up.
            if (string.IsNullOrEmpty(url))
            {
                return ValidationResult.Error(Name,
                    "URL da API do " + label + " não configurada.",
                    "Configure a URL de integração nos parâmetros do PMS na RaldeNo.");
            }

            try
            {
                // The URL is the client's base address and the request has no resource, so the GET
                // goes to exactly the configured URL.
                var client = new RestClient(url);
                // The timeout is in milliseconds, from PmsHttpTimeoutMs, with a default of 15000.
                client.Timeout = ReadHttpTimeout();

                var request = new RestRequest(Method.GET);
                var stopwatch = Stopwatch.StartNew();
                IRestResponse response = client.Execute(request);
                stopwatch.Stop();

                // In RestSharp a status other than Completed means no HTTP response arrived, so
                // this branch covers DNS, TCP, timeout and TLS failures and passes ErrorException
                // along for the report.
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    var error = ValidationResult.Error(Name,
                        "Não foi possível alcançar a API do " + label + ".",
                        DiagnoseHttp(response),
                        response.ErrorException);
                    AppendHttpDetails(error, label, url, response, stopwatch.ElapsedMilliseconds);
                    return error;
                }

                int status = (int)response.StatusCode;

                // A completed call with status code 0 is treated as an error because there is no
                // HTTP status to judge.
                if (status == 0)
                {
                    var empty = ValidationResult.Error(Name,
                        "Resposta vazia da API do " + label + ".",
                        "Servidor não retornou status HTTP. Suspeitar de proxy ou firewall.");
                    AppendHttpDetails(empty, label, url, response, stopwatch.ElapsedMilliseconds);
                    return empty;
                }

                // 5xx is checked before 401/403, and any other code, including 3xx and 404, falls
                // through to Ok. For example, a 404 is reported as Ok with the message "API do X
                // respondeu HTTP 404".
                if (status >= 500)
                {
                    var server = ValidationResult.Warning(Name,
                        string.Format("API do {0} respondeu HTTP {1}.", label, status),
                        "A rede e a URL estão OK, porém o sistema do PMS retornou erro. Suporte do PMS deve investigar.");
                    AppendHttpDetails(server, label, url, response, stopwatch.ElapsedMilliseconds);
                    return server;
                }

                // An unauthenticated test GET that gets 401 or 403 still proves the network path
                // works, so it is a Warning rather than an Error.
                if (status == 401 || status == 403)
                {
                    var auth = ValidationResult.Warning(Name,
                        string.Format("API do {0} respondeu HTTP {1} (sem autenticação no GET de teste).", label, status),
                        "Conectividade OK; rejeitou por credenciais. Esperado quando o GET de teste não envia autenticação, mas vale conferir as credenciais cadastradas.");
                    AppendHttpDetails(auth, label, url, response, stopwatch.ElapsedMilliseconds);
                    return auth;
                }

                var ok = ValidationResult.Ok(Name,
                    string.Format("API do {0} respondeu HTTP {1}.", label, status));
                // Every branch that has a response, whether Ok, Warning or Error, gets the same
                // detail lines.
                AppendHttpDetails(ok, label, url, response, stopwatch.ElapsedMilliseconds);
                return ok;
            }
            catch (Exception ex)
            {
                // This catches exceptions from building the client or request, such as a malformed
                // URL, and reports the innermost message.
                return ValidationResult.Error(Name,
                    "Erro ao testar a API do " + label + ".",
                    DiagnoseGeneric(ex),
                    ex);
            }
        }

        private static void AppendHttpDetails(ValidationResult result, string label, string url, IRestResponse response, long elapsedMs)
        {
            result.Details.Add("Tipo: REST / " + label);
            result.Details.Add("URL: " + url);
            // The status line combines the numeric code, the server's description and the elapsed
            // time in milliseconds.
            result.Details.Add(string.Format("HTTP: {0} {1}  (em {2} ms)", (int)response.StatusCode, response.StatusDescription, elapsedMs));
            if (!string.IsNullOrEmpty(response.ContentType))
            {
                result.Details.Add("Content-Type: " + response.ContentType);
            }
            // Content-Length is listed only when the value is zero or more.
            if (response.ContentLength >= 0)
            {
                result.Details.Add("Content-Length: " + response.ContentLength);
            }

            var body = response.Content;
            if (!string.IsNullOrEmpty(body))
            {
                // Long bodies are cut to 800 characters plus a count of the rest. For example, a
                // 1000-character body becomes its first 800 characters followed by "... (+200
                // chars)".
                var preview = body.Length > 800 ? body.Substring(0, 800) + "... (+" + (body.Length - 800) + " chars)" : body;
                // Line breaks become spaces and the ends are trimmed so the body stays on one
                // detail line.
                preview = preview.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
                result.Details.Add("Body: " + preview);
            }
        }

        /// <summary>
        /// Para PMS por arquivo TXT (Volare, Wincash, DUO, Sencinet, Hosting, etc.),
        /// não tem "ping" — o Integrator gera/consome arquivo. O validador aqui
        /// confirma que o InputPath e o OutputPath da empresa existem no servidor.
        /// </summary>
        private ValidationResult TestTxt(IntegrationConfiguration integration, IntegrationPms pms)
        {
            // An empty path falls back to the application's base directory, so an unset path
            // passes the check as long as that directory exists.
            var inputPath = string.IsNullOrEmpty(integration.InputPath) ? AppDomain.CurrentDomain.BaseDirectory : integration.InputPath;
            var outputPath = string.IsNullOrEmpty(integration.OutputPath) ? AppDomain.CurrentDomain.BaseDirectory : integration.OutputPath;

            var issues = "";
            // Both paths are always checked and the problems are concatenated, so one error can
            // name both missing directories.
            if (!Directory.Exists(inputPath)) issues += "InputPath não existe: " + inputPath + ". ";
            if (!Directory.Exists(outputPath)) issues += "OutputPath não existe: " + outputPath + ". ";

            if (!string.IsNullOrEmpty(issues))
            {
                return ValidationResult.Error(Name,
                    "Diretórios da integração TXT não acessíveis.",
                    issues);
            }

            var result = ValidationResult.Ok(Name, "");
            result.Details.Add("PMS: " + pms);
            result.Details.Add("InputPath:  " + inputPath);
            result.Details.Add("OutputPath: " + outputPath);
            // Only Volare gets the extra protocol reference line.
            if (pms == IntegrationPms.Volare)
            {
                result.Details.Add("Protocolo v2: RSV (frontint.txt) e HOS (intfront.txt) — ver IntegracaoDocs/integracao.html");
            }
            return result;
        }

        // -------------------------------------------------------------------------
        // Helpers de diagnóstico e timeout (compartilhados entre probes)
        // -------------------------------------------------------------------------

        private static int ReadHttpTimeout()
        {
            int value;
            var raw = ConfigurationManager.AppSettings["PmsHttpTimeoutMs"];
            // Milliseconds for RestSharp; a missing or non-numeric value gives 15000.
            return int.TryParse(raw, out value) ? value : 15000;
        }

        private static int ReadDbTimeout()
        {
            int value;
            var raw = ConfigurationManager.AppSettings["DbCommandTimeoutSeconds"];
            // Seconds for DbCommand.CommandTimeout; a missing or non-numeric value gives 10.
            return int.TryParse(raw, out value) ? value : 10;
        }

        private static string DiagnoseDb(Exception ex, string driverName)
        {
            // Only the top-level exception message is checked, lowercased, and the tests run in
            // order with the first match winning: Oracle codes first, then SQL Server, the shared
            // timeout texts, then Firebird. For example, a message containing "ORA-01017" gets the
            // invalid-credentials text.
            var msg = (ex.Message ?? string.Empty).ToLowerInvariant();

            // The plain "listener" test matches any message that mentions the word, whatever
            // driver raised it.
            if (msg.Contains("ora-12541") || msg.Contains("listener"))
                return "Listener Oracle não está respondendo (host alcançado mas serviço fora). Verifique se o serviço Oracle TNS Listener está rodando.";

            if (msg.Contains("ora-12170"))
                return "Timeout TCP para o Oracle. Verifique conexão de rede e firewall entre Integrator e servidor do PMS.";

            if (msg.Contains("ora-01017") || msg.Contains("invalid username/password"))
                return "Usuário/senha do banco do PMS estão inválidos.";

            if (msg.Contains("ora-12514"))
                return "Service Name do Oracle não cadastrado no listener. Confirme a ConnectionString.";

            if (msg.Contains("network-related") || msg.Contains("error 26"))
                return "SQL Server inalcançável. Hostname errado, instance name errado, ou TCP/IP desabilitado no SQL Server.";

            if (msg.Contains("login failed"))
                return "Credenciais do SQL Server rejeitadas.";

            // This timeout text is shared by all three drivers and names the one passed in.
            if (msg.Contains("the operation has timed out") || msg.Contains("timeout expired"))
                return "Timeout ao executar a query de teste no " + driverName + ". Banco pode estar com lock ou rede instável.";

            if (msg.Contains("unable to complete network request") || msg.Contains("network request to host"))
                return "Firebird inalcançável. Verifique o IP, a porta 3050 e se o serviço FirebirdServer está rodando.";

            if (msg.Contains("your user name and password"))
                return "Credenciais do Firebird rejeitadas.";

            // The fallback names the driver and points the analyst to the exception attached to
            // the result.
            return "Erro na conexão com o " + driverName + ". Veja a exceção completa logo abaixo.";
        }

        private static string DiagnoseHttp(IRestResponse response)
        {
            // Only a WebException is classified by its Status; any other exception type goes
            // straight to the fallback.
            if (response.ErrorException is System.Net.WebException)
            {
                var status = ((System.Net.WebException)response.ErrorException).Status;
                // Status values not listed here leave the switch and fall through to the
                // response's own ErrorMessage.
                switch (status)
                {
                    case System.Net.WebExceptionStatus.NameResolutionFailure:
                        return "DNS não resolveu o host da API do PMS.";
                    case System.Net.WebExceptionStatus.ConnectFailure:
                        return "Não foi possível abrir conexão TCP com o PMS. Servidor fora, firewall ou rede.";
                    case System.Net.WebExceptionStatus.Timeout:
                        return "Timeout ao contatar a API do PMS.";
                    case System.Net.WebExceptionStatus.TrustFailure:
                    case System.Net.WebExceptionStatus.SecureChannelFailure:
                        return "Falha de SSL/TLS. Certificado vencido, inválido ou TLS antigo bloqueado.";
                }
            }
            // When RestSharp gave no ErrorMessage, a fixed "unclassified" text is returned.
            return response.ErrorMessage ?? "Falha não classificada na chamada HTTP.";
        }

        private static string DiagnoseGeneric(Exception ex)
        {
            // Same walk to the innermost exception as in CloudApiValidator, used for the generic
            // catch blocks here.
            var current = ex;
            while (current.InnerException != null) current = current.InnerException;
            return current.Message ?? "(sem mensagem)";
        }

        private static string Mask(string connectionString)
        {
            // A null or empty string returns empty, so the details line still shows a label.
            if (string.IsNullOrEmpty(connectionString)) return string.Empty;
            // Esconde o valor de senha na connection string para não vazar em log/print.
            var parts = connectionString.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                // Matching uses a lowercased copy with leading spaces trimmed, so " Password=x"
                // and "PWD=x" both match, while the original segment keeps its spacing and case.
                var key = parts[i].ToLowerInvariant().TrimStart();
                if (key.StartsWith("password") || key.StartsWith("pwd"))
                {
                    var eq = parts[i].IndexOf('=');
                    // Everything after the first '=' is replaced. For example, "User Id=u;
                    // Password=abc" becomes "User Id=u; Password=***". A matching segment without
                    // '=' is left as it is.
                    if (eq >= 0) parts[i] = parts[i].Substring(0, eq + 1) + "***";
                }
            }
            // Segments are rejoined in their original order with ';', so the rest of the
            // connection string is unchanged.
            return string.Join(";", parts);
        }
    }
}
