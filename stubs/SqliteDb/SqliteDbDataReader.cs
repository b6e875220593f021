// Stand-in for SQL Server (SqlClient) and Access (Jet/OleDb) in this project: an ADO.NET provider keeping the data in a SQLite file through Mono.Data.Sqlite.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqliteDb
{
    /// <summary>Reader over Mono.Data.Sqlite giving values the types SQL Server would, from each column's declared type:
    /// int/integer/smallint/tinyint → Int32, bigint → Int64, datetime → DateTime, decimal/money → decimal, bit → bool,
    /// float/real → double, char/text types (and Access Memo) → string. Columns without a declared type stay as Mono gives them.</summary>
    public sealed class SqliteDbDataReader : DbDataReader
    {
        readonly SqliteDataReader r;
        readonly SqliteCommand command;
        Type[] types;

        internal SqliteDbDataReader(SqliteDataReader reader, SqliteCommand command) { r = reader; this.command = command; }

        Type[] Types
        {
            get
            {
                if (types == null)
                {
                    types = new Type[r.FieldCount];
                    for (int i = 0; i < types.Length; i++) types[i] = MapDeclaredType(r.GetDataTypeName(i));
                }
                return types;
            }
        }

        internal static Type MapDeclaredType(string declared)
        {
            string t = (declared ?? "").Trim().ToLowerInvariant();
            int cut = t.IndexOfAny(new[] { '(', ' ' });
            switch (cut < 0 ? t : t.Substring(0, cut))
            {
                case "int": case "integer": case "smallint": case "tinyint": case "mediumint": return typeof(int);
                case "bigint": return typeof(long);
                case "datetime": case "smalldatetime": case "datetime2": case "date": return typeof(DateTime);
                case "decimal": case "numeric": case "money": case "smallmoney": case "currency": return typeof(decimal);
                case "bit": case "boolean": return typeof(bool);
                case "float": case "real": case "double": return typeof(double);
                case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext": case "memo": case "string": return typeof(string);
                default: return null;
            }
        }

        public override object GetValue(int i)
        {
            Type t = Types[i];
            if (t == null) return r.GetValue(i);
            if (r.IsDBNull(i)) return DBNull.Value;
            object v;
            try { v = r.GetValue(i); }
            catch (FormatException)
            {
                // a datetime column holding text Mono cannot parse ("2008-1-1 8:00", '' which SQL Server reads as 1900-01-01)
                string s = null;
                try { s = r.GetString(i); } catch (Exception) { }
                DateTime d;
                if (s != null && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
                return s != null && s.Trim().Length == 0 ? (object)new DateTime(1900, 1, 1) : DBNull.Value;
            }
            if (v is DBNull || v.GetType() == t) return v;
            try { return Convert.ChangeType(v, t, CultureInfo.InvariantCulture); }
            catch (Exception) when (t == typeof(string)) { return Convert.ToString(v, CultureInfo.InvariantCulture); }
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override Type GetFieldType(int i) { return Types[i] ?? r.GetFieldType(i); }
        public override string GetDataTypeName(int i) { return r.GetDataTypeName(i); }
        public override string GetName(int i) { return r.GetName(i); }
        public override int GetOrdinal(string name) { return r.GetOrdinal(name); }
        public override int FieldCount { get { return r.FieldCount; } }
        public override bool HasRows { get { return r.HasRows; } }
        public override bool IsClosed { get { return r.IsClosed; } }
        public override int RecordsAffected { get { return r.RecordsAffected; } }
        public override int Depth { get { return 0; } }
        public override object this[int i] { get { return GetValue(i); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override bool Read() { return r.Read(); }
        public override bool NextResult() { types = null; return r.NextResult(); }
        public override bool IsDBNull(int i) { return GetValue(i) is DBNull; }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override void Close()
        {
            if (!r.IsClosed) r.Close();
            command.Dispose();
        }

        public override DataTable GetSchemaTable()
        {
            DataTable s = r.GetSchemaTable();
            if (s != null && s.Columns.Contains("DataType"))
            {
                s.Columns["DataType"].ReadOnly = false;
                for (int i = 0; i < s.Rows.Count && i < FieldCount; i++)
                    if (Types[i] != null) s.Rows[i]["DataType"] = Types[i];
            }
            return s;
        }

        public override bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i), CultureInfo.InvariantCulture); }
        public override byte GetByte(int i) { return Convert.ToByte(GetValue(i), CultureInfo.InvariantCulture); }
        public override char GetChar(int i) { return Convert.ToChar(GetValue(i), CultureInfo.InvariantCulture); }
        public override DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i), CultureInfo.InvariantCulture); }
        public override decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i), CultureInfo.InvariantCulture); }
        public override double GetDouble(int i) { return Convert.ToDouble(GetValue(i), CultureInfo.InvariantCulture); }
        public override float GetFloat(int i) { return Convert.ToSingle(GetValue(i), CultureInfo.InvariantCulture); }
        public override Guid GetGuid(int i) { object v = GetValue(i); return v is Guid ? (Guid)v : new Guid(Convert.ToString(v, CultureInfo.InvariantCulture)); }
        public override short GetInt16(int i) { return Convert.ToInt16(GetValue(i), CultureInfo.InvariantCulture); }
        public override int GetInt32(int i) { return Convert.ToInt32(GetValue(i), CultureInfo.InvariantCulture); }
        public override long GetInt64(int i) { return Convert.ToInt64(GetValue(i), CultureInfo.InvariantCulture); }
        public override string GetString(int i) { return Convert.ToString(GetValue(i), CultureInfo.InvariantCulture); }
        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length) { return r.GetBytes(i, fieldOffset, buffer, bufferOffset, length); }
        public override long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length) { return r.GetChars(i, fieldOffset, buffer, bufferOffset, length); }
    }
}
