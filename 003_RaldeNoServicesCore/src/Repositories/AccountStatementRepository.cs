/*
 * Sends a list of account statements to the integration API as one JSON PUT body. The response is
 * not checked, so failures are not reported to the caller.
 */
using System.Collections.Generic;
using RaldeNo.Services.Core.Entities;
using Newtonsoft.Json;
using RestSharp;

namespace RaldeNo.Services.Core.Repositories
{
    public class AccountStatementRepository : Repository, IAccountStatementRepository
    {
        /// <summary>
        /// Takes the credential from the bootstrapper through Repository; the other constructor
        /// uses the given credential.
        /// </summary>
        public AccountStatementRepository() : base()
        { }

        public AccountStatementRepository(InternalApiCredential credential) : base(credential)
        { }

        public void Update(List<AccountStatement> accountStatements)
        {
            var request = new RestRequest("api/integration/accountStatements", Method.PUT)
            {
                RequestFormat = DataFormat.Json
            };
            request.AddParameter("application/json", JsonConvert.SerializeObject(accountStatements), ParameterType.RequestBody);

            this.Client.Execute(request);
        }
    }
}
