/*
 * Renders a page of articles for the current site, limited to rows with Status 1 and, when a class
 * ID is set, to one category. Every setting is an integer or string kept in ModuleInfo under its
 * own key. Render reads the page number from the current HTTP request and builds one WHERE clause
 * that the count query and the data query share. When paging is on, it turns the count into pager
 * text. The fetched rows have their titles shortened to Param_MaxChar, and then the table, the
 * settings and the scroll options go into the template context for RenderAct.
 */
using System;
using System.Text;
using System.Data;
using SiteBuilder.Web;
using Velleto.Db;
using System.Web;

namespace SiteBuilder.Modules
{
    // 新闻列表
    public class ModuleNewsList : ModuleAbstract
    {
        #region Param_ClassID
        /// <summary>
        /// 栏目ID
        /// </summary>
        public int Param_ClassID
        {
            // Missing or empty values read as 0 because of the "0" prefix, and a class ID of 0
            // leaves out the category condition in Render.
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ClassID"]); }
            set { this.ModuleInfo["Param_ClassID"] = value; }
        }
        #endregion

        #region Param_RepeatNum
        /// <summary>
        /// 每行显示
        /// </summary>
        public int Param_RepeatNum
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_RepeatNum"]); }
            set { this.ModuleInfo["Param_RepeatNum"] = value; }
        }
        #endregion

        #region Param_ShowNum
        /// <summary>
        /// 显示条数
        /// </summary>
        public int Param_ShowNum
        {
            // Also serves as the page size in Render; with 0, the offset is always 0 and the pager
            // total is one page.
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowNum"]); }
            set { this.ModuleInfo["Param_ShowNum"] = value; }
        }
        #endregion

        #region Param_MaxChar
        /// <summary>
        /// 标题显示字数
        /// </summary>
        public int Param_MaxChar
        {
            // 0 turns off title shortening in Render.
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_MaxChar"]); }
            set { this.ModuleInfo["Param_MaxChar"] = value; }
        }
        #endregion

        #region Param_ShowPager
        /// <summary>
        /// 显示分页
        /// </summary>
        public int Param_ShowPager
        {
            // Any value above zero makes Render run the count query and build the pager.
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowPager"]); }
            set { this.ModuleInfo["Param_ShowPager"] = value; }
        }
        #endregion

        #region Param_ShowMoreLink
        /// <summary>
        /// 显示更多连接
        /// </summary>
        public int Param_ShowMoreLink
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowMoreLink"]); }
            set { this.ModuleInfo["Param_ShowMoreLink"] = value; }
        }
        #endregion

        #region Param_Target
        /// <summary>
        /// 链接打开窗口
        /// </summary>
        public string Param_Target
        {
            get { return this.ModuleInfo["Param_Target"] + ""; }
            set { this.ModuleInfo["Param_Target"] = value; }
        }
        #endregion

        #region Param_ShowType
        /// <summary>
        /// 显示类型
        /// </summary>
        public int Param_ShowType
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowType"]); }
            set { this.ModuleInfo["Param_ShowType"] = value; }
        }
        #endregion

        #region Param_Direction
        /// <summary>
        /// 滚动方向
        /// </summary>
        public string Param_Direction
        {
            get { return this.ModuleInfo["Param_Direction"] + ""; }
            set { this.ModuleInfo["Param_Direction"] = value; }
        }
        #endregion

        #region Param_Step
        /// <summary>
        /// 变化象素值(滚动距离)
        /// </summary>
        public int Param_Step
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_Step"]); }
            set { this.ModuleInfo["Param_Step"] = value; }
        }
        #endregion

        #region Param_Height
        /// <summary>
        /// 容器高度
        /// </summary>
        public int Param_Height
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_Height"]); }
            set { this.ModuleInfo["Param_Height"] = value; }
        }
        #endregion

        #region Param_DelayTime
        /// <summary>
        /// 间隔时间
        /// </summary>
        public int Param_DelayTime
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_DelayTime"]); }
            set { this.ModuleInfo["Param_DelayTime"] = value; }
        }
        #endregion

        #region Param_ScrollStep
        /// <summary>
        /// 滚动条数
        /// </summary>
        public int Param_ScrollStep
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ScrollStep"]); }
            set { this.ModuleInfo["Param_ScrollStep"] = value; }
        }
        #endregion

        public ModuleNewsList() : base() { }

        public ModuleNewsList(DbLib db, int ModleID) : base()
        {
            this.Load(db, ModleID);
        }

        public ModuleNewsList(DataRow modleInfo) : base()
        {
            this.Init(modleInfo);
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            Activa.LazyParser.ParserContext context = this.SetPublicTplVars(dataAdapter);

            // Render needs a current ASP.NET request, because it reads the page number from
            // HttpContext.Current.
            HttpRequest req = HttpContext.Current.Request;

            int pageNo = 1;
            // A missing PageNo comes back as null, which is not equal to "", so TryParse still
            // runs; a null or non-numeric value makes TryParse set pageNo to 0, and the check
            // below raises it to 1.
            if (req["PageNo"] != "")
            {
                int.TryParse(req["PageNo"], out pageNo);
            }
            if (pageNo < 1) pageNo = 1;

            int PageSize = this.Param_ShowNum;
            // Rows skipped before this page: page 3 with Param_ShowNum 10 gives (3 - 1) * 10 = 20.
            int Offset = (pageNo - 1) * PageSize;

            // The count query and the data query both use this clause, so the pager total and the
            // listed rows share the same site, status and category filter.
            string where = "tbl_Article.SiteID = " + dataAdapter.WebSiteInfo.GetString("SiteID") + " AND Status = 1 ";
            // With a class ID set, the adapter builds the category condition from that ID and the
            // rows GetNewsCls returns for it.
            if (this.Param_ClassID > 0)
            {
                where += " AND " + dataAdapter.GetClassSql(dataAdapter.GetNewsCls(this.Param_ClassID), this.Param_ClassID);
            }

            if (this.Param_ShowPager > 0)
            {
                // Uses the same join from Common.GetLeftByLang as the data query, so the count
                // covers the same rows.
                object cnt = dataAdapter.DbFactory.ExecuteScalar("select count(1) from tbl_Article " + Common.GetLeftByLang("tbl_Article", "ArticleID", "ArticleID_1") + " where " + where);
                int cntNo = Convert.ToInt32(cnt);
                // Rounds up: 25 articles at 10 per page give Ceiling(2.5) = 3 pages, and a page
                // size of 0 counts as one page instead of dividing by zero.
                int pageTotal = PageSize > 0 ? (int)Math.Ceiling((double)cntNo / (double)PageSize) : 1;

                Pager pager = new Pager();
                // Page links use NewsList-{class}.aspx with PageNo as the parameter name, which
                // matches the request key read above; only the first returned string reaches the
                // template.
                string[] pinfo = pager.GetPageList("NewsList-" + this.Param_ClassID + ".aspx", "PageNo", 10, pageTotal, pageNo, "");

                // For 25 articles over 3 pages, the numbers appear as <b>25</b> and <b>3</b>, each
                // followed by the text Common.lg returns for its key.
                string PagerText = string.Format("<b>{0}</b>  " + Common.lg("Article") + "/<b>{1}</b> " + Common.lg("page"), cntNo, pageTotal);

                // Pager is only set when paging is on, so templates see it only in that case.
                context.Set("Pager", PagerText + pinfo[0]);
            }

            // Ordered by ArticleID descending, with Offset and PageSize passed alongside the
            // query.
            DataTable FPList = dataAdapter.DbFactory.GetData("select * from tbl_Article " + Common.GetLeftByLang("tbl_Article", "ArticleID", "ArticleID_1") + " where " + where + " order by ArticleID DESC", Offset, PageSize);
            //filte
            if (this.Param_MaxChar > 0)
            {
                for (int i = 0; i < FPList.Rows.Count; i++)
                {

                    string str = FPList.Rows[i]["Title"] + "";
                    // Only titles longer than the limit change: with Param_MaxChar 5, "HelloWorld"
                    // becomes "Hello...", while a five-character title is left as it is.
                    if (str.Length > this.Param_MaxChar)
                    {
                        str = str.Substring(0, this.Param_MaxChar) + "...";
                        FPList.Rows[i]["Title"] = str;
                    }
                }
            }

            // The same address as the pager's base URL, so the more link and the pager point to
            // one page; class 0 gives NewsList-0.aspx.
            string MoreLinkUrl = "NewsList-" + this.Param_ClassID + ".aspx";

            context.AddType("Common", typeof(SiteBuilder.Web.Common));
            context.Set("NewsList", FPList);
            context.Set("Param_ClassID", this.Param_ClassID);
            context.Set("Param_RepeatNum", this.Param_RepeatNum);
            context.Set("Param_ShowType", this.Param_ShowType);
            // Paging and the more link reach the template as booleans, while Param_ShowType stays
            // an integer.
            context.Set("Param_ShowPager", this.Param_ShowPager > 0);
            context.Set("Param_ShowMoreLink", this.Param_ShowMoreLink > 0);
            context.Set("MoreLinkUrl", MoreLinkUrl);
            context.Set("Param_Target", this.Param_Target);
            context.Set("ModuleID", this.ModuleID);
            context.Set("Param_Direction", this.Param_Direction);
            context.Set("Param_Step", this.Param_Step);
            context.Set("Param_Height", this.Param_Height);
            context.Set("Param_DelayTime", this.Param_DelayTime);
            context.Set("Param_ScrollStep", this.Param_ScrollStep);

            return this.RenderAct(context, tpldata);
        }
    }
}
