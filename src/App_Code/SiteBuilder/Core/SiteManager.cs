/*
 * Provisions, reads, updates and removes a hosted site and its data. CreateSite inserts the
 * tbl_Site row. For a positive SiteID it then adds the admin account, five default menus with
 * their names, and the default page modules through CreateDefaultModules, and finally reloads the
 * row through GetSite. Each method opens its own DbLib from Common.GetDbLib and closes it before
 * returning, so the nested calls run on separate connections. CreateSite and ModifySite both
 * derive the SN column from RandNum.CreRan, using the product ID and the expiry date. DeleteSite
 * removes the site's folders and then its rows in every matching table.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Collections;
using SiteBuilder.Modules;
using Velleto.Db;
using SiteBuilder.Web;

namespace SiteBuilder.Core
{
    /// <summary>
    /// 管理企业站点
    /// </summary>
    public class SiteManager
    {
        #region =========== ManageSite ===========

        /// <summary>
        /// 删除一个站点
        /// </summary>
        /// <param name="SiteID">站点标识</param>
        public static void DeleteSite(int SiteID)
        {
            // Site files live in comdata\<SiteID> under the application base directory. The
            // recursive delete removes the folder with all of its contents, and the Exists check
            // skips sites that have no folder.
            string directory = System.AppDomain.CurrentDomain.BaseDirectory + @"comdata\" + SiteID;
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
            directory = System.AppDomain.CurrentDomain.BaseDirectory + @"skin\u_" + SiteID;
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
            #region 删除表记录
            DbLib lib = Common.GetDbLib();
            lib.Open();
            // sp_tables filtered to TABLE_TYPE 'TABLE' lists the database's tables, so the cleanup
            // below covers every matching table without a hardcoded list.
            string strSQL = "sp_tables @TABLE_TYPE=\"'TABLE'\"";
            DataTable dt = lib.GetData(strSQL);
            foreach (DataRow dr in dt.Rows)
            {
                string table = dr["TABLE_NAME"].ToString();
                // Only tables whose names start with tbl_ or Count_ are touched, so any new table
                // holding per-site rows must use one of these prefixes to be cleared here.
                if (table.StartsWith("tbl_") || table.StartsWith("Count_"))
                {
                    // Each table is tried once with SiteID and once with SiteID_1. A table that
                    // lacks the column makes its statement throw, and the exception is swallowed
                    // so the loop moves on; a table keyed by either column is therefore cleared.
                    strSQL = "delete from " + table + " where SiteID = " + SiteID;
                    try
                    {
                        lib.ExecuteNonQuery(strSQL);
                    }
                    catch (System.Exception)
                    {
                    }
                    // SiteID_1 is the key column of the per-language name tables, as the
                    // tbl_Menu_cn insert in CreateSite shows.
                    strSQL = "delete from " + table + " where SiteID_1 = " + SiteID;
                    try
                    {
                        lib.ExecuteNonQuery(strSQL);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            lib.Close();
            #endregion
        }

        /// <summary>
        /// 获取站点资料
        /// </summary>
        /// <param name="SiteID">站点标识</param>
        /// <returns>站点信息</returns>
        public static DataRow GetSite(int SiteID)
        {
            DbLib lib = Common.GetDbLib();
            lib.Open();
            // Whatever Common.GetLeftByLang returns for tbl_Site with its SiteID and SiteID_1
            // columns is placed between the table name and the where clause, so select * returns
            // any columns that text brings in.
            string strSQL = "select * from tbl_Site " + Common.GetLeftByLang("tbl_Site", "SiteID", "SiteID_1")
                + " where SiteID = " + SiteID;
            DataTable dt = lib.GetData(strSQL);
            // The connection is closed before the rows are checked. The returned DataRow stays
            // usable because it belongs to the filled DataTable.
            lib.Close();
            // Returns null when no row matches; ModifySite indexes the result directly, so it
            // needs the site to exist.
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        ///创建一个站点
        /// </summary>
        /// <param name="SiteID">站点标识</param>
        /// <param name="SiteName">站点名称</param>
        /// <param name="Domain">站点域名</param>
        /// <param name="AdminUser">管理员用户名</param>
        /// <param name="AdminPass">管理员密码</param>
        /// <param name="Status">站点状态</param>
        /// <param name="ExTime">过期时间,系统管理审核时填写。过期时间以后，站点无法访问。</param>
        /// <param name="fIDProd">产品ID</param>
        /// <returns>新创建的站点</returns>
        public static DataRow CreateSite(int SiteID, string SiteName, string Domain, string AdminUser, string AdminPass, int Status, System.DateTime ExTime, int fIDProd)
        {
            DbLib lib = Common.GetDbLib();
            lib.Open();
            DataRow drSite = null;
            Hashtable ht = new Hashtable();
            ht["SiteID"] = SiteID;
            ht["DomainName"] = Domain;
            ht["Status"] = Status;
            ht["CrTime"] = System.DateTime.Now;
            ht["ExTime"] = ExTime;
            ht["fIDProd"] = fIDProd;
            // The SN comes from RandNum.CreRan with a fixed prefix string, a type code and the
            // expiry formatted as yyyy-MM-dd. Product IDs above 3102 give type 2 and all others
            // give type 1, so 3102 gives 1 and 3103 gives 2. ModifySite also has a type 0 case
            // above 3110, so such a product gets type 2 here and type 0 after its first
            // ModifySite.
            ht["SN"] = RandNum.CreRan("SELREVIA.NET", fIDProd > 3102 ? "2" : "1", ExTime.ToString("yyyy-MM-dd"));
            lib.Insert("tbl_Site", ht);
            // The tbl_Site row is inserted for any SiteID, but the admin, menus and modules are
            // created only when SiteID is positive; otherwise the method returns null.
            if (SiteID > 0)
            {
                ht = new Hashtable();
                ht["SiteID"] = SiteID;
                ht["UserName"] = AdminUser;
                // ChangeAdminPass stores new passwords through the same RC2Encrypt call, so the
                // two methods should stay in step.
                ht["Password"] = Velleto.Common.Cryptography.RC2Encrypt(AdminPass);
                ht["RealName"] = "系统管理员";
                ht["Perms"] = "SysAdm";
                ht["Status"] = 1;
                lib.Insert("tbl_SiteAdmin", ht);

                // 创建站点默认菜单
                ht = new Hashtable();
                // One Hashtable is reused for all five menu rows. Only Type and ShowOrder change
                // on each pass, so SiteID, ParentID 0, Target and IsShow are shared by every row.
                ht["SiteID"] = SiteID;
                ht["ParentID"] = 0;
                ht["Target"] = "_self";
                ht["IsShow"] = 1;
                // menuTypes and menuNames are parallel arrays and must keep the same length and
                // order. Index i gives ShowOrder i + 1, so Home is 1 and GuestBook is 5.
                int[] menuTypes = new int[] { (int)Constants.PageType.Home, (int)Constants.PageType.Product, (int)Constants.PageType.Article, (int)Constants.PageType.Intro, (int)Constants.PageType.GuestBook };
                string[] menuNames = new string[] { "首页", "产品介绍", "新闻资讯", "关于我们", "客户留言" };
                for (int i = 0; i < menuTypes.Length; i++)
                {
                    ht["Type"] = menuTypes[i];
                    ht["ShowOrder"] = i + 1;
                    lib.Insert("tbl_Menu", ht);
                    // The new MenuID is read back as the largest MenuID for this site. This picks
                    // the row just inserted only while no other menu insert for the same site runs
                    // at the same time. The ID then keys the name row in tbl_Menu_cn through
                    // MenuID_1, alongside SiteID_1.
                    int menuID = Convert.ToInt32(lib.ExecuteScalar("select max(MenuID) from tbl_Menu where SiteID = " + SiteID));
                    Hashtable htName = new Hashtable();
                    htName["MenuID_1"] = menuID;
                    htName["SiteID_1"] = SiteID;
                    htName["Name"] = menuNames[i];
                    lib.Insert("tbl_Menu_cn", htName);
                }

                // Modules are created after the menus and before the reload. CreateDefaultModules
                // opens and closes its own connection.
                CreateDefaultModules(SiteID, fIDProd);

                drSite = GetSite(SiteID);
            }
            lib.Close();
            return drSite;
        }

        /// <summary>
        /// 创建站点默认模块
        /// </summary>
        /// <param name="SiteID">站点标识</param>
        /// <param name="fIDProd">产品ID</param>
        public static void CreateDefaultModules(int SiteID, int fIDProd)
        {
            DbLib lib = Common.GetDbLib();
            // Every module's Save receives this same lib, so all the inserts below run on the one
            // connection opened here and closed at the end.
            lib.Open();

            #region 初试化模块

            // Product IDs above 3102 also get a member login box as the first left-column module
            // on the home page. Other sites start their home left column at ShowOrder 2.
            if (fIDProd > 3102)
            {
                ModuleUserLogin muLogin = new ModuleUserLogin();
                muLogin.SiteID = SiteID;
                muLogin.Title = "会员登录";
                muLogin.ShowTitle = 1;
                muLogin.Border = 0;
                // Home-page modules pass Cur with /home/index.aspx. The later sections pass
                // ALLType with a section path, and the banner passes ALL with an empty path.
                muLogin.ShowUrl = ModuleFactory.GetModuleShowUrl("Cur", "/home/index.aspx");
                muLogin.Publish = 1;
                // Location is stored as a string, so the value from GetModuleLocation is
                // concatenated with an empty string to convert it.
                muLogin.Location = ModuleFactory.GetModuleLocation("Left") + "";
                muLogin.ShowOrder = 1;
                muLogin.Save(lib);
            }

            ModuleProductCls mpc = new ModuleProductCls();
            mpc.SiteID = SiteID;
            mpc.Title = "产品分类";
            mpc.ShowTitle = 1;
            mpc.Border = 0;
            mpc.ShowUrl = ModuleFactory.GetModuleShowUrl("Cur", "/home/index.aspx");
            mpc.Publish = 1;
            mpc.Location = ModuleFactory.GetModuleLocation("Left") + "";
            mpc.ShowOrder = 2;
            mpc.Param_ClassID = 0;
            mpc.Param_RepeatNum = 1;
            mpc.Param_SubRepeatNum = 1;

            mpc.Save(lib);

            ModuleText mt = new ModuleText();
            mt.SiteID = SiteID;
            mt.Title = "联系方式";
            mt.ShowTitle = 1;
            mt.Border = 0;
            mt.ShowUrl = ModuleFactory.GetModuleShowUrl("Cur", "/home/index.aspx");
            mt.Publish = 1;
            mt.Location = ModuleFactory.GetModuleLocation("Left") + "";
            mt.ShowOrder = 3;
            mt.Param_Text = "展示您的联系方式";

            mt.Save(lib);

            ModuleNewsList mnl = new ModuleNewsList();
            mnl.SiteID = SiteID;
            mnl.Title = "公司新闻";
            mnl.ShowTitle = 1;
            mnl.Border = 0;
            mnl.ShowUrl = ModuleFactory.GetModuleShowUrl("Cur", "/home/index.aspx");
            mnl.Publish = 1;
            // The home page's Main column is ordered news at 1, company intro at 2 and latest
            // products at 3.
            mnl.Location = ModuleFactory.GetModuleLocation("Main") + "";
            mnl.ShowOrder = 1;
            mnl.Param_ClassID = 0;
            mnl.Param_ShowNum = 4;
            mnl.Param_RepeatNum = 2;
            mnl.Save(lib);

            ModuleText mt1 = new ModuleText();
            mt1.SiteID = SiteID;
            mt1.Title = "公司简介";
            mt1.ShowTitle = 1;
            mt1.Border = 0;
            mt1.ShowUrl = ModuleFactory.GetModuleShowUrl("Cur", "/home/index.aspx");
            mt1.Publish = 1;
            mt1.Location = ModuleFactory.GetModuleLocation("Main") + "";
            mt1.ShowOrder = 2;
            // The text keeps the $[DataAdapter.GetComIntro(300)] token as literal characters; this
            // method stores it without expanding it.
            mt1.Param_Text = "<P>$[DataAdapter.GetComIntro(300)]</P>其他说明情况";

            mt1.Save(lib);

            ModuleProductList mpl = new ModuleProductList();
            mpl.SiteID = SiteID;
            mpl.Title = "最新产品";
            mpl.ShowTitle = 1;
            mpl.Border = 0;
            mpl.ShowUrl = ModuleFactory.GetModuleShowUrl("Cur", "/home/index.aspx");
            mpl.Publish = 1;
            mpl.Location = ModuleFactory.GetModuleLocation("Main") + "";
            mpl.ShowOrder = 3;
            mpl.Param_ClassID = 0;
            mpl.Param_ShowNum = 4;
            mpl.Param_RepeatNum = 2;

            mpl.Save(lib);
            //--Banner

            ModuleImage mi = new ModuleImage();
            mi.SiteID = SiteID;
            mi.Title = "banner";
            mi.ShowTitle = 0;
            mi.Border = 0;
            // Unlike the other modules, the banner sets neither Publish nor ShowOrder, so both
            // keep whatever values ModuleImage starts with. Its Src and Url are empty strings.
            mi.ShowUrl = ModuleFactory.GetModuleShowUrl("ALL", "");
            mi.Location = ModuleFactory.GetModuleLocation("Banner") + "";
            mi.Param_ExpandAttr = "banner";
            mi.Param_Src = "";
            mi.Param_UrlTarget = "_self";
            mi.Param_Url = "";

            mi.Save(lib);

            #region 添加产品模块

            ModuleProductCls mpc1 = new ModuleProductCls();
            mpc1.SiteID = SiteID;
            mpc1.Title = "产品分类";
            mpc1.ShowTitle = 1;
            mpc1.Border = 0;
            // The product section repeats a category list, a search box and a latest-products
            // list, all tied to ALLType with /home/product.
            mpc1.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/product");
            mpc1.Publish = 1;
            mpc1.Location = ModuleFactory.GetModuleLocation("Left") + "";
            mpc1.ShowOrder = 1;
            mpc1.Param_ClassID = 0;
            mpc1.Param_RepeatNum = 1;
            mpc1.Param_SubRepeatNum = 1;

            mpc1.Save(lib);

            ModuleProductSearch mps1 = new ModuleProductSearch();

            mps1.SiteID = SiteID;
            mps1.Title = "产品搜索";
            mps1.ShowTitle = 1;
            mps1.Border = 0;
            mps1.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/product");
            mps1.Publish = 1;
            mps1.Location = ModuleFactory.GetModuleLocation("Left") + "";
            mps1.ShowOrder = 2;

            mps1.Save(lib);

            ModuleProductList mpl1 = new ModuleProductList();
            mpl1.SiteID = SiteID;
            mpl1.Title = "最新产品";
            mpl1.ShowTitle = 1;
            mpl1.Border = 0;
            mpl1.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/product");
            mpl1.Publish = 1;
            mpl1.Location = ModuleFactory.GetModuleLocation("Main") + "";
            mpl1.ShowOrder = 3;
            mpl1.Param_ClassID = 0;
            mpl1.Param_ShowNum = 4;
            mpl1.Param_RepeatNum = 2;

            mpl1.Save(lib);

            #endregion 添加产品模块

            //--添加公司新闻模块

            #region ModuleNewsCls

            ModuleNewsCls mnc = new ModuleNewsCls();
            mnc.SiteID = SiteID;
            mnc.Title = "新闻分类";
            mnc.ShowTitle = 1;
            mnc.Border = 0;
            // The news section follows the same pattern under /home/news: categories and search on
            // the left, and the latest news in Main.
            mnc.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/news");
            mnc.Publish = 1;
            mnc.Location = ModuleFactory.GetModuleLocation("Left") + "";
            mnc.ShowOrder = 1;
            mnc.Param_ClassID = 0;
            mnc.Param_RepeatNum = 1;
            mnc.Param_SubRepeatNum = 1;

            mnc.Save(lib);

            ModuleNewsSearch mns = new ModuleNewsSearch();
            mns.SiteID = SiteID;
            mns.Title = "资讯搜索";
            mns.ShowTitle = 1;
            mns.Border = 0;
            mns.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/news");
            mns.Publish = 1;
            mns.Location = ModuleFactory.GetModuleLocation("Left") + "";
            mns.ShowOrder = 2;

            mns.Save(lib);

            ModuleNewsList mnl1 = new ModuleNewsList();
            mnl1.SiteID = SiteID;
            mnl1.Title = "最新资讯";
            mnl1.ShowTitle = 1;
            mnl1.Border = 0;
            mnl1.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/news");
            mnl1.Publish = 1;
            mnl1.Location = ModuleFactory.GetModuleLocation("Main") + "";
            mnl1.ShowOrder = 1;
            mnl1.Param_ClassID = 0;
            mnl1.Param_ShowNum = 4;
            mnl1.Param_RepeatNum = 2;

            mnl1.Save(lib);

            #endregion ModuleNewsCls

            #region 下载模块

            ModuleDownCls mdc = new ModuleDownCls();
            mdc.SiteID = SiteID;
            mdc.Title = "下载分类";
            mdc.ShowTitle = 1;
            mdc.Border = 0;
            mdc.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/down");
            mdc.Publish = 1;
            mdc.Location = ModuleFactory.GetModuleLocation("Left") + "";
            mdc.ShowOrder = 1;
            mdc.Param_ClassID = 0;
            mdc.Param_RepeatNum = 1;
            mdc.Param_SubRepeatNum = 1;

            mdc.Save(lib);

            // The download list sets no Param_RepeatNum, unlike the product and news lists.
            ModuleDownList mdl = new ModuleDownList();
            mdl.SiteID = SiteID;
            mdl.Title = "最新下载";
            mdl.ShowTitle = 1;
            mdl.Border = 0;
            mdl.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/down");
            mdl.Publish = 1;
            mdl.Location = ModuleFactory.GetModuleLocation("Main") + "";
            mdl.ShowOrder = 1;
            mdl.Param_ClassID = 0;
            mdl.Param_ShowNum = 4;

            mdl.Save(lib);

            #endregion 下载模块

            #region 留言模块

            ModuleText mt3 = new ModuleText();
            mt3.SiteID = SiteID;
            mt3.Title = "留言中心";
            mt3.ShowTitle = 1;
            mt3.Border = 0;
            mt3.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/guestbook");
            mt3.Publish = 1;
            mt3.Location = ModuleFactory.GetModuleLocation("Left") + "";
            // The links are relative, so they resolve against the address of the page that shows
            // the module.
            mt3.Param_Text = "<DIV style='PADDING-BOTTOM:5px;PADDING-LEFT:5px;PADDING-RIGHT:5px;PADDING-TOP:5px'><A href='guestbook.aspx'>发表留言</A><br><A href='guestbookindex.aspx'>查看留言</A></DIV>";
            mt3.ShowOrder = 1;

            mt3.Save(lib);

            #endregion 留言模块

            #region 联系我们

            ModuleText mt4 = new ModuleText();
            mt4.SiteID = SiteID;
            mt4.Title = "关于我们";
            mt4.ShowTitle = 1;
            mt4.Border = 0;
            // Param_Text is built by appending one padded DIV link per company page, eight in all,
            // from Intro.aspx through Link.aspx.
            mt4.ShowUrl = ModuleFactory.GetModuleShowUrl("ALLType", "/home/Contact.aspx");
            mt4.Publish = 1;
            mt4.Location = ModuleFactory.GetModuleLocation("Left") + "";
            mt4.Param_Text = "<DIV style='PADDING-BOTTOM: 5px; PADDING-LEFT: 5px; PADDING-RIGHT: 5px; PADDING-TOP: 5px'><A href='Intro.aspx'>公司简介</A> </DIV>";
            mt4.Param_Text = mt4.Param_Text + "<DIV style='PADDING-BOTTOM: 5px; PADDING-LEFT: 5px; PADDING-RIGHT: 5px; PADDING-TOP: 5px'><A href='Contact.aspx'>联系我们</A> </DIV>";
            mt4.Param_Text = mt4.Param_Text + "<DIV style='PADDING-BOTTOM: 5px; PADDING-LEFT: 5px; PADDING-RIGHT: 5px; PADDING-TOP: 5px'><A href='Culture.aspx'>企业文化</A> </DIV>";
            mt4.Param_Text = mt4.Param_Text + "<DIV style='PADDING-BOTTOM: 5px; PADDING-LEFT: 5px; PADDING-RIGHT: 5px; PADDING-TOP: 5px'><A href='Growth.aspx'>成长历程</A> </DIV>";
            mt4.Param_Text = mt4.Param_Text + "<DIV style='PADDING-BOTTOM: 5px; PADDING-LEFT: 5px; PADDING-RIGHT: 5px; PADDING-TOP: 5px'><A href='Qualification.aspx'>资质证书</A> </DIV>";
            mt4.Param_Text = mt4.Param_Text + "<DIV style='PADDING-BOTTOM: 5px; PADDING-LEFT: 5px; PADDING-RIGHT: 5px; PADDING-TOP: 5px'><A href='Certificate.aspx'>荣誉证书</A> </DIV>";
            mt4.Param_Text = mt4.Param_Text + "<DIV style='PADDING-BOTTOM: 5px; PADDING-LEFT: 5px; PADDING-RIGHT: 5px; PADDING-TOP: 5px'><A href='Jobs.aspx'>人才招聘</A> </DIV>";
            mt4.Param_Text = mt4.Param_Text + "<DIV style='PADDING-BOTTOM: 5px; PADDING-LEFT: 5px; PADDING-RIGHT: 5px; PADDING-TOP: 5px'><A href='Link.aspx'>友情链接</A> </DIV>";
            mt4.ShowOrder = 1;
            mt4.Save(lib);

            #endregion 联系我们

            #endregion 初试化模块

            lib.Close();
        }

        /// <summary>
        /// 修改站点属性
        /// </summary>
        /// <param name="SiteID">要修改属性的站点标识</param>
        /// <param name="Fields">要修改的属性</param>
        public static void ModifySite(int SiteID, Hashtable Fields)
        {
            DbLib lib = Common.GetDbLib();
            lib.Open();
            // The caller's Fields are written first, so the GetSite call below reads the updated
            // fIDProd and ExTime when it recomputes SN. The column names are the Hashtable keys.
            lib.Update("tbl_Site", Fields, "SiteID = " + SiteID);
            DataRow dr = GetSite(SiteID);
            // The type code is 0 above 3110, 2 above 3102, and 1 otherwise; for example, 3100
            // gives 1, 3105 gives 2 and 3111 gives 0.
            string siteType = Convert.ToInt32(dr["fIDProd"]) > 3102 ? "2" : "1";
            if (Convert.ToInt32(dr["fIDProd"]) > 3110)
            {
                siteType = "0";
            }
            string newSN = RandNum.CreRan("SELREVIA.NET", siteType, Convert.ToDateTime(dr["ExTime"]).ToString("yyyy-MM-dd"));
            // Fields is reassigned to a new Hashtable that holds only SN, so the second update
            // writes just that column and the caller's Hashtable is left as passed.
            Fields = new Hashtable();
            Fields["SN"] = newSN;
            lib.Update("tbl_Site", Fields, "SiteID = " + SiteID);
            lib.Close();
        }

        /// <summary>
        /// 修改站点管理员密码
        /// </summary>
        /// <param name="SiteID">站点标识</param>
        /// <param name="AdminUser">要修改密码的管理员</param>
        /// <param name="AdminPass">新的管理员密码</param>
        public static void ChangeAdminPass(int SiteID, string AdminUser, string AdminPass)
        {
            DbLib lib = Common.GetDbLib();
            lib.Open();
            Hashtable ht = new Hashtable();
            ht["Password"] = Velleto.Common.Cryptography.RC2Encrypt(AdminPass);
            // A null user becomes an empty string, and single quotes are doubled so the name stays
            // inside the quoted SQL literal; for example, a'b becomes a''b.
            string safeUser = (AdminUser ?? "").Replace("'", "''");
            // Both SiteID and UserName must match, so only that site's account changes. If the
            // name does not exist, no row is updated.
            lib.Update("tbl_SiteAdmin", ht, "SiteID = " + SiteID + " AND UserName = '" + safeUser + "'");
            lib.Close();
        }

        #endregion
    }
}
