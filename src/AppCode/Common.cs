/*
 * Holds shared helpers for a multi-site ASP.NET Web Forms application, built around one cached
 * site row per client connection. InitWebData picks the site from an InitSiteID value, from the
 * request host, or, in single-site mode, takes the first row, and stores it in a static concurrent
 * dictionary keyed by remote address and port. GetSiteInfo reads that entry back, and skin
 * selection, template loading and rendering, page config, mail and the language-table writers all
 * call it. Language comes from a Lang request value or cookie and selects the _en or _cn side
 * tables and the attribute read from a shared XML document. The rest covers uploads, image markup,
 * HTTP fetches, logging and control binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data;
using System.Web;
using System.Xml;
using System.Net;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;
using System.Web.SessionState;
using System.IO;
using System.Runtime.CompilerServices;

using Velleto.Common;
using Velleto.Db;

//本站通用函数体
namespace SiteBuilder.Web
{
    /// <summary>
    /// All members are static and most read HttpContext.Current, so they expect to run on a request
    /// thread; WriteLog is the one that tolerates a missing context.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Language document shared by all requests, loaded lazily by InitWebData and queried by
        /// lag; both take a lock on this same instance, so loading and node lookups never overlap.
        /// </summary>
        static XmlDocument xml_dm = new XmlDocument();

        static Dictionary<string, DbLib> DicConn = new Dictionary<string,DbLib>();

        //多个请求同时读写，用线程安全的字典
        static ConcurrentDictionary<string, DataReaderEx> DicSiteInfo = new ConcurrentDictionary<string, DataReaderEx>();

        /// <summary>
        /// Static and shared across all requests; InitWebData rewrites it from the serial check on
        /// each request it handles. When true, the site query ignores both host and id and takes
        /// the first tbl_Site row.
        /// </summary>
        public static bool SingleWeb = true;
        static string NeedVersion = "1.0";
        public static string CopyRight = "<b>本网站技术由 <a href='http://www.sitevendor.example/' target='_blank' class='copyright'>建站王|示例科技</a> 提供</b>";
        
        public static string Notice = "<img src='/images/xz.jpg' border='0' alt='建站王免费版须知' />";
          

        /// <summary>
        /// 取链接数据库
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DbLib GetDbLib()
        {
            // Connection string and driver come from the DbConnString and DbDriver app settings.
            // The connection is opened before it is returned, so the caller owns closing it; every
            // caller in this class calls Close.
            DbLib db = new DbLib(ConfigurationManager.AppSettings["DbConnString"], ConfigurationManager.AppSettings["DbDriver"]);

            db.Open();

            return db;
        }

        /// <summary>
        /// 检查用户是否已经登录
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WebUserIsLogin()
        {
            // Login is judged only by whether the WebUserID session key is set; no other user data
            // is checked.
            HttpRequest Request = HttpContext.Current.Request;
            HttpResponse Response = HttpContext.Current.Response;
            System.Web.SessionState.HttpSessionState Session = HttpContext.Current.Session;
            HttpServerUtility Server = HttpContext.Current.Server;

            //从会话对象中取用户信息
            if (Session["WebUserID"] == null)
            {
                //没有登录
                string si_url = Request.RawUrl;
                // Caching is turned off so a browser or proxy does not replay this redirect after
                // the user has signed in.
                Response.Cache.SetNoStore();
                Response.CacheControl = "no-cache";
                // Setting top.location sends the whole window, not just an inner frame, to the
                // login page. BackUrl is URL-encoded so its own query string survives;
                // /admin/a.aspx?id=5 travels as %2fadmin%2fa.aspx%3fid%3d5.
                Response.Write("<script>top.location='Login.aspx?BackUrl=" + Server.UrlEncode(si_url) + "';</script>");
                // Response.End stops the page with a ThreadAbortException, so no code after a call
                // to this method runs for an anonymous user.
                Response.End();
            }
        }

        /// <summary>
        /// 清除站点数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Clear()
        {
            //加载当前站点信息
            HttpRequest Request = HttpContext.Current.Request;
            string ip_key = Request.ServerVariables["REMOTE_ADDR"] + ":" + Request.ServerVariables["REMOTE_PORT"];
            if (DicSiteInfo.ContainsKey(ip_key))
            {
                DicSiteInfo[ip_key] = null;
                DataReaderEx removed;
                // Only TryRemove takes the entry out. Afterwards GetSiteInfo for this key
                // transfers to the NoExists error page until InitWebData caches a row again.
                DicSiteInfo.TryRemove(ip_key, out removed);
            }
        }

        /// <summary>
        /// 初始化Web站点数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitWebData()
        {
            //语言.

            //语言文件只加载一次，读写都锁住共用的文档
            string xmlLang = System.AppDomain.CurrentDomain.BaseDirectory + "/config/lang.config";
            // The language file is loaded once per application. A null DocumentElement means
            // nothing has been loaded yet, and the lock keeps two first requests from loading at
            // the same time.
            lock (xml_dm)
            {
                if (xml_dm.DocumentElement == null) xml_dm.Load(xmlLang);
            }

            HttpRequest Request = HttpContext.Current.Request;
            HttpResponse Response = HttpContext.Current.Response;

            // Appending "" turns a null into an empty string before ToLower is called.
            string abs_url = (Request.Url.AbsoluteUri + "").ToLower();

            // Only requests for /index.aspx, or URLs containing /admin/, /home/, /home1/ or /3g/,
            // go on to resolve the site. Every other request returns after the language load and
            // keeps whatever row is already cached for its key.
            bool isIgnore = (Request.Path.ToLower() == "/index.aspx"
                || abs_url.IndexOf("/admin/") > -1
                || abs_url.IndexOf("/home/") > -1
                || abs_url.IndexOf("/home1/") > -1
                || abs_url.IndexOf("/3g/") > -1
                );

            if (!isIgnore) return;

            //取当前域名
            string domainname = (Request.Url.Host + "").ToLower();

            //从QueryString及Cookie中取站点编号
            string initSiteId = Validate.SafeRequest("InitSiteID", true);
            // A query value wins; the InitSiteID cookie written at the end of this method is the
            // fallback.
            if (initSiteId == "" && Request.Cookies["InitSiteID"] != null)
            {
                initSiteId = Request.Cookies["InitSiteID"].Value;
            }

            int parsedSiteId;
            // A value that int.TryParse rejects, such as "12a", is dropped so that the host name
            // decides instead, and only a parsed number is concatenated into the SQL.
            if (initSiteId != "" && !int.TryParse(initSiteId, out parsedSiteId))
            {
                initSiteId = "";
            }

            string sn = RandNum.ReadFileSN();
            SNInfo snInfo = RandNum.GetSNInfo(sn);
            // Multi-site mode needs serial info that is non-null, passes Validate and has Version
            // "9"; any other outcome falls back to single-site mode.
            if (snInfo != null && snInfo.Validate() && snInfo.Version == "9")
            {
                SingleWeb = false;
            }
            else
            {
                SingleWeb = true;
            }

            // The language join is placed before WHERE, and each branch below appends its own
            // condition after it.
            string sqlSite = "select * from tbl_Site " + GetLeftByLang("tbl_Site", "SiteID", "SiteID_1") + " where ";

            if (initSiteId != "")
            {
                // An explicit site id takes priority over any host matching.
                sqlSite += " tbl_Site.SiteID = " + initSiteId;
            }
            else
            {
                //和系统域名的匹配
                if (domainname.IndexOf("."+ConfigurationManager.AppSettings["SysDomain"]) > -1)
                {
                    // The pattern matches a host that starts with "w", then digits, an optional
                    // "a" and a dot; group 1 holds the digits. With SysDomain example.com,
                    // "w123.example.com" and "w123a.example.com" both give SiteID = 123.
                    Regex ex = new Regex(@"^w{1}(\d+){1}a?\.{1}", RegexOptions.IgnoreCase);
                    MatchCollection matches = ex.Matches(domainname);
                    if (matches.Count > 0 && matches[0].Groups.Count >= 2)
                    {
                        string siteid = matches[0].Groups[1].ToString();
                        sqlSite += " SiteID = " + siteid;
                    }
                    else
                    {
                        // Without the numbered prefix, the full host must equal DomainName. Single
                        // quotes are doubled for the SQL literal.
                        sqlSite += " DomainName = '" + domainname.Replace("'", "''") + "'";
                    }
                }
                else
                {
                    string dns1 = ""; //带www
                    string dns2 = ""; //不带www
                    if (domainname.StartsWith("www."))
                    {
                        dns1 = domainname;
                        dns2 = domainname.Substring(4);
                    }
                    else
                    {
                        if (domainname.StartsWith("3g."))
                        {
                            domainname = domainname.Substring(3);

                            if (domainname.StartsWith("www."))
                            {
                                dns1 = domainname;
                                dns2 = domainname.Substring(4);
                            }

                        }
                        else
                        {
                            dns1 = "www." + domainname;
                            dns2 = domainname;
                        }
                    }

                    //convert
                    dns1 = Velleto.Domain.PunycodeEx.Decode(dns1);
                    dns2 = Velleto.Domain.PunycodeEx.Decode(dns2);

                    // Appending "" guards against a null from the decode step before quotes are
                    // doubled.
                    dns1 = (dns1 + "").Replace("'", "''");
                    dns2 = (dns2 + "").Replace("'", "''");

                    sqlSite = sqlSite + " ( DomainName = '" + dns1 + "' OR DomainName like '%,"+dns1+",%' OR DomainName like '%,"+dns1+"' OR DomainName like '"+dns1+",%' "
                       + " OR DomainName = '" + dns2 + "' OR DomainName like '%," + dns2 + ",%' OR DomainName like '%," + dns2 + "' OR DomainName like '" + dns2 + ",%') ";
                }
            }

            if (SingleWeb)
            {
                // This replaces the whole query built above, so in single-site mode the id, the
                // cookie and the host have no effect.
                sqlSite = "select top 1 * from tbl_Site " + GetLeftByLang("tbl_Site", "SiteID", "SiteID_1") + "";
            }

            DbLib db = GetDbLib();

            DataTable dt = db.GetData(sqlSite);

            // When no row matches, nothing is cached. A later GetSiteInfo on this key then fails
            // unless an earlier entry is still present.
            if (dt.Rows.Count > 0)
            {
                DataReaderEx reader_tmp = new DataReaderEx(dt);

                //缓存站点数据
                string ip_key = Request.ServerVariables["REMOTE_ADDR"] + ":" + Request.ServerVariables["REMOTE_PORT"];
                // The indexer overwrites any earlier entry for the same address and port.
                DicSiteInfo[ip_key] = reader_tmp;

                // The cookie has no expiry, so it lasts for the browser session. Later requests
                // without InitSiteID in the query select the same site through the id branch.
                Response.Cookies.Add(new HttpCookie("InitSiteID", reader_tmp.GetString("SiteID")));

            }

            db.Close();
        }

        /// <summary>
        /// 取当前语言
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentLang()
        {
            //对应3G
            HttpRequest Request = HttpContext.Current.Request;
            HttpResponse Response = HttpContext.Current.Response;
            System.Web.SessionState.HttpSessionState Session = HttpContext.Current.Session;

            // The HttpRequest indexer searches the query string, form, cookies and server
            // variables. An existing Lang cookie is therefore found here too and written back with
            // the same value.
            if (Request["Lang"] != null)
            {
                Response.Cookies.Add(new HttpCookie("Lang", Request["Lang"]));
            }

            // The result is "" when no source supplies Lang; GetLeftByLang and lag treat "" as
            // Chinese.
            string lang = "";
            if (Request["Lang"] != null)
            {
                lang = Request["Lang"];
            }
            else
            {
                if (Request.Cookies["Lang"] != null)
                {
                    lang = Request.Cookies["Lang"].Value;
                }
                else
                {
                    lang = "";
                }
            }

            return lang;
        }

        /// <summary>
        /// 替换自定义的skinsrc为当前模板的资源目录
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReplaceTemplateHtml(string html)
        {
            // Always applies the big5 conversion check.
            return ReplaceTemplateHtml(html, true);
        }


        /// <summary>
        /// 替换自定义的skinsrc为当前模板的资源目录
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReplaceTemplateHtml(string html, bool TransLang)
        {
            if (TransLang && Common.GetCurrentLang() == "big5")
            {
                // The conversion is applied to the whole HTML before skin paths are rewritten, so
                // the rewrite below works on the converted text.
                html = Velleto.Common.Iconv.Trans(html, 0);
            }

            string skinRoot = "skin";
            DataReaderEx siteinfo = GetSiteInfo();
            // Sites whose fIDProd is 3101 or 3103 use the skin.old root. GetTemplate makes the
            // same test, and the two must stay in step or the page and its resources would come
            // from different roots.
            if (siteinfo.GetInt("fIDProd") == 3101 || siteinfo.GetInt("fIDProd") == 3103)
            {
                skinRoot = "skin.old";
            }

            // Every "skinsrc" becomes an absolute path under the current skin; with skin "blue",
            // "skinsrc/a.css" becomes "/skin/blue/skinsrc/a.css".
            html = html.Replace("skinsrc", "/" + skinRoot + "/" + GetSkin() + "/skinsrc");

            // This undoes a double prefix created when the HTML already held a full path.
            // "/skin/blue/skinsrc" first becomes "/skin/blue//skin/blue/skinsrc"; group 0 is that
            // whole run and group 2 is "/skin/blue/skinsrc". Only the first match is used, but
            // Replace then fixes every copy of that exact string.
            Regex rg = new Regex(@"(/skin[^/\\]*/[\w/]+(/skin[^/\\]*/[\w/]+/skinsrc))", RegexOptions.IgnoreCase);
            Match m = rg.Match(html);
            if (m.Success)
            {
                if (m.Groups.Count >= 3)
                {
                    string s1 = m.Groups[0].Value;
                    string s2 = m.Groups[2].Value;
                    html = html.Replace(s1, s2);
                }
            }

            return html;
        }


        /// <summary>
        /// 取站点模板根目录
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSkin()
        {
            HttpRequest Request = HttpContext.Current.Request;
            //默认使用
            System.Web.SessionState.HttpSessionState Session = HttpContext.Current.Session;

            // Priority rises from the site row's Skin column, to the session value, to a skin
            // request value.
            string skin = GetSiteInfo().GetString("Skin");

            if (Session["skin"] != null)
            {
                skin = "" + Session["skin"];
            }

            //用户指定模板，以queryString为准，只取模板目录名
            if (Request["skin"] != null)
            {
                // Every character other than letters, digits, underscore and hyphen is removed, so
                // "../blue" becomes "blue". The result is kept in the session so later pages use
                // the same skin without the parameter.
                skin = Regex.Replace(Request["skin"], @"[^\w\-]", "");
                Session["skin"] = skin;
            }

            // An empty result, including one where every character was removed, falls back to
            // "default".
            if (skin.Length == 0)
            {
                skin = "default";
            }

            return skin;
        }

        /// <summary>
        /// 取当前模板页面
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTemplate(string TemplateFileName)
        {
            HttpServerUtility Server = HttpContext.Current.Server;
            //构建模板文件

            string skinRoot = "skin";
            DataReaderEx siteinfo = GetSiteInfo();
            if (siteinfo.GetInt("fIDProd") == 3101 || siteinfo.GetInt("fIDProd") == 3103)
            {
                skinRoot = "skin.old";
            }

            // The path is relative, so MapPath resolves it against the requesting page's folder.
            // From /home/list.aspx with skin "blue", "list.html" maps to /skin/blue/list.html.
            string fileName = Server.MapPath("../" + skinRoot + "/" + GetSkin() + "/" + TemplateFileName);

            return Util.ReadFile(fileName);
        }

        /// <summary>
        /// 添加版权声明
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string AddCopyRight(string html)
        {
            // Only the "$[foot]" placeholder is inserted, and nothing is added when it is already
            // there. The placeholder goes before "</body>", or before "</html>" if there is no
            // body close, or at the end; the search is case-sensitive, so "</BODY>" is not found.
            int idx = html.IndexOf("$[foot]");
            if (idx == -1)
            {
                if (idx == -1)
                {
                    idx = html.IndexOf("</body>");
                }

                if (idx == -1)
                {
                    idx = html.IndexOf("</html>");
                }
               

                if (idx > -1)
                {
                    html = html.Insert(idx, "$[foot]");
                }
                else
                {
                    html = html += "$[foot]";
                }
            }

            return html;
        }

        /// <summary>
        /// 添加版权声明
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string AddNotice(string html)
        {
            // Same scheme with "$[top]", tried at "<body>", then "</body>", then "</html>", then
            // the end. The text goes in front of the matched tag, and only a bare "<body>" without
            // attributes matches the first test.
            int idx = html.IndexOf("$[top]");
            if (idx == -1)
            {


                if (idx == -1)
                {
                    idx = html.IndexOf("<body>");
                }

                if (idx == -1)
                {
                    idx = html.IndexOf("</body>");
                }

                if (idx == -1)
                {
                    idx = html.IndexOf("</html>");
                }

               

                if (idx > -1)
                {
                    html = html.Insert(idx, "$[top]");
                }
                else
                {
                    html = html += "$[top]";
                }


            }

            return html;
        }

        /// <summary>
        /// 取站点模板根目录
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWapSkin()
        {


            HttpRequest Request = HttpContext.Current.Request;
            //默认使用
            System.Web.SessionState.HttpSessionState Session = HttpContext.Current.Session;

            // Mirrors GetSkin with the WapSkin column and the wapskin session and request keys;
            // the default is "w001".
            string skin = GetSiteInfo().GetString("WapSkin");

            if (Session["wapskin"] != null)
            {
                skin = "" + Session["wapskin"];
            }

            //用户指定模板，以queryString为准，只取模板目录名
            if (Request["wapskin"] != null)
            {
                skin = Regex.Replace(Request["wapskin"], @"[^\w\-]", "");
                Session["wapskin"] = skin;
            }

            if (skin.Length == 0)
            {
                skin = "w001";
            }

            return skin;
        }

        /// <summary>
        /// 取当前模板页面
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWapTemplate(string TemplateFileName)
        {
            HttpServerUtility Server = HttpContext.Current.Server;
            //构建模板文件
            string fileName = Server.MapPath("/3g/3gskin/" + GetWapSkin() + "/" + TemplateFileName);

            return Util.ReadFile(fileName);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string IncludeWapTemplate(string templatename)
        {

              return IncludeTemplate(templatename, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string IncludeWebTemplate(string templatename)
        {

            return IncludeTemplate(templatename, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string IncludeTemplate(string templatename, bool iswap)
        {
            // A new engine and context are built for each call. Templates can call IncludeTpl or
            // IncludeWapTpl, which re-enter this method, so every nested include opens its own
            // connection.
            Activa.SharpTemplate.SharpTemplate engine = new Activa.SharpTemplate.SharpTemplate<Activa.SharpTemplate.Config.ProMeshHtml>();


            Activa.LazyParser.ParserContext parseContext = new Activa.LazyParser.CSharpContext();

            DbLib db = GetDbLib();
            try
            {
                SiteDataAdapter dataAdapter = new SiteDataAdapter(db);
                // DataAdapter is set before the common values are registered, so templates see
                // both.
                parseContext.Set("DataAdapter", dataAdapter);

                parseContext = ParseCommonTemplate(parseContext);

                //调起文件
                string templatecontent = "";
                if (iswap)
                {
                    templatecontent = Common.GetWapTemplate(templatename);
                }
                else
                {
                    templatecontent = Common.GetTemplate(templatename);
                }

                return engine.Render(engine.Parse(templatecontent), parseContext);
            }
            finally
            {
                // The finally block closes the connection even when loading, parsing or rendering
                // throws.
                db.Close();
            }
        }

        /// <summary>
        /// 向上下文中注册通用数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Activa.LazyParser.ParserContext ParseCommonTemplate(Activa.LazyParser.ParserContext contextin)
        {
            HttpRequest Request = HttpContext.Current.Request;
            HttpResponse Response = HttpContext.Current.Response;
            HttpServerUtility Server = HttpContext.Current.Server;
            System.Web.SessionState.HttpSessionState Session = HttpContext.Current.Session;


            DataReaderEx siteinfo = GetSiteInfo();

            // CharSet is fixed. SiteHttp always uses http with a trailing slash. MetaKey and
            // MetaCon are both filled from the Keyword column.
            contextin.Set("CharSet", "utf-8");
            contextin.Set("SiteName", siteinfo.GetString("SiteName"));
            contextin.Set("SiteHttp", "http://" + Request.Url.Host + "/");
            contextin.Set("MetaKey", siteinfo.GetString("Keyword"));
            contextin.Set("MetaCon", siteinfo.GetString("Keyword"));
            contextin.Set("SiteInfo", siteinfo);
            contextin.Set("Session", HttpContext.Current.Session);

            //可用类型
            contextin.AddType("Common", typeof(SiteBuilder.Web.Common));
            contextin.AddType("Util", typeof(Velleto.Common.Util));


            //注册常用方法
            contextin.AddFunction("Request", typeof(Validate).GetMethod("SafeRequest"), null);
            contextin.AddFunction("CInt", typeof(Convert), "ToInt32");
            contextin.AddFunction("IncludeTpl", typeof(SiteBuilder.Web.Common).GetMethod("IncludeWebTemplate"), null);
            contextin.AddFunction("IncludeWapTpl", typeof(SiteBuilder.Web.Common).GetMethod("IncludeWapTemplate"), null);

            string lang = SiteBuilder.Web.Common.GetCurrentLang();

            // "en" uses English fallback labels, and any other value, including "", uses Chinese
            // ones. A non-empty custom column on the site row overrides either.
            if (lang == "en")
            {

                contextin.Set("CProdNa", siteinfo.GetString("CustomProdNa") != "" ? siteinfo.GetString("CustomProdNa") : "Product");
                contextin.Set("CArtNa", siteinfo.GetString("CustomArtNa") != "" ? siteinfo.GetString("CustomArtNa") : "News");
                contextin.Set("CDownNa", siteinfo.GetString("CustomDownNa") != "" ? siteinfo.GetString("CustomDownNa") : "Download");
                contextin.Set("CIntroNa", siteinfo.GetString("CustomIntroNa") != "" ? siteinfo.GetString("CustomIntroNa") : "Company profile");
            }
            else
            {
                contextin.Set("CProdNa", siteinfo.GetString("CustomProdNa") != "" ? siteinfo.GetString("CustomProdNa") : "产品展示");
                contextin.Set("CArtNa", siteinfo.GetString("CustomArtNa") != "" ? siteinfo.GetString("CustomArtNa") : "新闻资讯");
                contextin.Set("CDownNa", siteinfo.GetString("CustomDownNa") != "" ? siteinfo.GetString("CustomDownNa") : "资源下载");
                contextin.Set("CIntroNa", siteinfo.GetString("CustomIntroNa") != "" ? siteinfo.GetString("CustomIntroNa") : "公司简介");
            }

            return contextin;

        }




        /// <summary>
        /// 取页面配置及正文
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataReaderEx GetSitePageConfig()
        {
            HttpRequest Request = HttpContext.Current.Request;
            HttpResponse Response = HttpContext.Current.Response;
            //取当前配置信息
            string sql_config = "select * from tbl_PageConfig where SiteID = " + GetSiteInfo().GetInt("SiteID");

            DbLib db = GetDbLib();

            DataTable dt1 = db.GetData(sql_config);

            // The data is already in the DataTable, so the connection can close before the reader
            // is built.
            db.Close();

            return new DataReaderEx(dt1);
        }

        /// <summary>
        /// 取站点信息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataReaderEx GetSiteInfo()
        {
            //加载当前站点信息
            HttpRequest Request = HttpContext.Current.Request;
            HttpServerUtility Server = HttpContext.Current.Server;
            HttpResponse Response = HttpContext.Current.Response;
            // Same key format as InitWebData; one client connection sees only the row cached for
            // it.
            string ip_key = Request.ServerVariables["REMOTE_ADDR"] + ":" + Request.ServerVariables["REMOTE_PORT"];
            if (DicSiteInfo.ContainsKey(ip_key))
            {
                int status = DicSiteInfo[ip_key].GetInt("Status");
                // Only Status 1 or 3 counts as active. Any other value sends the request to the
                // NoActive error page.
                if (status != 1 && status != 3)
                {
                    //暂停或锁定状态
                    Server.Transfer("/error.aspx?Type=NoActive");
                    return null;
                }
                return DicSiteInfo[ip_key];
            }
            else
            {
                //不存在站点
                Server.Transfer("/error.aspx?Type=NoExists");
                return null;
            }
        }

        /// <summary>
        /// 设置指定控件的显示文字内容
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetControlText(Control oCtl, string SubCtlID, object value)
        {
            // FindControl searches only the naming container of oCtl. A missing child is ignored
            // without error.
            Control oSubCtl = oCtl.FindControl(SubCtlID);
            if (oSubCtl != null)
            {
                // The properties are tried in this order, and the first one that exists is set. A
                // Label gets Text, a hidden input gets Value and a generic HTML element gets
                // InnerHtml. A value of the wrong type makes SetValue throw.
                string[] propNames = new string[] { "Text", "Value", "InnerHtml", "InnerText"};
                for (int i = 0; i < propNames.Length; i++)
                {
                    if (oSubCtl.GetType().GetProperty(propNames[i]) != null)
                    {
                        oSubCtl.GetType().GetProperty(propNames[i]).SetValue(oSubCtl, value, null);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 设置指定控件的显示文字内容
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetControlText(Control oCtl, string SubCtlID, string PropertyName, object value)
        {
            Control oSubCtl = oCtl.FindControl(SubCtlID);
            if (oSubCtl != null)
            {
                // The caller names the property. A control without it is left unchanged.
                if (oSubCtl.GetType().GetProperty(PropertyName) != null)
                {
                    oSubCtl.GetType().GetProperty(PropertyName).SetValue(oSubCtl, value, null);
                }
            }
        }


        /// <summary>
        /// 绑定源数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BindData(Control oCtl, string SubCtlID, object data)
        {
            Control oSubCtl = oCtl.FindControl(SubCtlID);
            if (oSubCtl != null)
            {
                // Controls without a DataSource property are skipped. For the rest, DataSource is
                // set before DataBind is invoked, because binding reads the source.
                if (oSubCtl.GetType().GetProperty("DataSource") != null)
                {
                    oSubCtl.GetType().GetProperty("DataSource").SetValue(oSubCtl, data, null);
                    oSubCtl.GetType().GetMethod("DataBind").Invoke(oSubCtl, null);
                }
            }
        }

        /// <summary>
        /// 将Web控件渲染输出为HTML字符串
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RenderControl(Control ctl)
        {
            // The control's output is captured into a string instead of being written to the
            // response.
            System.IO.StringWriter oWriter = new System.IO.StringWriter();
            System.Web.UI.HtmlTextWriter oHtmlTextWriter = new System.Web.UI.HtmlTextWriter(oWriter);
            ctl.RenderControl(oHtmlTextWriter);
            return oWriter.ToString();
        }

        /// <summary>
        /// 取图片对应的HTML
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetImageHtml(string ImageUrl)
        {
            // -1 means the natural size.
            return GetImageHtml(ImageUrl, -1);
        }

        /// <summary>
        /// 取图片对应的HTML
        /// </summary>
        /// <param name="ImageUrl">图片URL</param>
        /// <param name="Width">显示宽度</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetImageHtml(string ImageUrl, int Width)
        {
            string out_html = "";
            try
            {
                System.Web.HttpServerUtility Server = HttpContext.Current.Server;

                string local_file = Server.MapPath(ImageUrl);
                if (!System.IO.File.Exists(local_file))
                {
                    // A missing file returns plain text rather than markup.
                    return ImageUrl + " 文件不存在，无法显示";
                }

                if (ImageUrl.ToLower().EndsWith(".swf"))
                {
                    Velleto.Common.FlashInfo fInfo = new Velleto.Common.FlashInfo(local_file);
                    int height = 0;

                    // The width is capped at the natural width and the height is scaled with
                    // integer division. For a 800x600 source, 400 gives 400x300 and 1000 is capped
                    // to 800x600; 0 or a negative width keeps the natural size.
                    if (Width > 0)
                    {
                        if (Width > fInfo.Width)
                        {
                            Width = fInfo.Width;
                        }

                        // A zero natural width makes this division throw DivideByZeroException,
                        // and the catch turns it into the red message.
                        height = fInfo.Height * Width / fInfo.Width;
                    }
                    else
                    {
                        Width = fInfo.Width;
                        height = fInfo.Height;
                    }

                    out_html = "<object width='" + Width + "' height='" + height + "' classid='clsid:D27CDB6E-AE6D-11cf-96B8-444553540000' codebase='http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,29,0'>";
                    out_html += "   <param name='movie' value='" + ImageUrl + "'>";
                    out_html += "   <param name='quality' value='high'>";
                    out_html += "   <param name='wmode' value='transparent' />";
                    out_html += "   <embed width='" + Width + "' height='" + height + "' src='" + ImageUrl + "' quality=high pluginspage='http://www.macromedia.com/shockwave/download/index.cgi?P1_Prod_Version=ShockwaveFlash' type='application/x-shockwave-flash'></embed>";
                    out_html += "</object>";
                }
                else
                {
                    // The image is opened only to read its size, and it is disposed before the
                    // markup is built.
                    System.Drawing.Image img = System.Drawing.Image.FromFile(local_file);
                    int height = 0;

                    if (Width > 0)
                    {
                        if (Width > img.Width)
                        {
                            Width = img.Width;
                        }

                        height = img.Height * Width / img.Width;
                    }
                    else
                    {
                        Width = img.Width;
                        height = img.Height;
                    }

                    img.Dispose();

                    out_html = "<img src='" + ImageUrl + "' border='0' width='" + Width + "' height='" + height + "' />";
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable image, becomes an inline red message that
                // includes ImageUrl and the exception text.
                out_html = "<font color='red'>加载图像文件(" + ImageUrl + ")出错：" + ex.Message + "</font>";
            }

            return out_html;
            
        }


        /// <summary>
        /// 保存上传文件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SaveUploadFile(HttpPostedFile PostFile, string SaveDir, string FileType)
        {
            // A null base name keeps the uploaded file's own name.
            return SaveUploadFile(PostFile, SaveDir, null, FileType);
        }

        /// <summary>
        /// 保存上传文件
        /// </summary>
        /// <param name="PostFile">The post file.</param>
        /// <param name="SaveDir">The save dir.</param>
        /// <param name="SaveBaseFileName">不带扩展的文件名 如FileName </param>
        /// <param name="FileType">The file type.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SaveUploadFile(HttpPostedFile PostFile, string SaveDir, string SaveBaseFileName, string FileType)
        {
            string fileName = PostFile.FileName;
            fileName = fileName.ToLower();
            // The name is lowercased and any client-side folder is removed, whichever separator is
            // used; "C:\Photos\A.JPG" becomes "a.jpg".
            fileName = fileName.Substring(fileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

            //检查名称
            if (SaveBaseFileName != null)
            {
                // The extension after the last dot is kept: "pic.tar.gz" gives ".gz", and a name
                // without a dot gets none. SaveBaseFileName is not lowercased.
                string Ext = fileName.LastIndexOf(".") > -1 ? fileName.Substring(fileName.LastIndexOf(".")) : "";
                //带扩展名
                fileName = SaveBaseFileName + Ext;
            }

            // Full-width commas are accepted as separators, so ".jpg，.gif" gives ".jpg" and
            // ".gif".
            string[] fileTypes = FileType.Replace("，", ",").Split(',');

            //检查文件类型
            bool isMatch = false;
            for (int i = 0; i < fileTypes.Length; i++)
            {
                //取文件扩展名
                if (fileName.EndsWith(fileTypes[i].Trim().ToLower()))
                {
                    isMatch = true;
                    break;
                }
            }

            if (isMatch)
            {
                Util.CreateDirs(SaveDir);
                // The path is joined with a backslash. Callers must compare the result with "OK";
                // a save failure returns the exception message and a type mismatch returns the
                // fixed Chinese text.
                string savename_1 = SaveDir + "\\" + fileName;

                try
                {
                    PostFile.SaveAs(savename_1);
                    return "OK";
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
            else
            {
                return "文件类型不允许";
            }
        }

        /// <summary>
        /// 截取标题
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string TrimLen(string str, int len)
        {

            // A null input is treated as "".
            if (str == null)
            {
                str = "";
            }

            if (str.Length <= len)
            {
                return str;
            }
            else
            {
                // The result is len - 2 characters plus "...", so it has len + 1 characters;
                // "abcdefghij" with len 5 gives "abc...". When len is below 2 and the string is
                // longer, Substring throws ArgumentOutOfRangeException.
                return str.Substring(0, len - 2) + "...";
            }
        }

        /// <summary>
        /// 请求远程Web服务的数据
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="method">请求方式 GET POST</param>
        /// <param name="TargetUrlEncoding"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string WebRequest(string Url, string method, string TargetUrlEncoding, Byte[] data, string user, string password)
        {
            // The WebClient is disposed when the using block ends, on success or on error.
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                // Credentials are attached only when user is non-null.
                if (user != null)
                {
                    client.Credentials = new NetworkCredential(user, password);
                }

                string resp = "";
                if (data != null)
                {
                    // The form content type is added only for POST, compared without regard to
                    // case; other methods send the bytes with no content type set here.
                    if (method.ToLower() == "post")
                    {
                        client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    }

                    Byte[] pageData = client.UploadData(Url, method, data);

                    // The response bytes are decoded with the named encoding; an unknown name
                    // makes GetEncoding throw.
                    resp = Encoding.GetEncoding(TargetUrlEncoding).GetString(pageData);
                }
                else
                {
                    // With no data, a GET is made through OpenRead and the method argument is
                    // ignored.
                    using (StreamReader sr = new StreamReader(client.OpenRead(Url), Encoding.GetEncoding(TargetUrlEncoding)))
                    {
                        resp = sr.ReadToEnd();
                    }
                }


                return resp;
            }
        }

        /// <summary>
        /// 记录log
        /// </summary>
        /// <param name="logmsg"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLog(string logmsg)
        {
            try
            {
                //记录到指定的log文件
                string saveDir = System.AppDomain.CurrentDomain.BaseDirectory + "logs";
                if (!System.IO.Directory.Exists(saveDir))
                {
                    System.IO.Directory.CreateDirectory(saveDir);
                }


                //当前天
                string day = DateTime.Now.ToString("yyyy-MM-dd");
                string fileName = saveDir + @"\" + day + ".txt";
                StreamWriter sw = new StreamWriter(fileName, true, System.Text.Encoding.GetEncoding("gb2312"));

                //从host应用上下文中取
                string ip = "";
                // Outside a request HttpContext.Current is null, so this throws and the IP stays
                // "".
                try
                {
                    ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                }
                catch (Exception)
                {
                }

                // Each line has the time, the client IP and the message, separated by tabs.
                sw.WriteLine(DateTime.Now.ToString() + "\t" + ip + "\t" + logmsg);
                sw.Close();
            }
            catch (Exception)
            { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendMail(string MailTo, string MailSubject, string MailBody, string ReplyTo)
        {
            try
            {

                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();

                // Host, credentials and sender all come from the cached site row, which is read
                // again for each field.
                client.Host = GetSiteInfo().GetString("SmtpServer");
                client.UseDefaultCredentials = false;
                client.Credentials = new NetworkCredential(GetSiteInfo().GetString("SmtpUser"), GetSiteInfo().GetString("SmtpPass"));
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

                //构建邮件内容
                System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
                msg.From = new System.Net.Mail.MailAddress(GetSiteInfo().GetString("SmtpMail"));
                msg.To.Add(new System.Net.Mail.MailAddress(MailTo));
                msg.Subject = MailSubject;
                msg.Body = MailBody;
                msg.BodyEncoding = Encoding.GetEncoding("utf-8");
                if (ReplyTo != null)
                {
                    // ReplyTo is optional; null leaves the reply address unset.
                    msg.ReplyTo = new System.Net.Mail.MailAddress(ReplyTo);
                }

                client.Send(msg);
            }
            catch (Exception ex)
            {
                // Callers see a plain Exception that carries only the original message; the
                // original type and stack trace are not kept.
                throw new Exception(ex.Message);
            }
        }




        //内容管理多语言设计

        //lgrid_cn:内容管理多语言设计各主要数据表连接辅助
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLeftByLang_1(string mainTbl)
        {
            string lgrid = "";
            string lang = GetCurrentLang().ToString();
            switch (lang)
            {
                case "en": //英文
                    // The fragment goes right after the main table name and ends with ON, so the
                    // caller must append the join condition. "tbl_Article" with "en" gives "AS
                    // mainTB LEFT JOIN tbl_Article_en AS leftTB ON ".
                    lgrid = "AS mainTB LEFT JOIN " + mainTbl + "_en AS leftTB ON ";
                    break;
                case "cn"://中文
                case "":
                case "gb2312":
                case "big5":
                    lgrid = "AS mainTB LEFT JOIN " + mainTbl + "_cn AS leftTB ON ";
                    break;
                // For any other language the result is "", so the caller's SQL has no join at all.
                default:
                    break;
            }
            return lgrid;
        }

        //lgrid_cn:内容管理多语言设计各主要数据表连接辅助
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLeftByLang(string mainTbl, string id, string id_1)
        {
            string lgrid = "";
            string lang = GetCurrentLang().ToString();
            switch (lang)
            {
                case "en": //英文
                    // Builds a complete join. ("tbl_Site", "SiteID", "SiteID_1") with "en" gives "
                    // LEFT JOIN tbl_Site_en ON tbl_Site.SiteID = tbl_Site_en.SiteID_1 ".
                    lgrid = " LEFT JOIN " + mainTbl + "_en ON " + mainTbl + "." + id + " = " + mainTbl + "_en." + id_1 + " ";
                    break;
                case "cn"://中文
                case "":
                case "gb2312":
                case "big5":
                    lgrid = " LEFT JOIN " + mainTbl + "_cn ON " + mainTbl + "." + id + " = " + mainTbl + "_cn." + id_1 + " ";
                    break;
                // An unknown language returns "", which leaves queries such as InitWebData's valid
                // but limited to the main table.
                default:
                    break;
            }
            return lgrid;
        }

        //保存多语言  //通知所有主数据表操作都由未来操作 《《预定义》》tbName:内容数据表  tbName_en:数据副_英 tbName_cn:数据副_中 id:与数据副关联的外键 id_v:外键当前值
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpOrInsert_en(string tbName, string id, string id_v, Hashtable hash_en)
        {
            DataReaderEx siteinfo = Common.GetSiteInfo();
            // When the hash has no SiteID key, SiteID_1 is filled from the current site row.
            // GetSiteInfo means a site must already be cached for this request.
            if (!hash_en.ContainsKey("SiteID"))
            {
                hash_en["SiteID_1"] = siteinfo["SiteID"];
            }

            DbLib db;
            string sql_1;
            DataTable dtemp;
            db = GetDbLib();
            // id_v is placed into the SQL unquoted, so it is expected to be numeric. Any matching
            // row leads to the Update branch with the same condition; otherwise a row is inserted.
            sql_1 = "select * from " + tbName + "_en where " + id + "=" + id_v;
            dtemp = db.GetData(sql_1);
            if (dtemp.Rows.Count > 0)
            {
                //update
                db.Update("" + tbName + "_en", hash_en, "" + id + " = " + id_v);
            }
            else
            {
                //insert
                db.Insert("" + tbName + "_en", hash_en);
            }
            db.Close();

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpOrInsert_cn(string tbName, string id, string id_v, Hashtable hash_cn)
        {
            // Same flow as UpOrInsert_en, but against the _cn side table.
            DataReaderEx siteinfo = Common.GetSiteInfo();
            if (!hash_cn.ContainsKey("SiteID"))
            {
                hash_cn["SiteID_1"] = siteinfo["SiteID"];
            }

            DbLib db;
            string sql_1;
            DataTable dtemp;
            db = GetDbLib();
            sql_1 = "select * from " + tbName + "_cn where " + id + "=" + id_v;
            dtemp = db.GetData(sql_1);
            if (dtemp.Rows.Count > 0)
            {
                //update
                db.Update("" + tbName + "_cn", hash_cn, "" + id + " = " + id_v);
            }
            else
            {
                //insert
                db.Insert("" + tbName + "_cn", hash_cn);
            }
            db.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String lg(String str_xmlnode)
        {
            // Uses the language of the current request.
            return lag(str_xmlnode, Common.GetCurrentLang());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String lag(String str_xmlnode, string str_language)
        {
            // "" and "big5" both read the cn attribute.
            if (str_language == "" || str_language == "big5")
            {
                str_language = "cn";
            }

            string rtnstr = "";
            if (str_xmlnode != "" && str_xmlnode != null)
            {
                // Names are comma-separated, and each is looked up under /orders/language/. The
                // results are joined with no separator, so "home,about" with "en" gives the en
                // attribute of home followed by that of about.
                string[] arr_str = str_xmlnode.Split(',');
                for (int i = 0; i < arr_str.Length; i++)
                {

                    // A missing node or attribute throws and is ignored, so that name adds
                    // nothing. If InitWebData has not loaded the document yet, every name adds
                    // nothing and the result is "".
                    try
                    {
                        // The lock is the same one InitWebData holds while loading, so lookups
                        // never run against a half-loaded document.
                        lock (xml_dm)
                        {
                            rtnstr += xml_dm.SelectSingleNode("/orders/language/" + arr_str[i]).Attributes[str_language].InnerXml;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return rtnstr;
        }

    }
}
