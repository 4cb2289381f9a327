/*
 * A queued integration message: the company it is for, the action, and its payload as a string.
 */
namespace RaldeNo.Services.Core.Entities
{
    public class IntegrationSqsEntity
    {
        public int CompanyId { get; set; }
        public IntegrationSqsAction Action { get; set; }
        public string Data { get; set; }
    }
}
