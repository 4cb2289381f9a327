using System;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;

namespace RaldeNo.Services.Integrator.Integration.Diagnostics
{
    /// <summary>As leituras do diagnóstico no Oracle do CM, pela ConnectionString da empresa.</summary>
    public class OracleDiagnosticQueries : IOracleDiagnosticQueries
    {
        /// <summary>
        /// The ORDER BY makes the sample the earliest arrivals on or after data_inicio. FETCH FIRST
        /// then takes at most :amostra of them.
        /// </summary>
        private const string ReservationContactsSql =
            "select email, telefone from reservas where data_chegada >= :data_inicio order by data_chegada fetch first :amostra rows only";

        private readonly string _connectionString;

        public OracleDiagnosticQueries(string connectionString)
        {
            _connectionString = connectionString;
        }

        public IList<Tuple<string, string>> ReadReservationContacts(int sample, DateTime from)
        {
            var contacts = new List<Tuple<string, string>>();

            using (var connection = new OracleConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = ReservationContactsSql;
                    // OracleCommand binds parameters by position unless BindByName is set. These
                    // Adds must stay in the order the placeholders appear in the SQL: data_inicio,
                    // then amostra.
                    command.Parameters.Add(new OracleParameter("data_inicio", from));
                    command.Parameters.Add(new OracleParameter("amostra", sample));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // NULL columns become null instead of making GetString throw.
                            contacts.Add(Tuple.Create(
                                reader.IsDBNull(0) ? null : reader.GetString(0),
                                reader.IsDBNull(1) ? null : reader.GetString(1)));
                        }
                    }
                }
            }

            return contacts;
        }
    }
}
