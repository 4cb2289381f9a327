/*
 * Base for the integration repositories: holds the credential and a RestClient that the credential
 * creates for its BaseUrl plus a trailing slash. The parameterless constructor takes the
 * credential from the bootstrapper.
 */
using System;
using Newtonsoft.Json.Converters;
using RestSharp;

namespace RaldeNo.Services.Core.Repositories
{
    public class Repository
    {
        public Repository()
            : this(InternalApiCredential.FromBootstrapper())
        { }

        protected RestClient Client;

        /// <summary>
        /// Dates are read as day/month/year with a 24-hour time.
        /// </summary>
        protected IsoDateTimeConverter DateTimeConverter = new IsoDateTimeConverter { DateTimeFormat = "dd/MM/yyyy HH:mm:ss" };

        public InternalApiCredential Credential { get; private set; }

        public Repository(InternalApiCredential credential)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");

            Credential = credential;
            Client = credential.CreateClient(credential.BaseUrl + "/");
        }
    }
}
