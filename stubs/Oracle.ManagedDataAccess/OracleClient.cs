// Stand-in for Oracle.ManagedDataAccess.Client (Oracle's ADO.NET client), which is served only
// for .NET Core, with no Oracle server here. It hands the work on to PostgreSQL through Npgsql:
// an Oracle connection string "Data Source=host:port/service;User Id=u;Password=p" becomes
// Npgsql's "Host=host;Port=port;Database=service;Username=u;Password=p". Only the members that
// the Integrator Validator calls.
using System;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : IDisposable
    {
        private readonly NpgsqlConnection _connection;

        public OracleConnection(string connectionString)
        {
            var oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var npgsql = new NpgsqlConnectionStringBuilder();

            // host[:port]/service
            DataSource = Convert.ToString(oracle["Data Source"]);
            // Only host[:port]/service is read; a TNS alias or a full connect descriptor, which
            // Oracle's client accepts, is taken as a host name.
            var slash = DataSource.IndexOf('/');
            var address = slash < 0 ? DataSource : DataSource.Substring(0, slash);
            var colon = address.IndexOf(':');
            npgsql.Host = colon < 0 ? address : address.Substring(0, colon);
            if (colon >= 0) npgsql.Port = int.Parse(address.Substring(colon + 1));
            if (slash >= 0) npgsql.Database = DataSource.Substring(slash + 1);
            if (oracle.ContainsKey("User Id")) npgsql.Username = Convert.ToString(oracle["User Id"]);
            if (oracle.ContainsKey("Password")) npgsql.Password = Convert.ToString(oracle["Password"]);

            _connection = new NpgsqlConnection(npgsql.ConnectionString);
        }

        public string DataSource { get; private set; }

        public string Database
        {
            get { return _connection.Database; }
        }

        public string ServerVersion
        {
            // Gives PostgreSQL's version string, not an Oracle one.
            get { return _connection.ServerVersion; }
        }

        public void Open()
        {
            _connection.Open();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(_connection.CreateCommand());
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        private readonly NpgsqlCommand _command;

        internal OracleCommand(NpgsqlCommand command)
        {
            _command = command;
        }

        public string CommandText
        {
            get { return _command.CommandText; }
            set { _command.CommandText = value; }
        }

        public int CommandTimeout
        {
            get { return _command.CommandTimeout; }
            set { _command.CommandTimeout = value; }
        }

        /// <summary>Parâmetros ligados por nome; ":nome" no SQL, como no Oracle.</summary>
        public OracleParameterCollection Parameters
        {
            get { return new OracleParameterCollection(_command.Parameters); }
        }

        public object ExecuteScalar()
        {
            return _command.ExecuteScalar();
        }

        public DbDataReader ExecuteReader()
        {
            return _command.ExecuteReader();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    public sealed class OracleParameterCollection
    {
        private readonly NpgsqlParameterCollection _parameters;

        internal OracleParameterCollection(NpgsqlParameterCollection parameters)
        {
            _parameters = parameters;
        }

        public void Add(OracleParameter parameter)
        {
            _parameters.Add(new NpgsqlParameter(parameter.ParameterName, parameter.Value));
        }
    }

    public sealed class OracleParameter
    {
        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; private set; }

        public object Value { get; private set; }
    }
}
