// Stand-in for SQL Server (SqlClient) and Access (Jet/OleDb) in this project: an ADO.NET provider keeping the data in a SQLite file through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqliteDb
{
    /// <summary>The only SQL Server / Access forms this program needs translated; all other SQL runs as written.
    /// Rewritten: "select top N ..." → "select ... limit N"; Access "autoincrement [primary key]" in create table → "INTEGER PRIMARY KEY".
    /// Answered from SQLite's own catalogue: sp_tables, sp_helpindex 'table', and export's syscolumns query.</summary>
    static class SqlTranslator
    {
        const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        static readonly Regex SpTables = new Regex(@"^\s*(?:exec(?:ute)?\s+)?sp_tables\b", Opts);
        static readonly Regex SpHelpIndex = new Regex(@"^\s*(?:exec(?:ute)?\s+)?sp_helpindex\s+(?:N?'(?<t>[^']*)'|""(?<t>[^""]*)""|(?<t>[\w.\[\]]+))", Opts);
        static readonly Regex CatalogueTable = new Regex(@"\bd\.name\s*=\s*'(?<t>[^']*)'", Opts);
        static readonly Regex Top = new Regex(@"\bselect\s+(?:distinct\s+)?(?<top>top\s*(?:\(\s*(?<n>\d+)\s*\)|(?<n>\d+)\b))", Opts);
        static readonly Regex CreateTable = new Regex(@"\bcreate\s+table\b", Opts);
        static readonly Regex AutoIncrement = new Regex(@"\bautoincrement\b(?:\s+primary\s+key\b)?", Opts);

        /// <summary>A result computed here instead of running the SQL, or null.</summary>
        internal static DataTable Emulate(string sql, SqliteConnection c)
        {
            sql = sql ?? "";
            if (SpTables.IsMatch(sql))
            {
                var t = Table("sp_tables", "TABLE_QUALIFIER", "TABLE_OWNER", "TABLE_NAME", "TABLE_TYPE", "REMARKS");
                foreach (object[] row in Query(c, "select name from sqlite_master where type = 'table' and name not like 'sqlite\\_%' escape '\\' order by name"))
                    t.Rows.Add(DBNull.Value, "dbo", row[0], "TABLE", DBNull.Value);
                return t;
            }
            Match m = SpHelpIndex.Match(sql);
            if (m.Success) return HelpIndex(c, TableName(m.Groups["t"].Value));
            if (sql.IndexOf("syscolumns", StringComparison.OrdinalIgnoreCase) >= 0 && (m = CatalogueTable.Match(sql)).Success)
                return Columns(c, m.Groups["t"].Value);
            return null;
        }

        /// <summary>sp_helpindex: indexes created by CREATE INDEX on the table (not SQLite's automatic ones).</summary>
        static DataTable HelpIndex(SqliteConnection c, string table)
        {
            var t = Table("sp_helpindex", "index_name", "index_description", "index_keys");
            foreach (object[] ix in Query(c, "select name, \"unique\" from pragma_index_list(@a) where name not like 'sqlite\\_autoindex\\_%' escape '\\' order by name", table))
            {
                var keys = new List<string>();
                foreach (object[] col in Query(c, "select name from pragma_index_info(@a) order by seqno", ix[0])) keys.Add(Convert.ToString(col[0]));
                bool unique = Convert.ToInt64(ix[1]) != 0;
                t.Rows.Add(ix[0], "nonclustered" + (unique ? ", unique" : "") + " located on PRIMARY", string.Join(", ", keys));
            }
            return t;
        }

        /// <summary>export.aspx.cs CreateTabel's syscolumns query: one row per column in declaration order.</summary>
        static DataTable Columns(SqliteConnection c, string table)
        {
            var t = Table("syscolumns", "字段名", "标识", "主键", "类型", "长度", "小数位数", "允许空", "默认值");
            t.Columns["长度"].DataType = typeof(int);
            t.Columns["小数位数"].DataType = typeof(int);
            List<object[]> cols = Query(c, "select name, type, \"notnull\", dflt_value, pk from pragma_table_info(@a) order by cid", table);
            int pkCount = cols.FindAll(x => Convert.ToInt64(x[4]) > 0).Count;
            foreach (object[] col in cols)
            {
                string declared = Convert.ToString(col[1]).Trim();
                bool pk = Convert.ToInt64(col[4]) > 0;
                bool identity = declared.IndexOf("identity", StringComparison.OrdinalIgnoreCase) >= 0
                    || (pk && pkCount == 1 && string.Equals(declared, "integer", StringComparison.OrdinalIgnoreCase));
                Match d = Regex.Match(declared, @"^(?<type>[a-z_]\w*)\s*(?:\(\s*(?<p>\w+)\s*(?:,\s*(?<s>\d+)\s*)?\))?", Opts);
                string type = d.Success ? d.Groups["type"].Value.ToLowerInvariant() : "sql_variant";
                if (type == "integer") type = "int";
                int length, scale = 0;
                string p = d.Groups["p"].Value;
                switch (type)
                {
                    case "char": case "varchar": case "nchar": case "nvarchar": case "binary": case "varbinary":
                        length = p.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : p.Length > 0 ? int.Parse(p, CultureInfo.InvariantCulture) : 255; break;
                    case "decimal": case "numeric":
                        length = p.Length > 0 ? int.Parse(p, CultureInfo.InvariantCulture) : 18;
                        scale = d.Groups["s"].Success ? int.Parse(d.Groups["s"].Value, CultureInfo.InvariantCulture) : 0; break;
                    case "money": length = 19; scale = 4; break;
                    case "smallmoney": length = 10; scale = 4; break;
                    case "ntext": length = 1073741823; break;
                    case "text": case "image": length = 2147483647; break;
                    case "int": length = 10; break;
                    case "bigint": length = 19; break;
                    case "smallint": length = 5; break;
                    case "tinyint": length = 3; break;
                    case "bit": length = 1; break;
                    case "datetime": length = 23; break;
                    case "smalldatetime": length = 16; break;
                    case "float": length = 53; break;
                    case "real": length = 24; break;
                    case "uniqueidentifier": length = 36; break;
                    default: length = p.Length > 0 && char.IsDigit(p[0]) ? int.Parse(p, CultureInfo.InvariantCulture) : 0; break;
                }
                t.Rows.Add(col[0], identity ? "Y" : "N", pk ? "Y" : "N", type, length, scale,
                    pk || Convert.ToInt64(col[2]) != 0 ? "N" : "Y", col[3] is DBNull ? "" : Convert.ToString(col[3]));
            }
            return t;
        }

        static string TableName(string name)
        {
            name = name.Trim().Replace("[", "").Replace("]", "");
            int dot = name.LastIndexOf('.');
            return dot >= 0 ? name.Substring(dot + 1) : name;
        }

        static DataTable Table(string name, params string[] columns)
        {
            var t = new DataTable(name);
            foreach (string col in columns) t.Columns.Add(col, typeof(string));
            return t;
        }

        static List<object[]> Query(SqliteConnection c, string sql, object arg = null)
        {
            var rows = new List<object[]>();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                if (arg != null) cmd.Parameters.Add(new SqliteParameter("@a", arg));
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>Rewrites "select top N" (each one, also in sub-queries and in every statement of the text) and
        /// Access "autoincrement" column types. String literals, quoted names and comments are left alone.</summary>
        internal static string Rewrite(string sql)
        {
            for (int from = 0; ;)
            {
                char[] kind = Scan(sql);
                Match m = Top.Match(sql, from);
                while (m.Success && kind[m.Index] != 'c') m = m.NextMatch();
                if (!m.Success) break;
                Group top = m.Groups["top"];
                string n = m.Groups["n"].Value;
                sql = sql.Remove(top.Index, top.Length);
                kind = Scan(sql);
                // the select ends at the ')' closing its sub-query, at ';' or at the end of the text
                int end = top.Index, depth = 0;
                for (; end < sql.Length; end++)
                {
                    if (kind[end] != 'c') continue;
                    char ch = sql[end];
                    if (ch == '(') depth++;
                    else if (ch == ')' && depth-- == 0) break;
                    else if (ch == ';' && depth == 0) break;
                }
                while (end > top.Index && (kind[end - 1] == '-' || char.IsWhiteSpace(sql[end - 1]))) end--;
                sql = sql.Insert(end, " limit " + n);
                from = m.Index;
            }
            if (CreateTable.IsMatch(sql))
            {
                char[] kind = Scan(sql);
                sql = AutoIncrement.Replace(sql, x => kind[x.Index] == 'c' ? "INTEGER PRIMARY KEY" : x.Value);
            }
            return sql;
        }

        /// <summary>For each character: 'c' code, 'q' inside '...', "..." or [...], '-' inside a comment.</summary>
        static char[] Scan(string s)
        {
            var k = new char[s.Length];
            for (int i = 0; i < s.Length;)
            {
                char ch = s[i];
                char close = ch == '\'' ? '\'' : ch == '"' ? '"' : ch == '[' ? ']' : '\0';
                int start = i;
                if (close != '\0')
                {
                    for (i++; i < s.Length; i++)
                        if (s[i] == close) { if (close != ']' && i + 1 < s.Length && s[i + 1] == close) i++; else { i++; break; } }
                    for (int j = start; j < i; j++) k[j] = 'q';
                }
                else if (ch == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    for (int j = start; j < i; j++) k[j] = '-';
                }
                else if (ch == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? s.Length : e + 2;
                    for (int j = start; j < i; j++) k[j] = '-';
                }
                else k[i++] = 'c';
            }
            return k;
        }
    }
}
