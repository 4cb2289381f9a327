/*
 * Command kinds: ping, user lookup and removal, file download, access changes and hotspot control.
 */
namespace RaldeNo.Services.Core.Resource
{
    public enum CommandType
    {
        Ping,
        GetUser,
        RemoveUser,
        DownloadFile,
        AddAccess,
        UpdateAccess,
        CloseAccess,
        GetHotspotData,
        EnableOrDisableHotspot
    }
}
