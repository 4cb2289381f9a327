/*
 * Picks whether the integrator runs in full, or only its PMS or only its Mikrotik side.
 */
namespace RaldeNo.Services.Core.Entities
{
    public enum IntegratorMode
    {
        Full,
        PmsOnly,
        MikrotikOnly
    }
}
