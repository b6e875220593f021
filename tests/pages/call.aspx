<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Collections" %>
<%@ Import Namespace="Velleto.Db" %>
<%@ Import Namespace="SiteBuilder.Web" %>
<%@ Import Namespace="SiteBuilder.Core" %>
<%@ Import Namespace="SiteBuilder.Modules" %>
<script runat="server">
// Test page: runs one public call of the program inside a request and prints what it gives.
void Page_Load(object sender, EventArgs e)
{
    Response.ContentType = "text/plain";
    string job = Request["job"];
    DbLib db = Common.GetDbLib();
    if (job == "sql")
    {
        string sql = Request["sql"];
        if (sql.Trim().ToLower().StartsWith("select") || sql.Trim().ToLower().StartsWith("sp_"))
        {
            foreach (DataRow dr in db.GetData(sql).Rows)
            {
                foreach (DataColumn c in dr.Table.Columns) Response.Write(c.ColumnName + "=" + dr[c] + "|");
                Response.Write("\n");
            }
        }
        else Response.Write(db.ExecuteNonQuery(sql));
    }
    else if (job == "dblib")
    {
        db.ExecuteNonQuery("create table if not exists t_DbLibTest (ID INTEGER PRIMARY KEY, Name nvarchar(50), Price decimal(18,2), CrTime datetime, Num int); delete from t_DbLibTest");
        for (int i = 1; i <= 5; i++)
        {
            Hashtable h = new Hashtable();
            h["Name"] = "It's " + i;
            h["Price"] = 1.25m * i;
            h["CrTime"] = new DateTime(2026, 1, i, 8, 30, 0);
            h["Num"] = i;
            db.Insert("t_DbLibTest", h);
        }
        Hashtable u = new Hashtable();
        u["Name"] = "O'Neil";
        u["Price"] = DBNull.Value;
        db.Update("t_DbLibTest", u, "Num = 2");
        DataTable all = db.GetData("select * from t_DbLibTest order by Num");
        Response.Write("page=" + Join(db.GetData("select * from t_DbLibTest order by Num", 1, 2), "Num") + "\n");
        Response.Write("count=" + db.ExecuteScalar("select count(*) from t_DbLibTest") + "\n");
        Response.Write("types=" + all.Columns["ID"].DataType.Name + "," + all.Columns["Num"].DataType.Name + "," + all.Columns["Price"].DataType.Name + "," + all.Columns["CrTime"].DataType.Name + "\n");
        DataReaderEx r = new DataReaderEx(all);
        Response.Write("first=" + r.GetString("Name") + "," + r.GetDateTime("CrTime").ToString("yyyy-MM-dd HH:mm") + "," + r.GetString("Price") + "\n");
        string visited = "";
        while (r.MoveNext()) visited += r.GetInt("Num") + ":" + r.GetString("Name") + ":" + r.GetInt("Price") + ";";
        Response.Write("visited=" + visited + "\n");
        DataReaderEx empty = new DataReaderEx(db.GetData("select * from t_DbLibTest where 1=2"));
        Response.Write("empty=" + empty.RowCount + "[" + empty.GetString("Name") + "]" + empty.GetInt("Num") + "\n");
    }
    db.Close();
}

string Join(DataTable dt, string col)
{
    string s = "";
    foreach (DataRow dr in dt.Rows) s += (s == "" ? "" : ",") + dr[col];
    return s;
}
</script>
