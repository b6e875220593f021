/*
 * Builds module objects from rows of tbl_Modules and decides, for the current HTTP request,
 * whether a module is shown. CreateInstance by ID reads one row and passes it to the DataRow
 * overload, which uses reflection to find a loaded type whose name ends with the row's ModuleType.
 * Visibility works on a normalised page name: the last URL segment, lower-cased, with a trailing
 * "#" and some query variables removed. CanShow compares that name with a module's ShowUrl, which
 * is "ALL", a key of PageRegexDic, or a value compared against the MD5 of the page names.
 * GetModuleShowUrl and AnalyseModuleShowUrl produce and classify those ShowUrl values.
 */
using System;
using System.Web;
using SiteBuilder.Web;
using System.Data;
using Velleto.Db;
using Velleto.Common;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SiteBuilder.Modules
{
    /// <summary>
    /// 模块工厂类
    /// 负责实例化模块类
    /// </summary>
    public class ModuleFactory
    {
        /// <summary>
        /// Maps each "ALL_" category key to a pattern tested against the start of a normalised page
        /// name. It is filled once in the static constructor and only read afterwards. Patterns
        /// overlap: "link.aspx" matches both ALL_Link and ALL_ComInfo, so GetModuleShowUrl's answer
        /// for such pages depends on key enumeration order.
        /// </summary>
        static Dictionary<string, Regex> PageRegexDic;
        static ModuleFactory()
        {
            PageRegexDic=new Dictionary<string, Regex>();
            PageRegexDic.Add("ALL_Product",new Regex("^(product)", RegexOptions.IgnoreCase));
            PageRegexDic.Add("ALL_News",new Regex("^(news)", RegexOptions.IgnoreCase));
            PageRegexDic.Add("ALL_Down",new Regex("^(down)", RegexOptions.IgnoreCase));
            PageRegexDic.Add("ALL_GuestBook",new Regex("^(guestbook)", RegexOptions.IgnoreCase));
            PageRegexDic.Add("ALL_Link",new Regex("^(link)", RegexOptions.IgnoreCase));
            PageRegexDic.Add("ALL_User",new Regex("^(user)", RegexOptions.IgnoreCase));
            // The "^" applies to the whole group, so every alternative must start the page name,
            // e.g. "contact.aspx" or "singlepage.aspx?type=2" match, "mycontact.aspx" does not.
            PageRegexDic.Add("ALL_ComInfo",new Regex("^(singlepage\\.aspx\\?type=|intro|contact|histology|culture|cert|growth|jobs|qualification|certificate|link)", RegexOptions.IgnoreCase));
            // Matches only names beginning "singlepage?id=" with no ".aspx", so
            // "singlepage.aspx?id=5" does not match this key.
            PageRegexDic.Add("ALL_SinglePage",new Regex("^(singlepage\\?id=)", RegexOptions.IgnoreCase));
            PageRegexDic.Add("ALL_CommonPage",new Regex("^(common\\-|content\\-|commonpage)", RegexOptions.IgnoreCase));
        }
        /// <summary>
        /// 根据模块ID创建对象实例
        /// </summary>
        /// <param name="ModuleID">模块ID</param>
        /// <returns>ModleImpl对象</returns>
        public static ModuleAbstract CreateInstance(int ModuleID)
        {
        
            // The connection is closed right after the query, before the module is built, so the
            // module constructor works only from the DataRow.
            DbLib db = Web.Common.GetDbLib();
            
            DataTable dtModuleInfo = db.GetData("select * from tbl_Modules where ModuleID = " + ModuleID);
            db.Close();
            // Zero rows (unknown ID) and more than one row both give null.
            if (dtModuleInfo.Rows.Count == 1)
            {
                return ModuleFactory.CreateInstance(dtModuleInfo.Rows[0]);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 根据模块信息创建对象实例
        /// </summary>
        /// <param name="moduleInfo">模块信息DataRow</param>
        /// <returns></returns>
        public static ModuleAbstract CreateInstance(DataRow moduleInfo)
        {
            // A null or DBNull ModuleType becomes "" through the concatenation; since every name
            // ends with "", the first qualifying type found would then be returned. Lower-casing
            // makes the suffix test case-insensitive.
            string strModuleType = (moduleInfo["ModuleType"] + "").ToLower();
            // Every assembly loaded in the AppDomain is scanned on each call; nothing is cached.
            System.Reflection.Assembly[] assembles = System.AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; (i < assembles.Length); i++)
            {
                Type[] types = assembles[i].GetTypes();
                for (int j = 0; (j < types.Length); j++)
                {
                    if (types[j].FullName.StartsWith("SiteBuilder"))
                    {
                        // Only the direct base type's name is checked, so a class deriving from a
                        // subclass of ModuleAbstract is skipped. Example: ModuleType "Image"
                        // becomes "image", and "moduleimage" ends with it, so ModuleImage is
                        // chosen. The first match in assembly and type order wins.
                        if (((types[j].BaseType != null) 
                                    && (types[j].BaseType.Name.EndsWith("ModuleAbstract") 
                                    && types[j].Name.ToLower().EndsWith(strModuleType))))
                        {
                            // The type needs a public constructor taking one DataRow, as
                            // ModuleImage(DataRow) has; otherwise Activator throws.
                            return ((ModuleAbstract)(Activator.CreateInstance(types[j], new object[] { moduleInfo })));
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 得到模块位置
        /// </summary>
        /// <param name="strin">Location字符串</param>
        /// <returns></returns>
        public static Core.Constants.ModuleLocation GetModuleLocation(string strin)
        {
            // strin must not be null. Longer names are tested before names they contain:
            // "mainleft" before "left", and "mainbottom" before "main" and "bottom", so "MainLeft"
            // gives MainLeft rather than Left.
            strin = strin.ToLower();
            if (strin.IndexOf("banner") > -1)
                return Core.Constants.ModuleLocation.Banner;
            else if (strin.IndexOf("mainleft") > -1)
                return Core.Constants.ModuleLocation.MainLeft;
            else if (strin.IndexOf("mainright") > -1)
                return Core.Constants.ModuleLocation.MainRight;
            else if (strin.IndexOf("left") > -1)
                return Core.Constants.ModuleLocation.Left;
            else if (strin.IndexOf("right") > -1)
                return Core.Constants.ModuleLocation.Right;
            else if (strin.IndexOf("maintop") > -1)
                return Core.Constants.ModuleLocation.MainTop;
            else if (strin.IndexOf("mainbottom") > -1)
                return Core.Constants.ModuleLocation.MainBottom;
            else if (strin.IndexOf("main") > -1)
                return Core.Constants.ModuleLocation.Main;
            else if (strin.IndexOf("bottom") > -1)
                return Core.Constants.ModuleLocation.Bottom;
            else
                return Core.Constants.ModuleLocation.Unknow;
        }
        /// <summary>
        /// Example: "/site/News.aspx?id=3&amp;skin=blue" is cut after the last "/" to
        /// "News.aspx?id=3&amp;skin=blue", lower-cased, then IgnoreUrlVars removes "skin=blue" and
        /// the dangling "&amp;", giving "news.aspx?id=3". The cut uses the last "/" anywhere,
        /// including inside the query string.
        /// </summary>
        static string GetPageNameFromUrl(string url)
        {
            //去除#
            if (url.EndsWith("#"))
            {
                url = url.Substring(0, url.Length - 1);
            }
            string strPageName = "";
            //如果以/结尾
            if (url.EndsWith("/"))
            {
                // A directory URL is treated as its index page.
                strPageName = "index.aspx";
            }
            else
            {
                strPageName = (url.IndexOf("/") > -1) ? url.Substring(url.LastIndexOf("/") + 1) : url;
            }
            strPageName = strPageName.ToLower();
            //去除一些特定变量
            strPageName = IgnoreUrlVars(strPageName);
            return strPageName;
        }
        /// <summary>
        /// Removes skin, moduledebug, lang and initsiteid pairs whose values are letters or digits,
        /// each with a following "&amp;", plus a trailing "#fragment". The names match anywhere in
        /// the string, not only at parameter starts. Then one trailing "?", one "&amp;" and one
        /// "&amp;amp;" are stripped in that order, e.g. "index.aspx?lang=en" becomes "index.aspx?"
        /// then "index.aspx".
        /// </summary>
        static string IgnoreUrlVars(string url)
        {
            //去除一些特定变量
            url = Regex.Replace(
                  url
                  , @"(skin=[0-9a-z]+&?)|(#[0-9a-z]*$)|(moduledebug=[0-9a-z]+&?)|(lang=[0-9a-z]+&?)|(initsiteid=[0-9a-z]+&?)"
                  , ""
                  , RegexOptions.IgnoreCase);
            //如果?结尾，去除
            if (url.EndsWith("?"))
            {
                url = url.Substring(0, url.Length - 1);
            }
            if (url.EndsWith("&"))
            {
                url = url.Substring(0, url.Length - 1);
            }
            if (url.EndsWith("&amp;"))
            {
                url = url.Substring(0, url.Length - 5);
            }
            return url;
        }
        /// <summary>
        /// 是否显示此模块
        /// </summary>
        /// <param name="module">模块对象</param>
        /// <returns></returns>
        public static bool CanShow(ModuleAbstract module)
        {
            // Requires a live HttpContext; outside a request this fails.
            HttpRequest request = HttpContext.Current.Request;
            string strPageName = GetPageNameFromUrl(request.RawUrl);
            // The raw URL and the absolute URI are both normalised, and a match on either counts.
            string strPageNameFull = GetPageNameFromUrl(request.Url.AbsoluteUri);
            // With ModuleDebug=1 the full-URI page name is written into the response,
            // HTML-encoded.
            if (request["ModuleDebug"] == "1")
            {
                HttpContext.Current.Response.Write("CanShow() " + HttpUtility.HtmlEncode(strPageNameFull) + "<br>");
            }
            // A missing loadpage parameter becomes "" through the concatenation, so a module can
            // also match the page named in that parameter.
            string strLoadPage = GetPageNameFromUrl("" + request["loadpage"]);
            if (module.ShowUrl == "ALL")
            {
                return true;
            }
            else if (module.ShowUrl.StartsWith("ALL_"))
            {
                // Only the key equal to ShowUrl can return true, when any of the three names
                // matches its pattern. A ShowUrl starting "ALL_" that is not a key falls through
                // to false.
                foreach (string key in ModuleFactory.PageRegexDic.Keys)
                {
                    if (PageRegexDic[key].IsMatch(strPageName) && module.ShowUrl == key)
                    {
                        return true;
                    }
                    if (PageRegexDic[key].IsMatch(strPageNameFull) && module.ShowUrl == key)
                    {
                        return true;
                    }
                    if (PageRegexDic[key].IsMatch(strLoadPage) && module.ShowUrl == key)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // The comparison is exact and case-sensitive, so ShowUrl must be in the same text
                // form Cryptography.MD5 returns.
                return (Cryptography.MD5(strPageName) == module.ShowUrl
                    || Cryptography.MD5(strPageNameFull) == module.ShowUrl
                    || Cryptography.MD5(strLoadPage) == module.ShowUrl
                    );
            }
	        return false;
        }
        /// <summary>
        /// 根据当前页面获取该模块的显示样本
        /// </summary>
        /// <param name="showtype"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetModuleShowUrl(string showtype, string url)
        {
            //去除#
            if (url.EndsWith("#"))
            {
                url = url.Substring(0, url.Length - 1);
            }

            // The page name is normalised the same way as in GetPageNameFromUrl.
            string strPageName = "";
            //如果以/结尾
            if (url.EndsWith("/"))
            {
                strPageName = "index.aspx";
            }
            else
            {
                strPageName = (url.IndexOf("/") > -1) ? url.Substring(url.LastIndexOf("/") + 1) : url;
            }
            strPageName = strPageName.ToLower();
            //去除一些特定变量
            strPageName = IgnoreUrlVars(strPageName);

            string strAnalyseModuleShowUrl;
            if (showtype == "ALL")
            {
                strAnalyseModuleShowUrl = "ALL";
            }
            else if (showtype == "ALLType")
            {
                
                // For "ALLType" the first key whose pattern matches is returned; with no match the
                // plain page name is returned instead.
                foreach (string key in ModuleFactory.PageRegexDic.Keys)
                {
                    if (PageRegexDic[key].IsMatch(strPageName))
                    {
                        strAnalyseModuleShowUrl = key;
                        return strAnalyseModuleShowUrl;
                    }
                }
                strAnalyseModuleShowUrl = strPageName;
            }
            else
            {
                // Any showtype other than "ALL" or "ALLType" gives the page name itself.
                strAnalyseModuleShowUrl = strPageName;
            }
            return strAnalyseModuleShowUrl;
        }
        /// <summary>
        /// Classifies a stored ShowUrl into the showtype GetModuleShowUrl takes: "ALL" stays "ALL",
        /// "ALL_..." gives "ALLType", anything else "Cur". strin must not be null.
        /// </summary>
        public static string AnalyseModuleShowUrl(string strin)
        {
            if (strin == "ALL")
            {
                return "ALL";
            }
            else if (strin.StartsWith("ALL_"))
            {
                return "ALLType";
            }
            else
            {
                return "Cur";
            }
        }
    }
}
