/*
 * Open or closed state, with Open as the zero default.
 */
namespace RaldeNo.Services.Core.Entities
{
    public enum Status
    {
        Open,
        Closed
    }
}
