/*
 * Login, password, URL and hotel id for the IntegrationPms.Erbon integration.
 */
namespace RaldeNo.Services.Core.Entities
{
    public class IntegrationErbonSettings
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string Url { get; set; }
        public string HotelId { get; set; }
    }
}
