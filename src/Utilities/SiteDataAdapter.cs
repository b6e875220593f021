/*
 * Serves a site's page rendering with content for the current SiteID: product, article, download,
 * link and cert rows, menus, image and language-switch HTML, and rendered modules. The constructor
 * takes a DbLib and captures the current HttpContext objects and the site record from
 * Common.GetSiteInfo, whose SiteID scopes every query. Category and menu trees load on first use
 * into dictionaries keyed by ParentID, and list queries expand a ClassID to itself plus its direct
 * children through GetClassSql. Single-record lookups are kept in DataCache for the instance's
 * lifetime. Modules load once, are filtered by position, and are rendered through HTML templates
 * with this adapter passed in so they can call back into its data methods.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Velleto.Db;
using Velleto.Common;
using SiteBuilder.Modules;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

namespace SiteBuilder.Web
{
    /// <summary>
    /// All state is per instance and none is static, so a new adapter starts with empty caches and
    /// unloaded trees, while reusing one instance across calls avoids repeated queries.
    /// </summary>
    public class SiteDataAdapter
    {
        #region 变量

        private HttpRequest Request;
        private HttpResponse Response;
        private HttpServerUtility Server;
        private HttpSessionState Session;
        private DbLib db;
        private DataReaderEx SiteInfo;
        /// <summary>
        /// Each of these four maps a ParentID to its child rows, kept in ShowOrder. Null means not
        /// yet loaded, and the matching Get or Disp method loads it on first use. GetClassDisp
        /// treats key 0 as the top level.
        /// </summary>
        private Dictionary<int, List<DataRow>> NewsClsDic;
        private Dictionary<int, List<DataRow>> ProClsDic;
        private Dictionary<int, List<DataRow>> DownClsDic;
        private Dictionary<int, List<DataRow>> MenuDic;

        /// <summary>
        /// Published modules from LoadModules. This stays null until GetModulesHtml or
        /// GetSingleModuleHtml first needs it, and the list order is the render order.
        /// </summary>
        private List<ModuleAbstract> Modules;

        /// <summary>
        /// 数据缓存变量
        /// </summary>
        private Dictionary<string, DataReaderEx> DataCache;
        #endregion

        #region 属性
        /// <summary>
        /// 当前站点信息
        /// </summary>
        public DataReaderEx WebSiteInfo
        {
            get
            {
                return this.SiteInfo;
            }
        }

        /// <summary>
        /// 数据库连接
        /// </summary>
        public DbLib DbFactory
        {
            get
            {
                return this.db;
            }
        }

        /// <summary>
        /// 是否启用网上商城
        /// </summary>
        public bool EnableShop
        {
            get
            {
                // The SN from the site record is decoded by RandNum.GetSNInfo on every read.
                // Nothing here is cached.
                SNInfo snInfo = RandNum.GetSNInfo(SiteInfo.GetString("SN"));
                // True only when the site's EnableShop column equals 1 and the decoded SN passes
                // SNInfo.IsBusinessVersion. Either check failing gives false.
                return SiteInfo.GetInt("EnableShop") == 1 && SNInfo.IsBusinessVersion(snInfo);
            }
        }
        #endregion

        #region 构造函数

        public SiteDataAdapter(DbLib dbfactory)
        {
            // Needs a live request: HttpContext.Current is dereferenced directly, so constructing
            // this outside a request throws a NullReferenceException.
            Request = System.Web.HttpContext.Current.Request;
            Response = System.Web.HttpContext.Current.Response;
            Server = System.Web.HttpContext.Current.Server;
            Session = System.Web.HttpContext.Current.Session;

            this.db = null;
            // The site record comes from Common.GetSiteInfo, not from dbfactory, and its SiteID
            // filters every query in this class.
            this.SiteInfo = Common.GetSiteInfo();

            NewsClsDic = null;
            ProClsDic = null;
            DownClsDic = null;
            MenuDic = null;
            Modules = null;
            // Entries are added and never removed, so a record stays as first read for as long as
            // this object lives.
            DataCache = new Dictionary<string, DataReaderEx>();

            this.db = dbfactory;
        }
        #endregion

        #region 获取公司简介
        public string GetComIntro(int len)
        {
            // Only the first single-page row of the Intro page type for this site is read. The
            // text from Common.GetLeftByLang is spliced between the table name and the WHERE
            // clause, as in the other queries.
            DataTable dt = db.GetData("select top 1 * from tbl_SinglePage " + Common.GetLeftByLang("tbl_SinglePage", "PageID", "PageID_1") + " where SiteID = " + this.SiteInfo.GetInt("SiteID") + " AND PageType = " + (int)Core.Constants.PageType.Intro + "");
            DataReaderEx drd = new DataReaderEx(dt);
            if (drd.RowCount > 0)
            {
                // A positive len strips tags and then cuts via Common.TrimLen. Zero or a negative
                // len returns the whole tag-stripped text. When no row exists, the result is an
                // empty string.
                if (len > 0)
                {
                    return Common.TrimLen(Util.StripTags(drd.GetString("Content")), len);
                }
                else
                {
                    return Util.StripTags(drd.GetString("Content"));
                }
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region 列表类别SQL语句获取函数
        /// <summary>
        /// Builds a parenthesised OR list of the class and the rows passed in, which is one level
        /// of children only. For example, ClassID 5 with children 7 and 9 gives " ( ClassID = 5 OR
        /// ClassID = 7 OR ClassID = 9)". A null list gives " ( ClassID = 5)".
        /// </summary>
        public string GetClassSql(List<DataRow> SubClsList, int ClassID)
        {
            string sql = " ( ClassID = " + ClassID; ;
            if (SubClsList != null)
            {
                for (int i = 0; i < SubClsList.Count; i++)
                {
                    sql += " OR ClassID = " + SubClsList[i]["ClassID"];
                }
            }

            sql = sql + ")";
            return sql;
        }
        #endregion

        #region 获取类别导航
        /// <summary>
        /// Walks two levels from key 0. A top-level match returns a link to the current path with
        /// ?ClassID. A second-level match returns the parent link plus the child name as plain
        /// text. Deeper classes, a dictionary without key 0, or no match all give an empty string.
        /// IDs are compared by their string form, so oClassID may be an int or a string.
        /// </summary>
        public string GetClassDisp(Dictionary<int, List<DataRow>> ClassDic, object oClassID)
        {
            if (ClassDic.ContainsKey(0))
            {
                foreach (DataRow dr1 in ClassDic[0])
                {
                    // The parent link is built before the match test because the second-level
                    // branch reuses it as the prefix.
                    string classstr = " -> <a href='" + Request.Url.AbsolutePath + "?ClassID=" + dr1["ClassID"] + "'>" + dr1["Name"].ToString() + "</a>";
                    if (dr1["ClassID"].ToString() == oClassID.ToString())
                    {
                        return classstr;
                    }
                    else
                    {
                        int ClsID2 = Convert.ToInt32(dr1["ClassID"]);
                        if (ClassDic.ContainsKey(ClsID2))
                        {
                            foreach (DataRow dr2 in ClassDic[ClsID2])
                            {
                                if (dr2["ClassID"].ToString() == oClassID.ToString())
                                {
                                    classstr = classstr + " -> " + dr2["Name"].ToString();
                                    return classstr;
                                }
                            }
                        }
                    }
                }
            }
            return "";
        }
        #endregion

        #region 获取产品列表
        public List<DataRow> GetProduct(int ClassID, int offset, int num, string Keyword)
        {
            // Only Status = 1 rows of this site are listed. A ClassID of zero or less adds no
            // class filter.
            string sql = "SiteID = " + SiteInfo.GetString("SiteID") + " AND Status = 1 ";
            if (ClassID > 0)
            {
                sql = sql + " AND " + GetClassSql(GetProductCls(ClassID), ClassID);
            }
            if (Keyword != "" && Keyword != null)
            {
                // Quotes are doubled so the keyword stays inside the single-quoted LIKE patterns
                // built on the next line.
                Keyword = Keyword.Replace("'", "''");
                sql = sql + " AND (Name like '%" + Keyword + "%' OR Model like '%" + Keyword + "%' OR Content like '%" + Keyword + "%' OR Color like '%" + Keyword + "%')";
            }
            // Rows come back newest ProductID first, with offset and num passed to db.GetData
            // alongside the query. The rows are copied into a List so every list method returns
            // the same shape.
            DataTable dt = db.GetData("select * from tbl_Product " + Common.GetLeftByLang("tbl_Product", "ProductID", "ProductID_1") + " where " + sql + " order by ProductID DESC", offset, num);
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(dr);
            }
            return list;
        }
        #endregion

        public DataReaderEx GetOneProduct(int ProductID)
        {
            // The key is "product_" plus the id. An empty result is cached too, so a missing
            // product is queried once per instance, and callers must check the reader for rows.
            string key = "product_" + ProductID;
            if (DataCache.ContainsKey(key))
            {
                return DataCache[key];
            }
            else
            {
                string sql = "SiteID = " + SiteInfo.GetString("SiteID") + " AND Status = 1 ";
                sql += " AND ProductID = " + ProductID;
                DataTable dt = db.GetData("select * from tbl_Product " + Common.GetLeftByLang("tbl_Product", "ProductID", "ProductID_1") + " where " + sql);
                DataCache[key] = new DataReaderEx(dt);
                return DataCache[key];
            }
        }
        #region 获取新闻列表
        public List<DataRow> GetNews(int ClassID, int offset, int num, string Keyword)
        {
            // Same filter as GetProduct, but the keyword searches only Title and Content.
            string sql = "SiteID = " + SiteInfo.GetString("SiteID") + " AND Status = 1 ";
            if (ClassID > 0)
            {
                sql = sql + " AND " + GetClassSql(GetNewsCls(ClassID), ClassID);
            }
            if (Keyword != "" && Keyword != null)
            {
                Keyword = Keyword.Replace("'", "''");
                sql = sql + " AND (Title like '%" + Keyword + "%' OR Content like '%" + Keyword + "%')";
            }
            // Articles are ordered by UpTime, newest first.
            DataTable dt = db.GetData("select * from tbl_Article " + Common.GetLeftByLang("tbl_Article", "ArticleID", "ArticleID_1") + " where " + sql + " order by UpTime DESC", offset, num);
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(dr);
            }
            return list;
        }
        #endregion
        public DataReaderEx GetOneNews(int NewsID)
        {
            // Cached under "news_" plus the id. An empty result is cached the same way as in
            // GetOneProduct.
            string key = "news_" + NewsID;
            if (DataCache.ContainsKey(key))
            {
                return DataCache[key];
            }
            else
            {
                string sql = "SiteID = " + SiteInfo.GetString("SiteID") + " AND Status = 1 ";
                sql += " AND ArticleID = " + NewsID;
                DataTable dt = db.GetData("select * from tbl_Article " + Common.GetLeftByLang("tbl_Article", "ArticleID", "ArticleID_1") + " where " + sql);
                DataCache[key] = new DataReaderEx(dt);
                return DataCache[key];
            }
        }

        #region 获取下载列表
        public List<DataRow> GetDownload(int ClassID, int offset, int num, string Keyword)
        {
            // Same filter as GetNews, scoped to tbl_Down and its own class tree.
            string sql = "SiteID = " + SiteInfo.GetString("SiteID") + " AND Status = 1 ";
            if (ClassID > 0)
            {
                sql = sql + " AND " + GetClassSql(GetDownloadCls(ClassID), ClassID);
            }
            if (Keyword != "" && Keyword != null)
            {
                Keyword = Keyword.Replace("'", "''");
                sql = sql + " AND (Title like '%" + Keyword + "%' OR Content like '%" + Keyword + "%')";
            }
            // Downloads are ordered by CrTime, newest first.
            DataTable dt = db.GetData("select * from tbl_Down " + Common.GetLeftByLang("tbl_Down", "DownID", "DownID_1") + " where " + sql + " order by CrTime DESC", offset, num);
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(dr);
            }
            return list;
        }
        #endregion

        public DataReaderEx GetOneDownload(int DownID)
        {
            // Cached under "down_" plus the id. Empty results stay cached as well.
            string key = "down_" + DownID;
            if (DataCache.ContainsKey(key))
            {
                return DataCache[key];
            }
            else
            {
                string sql = "SiteID = " + SiteInfo.GetString("SiteID") + " AND Status = 1 ";
                sql += " AND DownID = " + DownID;
                DataTable dt = db.GetData("select * from tbl_Down " + Common.GetLeftByLang("tbl_Down", "DownID", "DownID_1") + " where " + sql);
                DataCache[key] = new DataReaderEx(dt);
                return DataCache[key];
            }
        }
        #region 获取友情链接列表
        public List<DataRow> GetFriendLink(int type, int offset, int num, string Keyword)
        {
            // Unlike the content lists, there is no Status filter here and no language text is
            // spliced in. A type of zero or less lists every link type.
            string sql = "SiteID = " + SiteInfo.GetString("SiteID") + " ";
            if (type > 0)
            {
                sql = sql + " AND Type = " + type;
            }
            if (Keyword != "" && Keyword != null)
            {
                Keyword = Keyword.Replace("'", "''");
                sql = sql + " AND (Name like '%" + Keyword + "%' OR Url like '%" + Keyword + "%')";
            }
            // Rows are sorted by Type descending only, so order within one type is left to the
            // database.
            DataTable dt = db.GetData("select * from tbl_Links where " + sql + " order by Type DESC", offset, num);
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(dr);
            }
            return list;
        }
        #endregion

        #region 获取资质认证列表
        public List<DataRow> GetCert(int type, int offset, int num, string Keyword)
        {
            // There is no Status filter. A type of zero or less lists all CertType values.
            string sql = "SiteID = " + SiteInfo.GetString("SiteID") + " ";
            if (type > 0)
            {
                sql = sql + " AND CertType = " + type;
            }
            if (Keyword != "" && Keyword != null)
            {
                Keyword = Keyword.Replace("'", "''");
                sql = sql + " AND (Name like '%" + Keyword + "%' OR Intro like '%" + Keyword + "%')";
            }
            DataTable dt = db.GetData("select * from tbl_Cert " + Common.GetLeftByLang("tbl_Cert", "CertID", "CertID_1") + " where " + sql + " order by CertType DESC", offset, num);
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(dr);
            }
            return list;
        }
        public DataReaderEx GetOneCert(int CertID)
        {
            // Cached under "cert_" plus the id. The query has no Status filter, unlike the
            // product, news and download lookups.
            string key = "cert_" + CertID;
            if (DataCache.ContainsKey(key))
            {
                return DataCache[key];
            }
            else
            {
                string sql = "SiteID = " + SiteInfo.GetString("SiteID");
                sql += " AND CertID = " + CertID;
                DataTable dt = db.GetData("select * from tbl_Cert " + Common.GetLeftByLang("tbl_Cert", "CertID", "CertID_1") + " where " + sql);
                DataCache[key] = new DataReaderEx(dt);
                return DataCache[key];
            }
        }
        #endregion

        #region 获取产品类别
        /// <summary>
        /// Groups every product class row of the site by ParentID. Rows arrive ordered by ShowOrder
        /// and each is appended, so every child list keeps ShowOrder. Calling it again replaces the
        /// dictionary.
        /// </summary>
        public void LoadProductCls()
        {
            string sql;
            sql = "select * from tbl_ProductClass " + Common.GetLeftByLang("tbl_ProductClass", "ClassID", "ClassID_1") + " where SiteID = " + SiteInfo.GetInt("SiteID") + " order by ShowOrder";
            DataTable dt = db.GetData(sql);
            this.ProClsDic = new Dictionary<int, List<DataRow>>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // ParentID must convert to an int, since Convert.ToInt32 throws on DBNull.
                int parentid = Convert.ToInt32(dt.Rows[i]["ParentID"]);
                List<DataRow> curlist = new List<DataRow>();
                if (ProClsDic.ContainsKey(parentid))
                {
                    curlist = ProClsDic[parentid];
                }
                curlist.Add(dt.Rows[i]);
                ProClsDic[parentid] = curlist;
            }
        }

        /// <summary>
        /// Returns the direct children of ClassID, or null when it has none. GetClassSql accepts
        /// that null.
        /// </summary>
        public List<DataRow> GetProductCls(int ClassID)
        {
            if (this.ProClsDic == null)
            {
                LoadProductCls();
            }
            if (this.ProClsDic.ContainsKey(ClassID))
            {
                return this.ProClsDic[ClassID];
            }
            return null;
        }

        #endregion

        #region 获取价格

        public decimal GetProductPrice(DataRow drProductInfo)
        {
            // Concatenating with "" turns null or DBNull into an empty string, which returns 0.
            string strPrice = drProductInfo["Price"] + "";
            if (strPrice == "")
                return 0;
            else
                return Convert.ToDecimal(strPrice);
        }
        #endregion

        /// <summary>
        /// Loads the product tree first if needed, because GetClassDisp reads the dictionary
        /// directly.
        /// </summary>
        public string GetProductClsDisp(object ClassID)
        {
            if (this.ProClsDic == null)
            {
                LoadProductCls();
            }
            return GetClassDisp(this.ProClsDic, ClassID);
        }

        #region 获取文章类别
        /// <summary>
        /// Same grouping as LoadProductCls, applied to article classes.
        /// </summary>
        public void LoadNewsCls()
        {
            string sql;
            sql = "select * from tbl_ArticleClass " + Common.GetLeftByLang("tbl_ArticleClass", "ClassID", "ClassID_1") + " where SiteID = " + SiteInfo.GetInt("SiteID") + " order by ShowOrder";
            DataTable dt = db.GetData(sql);
            NewsClsDic = new Dictionary<int, List<DataRow>>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int parentid = Convert.ToInt32(dt.Rows[i]["ParentID"]);
                List<DataRow> curlist = new List<DataRow>();
                if (NewsClsDic.ContainsKey(parentid))
                {
                    curlist = NewsClsDic[parentid];
                }
                curlist.Add(dt.Rows[i]);
                NewsClsDic[parentid] = curlist;
            }
        }
        #endregion

        /// <summary>
        /// Loads only published modules of this site, in ShowOrder. A row for which
        /// ModuleFactory.CreateInstance returns null is dropped.
        /// </summary>
        public void LoadModules()
        {
            string sql = "select * from tbl_Modules where SiteID = " + SiteInfo.GetString("SiteID") + " and Publish = 1 order by ShowOrder";
            DataTable dt = db.GetData(sql);

            Modules = new List<ModuleAbstract>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ModuleAbstract ModuleObj = ModuleFactory.CreateInstance(dt.Rows[i]);
                if (ModuleObj != null)
                {
                    Modules.Add(ModuleObj);
                }
            }
        }

        /// <summary>
        /// Returns the direct article subclasses of ClassID, or null when there are none.
        /// </summary>
        public List<DataRow> GetNewsCls(int ClassID)
        {
            if (this.NewsClsDic == null)
            {
                LoadNewsCls();
            }
            if (this.NewsClsDic.ContainsKey(ClassID))
            {
                return this.NewsClsDic[ClassID];
            }
            return null;
        }

        /// <summary>
        /// Loads the article tree on first use, then builds the crumb through GetClassDisp.
        /// </summary>
        public string GetNewsClsDisp(object ClassID)
        {
            if (this.NewsClsDic == null)
            {
                LoadNewsCls();
            }
            return GetClassDisp(this.NewsClsDic, ClassID);
        }

        #region 获取下载类别
        /// <summary>
        /// Same grouping as LoadProductCls, applied to download classes.
        /// </summary>
        public void LoadDownloadCls()
        {
            string sql;
            sql = "select * from tbl_DownClass " + Common.GetLeftByLang("tbl_DownClass", "ClassID", "ClassID_1") + " where SiteID = " + SiteInfo.GetInt("SiteID") + " order by ShowOrder";
            DataTable dt = db.GetData(sql);
            DownClsDic = new Dictionary<int, List<DataRow>>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int parentid = Convert.ToInt32(dt.Rows[i]["ParentID"]);
                List<DataRow> curlist = new List<DataRow>();
                if (DownClsDic.ContainsKey(parentid))
                {
                    curlist = DownClsDic[parentid];
                }
                curlist.Add(dt.Rows[i]);
                DownClsDic[parentid] = curlist;
            }
        }

        /// <summary>
        /// Returns the direct download subclasses of ClassID, or null when there are none.
        /// </summary>
        public List<DataRow> GetDownloadCls(int ClassID)
        {
            if (this.DownClsDic == null)
            {
                LoadDownloadCls();
            }
            if (this.DownClsDic.ContainsKey(ClassID))
            {
                return this.DownClsDic[ClassID];
            }
            return null;
        }

        /// <summary>
        /// Loads the download tree on first use, then builds the crumb through GetClassDisp.
        /// </summary>
        public string GetDownClsDisp(object ClassID)
        {
            if (this.DownClsDic == null)
            {
                LoadDownloadCls();
            }
            return GetClassDisp(this.DownClsDic, ClassID);
        }
        #endregion


        #region 获取菜单
        /// <summary>
        /// Fills MenuDic with visible rows only. Each row's Url is rewritten by Type in the
        /// in-memory DataTable before the rows are grouped by ParentID. This method makes no update
        /// call, so the rewritten Url lives only in these rows.
        /// </summary>
        public void LoadMenu()
        {
            string sql;
            sql = "select * from tbl_Menu " + Common.GetLeftByLang("tbl_Menu", "MenuID", "MenuID_1") + " where SiteID = " + SiteInfo.GetInt("SiteID") + " order by ShowOrder asc";
            DataTable dt = db.GetData(sql);
            MenuDic = new Dictionary<int, List<DataRow>>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int showFlag = Convert.ToInt32(dt.Rows[i]["IsShow"]);
                // Rows with IsShow below 1 are skipped entirely, so their children still appear
                // under their ParentID even though the parent itself is not listed.
                if (showFlag < 1)
                {
                    continue;
                }
                int parentid = Convert.ToInt32(dt.Rows[i]["ParentID"]);
                List<DataRow> curlist = new List<DataRow>();
                if (MenuDic.ContainsKey(parentid))
                {
                    curlist = MenuDic[parentid];
                }
                // A null or empty ContentID stays 0, which selects the index page rather than a
                // list page in the branches below.
                int ContentID = 0;
                if (dt.Rows[i]["ContentID"] + "" != "")
                {
                    ContentID = Convert.ToInt32(dt.Rows[i]["ContentID"]);
                }

                // Prefixing "0" lets a null or empty Type convert to 0. A stored 3, for example,
                // becomes "03" and then 3.
                int Type = Convert.ToInt32("0" + dt.Rows[i]["Type"]);
                if (Type == (int)Core.Constants.PageType.Home)
                {
                    dt.Rows[i]["Url"] = "index.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.Product)
                {
                    dt.Rows[i]["Url"] = "ProductIndex.aspx";
                    if (ContentID > 0)
                    {
                        // For example, a Product menu with ContentID 12 gets ProductList-12.aspx,
                        // while ContentID 0 leaves ProductIndex.aspx.
                        dt.Rows[i]["Url"] = "ProductList-" + ContentID + ".aspx";
                    }
                }
                else if (Type == (int)Core.Constants.PageType.Article)
                {
                    dt.Rows[i]["Url"] = "NewsIndex.aspx";
                    if (ContentID > 0)
                    {
                        dt.Rows[i]["Url"] = "NewsList-" + ContentID + ".aspx";
                    }
                }
                else if (Type == (int)Core.Constants.PageType.Download)
                {
                    dt.Rows[i]["Url"] = "DownIndex.aspx";
                    if (ContentID > 0)
                    {
                        dt.Rows[i]["Url"] = "DownList-" + ContentID + ".aspx";
                    }
                }
                else if (Type == (int)Core.Constants.PageType.GuestBook)
                {
                    dt.Rows[i]["Url"] = "GuestBookIndex.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.Intro)
                {
                    dt.Rows[i]["Url"] = "Intro.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.ContactInfo)
                {
                    dt.Rows[i]["Url"] = "Contact.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.Culture)
                {
                    dt.Rows[i]["Url"] = "Culture.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.Histology)
                {
                    dt.Rows[i]["Url"] = "Histology.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.Growth)
                {
                    dt.Rows[i]["Url"] = "Growth.aspx";
                }

                else if (Type == (int)Core.Constants.PageType.Qualification)
                {
                    dt.Rows[i]["Url"] = "Qualification.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.Certificate)
                {
                    dt.Rows[i]["Url"] = "Certificate.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.Jobs)
                {
                    dt.Rows[i]["Url"] = "Jobs.aspx";
                }
                else if (Type == (int)Core.Constants.PageType.Customize && dt.Rows[i]["Url"] + "" == "" && ContentID > 0)
                {
                    // A Customize row keeps its own Url when one is set. Only a blank Url with a
                    // positive ContentID is replaced by Content-<id>.aspx. A Type matching none of
                    // these branches keeps its stored Url.
                    dt.Rows[i]["Url"] = "Content-" + ContentID + ".aspx";
                }
                curlist.Add(dt.Rows[i]);
                MenuDic[parentid] = curlist;
            }
        }

        /// <summary>
        /// Returns the visible, URL-rewritten children of ParentID, or null when there are none.
        /// </summary>
        public List<DataRow> GetMenu(int ParentID)
        {
            if (this.MenuDic == null)
            {
                LoadMenu();
            }
            if (this.MenuDic.ContainsKey(ParentID))
            {
                return this.MenuDic[ParentID];
            }
            return null;
        }
        #endregion

        #region 显示图片
        public string GetImageHtml(string img, string type, int width)
        {
            // Appending "" turns a null img into an empty string, so it takes the fallback below.
            img = img + "";
            string imgtag = "";
            if (img != "")
            {
                // For example, SiteID 8, type "product" and img "a.jpg" give
                // ../comdata/8/product/a.jpg. Common.GetImageHtml then builds the tag using width.
                imgtag = string.Format("../comdata/{0}/{1}/{2}", this.SiteInfo.GetInt("SiteID"), type, img);
            }
            else
            {
                imgtag = "../images/nopic.gif";
            }
            return Common.GetImageHtml(imgtag, width);
        }

        public string GetLogoHtml()
        {
            return GetLogoHtml(true);
        }
        /// <summary>
        /// The logo path has no type folder, just ../comdata/&lt;SiteID&gt;/&lt;Logo&gt;, and it
        /// falls back to a default image. The result is always wrapped in the span with id
        /// SiteSysLogo, linked to the site root only when HasLink is true.
        /// </summary>
        public string GetLogoHtml(bool HasLink)
        {
            string imgtag = "";
            if (SiteInfo.GetString("Logo").Length > 0)
            {
                imgtag = "../comdata/" + SiteInfo.GetString("SiteID") + "/" + SiteInfo.GetString("Logo");
            }
            else
            {
                imgtag = "../images/default_logo.gif";
            }

            string tmpstr = "";
            if (HasLink)
            {
                tmpstr = "<a href='/'>" + Common.GetImageHtml(imgtag) + "</a>";
            }
            else
            {
                tmpstr = Common.GetImageHtml(imgtag);
            }
            tmpstr = "<span id='SiteSysLogo'>" + tmpstr + "</span>";
            return tmpstr;
        }

        public string GetBannerHtml(int BannerWidth)
        {
            string imgtag = "";
            if (SiteInfo.GetString("Banner").Length > 0)
            {
                imgtag = "../comdata/" + SiteInfo.GetString("SiteID") + "/" + SiteInfo.GetString("Banner");
            }
            else
            {
                imgtag = "../images/default_banner.gif";
            }
            // The anchor always uses BannerLink, even when that field is empty.
            return "<a href='" + SiteInfo.GetString("BannerLink") + "'>" + Common.GetImageHtml(imgtag, BannerWidth) + "</a>";
        }

        /// <summary>
        /// Returns nothing when the SN is not a business version. Otherwise the link shows whenever
        /// the current language is not "cn", since an empty language already differs from "cn".
        /// </summary>
        public string GetGBLink()
        {
            SNInfo snInfo = RandNum.GetSNInfo(SiteInfo.GetString("SN"));
            if (!SNInfo.IsBusinessVersion(snInfo))
            {
                return "";
            }
            HttpSessionState Session = System.Web.HttpContext.Current.Session;
            if (Common.GetCurrentLang() != "cn" || Common.GetCurrentLang() == "")
            {
                return "<a href='../home/?Lang=cn'><image src='/images/ico_gb2312.gif' border='0' align='absmiddle' title='切换到简体中文'></a>";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Shows the traditional-Chinese switch on business versions whenever the current language
        /// is not "big5".
        /// </summary>
        public string GetBIG5Link()
        {
            SNInfo snInfo = RandNum.GetSNInfo(SiteInfo.GetString("SN"));
            if (!SNInfo.IsBusinessVersion(snInfo))
            {
                return "";
            }
            HttpSessionState Session = System.Web.HttpContext.Current.Session;
            if (Common.GetCurrentLang() != "big5")
            {
                return "<a href='../home/?Lang=big5'><image src='/images/ico_big5.gif' border='0' align='absmiddle' title='切换到繁体中文'></a>";
            }
            else
            {
                return "";
            }
        }

        public string GetENLink()
        {
            SNInfo snInfo = RandNum.GetSNInfo(SiteInfo.GetString("SN"));
            // The English switch needs both a business-version SN and EnableEnglish equal to "1".
            if (!SNInfo.IsBusinessVersion(snInfo) || SiteInfo.GetString("EnableEnglish") != "1")
            {
                return "";
            }
            HttpSessionState Session = System.Web.HttpContext.Current.Session;
            if (Common.GetCurrentLang() != "en")
            {
                return "<a href='../home/?Lang=en'><image src='/images/en.gif' border='0' align='absmiddle' title='Enter English'></a>";
            }
            else
            {
                return "";
            }
        }

        public string Get3GLink(string LinkStyle)
        {
            string title = "";
            // The label is chosen before the business check, and that check can still return an
            // empty string.
            if (Common.GetCurrentLang() == "en")
            {
                title = "Mobile";
            }
            else
            {
                title = "手机站";
            }
            SNInfo snInfo = RandNum.GetSNInfo(SiteInfo.GetString("SN"));
            if (!SNInfo.IsBusinessVersion(snInfo))
            {
                return "";
            }
            // A value starting with "css#" becomes a class attribute, so "css#nav" gives
            // class='nav'. Anything else is placed in a style attribute. A null LinkStyle throws
            // here.
            if (LinkStyle.StartsWith("css#"))
            {
                LinkStyle = "class='" + LinkStyle.Substring(4) + "'";
            }
            else
            {
                LinkStyle = "style='" + LinkStyle + "'";
            }
            return "<a href='../3g/' " + LinkStyle + "><image src='../images/3g.gif' border='0' align='absmiddle' title='切换到手机站'>  " + title + "</a>";
        }
        #endregion

        #region 显示模块
        public string GetModulesHtml(string Postion, int MaxNum)
        {
            StringBuilder sb = new StringBuilder("");
            // The raw Postion string is written first in a hidden div, ahead of any module HTML.
            sb.Append("<div name='LoadedModules' style='display:none'>" + Postion + "</div>");

            // Positions are lowercased, split on commas and trimmed, so "Left, Top" matches a
            // Location of "left" or "TOP".
            string postions = Postion.ToLower();
            string[] lstposition = postions.Split(',');
            List<string> PositionList = new List<string>();
            for (int i = 0; i < lstposition.Length; i++)
            {
                PositionList.Add(lstposition[i].Trim());
            }
            if (this.Modules == null)
            {
                LoadModules();
            }
            int shown = 0; //已显示的模块数
            for (int i = 0; i < Modules.Count; i++)
            {
                if (PositionList.Contains(Modules[i].Location.ToLower()))
                {
                    if (!ModuleFactory.CanShow(Modules[i]))
                    {
                        continue;
                    }
                    sb.Append(GetModuleHtml(Modules[i]));
                    // A MaxNum of zero or less means no limit. The counter rises only for modules
                    // that passed CanShow and were rendered, so a MaxNum of 2 stops after the
                    // second shown module.
                    if (MaxNum > 0 && ++shown >= MaxNum)
                    {
                        break;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wraps one rendered module in a div with id module_&lt;ModuleID&gt; and isDragItem, then
        /// adds a clearing div after it.
        /// </summary>
        private string GetModuleHtml(ModuleAbstract ModuleObj)
        {
            StringBuilder sb = new StringBuilder();

            string tmplstr = "";
            try
            {
                // Any exception from Common.GetTemplate falls back to reading
                // skin\modules\<ModuleType>.html under the application base directory. An
                // exception from that read propagates to the caller.
                tmplstr = Common.GetTemplate("modules/" + ModuleObj.ModuleType + ".html");
            }
            catch
            {
                tmplstr = System.AppDomain.CurrentDomain.BaseDirectory + "\\skin\\modules\\" + ModuleObj.ModuleType + ".html";
                tmplstr = Util.ReadFile(tmplstr);
            }
            sb.Append("<div class='ModuleItem' id='module_" + ModuleObj.ModuleID + "' isDragItem='true'>");
            // Removes table rows that render empty, such as "<tr> </tr>". Only whitespace between
            // the tags matches.
            Regex r = new Regex("<tr>\\s*</tr>", RegexOptions.IgnoreCase);
            // Render receives the template and this adapter, so a module can call the data methods
            // above while rendering.
            sb.Append(r.Replace(ModuleObj.Render(tmplstr, this), ""));
            sb.Append("</div>");
            sb.Append("<div style='clear:both;margin-bottom:2px;'></div>");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the first loaded module whose ModuleID matches, or an empty string when none
        /// does. Unlike GetModulesHtml, it skips ModuleFactory.CanShow and ignores Location.
        /// </summary>
        public string GetSingleModuleHtml(int ModuleID)
        {
            if (this.Modules == null)
            {
                LoadModules();
            }
            for (int i = 0; i < Modules.Count; i++)
            {
                if (Modules[i].ModuleID == ModuleID)
                {
                    return GetModuleHtml(Modules[i]);
                }
            }
            return "";
        }
        #endregion

    }
}
