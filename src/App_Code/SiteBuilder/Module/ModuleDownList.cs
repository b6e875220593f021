/*
 * Renders a paged list of download records for the current site, optionally restricted by a
 * category filter. Render reads the page number from the request and builds one WHERE clause that
 * a count query and a data query both reuse. When paging is enabled, it turns the count into a
 * pager fragment. The records, the pager and the display settings are then placed into the
 * template context, and the supplied template is rendered.
 */
using System;
using System.Web;
using System.Data;
using System.Text;

using Activa.LazyParser;

using SiteBuilder.Web;

using Velleto.Db;

namespace SiteBuilder.Modules
{
    public class ModuleDownList : ModuleAbstract
    {
        public int Param_ClassID
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_ClassID"]);
            }
            set
            {
                this.ModuleInfo["Param_ClassID"] = value;
            }
        }

        /// <summary>
        /// 每行显示记录数
        /// </summary>
        public int Param_RepeatNum
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_RepeatNum"]);
            }
            set
            {
                this.ModuleInfo["Param_RepeatNum"] = value;
            }
        }

        /// <summary>
        /// 显示数量
        /// </summary>
        public int Param_ShowNum
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowNum"]);
            }
            set
            {
                this.ModuleInfo["Param_ShowNum"] = value;
            }
        }

        /// <summary>
        /// 是否显示分页
        /// </summary>
        public int Param_ShowPager
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowPager"]);
            }
            set
            {
                this.ModuleInfo["Param_ShowPager"] = value;
            }
        }

        public int Param_ShowMoreLink
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowMoreLink"]);
            }
            set
            {
                this.ModuleInfo["Param_ShowMoreLink"] = value;
            }
        }

        public string Param_Target
        {
            get
            {
                return this.ModuleInfo["Param_Target"] + "";
            }
            set
            {
                this.ModuleInfo["Param_Target"] = value;
            }
        }

        public int Param_ShowType
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowType"]);
            }
            set
            {
                this.ModuleInfo["Param_ShowType"] = value;
            }
        }

        public ModuleDownList()
            : base()
        {

        }

        public ModuleDownList(DbLib db, int ModleID)
            : base()
        {
            Load(db, ModleID);
        }

        public ModuleDownList(DataRow modleInfo)
            : base()
        {
            Init(modleInfo);
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext context = this.SetPublicTplVars(dataAdapter);


            HttpRequest Request = HttpContext.Current.Request;

            int pageNo = 1;

            // A PageNo that fails to parse leaves pageNo at 0, which the next check raises to 1,
            // as it does any zero or negative page.
            if (Request["PageNo"] != "")
            {
                int.TryParse(Request["PageNo"], out pageNo);
            }

            if (pageNo < 1) pageNo = 1;

            // Param_ShowNum is the page size; page 3 with 10 per page gives offset 20.
            int pageSize = this.Param_ShowNum;
            int offset = (pageNo - 1) * pageSize;

            // Only records of this site with Status 1 are listed.
            string sqlCmnd = "tbl_Down.SiteID = " + dataAdapter.WebSiteInfo.GetString("SiteID") + " AND Status = 1 ";

            if (Param_ClassID > 0)
            {
                // The category filter is built from the list fetched for Param_ClassID; a class of
                // 0 or less adds no category filter.
                sqlCmnd += " AND " + dataAdapter.GetClassSql(dataAdapter.GetDownloadCls(Param_ClassID), Param_ClassID);
            }

            if (this.Param_ShowPager > 0)
            {
                // The Common.GetLeftByLang fragment sits between the table name and the WHERE
                // clause here and in the data query below, so the total counts the same rows the
                // page is drawn from.
                object _total = dataAdapter.DbFactory.ExecuteScalar("select count(1) from tbl_Down " + Common.GetLeftByLang("tbl_Down", "DownID", "DownID_1") + " where " + sqlCmnd);
                int total = Convert.ToInt32(_total);

                // Rounds up: 25 records at 10 per page give 3 pages; a page size of 0 is treated
                // as a single page.
                int pagecount = pageSize > 0 ? (int)Math.Ceiling((double)total / (double)pageSize) : 1;

                Pager p = new Pager();
                string[] s = p.GetPageList("DownList-" + Param_ClassID + ".aspx", "PageNo", 10, pagecount, pageNo, "");

                //<b>1</b>条记录/<b>1</b>页
                string pagerInfo =  String.Format("<b>{0}</b> " + Common.lg("Article") + "/<b>{1}</b> " + Common.lg("page"), total, pagecount);
                // Only the first entry of the page list is used, and Pager is set only when paging
                // is on.
                context.Set("Pager", pagerInfo + s[0]);
            }

            // Rows come highest DownID first, skipping offset rows and taking pageSize rows.
            DataTable dt = dataAdapter.DbFactory.GetData("select * from tbl_Down " + Common.GetLeftByLang("tbl_Down", "DownID", "DownID_1") + " where " + sqlCmnd + " order by DownID DESC", offset, pageSize);
            
            // The more link points at the same list page the pager builds its links on.
            string moreLinkUrl = "DownList-" + Param_ClassID + ".aspx";

            context.AddType("Common", typeof(Common));

            context.Set("DownList", dt);
            context.Set("Param_ClassID", this.Param_ClassID);
            context.Set("Param_RepeatNum", this.Param_RepeatNum);
            context.Set("Param_ShowType", this.Param_ShowType);
            // Flags are passed as bools, so any positive stored value enables them.
            context.Set("Param_ShowPager", (this.Param_ShowPager>0));
            context.Set("Param_ShowMoreLink", (this.Param_ShowMoreLink > 0));
            context.Set("MoreLinkUrl", moreLinkUrl);
            context.Set("Param_Target", this.Param_Target);

            return this.RenderAct(context, tpldata);
        }
    }
}
