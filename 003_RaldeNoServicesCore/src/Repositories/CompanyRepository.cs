/*
 * Reads a company and publishes status values to the integration API: link state, integration
 * service version, PMS communication state and logs service version. GetById and
 * UpdatePmsCommunicationStatus time their call and log the exchange under an ErrorsLogger scope.
 * GetById throws when no content arrives, and UpdatePmsCommunicationStatus throws on any status
 * outside 2xx. The other updates send the request without checking the response.
 */
using System.Diagnostics;
using RaldeNo.Services.Core.Entities;
using Newtonsoft.Json;
using RestSharp;

namespace RaldeNo.Services.Core.Repositories
{
    public class CompanyRepository : Repository, ICompanyRepository
    {
        public CompanyRepository() : base()
        { }

        public CompanyRepository(InternalApiCredential credential) : base(credential)
        { }

        public Company GetById(int id)
        {
            // No method is given, so RestSharp sends a GET.
            var request = new RestRequest(string.Format("api/integration/companies/{0}", id));
            var stopwatch = Stopwatch.StartNew();
            var response = Client.Execute(request);
            stopwatch.Stop();

            // Keeps an existing logging scope; otherwise it opens one named after the company,
            // e.g. "Empresa 12" for id 12.
            using (ErrorsLogger.BeginScope(string.IsNullOrEmpty(ErrorsLogger.CurrentScope) ? "Empresa " + id : ErrorsLogger.CurrentScope))
            {
                IntegrationHttpDebugLogger.LogExchange("CompanyRepository.GetById", Client, request, response, stopwatch.ElapsedMilliseconds);
            }

            // Falha de rede/THTTP do RestSharp vira exceção limpa em vez de JSON vazio
            // (evita o opaco "Path '', line 0, position 0" na desserialização); a falha de rede
            // segue como InnerException, para quem classifica a causa.
            if (string.IsNullOrEmpty(response.Content))
            {
                throw new System.Exception(string.Format("Sem resposta do web server (HTTP {0} {1}, ResponseStatus={2})",
                    (int)response.StatusCode, response.StatusCode, response.ResponseStatus), response.ErrorException);
            }

            // Non-empty content is deserialized whatever the HTTP status was.
            return JsonConvert.DeserializeObject<Company>(response.Content);
        }
        public void UpdateLinkStatus(bool active)
        {
            var request = new RestRequest("api/integration/linkstatus", Method.PUT)
            {
                RequestFormat = DataFormat.Json
            };
            // The body is a bare JSON boolean.
            request.AddBody(active);

            this.Client.Execute(request);
        }

        public void UpdateIntegrationServiceStatus(string version)
        {
            var request = new RestRequest("api/integration/integrationservicestatus", Method.PUT);
            // The version travels as a query parameter, with no body.
            request.AddQueryParameter("version", version);

            this.Client.Execute(request);
        }

        public void UpdatePmsCommunicationStatus(Entities.PmsCommunicationStatus status, PmsCommunicationMessageCode messageCode)
        {
            var request = new RestRequest("api/integration/pmscommunicationstatus", Method.PUT)
            {
                RequestFormat = DataFormat.Json
            };
            request.AddJsonBody(new PmsCommunicationStatusUpdate { Status = status, MessageCode = messageCode });

            var stopwatch = Stopwatch.StartNew();
            var response = this.Client.Execute(request);
            stopwatch.Stop();

            // There is no id parameter here, so the scope name falls back to the credential's
            // CompanyId.
            using (ErrorsLogger.BeginScope(string.IsNullOrEmpty(ErrorsLogger.CurrentScope) ? "Empresa " + Credential.CompanyId : ErrorsLogger.CurrentScope))
            {
                IntegrationHttpDebugLogger.LogExchange("CompanyRepository.UpdatePmsCommunicationStatus", Client, request, response, stopwatch.ElapsedMilliseconds);
            }

            // Only 200–299 counts as success: 204 passes, while 0 (no response) and 500 throw.
            if (response == null || (int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
            {
                throw new System.InvalidOperationException("Não foi possível publicar o status de comunicação com o PMS.");
            }
        }

        public void UpdateLogsServiceStatus(string version)
        {
            var request = new RestRequest("api/integration/logsservicestatus", Method.PUT);
            // Same shape as UpdateIntegrationServiceStatus, with the response ignored.
            request.AddQueryParameter("version", version);

            this.Client.Execute(request);
        }
    }
}
