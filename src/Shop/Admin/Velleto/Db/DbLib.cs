using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Velleto.Db
{
    /// <summary>
    /// DbLib 数据库访问，驱动名称由 system.data/DbProviderFactories 映射到数据提供程序
    /// </summary>
    public class DbLib
    {
        private DbProviderFactory _Factory;
        private DbConnection _Conn;

        public DbLib(string ConnString, string DriverName)
        {
            // GetFactory throws when the provider name is not registered. The connection is only
            // created here; callers must call Open.
            _Factory = DbProviderFactories.GetFactory(DriverName);
            _Conn = _Factory.CreateConnection();
            _Conn.ConnectionString = ConnString;
        }

        public void Open()
        {
            // A second call to Open does nothing when the connection is already open.
            if (_Conn.State != ConnectionState.Open)
            {
                _Conn.Open();
            }
        }

        public void Close()
        {
            if (_Conn.State != ConnectionState.Closed)
            {
                _Conn.Close();
            }
        }

        private DbCommand CreateCommand(string sql, Hashtable values)
        {
            DbCommand cmd = _Conn.CreateCommand();
            cmd.CommandText = sql;
            if (values != null)
            {
                int i = 0;
                // Parameters are named @p0, @p1 and so on, in the Hashtable's enumeration order.
                // Insert and Update number the columns by looping over the same table, so column i
                // always pairs with @pi.
                foreach (DictionaryEntry de in values)
                {
                    DbParameter p = _Factory.CreateParameter();
                    p.ParameterName = "@p" + i++;
                    // A null value is sent as DBNull.Value, because a parameter whose value is
                    // null is not sent as SQL NULL.
                    p.Value = de.Value == null ? DBNull.Value : de.Value;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        /// <summary>
        /// 取数据
        /// </summary>
        public DataTable GetData(string sql)
        {
            return GetData(sql, 0, 0);
        }

        /// <summary>
        /// 取数据，从offset行起最多num行，num为0时取全部
        /// </summary>
        public DataTable GetData(string sql, int offset, int num)
        {
            using (DbCommand cmd = CreateCommand(sql, null))
            using (DbDataAdapter adapter = _Factory.CreateDataAdapter())
            {
                adapter.SelectCommand = cmd;
                DataSet ds = new DataSet();
                // A num of 0 means all rows. With offset 20 and num 10, rows 21-30 are returned.
                adapter.Fill(ds, offset, num, "Table");
                // A query that returns no result set gives an empty table rather than null.
                return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable("Table");
            }
        }

        public int ExecuteNonQuery(string sql)
        {
            using (DbCommand cmd = CreateCommand(sql, null))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(string sql)
        {
            using (DbCommand cmd = CreateCommand(sql, null))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 插入记录，值以参数传入
        /// </summary>
        public int Insert(string table, Hashtable values)
        {
            string cols = "";
            string pars = "";
            int i = 0;
            foreach (DictionaryEntry de in values)
            {
                // The values {name, age} give "([name],[age]) values (@p0,@p1)". The column order
                // follows the Hashtable's enumeration order.
                cols += (i > 0 ? "," : "") + "[" + de.Key + "]";
                pars += (i > 0 ? "," : "") + "@p" + i++;
            }
            using (DbCommand cmd = CreateCommand("insert into " + table + " (" + cols + ") values (" + pars + ")", values))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 更新记录，值以参数传入
        /// </summary>
        public int Update(string table, Hashtable values, string where)
        {
            string sets = "";
            int i = 0;
            foreach (DictionaryEntry de in values)
            {
                sets += (i > 0 ? "," : "") + "[" + de.Key + "] = @p" + i++;
            }
            using (DbCommand cmd = CreateCommand("update " + table + " set " + sets + " where " + where, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
