using System.Collections.Generic;
using System.Collections.ObjectModel;
using RaldeNo.Services.Core.Entities;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System;

namespace RaldeNo.Services.Core.Repositories
{
    /// <summary>
    /// Wraps the api/integration/accesses endpoints. Reads use a 10 s timeout and writes use 5 s.
    /// </summary>
    public class AccessRepository : Repository, IAccessRepository
    {
        private readonly int _requestTimeout = 10000;

        /// <summary>
        /// Construtor padrão: utiliza o companyId da configuração do serviço Windows.
        /// </summary>
        public AccessRepository() : base()
        { }

        /// <summary>
        /// Construtor para execução em background: utiliza a credencial informada,
        /// permitindo selecionar o CompanyId correto sem depender do App.config.
        /// </summary>
        public AccessRepository(InternalApiCredential credential) : base(credential)
        { }

        /// <summary>
        /// Obtém a lista de Acessos ativos por apartamento
        /// </summary>
        public ICollection<Access> GetActiveByApartment(int apartment)
        {
            var request = new RestRequest("api/integration/accesses", Method.GET);

            request.AddQueryParameter("apartment", apartment.ToString());
            request.AddQueryParameter("status", StatusFilter.Open.ToString());
            request.Timeout = _requestTimeout;

            // Errors are not caught here. A failed call gives empty Content, so the result may be
            // null.
            var response = Client.Execute(request);

            // Dates are parsed in the dd/MM/yyyy HH:mm:ss format.
            return JsonConvert.DeserializeObject<ICollection<Access>>(response.Content, DateTimeConverter);
        }

        /// <summary>
        /// Obtém os acessos atuais
        /// </summary>
        /// <returns>Lista de acessos</returns>
		public ICollection<Access> GetCurrentAccesses()
        {
            var request = new RestRequest("api/integration/accesses", Method.GET);

            request.AddQueryParameter("status", StatusFilter.Open.ToString());
            request.Timeout = _requestTimeout;

            var response = Client.Execute(request);

            return JsonConvert.DeserializeObject<ICollection<Access>>(response.Content, DateTimeConverter);
        }

        /// <summary>
        /// Obtém os acessos atuais filtrados por login, quando necessário buscar apenas por acesso em específico
        /// </summary>
        /// <returns>Lista de acessos</returns>
        public ICollection<Access> GetCurrentAccessesForLogin(string login)
        {
            // Declared outside the try so the catch can log the status code. Any failure returns
            // an empty collection, never null.
            IRestResponse response = null;

            try
            {
                var request = new RestRequest("api/integration/accesses", Method.GET);

                request.AddQueryParameter("status", StatusFilter.Open.ToString());
                request.AddQueryParameter("login", login);
                request.Timeout = _requestTimeout;

                response = Client.Execute(request);

                return JsonConvert.DeserializeObject<ICollection<Access>>(response.Content, DateTimeConverter);
            }
            catch (Exception exception)
            {
                ErrorsLogger.LogError("AccessRepository - GetCurrentAccessesForLogin", "Login: " + login + " - Response: " + (response != null ? response.StatusCode.ToString() : "(null)"), exception);
                return new Collection<Access>();
            }
        }

        /// <summary>
        /// Adiciona um acesso
        /// </summary>
		public void Add(Access access)
        {
            var request = new RestRequest("api/integration/accesses", Method.POST)
            {
                RequestFormat = DataFormat.Json,
                Timeout = 5000
            };
            request.AddParameter("application/json", JsonConvert.SerializeObject(access), ParameterType.RequestBody);

            // Repete a execução por algumas vezes até sucesso
            for (int tries = 0; tries <= 2; tries++)
            {
                if (this.Client.Execute(request).StatusCode == HttpStatusCode.OK)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Same three-attempt rule; returns false when no attempt got 200.
        /// </summary>
        public bool Update(Access access)
        {
            var request = new RestRequest(string.Format("api/integration/accesses/{0}", access.Id), Method.PUT)
            {
                RequestFormat = DataFormat.Json,
                Timeout = 5000
            };
            request.AddParameter("application/json", JsonConvert.SerializeObject(access), ParameterType.RequestBody);

            // Repete a execução por algumas vezes até sucesso
            for (int tries = 0; tries <= 2; tries++)
            {
                if (this.Client.Execute(request).StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }

            return false;
        }

        public bool Close(int accessId)
        {
            // Has no body; the path alone identifies the access. Uses the same three-attempt rule.
            var request = new RestRequest(string.Format("api/integration/accesses/close/{0}", accessId), Method.PUT)
            {
                RequestFormat = DataFormat.Json,
                Timeout = 5000
            };

            // Repete a execução por algumas vezes até sucesso
            for (int tries = 0; tries <= 2; tries++)
            {
                if (this.Client.Execute(request).StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
