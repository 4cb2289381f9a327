/*
 * Holds the outcome of one check: a title, a status, a pt-BR summary and diagnosis, an optional
 * exception, the elapsed time and free-form detail lines. The static factories set Title, Status
 * and the text fields, and leave Details as an empty list that callers add to.
 */
using System;
using System.Collections.Generic;

namespace RaldeNo.Services.IntegratorValidator.Models
{
    /// <summary>
    /// Skipped is returned when a prerequisite such as loaded company data is missing. Error means
    /// the check itself failed.
    /// </summary>
    public enum ValidationStatus
    {
        Ok,
        Warning,
        Error,
        Skipped
    }

    public class ValidationResult
    {
        public string Title { get; set; }

        public ValidationStatus Status { get; set; }

        /// <summary>Resumo de uma linha em pt-BR para mostrar na tela ao suporte.</summary>
        public string Summary { get; set; }

        /// <summary>Se houver um erro conhecido, explica o porquê e o que corrigir.</summary>
        public string Diagnosis { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// None of the factories set this, so it stays TimeSpan.Zero unless a caller assigns it.
        /// </summary>
        public TimeSpan Elapsed { get; set; }

        public List<string> Details { get; set; }

        /// <summary>
        /// Details is created here so that results built by the factories' object initializers can
        /// be added to at once, as MikrotikValidator and Map do.
        /// </summary>
        public ValidationResult()
        {
            this.Details = new List<string>();
        }

        public static ValidationResult Ok(string title, string summary)
        {
            return new ValidationResult { Title = title, Status = ValidationStatus.Ok, Summary = summary };
        }

        public static ValidationResult Warning(string title, string summary, string diagnosis = null)
        {
            return new ValidationResult
            {
                Title = title,
                Status = ValidationStatus.Warning,
                Summary = summary,
                Diagnosis = diagnosis
            };
        }

        /// <summary>
        /// This is the only factory that takes an exception. Warning leaves Exception null.
        /// </summary>
        public static ValidationResult Error(string title, string summary, string diagnosis = null, Exception exception = null)
        {
            return new ValidationResult
            {
                Title = title,
                Status = ValidationStatus.Error,
                Summary = summary,
                Diagnosis = diagnosis,
                Exception = exception
            };
        }

        public static ValidationResult Skipped(string title, string summary)
        {
            return new ValidationResult { Title = title, Status = ValidationStatus.Skipped, Summary = summary };
        }
    }
}
