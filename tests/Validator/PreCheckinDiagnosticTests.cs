using System;
using System.Collections.Generic;
using RaldeNo.Services.Core.Entities;
using RaldeNo.Services.Integrator.Integration.Diagnostics;
using RaldeNo.Services.IntegratorValidator.Models;
using RaldeNo.Services.IntegratorValidator.Validators;
using Xunit;

namespace RaldeNo.Tests.Validator
{
    public class PreCheckinDiagnosticTests
    {
        /// <summary>
        /// Records the arguments before throwing Failure, so a zero Sample shows the read was never
        /// attempted.
        /// </summary>
        private class Queries : IOracleDiagnosticQueries
        {
            public List<Tuple<string, string>> Rows = new List<Tuple<string, string>>();
            public Exception Failure;
            public int Sample;
            public DateTime From;

            public IList<Tuple<string, string>> ReadReservationContacts(int sample, DateTime from)
            {
                Sample = sample;
                From = from;
                if (Failure != null) throw Failure;
                return Rows;
            }
        }

        private static Company CmCompany()
        {
            return new Company
            {
                PreCheckinModuleEnabled = true,
                PreCheckinAutomaticInvitesEnabled = true,
                IntegrationConfiguration = new IntegrationConfiguration { Pms = IntegrationPms.Cm, ConnectionString = "Data Source=h/cm" }
            };
        }

        [Fact]
        public void SkipsWithoutCloudCompanyModuleOrCm()
        {
            // The second argument is the sample size passed on to ReadReservationContacts.
            var diagnostic = new TotvsCmOracleDiagnostic(new Queries(), 5);
            // Passing false as the second argument skips the run, and so does a null company; both
            // happen before any read.
            Assert.True(diagnostic.Run(CmCompany(), false).Skipped);
            Assert.True(diagnostic.Run(null, true).Skipped);

            var company = CmCompany();
            company.PreCheckinModuleEnabled = false;
            Assert.Contains("pré-check-in está desligado", diagnostic.Run(company, true).SkipReason);

            company = CmCompany();
            // Only IntegrationPms.Cm runs; CmSqlServer is skipped.
            company.IntegrationConfiguration.Pms = IntegrationPms.CmSqlServer;
            Assert.Equal("Pulado: o PMS da empresa não é o CM.", diagnostic.Run(company, true).SkipReason);
        }

        [Fact]
        public void PassesOnlyWhenEveryReservationHasAContactAndInvitesAreOn()
        {
            var queries = new Queries();
            // An e-mail alone or a phone alone each count as a contact.
            queries.Rows.Add(Tuple.Create("a@h.test", (string)null));
            queries.Rows.Add(Tuple.Create((string)null, "1199"));
            var diagnostic = new TotvsCmOracleDiagnostic(queries, 7);

            var passed = diagnostic.Run(CmCompany(), true);
            Assert.False(passed.Skipped);
            Assert.Equal(ReleaseVerdict.Passed, passed.Verdict);
            Assert.Equal(7, queries.Sample);
            // Reservations are read from today on.
            Assert.Equal(DateTime.Today, queries.From);
            Assert.Contains("Reservas lidas: 2", passed.Details);

            // A whitespace-only e-mail with no phone counts as no contact and drops the verdict to
            // a warning.
            queries.Rows.Add(Tuple.Create(" ", (string)null));
            var missing = diagnostic.Run(CmCompany(), true);
            Assert.Equal(ReleaseVerdict.ReadyWithWarnings, missing.Verdict);
            Assert.Contains("Sem e-mail e sem telefone: 1", missing.Details);

            // Zero reservations read is a warning, not a pass.
            queries.Rows.Clear();
            Assert.Equal(ReleaseVerdict.ReadyWithWarnings, diagnostic.Run(CmCompany(), true).Verdict);

            queries.Rows.Add(Tuple.Create("a@h.test", (string)null));
            var company = CmCompany();
            // Even with every contact present, automatic invites turned off give a warning.
            company.PreCheckinAutomaticInvitesEnabled = false;
            var invitesOff = diagnostic.Run(company, true);
            Assert.Equal(ReleaseVerdict.ReadyWithWarnings, invitesOff.Verdict);
            Assert.Contains("convites automáticos", invitesOff.Diagnosis);
        }

        [Fact]
        public void BlockedWithoutConnectionStringOrWhenTheReadFails()
        {
            var queries = new Queries { Failure = new InvalidOperationException("ORA-12541: TNS:no listener") };
            var company = CmCompany();
            // An empty connection string blocks before any read, so Sample stays 0.
            company.IntegrationConfiguration.ConnectionString = "";
            Assert.Equal(ReleaseVerdict.Blocked, new TotvsCmOracleDiagnostic(queries, 5).Run(company, true).Verdict);
            Assert.Equal(0, queries.Sample);

            var failed = new TotvsCmOracleDiagnostic(queries, 5).Run(CmCompany(), true);
            Assert.Equal(ReleaseVerdict.Blocked, failed.Verdict);
            Assert.Contains("ORA-12541", failed.Diagnosis);
            // The diagnosis text is also stored in the exception's Data under
            // "CmOracleDiagnostic".
            Assert.Equal(failed.Diagnosis, queries.Failure.Data["CmOracleDiagnostic"]);
        }

        [Fact]
        public void MapTurnsEachVerdictIntoAStatus()
        {
            // A null outcome maps to Error, not Skipped.
            Assert.Equal(ValidationStatus.Error, PreCheckinReservationValidator.Map(null).Status);
            Assert.Equal(ValidationStatus.Skipped, PreCheckinReservationValidator.Map(new TotvsCmOracleDiagnosticOutcome { Skipped = true, SkipReason = "x" }).Status);

            var outcome = new TotvsCmOracleDiagnosticOutcome { Verdict = ReleaseVerdict.Passed, Summary = "s" };
            outcome.Details.Add("d");
            var ok = PreCheckinReservationValidator.Map(outcome);
            Assert.Equal(ValidationStatus.Ok, ok.Status);
            Assert.Equal(new[] { "d" }, ok.Details);

            outcome.Verdict = ReleaseVerdict.ReadyWithWarnings;
            Assert.Equal(ValidationStatus.Warning, PreCheckinReservationValidator.Map(outcome).Status);
            outcome.Verdict = ReleaseVerdict.Blocked;
            Assert.Equal(ValidationStatus.Error, PreCheckinReservationValidator.Map(outcome).Status);
        }
    }
}
