/*
 * Filter on Status that adds All first, so Open here is 1 but 0 in Status; convert between them by
 * name, not number.
 */
namespace RaldeNo.Services.Core.Entities
{
    public enum StatusFilter
    {
        All,
        Open,
        Closed
    }
}
