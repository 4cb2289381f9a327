using System;
using System.Collections.Generic;
using System.Linq;
using RaldeNo.Services.Core;
using RaldeNo.Services.Core.Entities;

namespace RaldeNo.Services.Integrator.Integration.Diagnostics
{
    public enum ReleaseVerdict
    {
        Passed,
        ReadyWithWarnings,
        Blocked
    }

    /// <summary>
    /// Skip sets no Verdict, so a skipped outcome keeps the default, Passed. Check Skipped before
    /// reading Verdict.
    /// </summary>
    public class TotvsCmOracleDiagnosticOutcome
    {
        public bool Skipped { get; set; }

        public string SkipReason { get; set; }

        public ReleaseVerdict Verdict { get; set; }

        public string Summary { get; set; }

        public string Diagnosis { get; set; }

        public List<string> Details { get; set; } = new List<string>();
    }

    /// <summary>
    /// Diagnóstico do pré-check-in de hotéis CM (Oracle): lê uma amostra das reservas com
    /// chegada a partir de hoje e confere se cada hóspede tem e-mail ou telefone para o convite.
    /// </summary>
    public class TotvsCmOracleDiagnostic
    {
        private readonly IOracleDiagnosticQueries _queries;
        private readonly int _sample;

        /// <param name="queries">Leituras no banco; null usa o Oracle da ConnectionString da empresa.</param>
        public TotvsCmOracleDiagnostic(IOracleDiagnosticQueries queries, int sample)
        {
            _queries = queries;
            _sample = sample;
        }

        /// <summary>
        /// The first failed precondition decides the skip. The Oracle read only happens when the
        /// cloud was reached, the module is on and the PMS is CM.
        /// </summary>
        public TotvsCmOracleDiagnosticOutcome Run(Company company, bool cloudReachable)
        {
            if (!cloudReachable || company == null)
                return Skip("Pulado: dados da empresa não foram carregados.");

            if (!company.PreCheckinModuleEnabled)
                return Skip("Pulado: o módulo de pré-check-in está desligado para a empresa.");

            var integration = company.IntegrationConfiguration;
            if (integration == null || integration.Pms != IntegrationPms.Cm)
                return Skip("Pulado: o PMS da empresa não é o CM.");

            var outcome = new TotvsCmOracleDiagnosticOutcome();
            // The sample size goes into Details even when the run ends Blocked.
            outcome.Details.Add("Amostra: " + _sample);

            if (string.IsNullOrEmpty(integration.ConnectionString))
            {
                outcome.Verdict = ReleaseVerdict.Blocked;
                outcome.Summary = "ConnectionString do CM (Oracle) não configurada.";
                outcome.Diagnosis = "Configure a ConnectionString nos parâmetros de integração da empresa na RaldeNo.";
                return outcome;
            }

            IList<Tuple<string, string>> contacts;
            try
            {
                // With no injected reader, a new Oracle reader is built for each run from the
                // company's ConnectionString. An injected reader ignores the ConnectionString,
                // which still has to be non-empty.
                var queries = _queries ?? new OracleDiagnosticQueries(integration.ConnectionString);
                // DateTime.Today is local midnight, so arrivals earlier today are included.
                contacts = queries.ReadReservationContacts(_sample, DateTime.Today);
            }
            catch (Exception exception)
            {
                outcome.Verdict = ReleaseVerdict.Blocked;
                outcome.Summary = "Não foi possível ler as reservas no Oracle do CM.";
                outcome.Diagnosis = "Leitura das reservas com chegada a partir de " + DateTime.Today.ToString("dd/MM/yyyy")
                                    + " falhou: " + exception.Message;
                // The diagnosis, with its date, goes on the exception so the logged error carries
                // it.
                exception.Data["CmOracleDiagnostic"] = outcome.Diagnosis;
                ErrorsLogger.LogError(exception);
                return outcome;
            }

            // A reservation counts as unreachable only when both e-mail and phone are null, empty
            // or whitespace.
            var withoutContact = contacts.Count(c => string.IsNullOrWhiteSpace(c.Item1) && string.IsNullOrWhiteSpace(c.Item2));
            outcome.Details.Add("Reservas lidas: " + contacts.Count);
            outcome.Details.Add("Sem e-mail e sem telefone: " + withoutContact);

            var warnings = new List<string>();
            // Warnings are independent. An empty sample with invites turned off yields two
            // warnings, joined with spaces into Diagnosis.
            if (contacts.Count == 0)
                warnings.Add("Nenhuma reserva com chegada a partir de hoje foi encontrada.");
            if (withoutContact > 0)
                warnings.Add(withoutContact + " reserva(s) sem e-mail e sem telefone não receberão o convite.");
            if (!company.PreCheckinAutomaticInvitesEnabled)
                warnings.Add("Os convites automáticos de pré-check-in estão desligados.");

            // Passed needs zero warnings and leaves Diagnosis null.
            if (warnings.Count == 0)
            {
                outcome.Verdict = ReleaseVerdict.Passed;
                outcome.Summary = string.Format("{0} reserva(s) lidas, todas com e-mail ou telefone.", contacts.Count);
                return outcome;
            }

            outcome.Verdict = ReleaseVerdict.ReadyWithWarnings;
            outcome.Summary = "Pré-check-in liberado com avisos.";
            outcome.Diagnosis = string.Join(" ", warnings);
            return outcome;
        }

        private static TotvsCmOracleDiagnosticOutcome Skip(string reason)
        {
            return new TotvsCmOracleDiagnosticOutcome { Skipped = true, SkipReason = reason, Summary = reason };
        }
    }
}
