/*
 * Origin of a request: WebApp, Service or ServiceEverySecond.
 */
namespace RaldeNo.Services.Core.Resource
{
    public enum SourceType
    {
        WebApp,
        Service,
        ServiceEverySecond
    }
}
