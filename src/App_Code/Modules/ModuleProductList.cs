/*
 * Renders a paged list of a site's active products. Render reads the page number from the current
 * request and builds a SQL condition for the site, adding a class condition from the adapter when
 * a class is set. When paging is on it counts matching rows to build the pager text. It then
 * fetches one page in ID order and passes the table, pager text and display settings to the
 * template. It reads HttpContext.Current, so it must run inside a web request.
 */
using System;
using System.Text;
using Velleto.Db;
using System.Data;
using System.Web;
using Activa.LazyParser;
using SiteBuilder.Web;


namespace SiteBuilder.Modules
{
    /// <summary>
    /// Each Param_ property reads and writes the ModuleInfo key of the same name; numeric ones read
    /// an unset value as 0 through the "0" prefix.
    /// </summary>
    public class ModuleProductList : ModuleAbstract
    {
        /// <summary>
        /// 选择显示栏目
        /// </summary>
        public int Param_ClassID
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ClassID"]); }
            set { ModuleInfo["Param_ClassID"] = value; }
        }

        /// <summary>
        /// 显示主题条数
        /// </summary>
        public int Param_RepeatNum
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_RepeatNum"]); }
            set { ModuleInfo["Param_RepeatNum"] = value; }
        }

        /// <summary>
        /// 每页显示条数
        /// </summary>
        public int Param_ShowNum
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowNum"]); }
            set { ModuleInfo["Param_ShowNum"] = value; }
        }

        /// <summary>
        /// 显示分页
        /// </summary>
        public int Param_ShowPager
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowPager"]); }
            set { ModuleInfo["Param_ShowPager"] = value; }
        }

        /// <summary>
        /// 排序
        /// </summary>
        public int Param_Order
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_Order"]); }
            set { ModuleInfo["Param_Order"] = value; }
        }

        /// <summary>
        ///  显示更多条目链接
        /// </summary>
        public int Param_ShowMoreLink
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowMoreLink"]); }
            set { ModuleInfo["Param_ShowMoreLink"] = value; }
        }

        /// <summary>
        /// 链接打开方式
        /// </summary>
        public string Param_Target
        {
            get { return ModuleInfo["Param_Target"] + ""; }
            set { ModuleInfo["Param_Target"] = value; }
        }

        /// <summary>
        /// 文章显示模式
        /// </summary>
        public int Param_ShowType
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowType"]); }
            set { ModuleInfo["Param_ShowType"] = value; }
        }

        /// <summary>
        /// 滚动条方向
        /// </summary>
        public string Param_Direction
        {
            get { return ModuleInfo["Param_Direction"] + ""; }
            set { ModuleInfo["Param_Direction"] = value; }
        }

        /// <summary>
        /// 滚动步幅
        /// </summary>
        public int Param_Step
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_Step"]); }
            set { ModuleInfo["Param_Step"] = value; }
        }

        /// <summary>
        /// 滚动条高度
        /// </summary>
        public int Param_Height
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_Height"]); }
            set { ModuleInfo["Param_Height"] = value; }
        }


        #region class构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public ModuleProductList()
        { }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModleID"></param>
        public ModuleProductList(Velleto.Db.DbLib db, int ModleID)
        {
            Load(db, ModleID);
        }

        /// <summary>
        /// 构造方法，从一个有效的模块行创建模块实现
        /// </summary>
        /// <param name="modleInfo"></param>
        public ModuleProductList(DataRow modleInfo)
        {
            Init(modleInfo);
        }


        #endregion


        /// <summary>
        /// 渲染模块输出
        /// </summary>
        /// <returns>模块渲染后的内容</returns>
        public override String Render(String tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext tpl = this.SetPublicTplVars(dataAdapter);

            HttpRequest Request = HttpContext.Current.Request;
            int enPageNo = 1;
            if (Request["PageNo"] != "")
            {
                // A missing or non-numeric PageNo makes TryParse leave 0, and the next check turns
                // that, or any negative value, into page 1.
                int.TryParse(Request["PageNo"], out enPageNo);
            }
            if (enPageNo < 1) enPageNo = 1;
            int ShowNum = this.Param_ShowNum;
            // Rows to skip for the requested page: page 3 with 10 per page starts at row 20.
            int StartRow = (enPageNo - 1) * ShowNum;


            //取出指定栏目的信息
            string limit = "tbl_Product.SiteID = " + dataAdapter.WebSiteInfo.GetString("SiteID") + " AND Status = 1 ";
            // A class ID of 0 means no class filter, listing all active products of the site.
            if (Param_ClassID > 0)
            {
                // The class condition comes from GetClassSql, given the configured class ID and
                // the category list that GetProductCls returns for it.
                limit += " AND " + dataAdapter.GetClassSql(dataAdapter.GetProductCls(this.Param_ClassID), this.Param_ClassID);
            }

            if (this.Param_ShowPager > 0)
            {
                // The count uses the same join and condition as the page query, so the totals
                // describe the same rows that are listed.
                object count = dataAdapter.DbFactory.ExecuteScalar("select count(1) from tbl_Product " + Common.GetLeftByLang("tbl_Product", "ProductID", "ProductID_1") + " where " + limit);
                int RecordCount = Convert.ToInt32(count);
                // The page count rounds up, e.g. 23 products at 10 per page gives 3 pages; a page
                // size of 0 sets it to 1 so nothing is divided by zero.
                int PageMax = ShowNum > 0 ? (int)Math.Ceiling((double)RecordCount / (double)ShowNum) : 1;

                Pager pager = new Pager();
                // Pager links point to this class's list page and use PageNo as the query name;
                // only the first string of the result is used.
                string[] ret = pager.GetPageList("ProductList-" + this.Param_ClassID + ".aspx", "PageNo", 10, PageMax, enPageNo, "");
                // Record count and page count appear in bold with labels from Common.lg, followed
                // by the pager links; the Pager variable is set only when paging is on.
                tpl.Set<String>("Pager", string.Format("<b>{0}</b> " + Common.lg("Article") + "/<b>{1}</b> " + Common.lg("page"), RecordCount, PageMax) + ret[0]);
            }

            string oders = " order by ProductID DESC ";
            // Param_Order 1 lists the lowest IDs first; any other value lists the highest first.
            if (this.Param_Order == 1)
            {
                oders = " order by ProductID ASC ";
            }

            DataTable productData = dataAdapter.DbFactory.GetData("select * from tbl_Product " + Common.GetLeftByLang("tbl_Product", "ProductID", "ProductID_1") + " where " + limit + oders, StartRow, ShowNum);

            // The more link targets the same list page as the pager, without a page number.
            string MoreUrl = "ProductList-" + Param_ClassID + ".aspx";

            // 载入模板文件
            tpl.AddType("Common", typeof(Common));
            tpl.Set<DataTable>("ProList", productData);
            tpl.Set<int>("Param_ClassID", Param_ClassID);
            tpl.Set<int>("Param_RepeatNum", Param_RepeatNum);
            tpl.Set<int>("Param_ShowType", Param_ShowType);
            tpl.Set<bool>("Param_ShowPager", Param_ShowPager > 0);
            tpl.Set<bool>("Param_ShowMoreLink", Param_ShowMoreLink > 0);
            tpl.Set<string>("MoreLinkUrl", MoreUrl);
            tpl.Set<string>("Param_Target", Param_Target);
            // Shop availability comes from the data adapter, not from a module setting.
            tpl.Set<bool>("EnableShop", dataAdapter.EnableShop);
            tpl.Set<int>("ModuleID", ModuleID);
            tpl.Set<string>("Param_Direction", Param_Direction);
            tpl.Set<int>("Param_Step", Param_Step);
            tpl.Set<int>("Param_Height", Param_Height);

            return this.RenderAct(tpl, tpldata);
        }
    }
}
