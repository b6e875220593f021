// Stand-in for SQL Server (SqlClient) and Access (Jet/OleDb) in this project: an ADO.NET provider keeping the data in a SQLite file through Mono.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SqliteDb
{
    /// <summary>Connection over a SQLite file. Accepts the site's string (Data Source=../data/x.db) and the
    /// Jet one built by export (PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA Source=/path/Database.cs;): only Data Source is used.</summary>
    public sealed class SqliteDbConnection : DbConnection
    {
        string connectionString = "";
        internal SqliteConnection Inner;

        public SqliteDbConnection() { }
        public SqliteDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }
        public override string Database { get { return "main"; } }
        public override string DataSource { get { return ResolveFile(connectionString); } }
        public override string ServerVersion { get { return "SQLite " + SqliteConnection.SQLiteVersion; } }
        public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }

        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            var inner = new SqliteConnection("Data Source=" + ResolveFile(connectionString) + ";Version=3;Default Timeout=5;");
            inner.Open();
            using (var c = inner.CreateCommand()) { c.CommandText = "PRAGMA busy_timeout=5000"; c.ExecuteNonQuery(); }
            Inner = inner;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (Inner == null) return;
            Inner.Dispose();
            Inner = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException("SQLite stand-in: one database per file."); }
        protected override DbCommand CreateDbCommand() { return new SqliteDbCommand { Connection = this }; }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (Inner == null) throw new InvalidOperationException("The connection is not open.");
            return new SqliteDbTransaction(this, Inner.BeginTransaction());
        }

        /// <summary>The file named by Data Source (key case-insensitive, other keys ignored), absolute, with '/' separators.</summary>
        internal static string ResolveFile(string connectionString)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object v;
            string path = b.TryGetValue("Data Source", out v) ? Convert.ToString(v).Trim() : "";
            if (path.Length == 0) throw new ArgumentException("SQLite stand-in: the connection string has no Data Source: " + connectionString);
            if (path.IndexOf("|DataDirectory|", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string
                    ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                int i = path.IndexOf("|DataDirectory|", StringComparison.OrdinalIgnoreCase);
                path = dir.TrimEnd('/', '\\') + "/" + path.Substring(i + "|DataDirectory|".Length).TrimStart('/', '\\');
            }
            path = path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
            path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            return MatchCase(path);
        }

        /// <summary>The site runs with MONO_IOMAP=all (names match case-insensitively) but native SQLite does not:
        /// take each existing path component with the case it has on disk.</summary>
        static string MatchCase(string path)
        {
            string root = Path.GetPathRoot(path), result = root;
            foreach (string part in path.Substring(root.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
            {
                string found = null;
                try
                {
                    foreach (string e in Directory.GetFileSystemEntries(result))
                    {
                        string n = Path.GetFileName(e);
                        if (n == part) { found = n; break; }
                        if (found == null && string.Equals(n, part, StringComparison.OrdinalIgnoreCase)) found = n;
                    }
                }
                catch (Exception) { }
                result = Path.Combine(result, found ?? part);
            }
            return result;
        }
    }

    sealed class SqliteDbTransaction : DbTransaction
    {
        readonly SqliteDbConnection connection;
        internal readonly SqliteTransaction Inner;
        internal SqliteDbTransaction(SqliteDbConnection connection, SqliteTransaction inner) { this.connection = connection; Inner = inner; }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        protected override DbConnection DbConnection { get { return connection; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }
}
