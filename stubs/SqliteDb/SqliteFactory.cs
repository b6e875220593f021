// Stand-in for SQL Server (SqlClient) and Access (Jet/OleDb) in this project: an ADO.NET provider keeping the data in a SQLite file through Mono.Data.Sqlite.
using System.Data.Common;

namespace SqliteDb
{
    /// <summary>Registered in web.config under DbProviderFactories for "SqlDriver" and "OleDbDriver": type="SqliteDb.SqliteFactory, SqliteDb".</summary>
    public sealed class SqliteFactory : DbProviderFactory
    {
        public static readonly SqliteFactory Instance = new SqliteFactory();

        public override DbConnection CreateConnection() { return new SqliteDbConnection(); }
        public override DbCommand CreateCommand() { return new SqliteDbCommand(); }
        public override DbParameter CreateParameter() { return new SqliteDbParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new SqliteDbDataAdapter(); }
    }
}
