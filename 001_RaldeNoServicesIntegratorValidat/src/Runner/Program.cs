using System;
using System.Diagnostics;
using System.IO;
using RaldeNo.Services.IntegratorValidator.Models;
using RaldeNo.Services.IntegratorValidator.Validators;

namespace RaldeNo.Services.IntegratorValidator.Runner
{
    /// <summary>
    /// Roda os validadores em ordem e imprime cada resultado; sai com 1 quando algum deu Error.
    /// </summary>
    internal static class Program
    {
        internal static int Main()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // ConfigLoaded only checks that both files exist. Their contents are not read here.
            var context = new ValidationContext
            {
                ConfigLoaded = File.Exists(Path.Combine(baseDirectory, "config-internal.ini"))
                               && File.Exists(Path.Combine(baseDirectory, "config.ini"))
            };

            // Order matters: CloudApiValidator fills context.Company, which the validators after
            // it read.
            var validators = new IIntegrationValidator[]
            {
                new CloudApiValidator(),
                new PmsValidator(),
                new MikrotikValidator(),
                new PreCheckinReservationValidator()
            };

            var exitCode = 0;
            // Every validator runs even after an Error. Only Error sets the exit code to 1.
            foreach (var validator in validators)
            {
                var stopwatch = Stopwatch.StartNew();
                var result = validator.Validate(context);
                // Elapsed covers Validate alone, not the printing.
                result.Elapsed = stopwatch.Elapsed;

                Print(result);
                if (result.Status == ValidationStatus.Error)
                {
                    exitCode = 1;
                }
            }

            return exitCode;
        }

        private static void Print(ValidationResult result)
        {
            // Milliseconds are truncated, so 12.9 ms prints as 12.
            Console.WriteLine("[{0}] {1} ({2} ms)", result.Status, result.Title, (long)result.Elapsed.TotalMilliseconds);
            if (!string.IsNullOrEmpty(result.Summary)) Console.WriteLine("  Resumo:      " + result.Summary);
            if (!string.IsNullOrEmpty(result.Diagnosis)) Console.WriteLine("  Diagnóstico: " + result.Diagnosis);
            foreach (var detail in result.Details)
            {
                Console.WriteLine("  - " + detail);
            }

            if (result.Exception != null) Console.WriteLine("  Exceção:     " + result.Exception.Message);
            Console.WriteLine();
        }
    }
}
