/*
 * Kinds of integration message, carried in IntegrationSqsEntity.Action.
 */
namespace RaldeNo.Services.Core.Entities
{
    public enum IntegrationSqsAction
    {
        CreateAccess,
        UpdateAccess,
        CloseAccess,
        IntegrationServiceStatus,
        LogsServiceStatus,
        AccountStatements
    }
}
