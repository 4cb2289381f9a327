/*
 * Contract for each check: a display name and a Validate call that reads the shared context and
 * returns one result.
 */
using RaldeNo.Services.IntegratorValidator.Models;
using RaldeNo.Services.IntegratorValidator.Runner;

namespace RaldeNo.Services.IntegratorValidator.Validators
{
    public interface IIntegrationValidator
    {
        string Name { get; }

        ValidationResult Validate(ValidationContext context);
    }
}
