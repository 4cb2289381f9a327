namespace RaldeNo.Services.Core.Entities
{
    /// <summary>
    /// Each value below is sent as the HTTP header named beside it.
    /// </summary>
    public class IntegrationDesbravadorLightWebSettings
    {
        public string IntegrationUrl { get; set; }       // URL base, incluindo /api
        public string ApiUser { get; set; }              // Token gerado no admin (X-API-USER)
        public string ApiPassword { get; set; }          // Token gerado no admin (X-API-PASSWORD)
        public string HotelId { get; set; }              // ID do hotel (X-HOTEL-ID)
        public string HotelPassword { get; set; }       // Senha do hotel (X-HOTEL-PASSWORD)
    }
}
