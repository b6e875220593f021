using System;
using System.Data;

namespace Velleto.Db
{
    /// <summary>
    /// DataReaderEx 按行读取DataTable，MoveNext之前读第一行
    /// </summary>
    public class DataReaderEx
    {
        private DataTable _Table;
        private int _Index = -1;

        public DataReaderEx(DataTable dt)
        {
            _Table = dt;
        }

        public int RowCount
        {
            get { return _Table.Rows.Count; }
        }

        public bool MoveNext()
        {
            _Index++;
            return _Index < _Table.Rows.Count;
        }

        private DataRow Current
        {
            get
            {
                int i = _Index < 0 ? 0 : _Index;
                return i < _Table.Rows.Count ? _Table.Rows[i] : null;
            }
        }

        public object this[string col]
        {
            get { return Current == null ? null : Current[col]; }
        }

        public string GetString(string col)
        {
            return this[col] + "";
        }

        public int GetInt(string col)
        {
            object v = this[col];
            return (v == null || v == DBNull.Value) ? 0 : Convert.ToInt32(v);
        }

        public DateTime GetDateTime(string col)
        {
            object v = this[col];
            return (v == null || v == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(v);
        }
    }
}
