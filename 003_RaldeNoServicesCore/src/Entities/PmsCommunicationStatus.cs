/*
 * State of the PMS link; NotVerified is the zero default.
 */
namespace RaldeNo.Services.Core.Entities
{
    public enum PmsCommunicationStatus
    {
        NotVerified,
        Working,
        Error,
        NotMonitored
    }
}
