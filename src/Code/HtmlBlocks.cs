/*
 * Builds the HTML fragments for a page's left contact column, foot and top from templates filled
 * with the current site's record and database lookups. It also decodes license serials and buffers
 * page output in a stream filter. Each page class reads the request, session and site record from
 * the current HttpContext in its constructor, then GetHtml fills a ParserContext and renders a
 * template. The foot and top check a serial through RandNum.GetSNInfo and SNInfo.Validate to
 * decide which notices to show. ResponseFilter gathers every write and, on Flush, replaces {#key#}
 * markers with values from a shared Hashtable before re-encoding and passing the bytes on.
 */
namespace SiteBuilder.Web
{
    using Activa.LazyParser;
    using Activa.SharpTemplate;
    using Activa.SharpTemplate.Config;
    using Velleto.Common;
    using Velleto.Db;
    using System;
    using System.Collections;
    using System.Data;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.SessionState;

    /// <summary>
    /// Renders the left column of the contact page, with one flag per section telling the template
    /// which links have content to show.
    /// </summary>
    public class PageContactLeft
    {
        private HttpRequest Request;
        private HttpResponse Response;
        private HttpServerUtility Server;
        private HttpSessionState Session;
        /// <summary>
        /// Site record loaded once per instance in the constructor and read by GetHtml for the
        /// SiteID used in every query.
        /// </summary>
        private DataReaderEx SiteInfo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PageContactLeft()
        {
            // Reads HttpContext.Current, so an instance can only be built while a request is being
            // handled.
            this.Request = HttpContext.Current.Request;
            this.Response = HttpContext.Current.Response;
            this.Server = HttpContext.Current.Server;
            this.Session = HttpContext.Current.Session;
            this.SiteInfo = Common.GetSiteInfo();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetHtml()
        {
            SharpTemplate template = new SharpTemplate<ProMeshHtml>();
            ParserContext context = new CSharpContext();
            // Every flag starts false, so the template sees a defined value for each one even when
            // no matching row or certificate exists.
            context.Set<bool>("pHistology", false);
            context.Set<bool>("pQualification", false);
            context.Set<bool>("pCertificate", false);
            context.Set<bool>("pCulture", false);
            context.Set<bool>("pGrowth", false);
            context.Set<bool>("pJobs", false);
            DbLib db = Common.GetDbLib();
            // Loads all single pages of this site, with a clause from Common.GetLeftByLang placed
            // between the table name and the WHERE.
            DataTable data = db.GetData("select * from tbl_SinglePage " + Common.GetLeftByLang("tbl_SinglePage", "PageID", "PageID_1") + " where SiteID = " + this.SiteInfo.GetInt("SiteID"));
            DataReaderEx reader = new DataReaderEx(data);
            while (reader.MoveNext())
            {
                // The else-if chain sets at most one flag per row, and a page only counts when its
                // Content is non-empty. A Jobs row with empty Content leaves pJobs false.
                if ((reader.GetInt("PageType") == (int)Core.Constants.PageType.Histology) && (reader.GetString("Content").Length > 0))
                {
                    context.Set<bool>("pHistology", true);
                }
                else if ((reader.GetInt("PageType") == (int)Core.Constants.PageType.Culture) && (reader.GetString("Content").Length > 0))
                {
                    context.Set<bool>("pCulture", true);
                }
                else if ((reader.GetInt("PageType") == (int)Core.Constants.PageType.Growth) && (reader.GetString("Content").Length > 0))
                {
                    context.Set<bool>("pGrowth", true);
                }
                else if ((reader.GetInt("PageType") == (int)Core.Constants.PageType.Jobs) && (reader.GetString("Content").Length > 0))
                {
                    context.Set<bool>("pJobs", true);
                }
            }
            // Qualification and certificate links come from certificate counts, not single pages,
            // using the PageType enum values as CertType.
            object result = db.ExecuteScalar("select count(*) from tbl_Cert " + Common.GetLeftByLang("tbl_Cert", "CertID", "CertID_1") + " where SiteID = " + this.SiteInfo.GetInt("SiteID") + " AND CertType = " + (int)Core.Constants.PageType.Qualification);
            // count(*) comes back as an object, so Convert.ToInt32 turns it into an int before the
            // test; any positive count turns the flag on.
            int count = Convert.ToInt32(result);
            if (count > 0)
            {
                context.Set<bool>("pQualification", true);
            }
            result = db.ExecuteScalar("select count(*) from tbl_Cert " + Common.GetLeftByLang("tbl_Cert", "CertID", "CertID_1") + " where SiteID = " + this.SiteInfo.GetInt("SiteID") + " AND CertType = " + (int)Core.Constants.PageType.Certificate);
            count = Convert.ToInt32(result);
            if (count > 0)
            {
                context.Set<bool>("pCertificate", true);
            }
            // Common.ParseCommonTemplate returns the context to use, so the reassignment keeps
            // whatever it adds or replaces.
            context = Common.ParseCommonTemplate(context);
            string text = Common.GetTemplate("contact_left.html");
            string html = template.Render(template.Parse(text), context);
            // The connection is closed only after rendering finishes.
            db.Close();
            return html;
        }
    }

    public class PageFoot
    {
        private HttpRequest Request;
        private HttpResponse Response;
        private HttpServerUtility Server;
        private HttpSessionState Session;
        private DataReaderEx SiteInfo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PageFoot()
        {
            this.Request = HttpContext.Current.Request;
            this.Response = HttpContext.Current.Response;
            this.Server = HttpContext.Current.Server;
            this.Session = HttpContext.Current.Session;
            this.SiteInfo = Common.GetSiteInfo();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ~PageFoot()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetHtml()
        {
            SharpTemplate template = new SharpTemplate<ProMeshHtml>();
            ParserContext context = new CSharpContext();
            context.Set<DataReaderEx>("SiteInfo", this.SiteInfo);
            context.AddType("Common", typeof(Common));
            context.AddType("Util", typeof(Util));
            // Year and Domain come from the clock and the request host at render time, not from
            // the site record.
            context.Set<string>("Year", DateTime.Now.Year.ToString());
            context.Set<string>("Domain", this.Request.Url.Host);
            context.Set<string>("Company", this.SiteInfo.GetString("Company"));
            context.Set<string>("Tel", this.SiteInfo.GetString("Tel"));
            context.Set<string>("Email", this.SiteInfo.GetString("SmtpMail"));
            context.Set<string>("Address", this.SiteInfo.GetString("Address"));
            context.Set<string>("PostCode", this.SiteInfo.GetString("PostCode"));
            // The ICP record number from the site row is wrapped in a fixed external link before
            // it goes to the template.
            string icp = "<a class='copyright' href='http://www.miibeian.gov.cn' Target='_blank'>" + this.SiteInfo.GetString("ICP") + "</a>";
            context.Set<string>("ICP", icp);
            string text = Common.GetTemplate("foot.html");
            // A custom foot applies only when UseCustomFoot is 1 and the skin name does not start
            // with "u_". It replaces the foot.html template text completely.
            if ((this.SiteInfo.GetInt("UseCustomFoot") == 1) && !Common.GetSkin().StartsWith("u_"))
            {
                string where = "SiteID = " + this.SiteInfo.GetInt("SiteID");
                where = where + " AND PageType = " + (int)Core.Constants.PageType.Foot;
                DbLib dbLib = Common.GetDbLib();
                DataTable data = dbLib.GetData("select top 1 * from tbl_SinglePage " + Common.GetLeftByLang("tbl_SinglePage", "PageID", "PageID_1") + " where " + where);
                // The table is already filled, so the connection can be closed before the row is
                // read.
                dbLib.Close();
                DataReaderEx reader = new DataReaderEx(data);
                if (reader.RowCount < 1)
                {
                    // With no foot row, a fixed message becomes the whole template, so the page
                    // shows that text in place of a foot.
                    text = "网站启用了自定义页尾，但没有编辑页尾内容";
                }
                else
                {
                    text = reader.GetString("Content");
                }
            }
            context.Set<string>("copyright", "");
            SNInfo sNInfo = RandNum.GetSNInfo(this.SiteInfo.GetString("SN"));
            if ((Common.SingleWeb && ((sNInfo == null) || !sNInfo.Validate())) || (this.SiteInfo.GetInt("fIDProd") == 3199))
            {
                context.Set<string>("copyright", Common.CopyRight);
            }
            int index = text.IndexOf("$[copyright]");
            if (index == -1)
            {
                if (index == -1)
                {
                    index = text.IndexOf("</body>");
                }
                if (index == -1)
                {
                    index = text.IndexOf("</html>");
                }
                if (index > -1)
                {
                    text = text.Insert(index, "$[copyright]");
                }
                else
                {
                    text = text + "$[copyright]";
                }
            }
            // Everything appended after this line is plain HTML that the template engine never
            // processes.
            string html = template.Render(template.Parse(text), context);
            // The chat script is added only when WebCallID is positive and the rendered foot does
            // not already contain that service's host fragment, so a custom foot that embeds it
            // gets no second copy.
            if ((this.SiteInfo.GetInt("WebCallID") > 0) && (html.IndexOf(".51kehu.") == -1))
            {
                // The hash passed to the chat script is the MD5 of WebCallID followed by a fixed
                // string, via Cryptography.MD5.
                string hash = Cryptography.MD5(this.SiteInfo.GetInt("WebCallID") + "WEBCALL_SALT_PLACEHOLDER");
                // The WebUserID cookie value is passed as UserID, or an empty string when the
                // request has no such cookie.
                HttpCookie userCookie = this.Request.Cookies["WebUserID"];
                html = html + "<script language='javascript' src='http://chat.51kehu.com/init/Init.aspx?SiteID=" + this.SiteInfo.GetInt("WebCallID") + "&Left=MAX&Top=150&Style=" + this.SiteInfo.GetString("WebCallColor") + "&NoCheckDomainHash=" + hash + "&UserID=" + ((userCookie == null) ? "" : userCookie.Value) + "'></script>";
            }
            if (Common.SingleWeb)
            {
                html = html + "<!-- Single Web = true -->";
            }
            // These two scripts are added to every foot, whatever the site's settings.
            html = html + "<script language='javascript' src='/share/floaters.js'></script>";
            html = html + "<script language='javascript' src='/home/IMPanel.aspx'></script>";
            DbLib counterDb = Common.GetDbLib();
            // The counter markup is the Other column of the site's counter row.
            object result = counterDb.ExecuteScalar("select Other from tbl_Counter where SiteID = " + this.SiteInfo.GetInt("SiteID"));
            counterDb.Close();
            // Convert.ToString turns a missing row or a database null into an empty string, so the
            // test below skips both cases.
            string counterHtml = System.Convert.ToString(result);
            if ((counterHtml != "") && (counterHtml != null))
            {
                html = html + counterHtml;
            }
            // The drag-and-sort admin scripts are added only for products other than fIDProd 3101
            // and 3103, and only when the current user has the SiteAdm permission.
            if ((this.SiteInfo.GetInt("fIDProd") != 3101) && (this.SiteInfo.GetInt("fIDProd") != 3103))
            {
                if (SiteBuilder.Web.SiteAdmin.Security.HasPerm("SiteAdm"))
                {
                    html = html + "<script type='text/javascript' src='/share/jquery-1.4.2.min.js'></script>";
                    html = html + "<script type='text/javascript' src='/share/jquery-ui.custom.min.js'></script>";
                    html = html + "<script type='text/javascript' src='/share/DragSort.js'></script>";
                    html = html + "<script language='javascript' src='/share/modules.js'></script>";
                }
            }
            return html;
        }
    }

    /// <summary>
    /// Renders the shared page top: logo, banner, an optional custom header, a notice for one
    /// product and a licensing tip for paid skins.
    /// </summary>
    public class PageTop
    {
        private HttpRequest Request;
        private HttpResponse Response;
        private HttpServerUtility Server;
        private HttpSessionState Session;
        private DataReaderEx SiteInfo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PageTop()
        {
            this.Request = HttpContext.Current.Request;
            this.Response = HttpContext.Current.Response;
            this.Server = HttpContext.Current.Server;
            this.Session = HttpContext.Current.Session;
            this.SiteInfo = Common.GetSiteInfo();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetHtml()
        {
            // A single connection serves the data adapter placed in the context and the later
            // queries. It is closed only after Render, since the context still holds the adapter
            // during rendering.
            DbLib dao = Common.GetDbLib();
            SharpTemplate template = new SharpTemplate<ProMeshHtml>();
            ParserContext context = new CSharpContext();
            SiteDataAdapter adapter = new SiteDataAdapter(dao);
            context.Set<SiteDataAdapter>("DataAdapter", adapter);
            context.Set<DataReaderEx>("SiteInfo", this.SiteInfo);
            context.Set<bool>("IsFlash", false);
            context.AddType("Common", typeof(Common));
            context.AddType("Util", typeof(Util));
            context.Set<string>("Logo", adapter.GetLogoHtml());
            // A banner file ending in .swf (any case) is flagged as Flash, and its URL is built
            // from the site's folder. Banner "a.SWF" for SiteID 7 gives "../comdata/7/a.SWF".
            if (this.SiteInfo.GetString("Banner").ToLower().EndsWith(".swf"))
            {
                string value = "../comdata/" + this.SiteInfo.GetString("SiteID") + "/" + this.SiteInfo.GetString("Banner");
                context.Set<bool>("IsFlash", true);
                context.Set<string>("BannerUrl", value);
            }
            // The -1 argument is passed straight to GetBannerHtml.
            context.Set<string>("Banner", adapter.GetBannerHtml(-1));
            context = Common.ParseCommonTemplate(context);
            string text = Common.GetTemplate("top.html");
            // Same custom-content rule as the foot: UseCustomTop must be 1 and the skin must not
            // start with "u_". With no top row, a fixed message becomes the whole template.
            if ((this.SiteInfo.GetInt("UseCustomTop") == 1) && !Common.GetSkin().StartsWith("u_"))
            {
                string where = "SiteID = " + this.SiteInfo.GetInt("SiteID");
                where = where + " AND PageType = " + (int)Core.Constants.PageType.Top;
                DataTable data = dao.GetData("select top 1 * from tbl_SinglePage" + Common.GetLeftByLang("tbl_SinglePage", "PageID", "PageID_1") + " where " + where);
                DataReaderEx reader = new DataReaderEx(data);
                if (reader.RowCount < 1)
                {
                    text = "网站启用了自定义页头，但没有编辑页头内容";
                }
                else
                {
                    text = reader.GetString("Content");
                }
            }
            context.Set<string>("notice", "");
            // Only fIDProd 3199 gets a link to /freewarn.aspx on the current host, with
            // Common.Notice as its text. Every other site gets an empty notice.
            if (this.SiteInfo.GetInt("fIDProd") == 3199)
            {
                context.Set<string>("notice", "<a href='http://" + this.Request.Url.Host + "/freewarn.aspx'>" + Common.Notice + "</a>");
            }
            // Makes sure $[notice] exists. It goes just before "<body>", else before "</body>",
            // else before "</html>", else at the very start. "<html><body>" becomes
            // "<html>$[notice]<body>".
            int index = text.IndexOf("$[notice]");
            if (index == -1)
            {
                if (index == -1)
                {
                    index = text.IndexOf("<body>");
                }
                if (index == -1)
                {
                    index = text.IndexOf("</body>");
                }
                if (index == -1)
                {
                    index = text.IndexOf("</html>");
                }
                if (index > -1)
                {
                    text = text.Insert(index, "$[notice]");
                }
                else
                {
                    text = "$[notice]" + text;
                }
            }
            context.Set<string>("ChargeTips", "");
            SNInfo sNInfo = RandNum.GetSNInfo(this.SiteInfo.GetString("SN"));
            // Reads the skin's Mark column. Single quotes in the skin id are doubled to fit inside
            // the SQL string literal.
            object result = dao.ExecuteScalar("select Mark from tbl_Skin where SkinID = '" + Common.GetSkin().Replace("'", "''") + "'");
            // Concatenating with "" turns a null result or a database null into an empty string,
            // so a skin with no mark takes the last branch.
            string mark = string.Concat(new object[] { result, "" });
            if (mark != "")
            {
                try
                {
                    bool flag = false;
                    // The mark is stored RC2-encrypted. Any failure in decrypting or splitting
                    // jumps to the catch branch.
                    mark = Cryptography.RC2Decrypt(mark);
                    char[] separator = new char[] { '_' };
                    string[] strArray = mark.Split(separator);
                    // The skin is paid unless the decrypted mark has exactly two '_' parts with a
                    // second part other than "1". "x_1" is paid, "x_0" is free, and "x" or "x_y_z"
                    // are paid.
                    if (strArray.Length == 2)
                    {
                        if (string.Concat(new object[] { strArray[1], "" }) == "1")
                        {
                            flag = true;
                        }
                    }
                    else
                    {
                        flag = true;
                    }
                    // A paid skin shows the tip only on a single-site install whose serial is
                    // missing or fails Validate.
                    if (flag && Common.SingleWeb && ((sNInfo == null) || !sNInfo.Validate()))
                    {
                        context.Set<string>("ChargeTips", "<div align='center' style='line-height:60px;height:60px;font-size:12pt;font-weight:bold;color:#DC0D07;background-color:#EDF82C;border:solid 1px #F22D2D;'>您当前使用的是需要付费的模板，在没有获得建站王商业授权之前是不能正常使用的。为您的网站购买商业授权，<a href='http://www.sitevendor.example/autoweb/license.aspx' target='_blank' style='font-size:12pt;'>请点击这里</a></div>");
                    }
                }
                catch
                {
                    // A mark that cannot be decrypted gives a different tip under the same license
                    // condition.
                    if (Common.SingleWeb && ((sNInfo == null) || !sNInfo.Validate()))
                    {
                        context.Set<string>("ChargeTips", "<div align='center' style='line-height:60px;height:60px;font-size:12pt;font-weight:bold;color:#DC0D07;background-color:#EDF82C;border:solid 1px #F22D2D;'>您当前使用的模板有效数据已被更改，无法继续正常使用，获得授权后即可恢复正常。为您的网站购买商业授权，<a href='http://www.sitevendor.example/autoweb/license.aspx' target='_blank' style='font-size:12pt;'>请点击这里</a></div>");
                    }
                }
            }
            else if (Common.SingleWeb && ((sNInfo == null) || !sNInfo.Validate()))
            {
                // An empty mark gives a third tip, again only for a single-site install with no
                // valid serial.
                context.Set<string>("ChargeTips", "<div align='center' style='line-height:60px;height:60px;font-size:12pt;font-weight:bold;color:#DC0D07;background-color:#EDF82C;border:solid 1px #F22D2D;'>您当前使用的模板有效数据已丢失，无法继续正常使用，获得授权后即可恢复正常。为您的网站购买商业授权，<a href='http://www.sitevendor.example/autoweb/license.aspx' target='_blank' style='font-size:12pt;'>请点击这里</a></div>");
            }
            // Same placement rule as $[notice], so when both markers are inserted they end up in
            // front of the same tag.
            int tipsIndex = text.IndexOf("$[ChargeTips]");
            if (tipsIndex == -1)
            {
                if (tipsIndex == -1)
                {
                    tipsIndex = text.IndexOf("<body>");
                }
                if (tipsIndex == -1)
                {
                    tipsIndex = text.IndexOf("</body>");
                }
                if (tipsIndex == -1)
                {
                    tipsIndex = text.IndexOf("</html>");
                }
                if (tipsIndex > -1)
                {
                    text = text.Insert(tipsIndex, "$[ChargeTips]");
                }
                else
                {
                    text = "$[ChargeTips]" + text;
                }
            }
            // The context is rendered against the final text, which may be the template file, the
            // custom header or the fixed message, and always contains both markers.
            string html = template.Render(template.Parse(text), context);
            dao.Close();
            return html;
        }
    }

    /// <summary>
    /// Helpers that build, decode and load license serials of the form domains@date@version,
    /// encrypted with Cryptography's RC2 routines.
    /// </summary>
    public class RandNum
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CreRan(string sDomain, string sVersion, string sDate)
        {
            string raw = "";
            string[] strArray = sDomain.Split(new char[] { ',' });
            for (int i = 0; i < strArray.Length; i++)
            {
                if (strArray[i].StartsWith("www."))
                {
                    strArray[i] = strArray[i].Substring(4);
                }
            }
            sDomain = string.Join(",", strArray);
            string[] parts = new string[] { sDomain, "@", sDate, "@", sVersion };
            raw = string.Concat(parts);
            return Cryptography.RC2Encrypt(raw);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SNInfo GetSNInfo(string sn)
        {
            SNInfo info;
            // A null or empty serial gives null without trying to decrypt.
            if (string.IsNullOrEmpty(sn))
            {
                return null;
            }
            try
            {
                string decrypted = Cryptography.RC2Decrypt(sn);
                char[] separator = new char[] { '@' };
                // Expects three '@' parts. Too few parts, a bad date or a failed decrypt all fall
                // into the catch and give null, so callers treat an undecodable serial like a
                // missing one.
                string[] strArray = decrypted.Split(separator);
                SNInfo parsed = new SNInfo();
                parsed.Domain = strArray[0];
                // Appending 23:59:59 keeps the serial valid through the whole of its last day.
                parsed.Date = Convert.ToDateTime(strArray[1] + " 23:59:59");
                parsed.Version = strArray[2];
                info = parsed;
            }
            catch
            {
                info = null;
            }
            return info;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReadFileSN()
        {
            string line = "";
            try
            {
                // The serial file sits in the application's base directory. If it is missing, the
                // method returns the empty string.
                string path = AppDomain.CurrentDomain.BaseDirectory + "sn.config";
                if (File.Exists(path))
                {
                    // Read as gb2312 with byte-order-mark detection on. Only the first line is
                    // used, and an empty file gives null from ReadLine.
                    StreamReader reader = new StreamReader(path, System.Text.Encoding.GetEncoding("gb2312"), true);
                    line = reader.ReadLine();
                    reader.Close();
                }
            }
            catch (Exception exception)
            {
                // Any read error is rethrown as a plain Exception whose message starts with a
                // fixed prefix and an HTML line break.
                throw new Exception("ERROR：读取文件出错<br />" + exception.Message);
            }
            return line;
        }
    }

    /// <summary>
    /// Decoded license serial. Validate is true only when the date has not passed and the current
    /// request host matches one of its domains.
    /// </summary>
    public class SNInfo
    {
        public System.DateTime Date;
        public string Domain;
        public string Version;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckDomain(string domain)
        {
            bool flag = false;
            if (this.Domain == "")
            {
                flag = false;
            }
            else if (this.Domain == "SITEVENDOR.EXAMPLE")
            {
                flag = true;
            }
            else
            {
                char[] separator = new char[] { ',' };
                string[] strArray = this.Domain.Split(separator);
                int index = 0;
                while (index < strArray.Length)
                {
                    if ((strArray[index].Trim() != "") && domain.EndsWith(strArray[index].Trim()))
                    {
                        flag = true;
                        break;
                    }
                    index++;
                }
            }
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Validate()
        {
            // Uses a non-short-circuit &, so the domain check runs even for an expired serial. The
            // result is the same as with &&.
            bool flag = this.Date > DateTime.Now;
            return (flag & this.CheckDomain(HttpContext.Current.Request.Url.Host));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public SNInfo()
        {
            // Defaults give an empty domain and an early fixed date, so a fresh instance fails
            // Validate. Version "-1" matches none of the version checks.
            this.Domain = "";
            this.Date = Convert.ToDateTime("2000-01-01");
            this.Version = "-1";
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsBusinessVersion(SNInfo sninfo)
        {
            // Each version check needs a non-null, valid serial plus one exact Version string: "2"
            // here, "1" and "0" below.
            bool flag = (((sninfo != null) && sninfo.Validate()) && (sninfo.Version == "2"));
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsStandardVersion(SNInfo sninfo)
        {
            bool flag = (((sninfo != null) && sninfo.Validate()) && (sninfo.Version == "1"));
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFreeVersion(SNInfo sninfo)
        {
            bool flag = (((sninfo != null) && sninfo.Validate()) && (sninfo.Version == "0"));
            return flag;
        }
    }

    /// <summary>
    /// Response filter stream. Writes are held in memory, and Flush replaces {#key#} markers with
    /// values from the shared table, rewrites skin paths and re-encodes in the session's charset
    /// before passing the bytes to the wrapped stream.
    /// </summary>
    public class ResponseFilter : Stream
    {
        private string _LangName;
        private long _Position;
        private System.IO.Stream _ResponseStream;
        private System.Text.Encoding _Enc;
        private Hashtable _NameValueCollection;
        /// <summary>
        /// Buffer for all written bytes until the next Flush. Decoding the whole buffer keeps
        /// multibyte characters and markers from being split across writes.
        /// </summary>
        private MemoryStream _Cache = new MemoryStream();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResponseFilter(Stream InputStream, Hashtable NameValueCollection)
        {
            // Needs the current session, request and site record, so it must be built during a
            // request whose session is available.
            System.Web.SessionState.HttpSessionState session = HttpContext.Current.Session;
            System.Web.HttpRequest Request = HttpContext.Current.Request;
            DataReaderEx SiteInfo = Common.GetSiteInfo();
            // The caller's Hashtable is kept and filled in here, so the caller sees these keys and
            // any it added before are still used.
            this._NameValueCollection = NameValueCollection;
            this._ResponseStream = InputStream;
            string charset = "gb2312";
            // A null session value becomes "" through the concatenation, so only "big5" picks
            // Traditional Chinese. Every other value gives zh_cn with gb2312.
            if ((session["Lang"] + "") == "big5")
            {
                this._LangName = "zh_tw";
                charset = "big5";
            }
            else
            {
                this._LangName = "zh_cn";
                charset = "gb2312";
            }
            // The same encoding decodes the buffered bytes and encodes the rewritten page in
            // Flush, so page writers must use this charset.
            this._Enc = System.Text.Encoding.GetEncoding(charset);
            this._NameValueCollection["SiteName"] = SiteInfo.GetString("SiteName");
            this._NameValueCollection["CharSet"] = charset;
            // MetaKey and MetaCon both take the site's Keyword column.
            this._NameValueCollection["MetaKey"] = SiteInfo.GetString("Keyword");
            this._NameValueCollection["MetaCon"] = SiteInfo.GetString("Keyword");
            this._NameValueCollection["LangName"] = this._LangName;
            // SiteHttp is built from the Host header with a trailing slash.
            this._NameValueCollection["SiteHttp"] = "http://" + Request.ServerVariables["HTTP_HOST"] + "/";
            this._NameValueCollection["Company"] = SiteInfo.GetString("Company");
            this._NameValueCollection["Address"] = SiteInfo.GetString("Address");
            this._NameValueCollection["Tel"] = SiteInfo.GetString("Tel");
            this._NameValueCollection["Email"] = SiteInfo.GetString("SmtpMail");
            this._NameValueCollection["PostCode"] = SiteInfo.GetString("PostCode");
        }

        public override bool CanRead
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Close()
        {
            // Flushing first writes out any buffered page before the wrapped stream is closed.
            this.Flush();
            this._ResponseStream.Close();
        }

        /// <summary>
        /// 页面分块写入时先缓存，输出时整页替换，不截断双字节字符及占位符
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Flush()
        {
            if (this._Cache.Length > 0)
            {
                // Matches "{#", optional spaces, a key without '#' or '}', then "#}". In "{#
                // SiteName#}" the key is "SiteName".
                string pattern = @"\{#\s*([^#\}]+)#\}";
                string html = this._Enc.GetString(this._Cache.ToArray());
                // The buffer is emptied before the rewrite, so a later Flush only handles bytes
                // written after this one.
                this._Cache.SetLength(0);
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
                System.Text.RegularExpressions.MatchCollection matchs = regex.Matches(html);
                if (matchs.Count > 0)
                {
                    for (int i = 0; i < matchs.Count; i++)
                    {
                        if (matchs[i].Success)
                        {
                            string oldValue = matchs[i].Groups[0].ToString().Trim();
                            string key = matchs[i].Groups[1].ToString().Trim();
                            // Replace swaps every copy of the marker at once, so repeated markers
                            // are handled on their first match. A key not in the table becomes an
                            // empty string.
                            html = html.Replace(oldValue, this._NameValueCollection[key] + "");
                        }
                    }
                }
                // Every "skinsrc" in the page gets the skin path in front. "skinsrc/a.gif" with
                // skin "blue" becomes "/skin/blue/skinsrc/a.gif".
                html = html.Replace("skinsrc", "/skin/" + Common.GetSkin() + "/skinsrc");
                byte[] bytes = this._Enc.GetBytes(html);
                this._ResponseStream.Write(bytes, 0, bytes.Length);
            }
            // The wrapped stream is flushed even when nothing was buffered.
            this._ResponseStream.Flush();
        }

        public override long Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Always reports zero, whatever has been written.
                return 0L;
            }
        }

        public override long Position
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Position;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._Position = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Seek, SetLength and Read go straight to the wrapped stream and ignore the buffer.
            return this._ResponseStream.Seek(offset, origin);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetLength(long length)
        {
            this._ResponseStream.SetLength(length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this._ResponseStream.Read(buffer, offset, count);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes only add to the buffer. Nothing reaches the response until Flush or Close.
            this._Cache.Write(buffer, offset, count);
        }
    }
}
