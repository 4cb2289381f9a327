/*
 * Posts a command response resource as JSON to the integration API's commands endpoint through the
 * shared client, without checking the response.
 */
using RaldeNo.Services.Core.Resource;
using RestSharp;

namespace RaldeNo.Services.Core.Repositories
{
    public class CommandRepository : Repository, ICommandRepository
    {
        public CommandRepository() : base()
        { }

        public CommandRepository(InternalApiCredential credential) : base(credential)
        { }

        public void AnswerNotification(CommandResponseResource resource)
        {
            var request = new RestRequest("api/integration/commands", Method.POST)
            {
                RequestFormat = DataFormat.Json
            };
            // AddBody serializes the resource using the JSON format set just above.
            request.AddBody(resource);
            
            this.Client.Execute(request);
        }
    }
}
