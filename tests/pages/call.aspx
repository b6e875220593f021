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
    else if (job == "cart")
    {
        if (Request["id"] != null) ShopCart.SetProduct(Convert.ToInt32(Request["id"]), Request["name"], Convert.ToInt32(Request["num"]), Convert.ToDecimal(Request["price"]));
        if (Request["remove"] != null) ShopCart.RemoveProduct(Convert.ToInt32(Request["remove"]));
        string xml = ShopCart.GetXml();
        Response.Write("count=" + ShopCart.GetCartProduct().Rows.Count + "\nmoney=" + ShopCart.CalMoney() + "\n");
        Response.Write("roundtrip=" + Join(ShopCart.GetCartProductFromXml(xml), "ProductID") + ":" + Join(ShopCart.GetCartProductFromXml(xml), "ProductNum") + "\n");
        if (Request["clear"] != null) ShopCart.Clear();
        Response.Write("after=" + ShopCart.GetCartProduct().Rows.Count + "\n");
    }
    else if (job == "adapter")
    {
        SiteDataAdapter da = new SiteDataAdapter(db);
        Response.Write("certs=" + da.GetCert(11, 0, 0, null).Count + "," + da.GetCert(0, 0, 0, null).Count + "\n");
        Response.Write("onecert=" + da.GetOneCert(Convert.ToInt32(Request["cert"])).GetString("Name") + "\n");
        Response.Write("products=" + da.GetProduct(0, 0, 0, Request["keyword"]).Count + "\n");
        Response.Write("right2=" + System.Text.RegularExpressions.Regex.Matches(da.GetModulesHtml("Right", 2), "class='ModuleItem'").Count + "\n");
    }
    else if (job == "sitemgr")
    {
        int id = Convert.ToInt32(Request["id"]);
        string op = Request["op"];
        if (op == "create")
        {
            SiteManager.CreateSite(id, "Test " + id, "t" + id + ".example", "boss", "pw1", 3, new DateTime(2030, 1, 1), Convert.ToInt32(Request["prod"]));
        }
        else if (op == "modify")
        {
            Hashtable f = new Hashtable();
            f["DomainName"] = "new" + id + ".example";
            f["fIDProd"] = 3120;
            SiteManager.ModifySite(id, f);
            Response.Write("fields=" + f["DomainName"] + "\n");
        }
        else if (op == "pass")
        {
            SiteManager.ChangeAdminPass(id, "boss", "pw2");
        }
        else if (op == "delete")
        {
            System.IO.Directory.CreateDirectory(Server.MapPath("/comdata/" + id));
            System.IO.Directory.CreateDirectory(Server.MapPath("/skin/u_" + id));
            SiteManager.DeleteSite(id);
            Response.Write("folders=" + System.IO.Directory.Exists(Server.MapPath("/comdata/" + id)) + "," + System.IO.Directory.Exists(Server.MapPath("/skin/u_" + id)) + "\n");
        }
        DataRow site = SiteManager.GetSite(id);
        if (site != null)
        {
            SNInfo sn = RandNum.GetSNInfo(site["SN"] + "");
            Response.Write("site=" + site["DomainName"] + "," + site["Status"] + "," + site["fIDProd"] + "\nsn=" + sn.Domain + "," + sn.Version + "," + sn.Date.ToString("yyyy-MM-dd") + "\n");
        }
        Response.Write("admin=" + Join(db.GetData("select * from tbl_SiteAdmin where SiteID = " + id + " and Password = '" + Velleto.Common.Cryptography.RC2Encrypt("pw1") + "'"), "Perms") + "|" + Join(db.GetData("select * from tbl_SiteAdmin where SiteID = " + id + " and Password = '" + Velleto.Common.Cryptography.RC2Encrypt("pw2") + "'"), "Perms") + "\n");
        Response.Write("menus=" + Join(db.GetData("select * from tbl_Menu left join tbl_Menu_cn on tbl_Menu.MenuID = tbl_Menu_cn.MenuID_1 where SiteID = " + id + " order by ShowOrder"), "Name") + "\n");
        Response.Write("modules=" + Join(db.GetData("select * from tbl_Modules where SiteID = " + id + " order by ModuleID"), "ModuleType") + "\n");
        Response.Write("names=" + db.ExecuteScalar("select count(*) from tbl_Menu_cn where SiteID_1 = " + id) + "\n");
    }
    else if (job == "restore")
    {
        AutoRestore.DoRestore();
        Response.Write(System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "logs/RestoreLogs/" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", System.Text.Encoding.GetEncoding("gb2312")));
    }
    else if (job == "module")
    {
        ModuleText m = new ModuleText();
        m.SiteID = 1000;
        m.Title = "Saved module";
        m.ShowUrl = Request["showurl"];
        m.Location = "Right";
        m.Publish = 0;
        m.Param_Text = "Text with 'quotes' & <b>tags</b> ]]>";
        m.Save(db);
        int id = Convert.ToInt32(db.ExecuteScalar("select max(ModuleID) from tbl_Modules"));
        ModuleAbstract loaded = ModuleFactory.CreateInstance(id);
        Response.Write("type=" + loaded.ModuleType + "\ntext=" + loaded.ModuleInfo["Param_Text"] + "\nshowurl=" + loaded.ShowUrl + "\ntitle=" + loaded.Title + "\n");
        loaded.Title = "Renamed";
        loaded.Save(db);
        Response.Write("renamed=" + db.ExecuteScalar("select Title from tbl_Modules where ModuleID = " + id) + "\n");
        Response.Write("resaved=" + db.ExecuteScalar("select ShowUrl from tbl_Modules where ModuleID = " + id) + "\n");
        db.ExecuteNonQuery("delete from tbl_Modules where ModuleID = " + id);
    }
    else if (job == "sms")
    {
        Response.Write(Request["mobile"] != null ? Sms.SendMessage(Request["mobile"], Request["msg"]) : Sms.GetSumSms());
    }
    else if (job == "mail")
    {
        Common.SendMail(Request["to"], Request["subject"], Request["body"], null);
        Response.Write("sent");
    }
    else if (job == "sysperm")
    {
        Session["SysUserName"] = Request["user"];
        Session["SysPerms"] = Request["perms"];
        if (Request["user"] == null) Session.Remove("SysUserName");
        SiteBuilder.Web.SysAdmin.Security.CheckPerm(Request["perm"]);
        Response.Write("passed");
    }
    else if (job == "filter")
    {
        Response.Filter = new ResponseFilter(Response.Filter, new Hashtable());
        Response.Write("a" + new string('\u4e2d', 40000) + "{#SiteName#}");
        Response.Flush();
    }
    else if (job == "wappager")
    {
        Response.Write(new Pager(10, 5, 1, 30, "page") { IsWap = true }.GetPageList("/3g/list.aspx")[0]);
    }
    else if (job == "flash")
    {
        // a FWS header: RECT of 15-bit fields Xmin=0 Xmax=width*20 Ymin=0 Ymax=height*20
        int[] fields = { 15, 0, Convert.ToInt32(Request["w"]) * 20, 0, Convert.ToInt32(Request["h"]) * 20 };
        byte[] swf = new byte[] { 70, 87, 83, 6, 30, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
        int bit = 64;
        for (int f = 0; f < fields.Length; f++)
        {
            for (int j = (f == 0 ? 4 : 14); j >= 0; j--, bit++)
            {
                if (((fields[f] >> j) & 1) == 1) swf[bit / 8] |= (byte)(0x80 >> (bit % 8));
            }
        }
        System.IO.File.WriteAllBytes(Server.MapPath("/home/test/x.swf"), swf);
        Response.Write(Common.GetImageHtml("/home/test/x.swf"));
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