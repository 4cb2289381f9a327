/*
 * Pairs a PMS communication status with its reason code, the same two values
 * ICompanyRepository.UpdatePmsCommunicationStatus takes.
 */
namespace RaldeNo.Services.Core.Entities
{
    public class PmsCommunicationStatusUpdate
    {
        public PmsCommunicationStatus Status { get; set; }
        public PmsCommunicationMessageCode MessageCode { get; set; }
    }
}
