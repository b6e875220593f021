// Stand-in for SQL Server (SqlClient) and Access (Jet/OleDb) in this project: an ADO.NET provider keeping the data in a SQLite file through Mono.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqliteDb
{
    /// <summary>Command: the SQL goes through SqlTranslator (top N, sp_tables, sp_helpindex, the syscolumns catalogue
    /// query, Access autoincrement), then runs on a fresh Mono.Data.Sqlite command.</summary>
    public sealed class SqliteDbCommand : DbCommand
    {
        SqliteDbConnection connection;
        readonly SqliteDbParameterCollection parameters = new SqliteDbParameterCollection();

        public SqliteDbCommand() { CommandTimeout = 30; CommandType = CommandType.Text; }
        public SqliteDbCommand(string commandText, SqliteDbConnection connection) : this() { CommandText = commandText; this.connection = connection; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                if (value != null && !(value is SqliteDbConnection))
                    throw new ArgumentException("SQLite stand-in: the connection must come from SqliteDb.SqliteFactory.");
                connection = (SqliteDbConnection)value;
            }
        }

        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SqliteDbParameter(); }

        public override int ExecuteNonQuery()
        {
            if (SqlTranslator.Emulate(CommandText, Open()) != null) return -1;
            using (var c = Build()) return c.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (var r = ExecuteDbDataReader(CommandBehavior.Default))
                return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            DataTable emulated = SqlTranslator.Emulate(CommandText, Open());
            if (emulated != null) return new DataTableReader(emulated);
            var c = Build();
            try { return new SqliteDbDataReader(c.ExecuteReader(behavior & ~CommandBehavior.SequentialAccess), c); }
            catch { c.Dispose(); throw; }
        }

        SqliteConnection Open()
        {
            if (connection == null || connection.Inner == null || connection.State != ConnectionState.Open)
                throw new InvalidOperationException("SQLite stand-in: the command needs an open connection.");
            return connection.Inner;
        }

        SqliteCommand Build()
        {
            if (CommandType != CommandType.Text) throw new NotSupportedException("SQLite stand-in: only CommandType.Text.");
            var c = Open().CreateCommand();
            c.CommandText = SqlTranslator.Rewrite(CommandText ?? "");
            c.CommandTimeout = CommandTimeout;
            var tx = DbTransaction as SqliteDbTransaction;
            if (tx != null) c.Transaction = tx.Inner;
            foreach (SqliteDbParameter p in parameters)
            {
                string name = p.ParameterName ?? "";
                if (name.Length > 0 && "@:$".IndexOf(name[0]) < 0) name = "@" + name;
                c.Parameters.Add(new SqliteParameter(name.Length == 0 ? null : name, ToSqlite(p.Value)));
            }
            return c;
        }

        /// <summary>Values as Mono.Data.Sqlite should bind them (DateTime, int, string, bool, byte[] go as they are).</summary>
        static object ToSqlite(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is decimal) return ((decimal)v).ToString(CultureInfo.InvariantCulture);
            if (v is Enum) return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            if (v is char || v is Guid) return v.ToString();
            return v;
        }
    }

    public sealed class SqliteDbParameter : DbParameter
    {
        string name = "", sourceColumn = "";
        public SqliteDbParameter() { Direction = ParameterDirection.Input; SourceVersion = DataRowVersion.Current; }
        public SqliteDbParameter(string name, object value) : this() { ParameterName = name; Value = value; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get { return name; } set { name = value ?? ""; } }
        public override int Size { get; set; }
        public override string SourceColumn { get { return sourceColumn; } set { sourceColumn = value ?? ""; } }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class SqliteDbParameterCollection : DbParameterCollection
    {
        readonly List<SqliteDbParameter> list = new List<SqliteDbParameter>();

        static SqliteDbParameter Cast(object value)
        {
            var p = value as SqliteDbParameter;
            if (p == null) throw new InvalidCastException("SQLite stand-in: parameters must come from SqliteDb.SqliteFactory.");
            return p;
        }
        public override int Count { get { return list.Count; } }
        public override object SyncRoot { get { return list; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override int Add(object value) { list.Add(Cast(value)); return list.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { list.Clear(); }
        public override bool Contains(object value) { return list.Contains(value as SqliteDbParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        public override int IndexOf(object value) { return list.IndexOf(value as SqliteDbParameter); }
        public override int IndexOf(string parameterName)
        {
            string n = (parameterName ?? "").TrimStart('@', ':', '$');
            return list.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@', ':', '$'), n, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { list.Insert(index, Cast(value)); }
        public override void Remove(object value) { list.Remove(value as SqliteDbParameter); }
        public override void RemoveAt(int index) { list.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(CheckedIndex(parameterName)); }
        protected override DbParameter GetParameter(int index) { return list[index]; }
        protected override DbParameter GetParameter(string parameterName) { return list[CheckedIndex(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { list[index] = Cast(value); }
        protected override void SetParameter(string parameterName, DbParameter value) { list[CheckedIndex(parameterName)] = Cast(value); }
        int CheckedIndex(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0) throw new IndexOutOfRangeException("No parameter named " + parameterName);
            return i;
        }
    }

    /// <summary>Fill(DataSet/DataTable) and Fill(dataSet, startRecord, maxRecords, srcTable) come from DbDataAdapter.</summary>
    public sealed class SqliteDbDataAdapter : DbDataAdapter
    {
        public SqliteDbDataAdapter() { }
        public SqliteDbDataAdapter(DbCommand selectCommand) { SelectCommand = selectCommand; }
    }
}
