/*
 * Loads a company by id and records its link state, service versions and PMS communication status.
 */
using RaldeNo.Services.Core.Entities;

namespace RaldeNo.Services.Core.Repositories
{
    public interface ICompanyRepository
    {
        Company GetById(int id);
        /// <summary>
        /// Takes no company id, so the implementation decides which company it updates.
        /// </summary>
        void UpdateLinkStatus(bool active);
        void UpdateIntegrationServiceStatus(string version);
        void UpdatePmsCommunicationStatus(PmsCommunicationStatus status, PmsCommunicationMessageCode messageCode);
        void UpdateLogsServiceStatus(string version);
    }
}
