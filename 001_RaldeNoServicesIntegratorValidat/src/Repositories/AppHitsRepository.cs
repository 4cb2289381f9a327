using RaldeNo.Services.Core.Repositories;
using RestSharp;

namespace RaldeNo.Services.Integrator.Integration.Repositories
{
    public enum AppHitsRoomingListOutcome
    {
        Ok,
        Unreachable,
        Unauthorized,
        PmsMismatch,
        UpstreamError,
        UnexpectedStatus
    }

    /// <summary>Resultado da consulta da rooming list da App Hits pela Internal API.</summary>
    public class AppHitsRoomingListCheck
    {
        public AppHitsRoomingListOutcome Outcome { get; set; }

        public int StatusCode { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Consulta intermediada da App Hits: GET api/integration/pms/apphits/rooming-list na
    /// Internal API, com a credencial do bootstrapper. 2xx dá Ok; sem resposta HTTP, Unreachable;
    /// 401/403, Unauthorized; 409 (o PMS da empresa não é App Hits), PmsMismatch; 502 (a Internal
    /// API não conseguiu consultar a App Hits), UpstreamError; qualquer outro status,
    /// UnexpectedStatus.
    /// </summary>
    public class AppHitsRepository : Repository
    {
        public AppHitsRoomingListCheck CheckRoomingList()
        {
            var request = new RestRequest("api/integration/pms/apphits/rooming-list", Method.GET);
            var response = Client.Execute(request);
            var status = (int)response.StatusCode;

            AppHitsRoomingListOutcome outcome;
            if (response.ResponseStatus != ResponseStatus.Completed || status == 0)
                outcome = AppHitsRoomingListOutcome.Unreachable;
            else if (status >= 200 && status < 300)
                outcome = AppHitsRoomingListOutcome.Ok;
            else if (status == 401 || status == 403)
                outcome = AppHitsRoomingListOutcome.Unauthorized;
            else if (status == 409)
                outcome = AppHitsRoomingListOutcome.PmsMismatch;
            else if (status == 502)
                outcome = AppHitsRoomingListOutcome.UpstreamError;
            else
                outcome = AppHitsRoomingListOutcome.UnexpectedStatus;

            return new AppHitsRoomingListCheck { Outcome = outcome, StatusCode = status, ErrorMessage = response.ErrorMessage };
        }
    }
}
