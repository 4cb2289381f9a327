/*
 * URL plus client id and secret for the IntegrationPms.Silbeck integration.
 */
namespace RaldeNo.Services.Core.Entities
{
    public class IntegrationSilbeckSettings
    {
        public string IntegrationUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
