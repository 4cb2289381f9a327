/*
 * Runs the TotvsCmOracleDiagnostic for the loaded company and converts its outcome into a
 * ValidationResult. Validate reads a sample size from configuration, builds the diagnostic with
 * it, runs it with the company and the cloud-reachability flag, and passes the outcome to Map.
 */
using System.Configuration;
using RaldeNo.Services.Integrator.Integration.Diagnostics;
using RaldeNo.Services.IntegratorValidator.Models;
using RaldeNo.Services.IntegratorValidator.Runner;

namespace RaldeNo.Services.IntegratorValidator.Validators
{
    public class PreCheckinReservationValidator : IIntegrationValidator
    {
        public const string ValidatorName = "Pré-check-in / Reservas CM";

        public string Name
        {
            get { return ValidatorName; }
        }

        public ValidationResult Validate(ValidationContext context)
        {
            int sample = ReadSampleSize();
            var diag = new TotvsCmOracleDiagnostic((IOracleDiagnosticQueries)null, sample);
            var outcome = diag.Run(context.Company, context.CloudReachable);
            return Map(outcome);
        }

        /// <summary>
        /// A null outcome becomes Error, and Skipped takes precedence over Verdict. Passed maps to
        /// Ok and drops Diagnosis, ReadyWithWarnings maps to Warning, and every other verdict maps
        /// to Error.
        /// </summary>
        internal static ValidationResult Map(TotvsCmOracleDiagnosticOutcome outcome)
        {
            if (outcome == null)
            {
                return ValidationResult.Error(ValidatorName, "Diagnóstico não retornou resultado.");
            }

            if (outcome.Skipped)
            {
                // Uses Summary when the outcome gives no SkipReason.
                return ValidationResult.Skipped(ValidatorName, outcome.SkipReason ?? outcome.Summary);
            }

            ValidationResult r;
            switch (outcome.Verdict)
            {
                case ReleaseVerdict.Passed:
                    r = ValidationResult.Ok(ValidatorName, outcome.Summary);
                    break;
                case ReleaseVerdict.ReadyWithWarnings:
                    r = ValidationResult.Warning(ValidatorName, outcome.Summary, outcome.Diagnosis);
                    break;
                default:
                    r = ValidationResult.Error(ValidatorName, outcome.Summary, outcome.Diagnosis);
                    break;
            }

            // The outcome's Details may be null, so they are copied only when present.
            if (outcome.Details != null)
            {
                r.Details.AddRange(outcome.Details);
            }

            return r;
        }

        /// <summary>
        /// Returns DiagnosticSampleSize from appSettings when it parses as a positive int. A
        /// missing, non-numeric, zero or negative value gives 100; for example "0" gives 100 and
        /// "250" gives 250.
        /// </summary>
        private static int ReadSampleSize()
        {
            int value;
            if (int.TryParse(ConfigurationManager.AppSettings["DiagnosticSampleSize"], out value) && value > 0)
            {
                return value;
            }
            return 100;
        }
    }
}
