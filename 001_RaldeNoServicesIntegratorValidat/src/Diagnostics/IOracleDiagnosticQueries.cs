using System;
using System.Collections.Generic;

namespace RaldeNo.Services.Integrator.Integration.Diagnostics
{
    /// <summary>Leituras do diagnóstico no banco do CM.</summary>
    public interface IOracleDiagnosticQueries
    {
        /// <summary>
        /// Até <paramref name="sample" /> reservas com chegada a partir de <paramref name="from" />,
        /// cada uma como (e-mail, telefone) do hóspede.
        /// </summary>
        IList<Tuple<string, string>> ReadReservationContacts(int sample, DateTime from);
    }
}
