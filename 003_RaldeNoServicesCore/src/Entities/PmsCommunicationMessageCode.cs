/*
 * Reason attached to a PMS communication status; None, value zero, is the default.
 */
namespace RaldeNo.Services.Core.Entities
{
    public enum PmsCommunicationMessageCode
    {
        None,
        ConfigurationIncomplete,
        DatabaseConnectionFailed,
        CommunicationValidationFailed,
        IntegrationFolderUnavailable,
        MonitoringUnavailable
    }
}
