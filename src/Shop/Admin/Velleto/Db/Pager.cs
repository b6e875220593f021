/*
 * Builds HTML paging links for a list page, keeping the current request's query-string and form
 * values in every link. GetPageList() takes the URL from the request path, and GetPageList(Url)
 * works out the page count from RecordCount and PageSize. The private overload gathers the
 * carried-over parameters and picks either the compact WAP markup or the full markup with
 * first/previous/next/last links and a jump box. Each renderer shows a window of PageNum page
 * numbers around CurPage. A request must be under way, because HttpContext.Current is read
 * throughout.
 */
using System;
using System.Text;
using System.Web;
namespace Velleto.Db
{
    public class Pager
    {
        /// <summary>
        /// Rows per page; with RecordCount it sets the page count.
        /// </summary>
        int _PageSize;
        /// <summary>
        /// Number of page links in one window, not a page number; it must be positive, since both
        /// renderers divide by it and take the remainder.
        /// </summary>
        int _PageNum;
        string _PageVarName;
        /// <summary>
        /// Only set when GetPageList(Url) runs, so PageCount reads 0 until then.
        /// </summary>
        int _PageCount;
        int _CurPage;
        int _RecordCount;
        bool _IsWap;
        public int PageSize
        {
            get { return _PageSize; }
            set { _PageSize = value; }
        }
        public int PageNum
        {
            get { return _PageNum; }
            set { _PageNum = value; }
        }

        public string PageVarName
        {
            get { return _PageVarName; }
            set { _PageVarName = value; }
        }

        public int PageCount
        {
            get { return _PageCount; }
        }

        public int CurPage
        {
            get { return _CurPage; }
            set { _CurPage = value; }
        }

        public int RecordCount
        {
            get { return _RecordCount; }
            set { _RecordCount = value; }
        }

        public bool IsWap
        {
            get { return _IsWap; }
            set { _IsWap = value; }
        }

        /// <summary>
        /// Defaults are 50 rows per page, a window of 20 links and the query variable "page".
        /// </summary>
        public Pager()
        {
            this._PageSize = 50;
            this._PageNum = 20;
            this._PageVarName = "page";
            this._PageCount = 0;
            this._CurPage = 1;
            this._RecordCount = 0;
            this._IsWap = false;
        }
        /// <summary>
        /// The defaults are assigned first and then overwritten; only IsWap keeps its default of
        /// false.
        /// </summary>
        public Pager(int PageSize, int PageNum, int CurPage, int RecordCount, string PageVarName)
        {
            this._PageSize = 50;
            this._PageNum = 20;
            this._PageVarName = "page";
            this._PageCount = 0;
            this._CurPage = 1;
            this._RecordCount = 0;
            this._IsWap = false;

            this._PageSize = PageSize;
            this._PageNum = PageNum;
            this._CurPage = CurPage;
            this._RecordCount = RecordCount;
            this._PageVarName = PageVarName;
        }
        public string[] GetPageList()
        {
            // FilePath is the path without the query string; the query is rebuilt from the request
            // values in the private overload.
            string Url = HttpContext.Current.Request.FilePath;
            return this.GetPageList(Url);
        }

        public string[] GetPageList(string Url)
        {
            // Rounds up so that a partial last page counts: 101 records at 50 per page gives
            // ceiling(2.02) = 3. With 0 records the count is 0, the window becomes empty and no
            // numbered links are produced.
            this._PageCount = Convert.ToInt32(System.Math.Ceiling((double)this._RecordCount / (double)this._PageSize));
            return this.GetPageList(Url, this._PageVarName, this._PageNum, this._PageCount, this._CurPage);
        }

        private string[] GetPageList(string Url, string PageVarName, int PageNum, int PageCount, int CurPage)
        {
            string Parameters = "";
            HttpRequest Request = HttpContext.Current.Request;
            System.Text.Encoding encode = Request.ContentEncoding;

            // Every query-string and form value except the page variable and __VIEWSTATE is
            // URL-encoded with the request's encoding. This keeps filters and search terms when
            // moving between pages, and leaving out the page variable stops it from appearing
            // twice.
            foreach (string k in Request.QueryString.Keys)
            {
                if (k == "__VIEWSTATE") continue;
                if (k != PageVarName && k != null)
                {
                    Parameters = Parameters + HttpUtility.UrlEncode(k, encode) + "=" + HttpUtility.UrlEncode(Request.QueryString[k], encode) + "&";
                }
            }
            foreach (string key in Request.Form.Keys)
            {
                if (key == "__VIEWSTATE") continue;
                if (key != PageVarName && key != null)
                {
                    Parameters = Parameters + HttpUtility.UrlEncode(key, encode) + "=" + HttpUtility.UrlEncode(Request.Form[key], encode) + "&";
                }
            }
            // Trims the separators so the string can be added after "?page=N" with a single
            // leading "&".
            Parameters = Parameters.Replace("&&", "&");
            if (Parameters.EndsWith("&")) Parameters = Parameters.Substring(0, Parameters.Length - 1);
            if (this._IsWap)
            {
                return GetWapPageList(Url, PageVarName, PageNum, PageCount, CurPage, Parameters);
            }
            else
                return this.GetPageList(Url, PageVarName, PageNum, PageCount, CurPage, Parameters);
        }
        /// <summary>
        /// Returns a one-element array holding the numbered window plus the "&lt;-" and "-&gt;"
        /// links; CurPage is shown in bold without a link.
        /// </summary>
        public string[] GetWapPageList(string Url, string PageVarName, int PageNum, int PageCount, int CurPage, string Parameters)
        {
            Url = HttpUtility.HtmlAttributeEncode(Url);
            string str = "";
            double tmpDouble = Math.Floor((double)CurPage / (double)PageNum);
            int tmpInt = Convert.ToInt32(tmpDouble);
            int BeginPage = 0;
            int EndPage = 0;
            int Prev = 0;
            int Next = 0;

            // Window start: CurPage 5 with PageNum 20 gives 1; CurPage 40 gives 40 - 19 = 21,
            // because an exact multiple closes its window; CurPage 45 gives 2 * 20 + 1 = 41.
            if (tmpInt == 0 && CurPage < PageNum)
            {
                BeginPage = 1;
            }
            else if (CurPage % PageNum == 0 && CurPage >= PageNum)
            {
                BeginPage = CurPage - (PageNum - 1);
            }
            else
            {
                BeginPage = tmpInt * PageNum + 1;
            }

            // The window end is clipped to the last page, so CurPage 45 with 50 pages shows 41 to
            // 50.
            EndPage = BeginPage + (PageNum - 1);
            if (EndPage > PageCount)
            {
                EndPage = PageCount;
            }
            if (Parameters == null || Parameters.Length == 0)
            {
                Parameters = "";
            }
            else
            {
                Parameters = "&" + Parameters;
            }
            // In this markup the separators are written as &amp; entities.
            Parameters = Parameters.Replace("&", "&amp;");

            // The back link appears only past the first window and points to the last page of the
            // previous window, e.g. 40 when the window starts at 41.
            if (BeginPage > PageNum)
            {
                Prev = BeginPage - 1;
                str = str + "<a href='" + Url + "?" + PageVarName + "=" + Prev + Parameters + "'>&lt;-</a>&nbsp;";
            }

            for (int Counter = BeginPage; Counter <= EndPage; Counter++)
            {
                if (Counter == CurPage)
                {
                    str = str + "<b>" + Counter.ToString() + "</b>&nbsp;";
                }
                else
                {
                    str = str + "<a href='" + Url + "?" + PageVarName + "=" + Counter.ToString() + Parameters + "'>" + Counter.ToString() + "</a>&nbsp;";
                }
            }

            // The forward link appears only when a full window still ends before the last page.
            // EndPage was not clipped then, so Next is the first page of the following window.
            if (BeginPage + PageNum - 1 < PageCount)
            {
                Next = EndPage + 1;
                str = str + "<a href='" + Url + "?" + PageVarName + "=" + Next.ToString() + Parameters + "'>-&gt;</a></a>&nbsp;";
            }
            string[] pRet = { str };
            return pRet;
        }
        /// <summary>
        /// Returns two strings. Element 0 is a localized label followed by the numbered window,
        /// with CurPage in red. Element 1 holds first/previous/next/last links and an input box for
        /// jumping to a page. The window arithmetic matches GetWapPageList.
        /// </summary>
        public string[] GetPageList(string Url, string PageVarName, int PageNum, int PageCount, int CurPage, string Parameters)
        {
            // The URL goes into a JavaScript string inside a double-quoted onkeypress attribute,
            // so it is JavaScript-escaped first and then attribute-encoded.
            string jsUrl = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(Url));
            Url = HttpUtility.HtmlAttributeEncode(Url);
            string str = SiteBuilder.Web.Common.lg("paging") + ":";
            double tmpDouble = Math.Floor((double)CurPage / (double)PageNum);
            int tmpInt = Convert.ToInt32(tmpDouble);
            int BeginPage = 0;
            int EndPage = 0;
            int Prev = 0;
            int Next = 0;

            if (tmpInt == 0 && CurPage < PageNum)
            {
                BeginPage = 1;
            }
            else if (CurPage % PageNum == 0 && CurPage >= PageNum)
            {
                BeginPage = CurPage - (PageNum - 1);
            }
            else
            {
                BeginPage = tmpInt * PageNum + 1;
            }

            EndPage = BeginPage + (PageNum - 1);
            if ((EndPage > PageCount))
            {
                EndPage = PageCount;
            }
            if (Parameters == null || Parameters.Length == 0)
            {
                Parameters = "";
            }
            else
            {
                Parameters = "&" + Parameters;
            }

            if ((BeginPage > PageNum))
            {
                Prev = BeginPage - 1;
                str = str + "<a href='" + Url + "?" + PageVarName + "=" + Prev + Parameters + "'><font face='webdings'>7</font></a>&nbsp;";
            }

            for (int Counter = BeginPage; Counter <= EndPage; Counter++)
            {
                if (Counter == CurPage)
                {
                    str = str + "<font color='red'>" + Counter.ToString() + "</font>&nbsp;";
                }
                else
                {
                    str = str + "<a href='" + Url + "?" + PageVarName + "=" + Counter.ToString() + Parameters + "'>" + Counter.ToString() + "</a>&nbsp;";
                }
            }

            if ((BeginPage + PageNum - 1 < PageCount))
            {
                Next = EndPage + 1;
                str = str + "<a href='" + Url + "?" + PageVarName + "=" + Next.ToString() + Parameters + "'><font face='webdings'>8</font></a></a>&nbsp;";
            }

            string pageFirst = "<a href='" + Url + "?" + PageVarName + "=1" + Parameters + "'><font face='webdings'>7</font></a>&nbsp;";
            string pagePrev;
            // On page 1 the previous glyph has no link, and on the last page the next glyph has
            // none.
            if (CurPage > 1)
            {
                pagePrev = pageFirst + "<a href='" + Url + "?" + PageVarName + "=" + (CurPage - 1).ToString() + Parameters + "'><font face='webdings'>3</font></a>&nbsp;";
            }
            else
            {
                pagePrev = pageFirst + "<font face='webdings'>3</font>&nbsp;";
            }

            if (CurPage < PageCount)
            {
                pagePrev = pagePrev + "<a href='" + Url + "?" + PageVarName + "=" + (CurPage + 1).ToString() + Parameters + "'><font face='webdings'>4</font></a>&nbsp;";
            }
            else
            {
                pagePrev = pagePrev + "<font face='webdings'>4</font>&nbsp;";
            }

            string pageLast = pagePrev + "<a href='" + Url + "?" + PageVarName + "=" + PageCount + Parameters + "'><font face='webdings'>8</font></a>";

            // Pressing Enter (key code 13) in the box goes to the typed page number with the same
            // carried-over parameters; returning false keeps the surrounding form from being
            // submitted.
            string GoPage = pageLast + "  转到第 <input size='4' name='" + PageVarName + "' style='border:1px solid #CECECE;width:40px' onkeypress=\"if(event.keyCode==13){var url = '" + jsUrl + "?" + PageVarName + "=' + this.value + '" + Parameters + "';window.location=url;return false;}\"> 页";
            string[] pRet = { str, GoPage };
            return pRet;
        }
    }
}
