/*
 * Pairs a reservation id with a guest id.
 */
namespace RaldeNo.Services.Core.Entities
{
    public class AdditionalInformation
    {
        public int IdReservation { get; set; }
        public int IdGuest { get; set; }
    }
}
