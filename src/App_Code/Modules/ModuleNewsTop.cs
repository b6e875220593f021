/*
 * Builds a pinned-news list for one site and renders it through a template. GetArticleList turns
 * the comma-separated ID setting into a numeric IN filter and queries active articles of the
 * current site. It tags each row with the position of its ID in that setting, optionally shortens
 * titles and descriptors, and returns a copy sorted by that position. Render calls it, hands the
 * table and several settings to the parser context built by the base class, and renders. Settings
 * are read from ModuleInfo on every access, so a value changed through a setter is seen by the
 * next call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Velleto.Db;
using System.Data;
using Activa.LazyParser;
using SiteBuilder.Web;



namespace SiteBuilder.Modules
{
    /// <summary>
    /// 滚动新闻（后台可配置）
    /// </summary>
    public class ModuleNewsTop : ModuleAbstract
    {
        /// <summary>
        /// 显示条数
        /// </summary>
        public int Param_RepeatNum
        {
            // Prefixing "0" makes a missing or empty setting parse as 0 and leaves plain digits
            // unchanged, e.g. "5" becomes "05" and reads as 5; every numeric setting in this class
            // reads its value the same way.
            get { return Convert.ToInt32("0" + ModuleInfo["Param_RepeatNum"]); }
            set { ModuleInfo["Param_RepeatNum"] = value; }
        }

        /// <summary>
        /// 正文最多显示字符数
        /// </summary>
        public int Param_MaxContentChar
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_MaxContentChar"]); }
            set { ModuleInfo["Param_MaxContentChar"] = value; }
        }

        /// <summary>
        /// 显示的数量
        /// </summary>
        public int Param_ShowNum
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowNum"]); }
            set { ModuleInfo["Param_ShowNum"] = value; }
        }

        /// <summary>
        /// 标题最多显示字符数
        /// </summary>
        public int Param_MaxChar
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_MaxChar"]); }
            set { ModuleInfo["Param_MaxChar"] = value; }
        }

        /// <summary>
        /// 链接打开方式
        /// </summary>
        public string Param_Target
        {
            // Concatenating with "" turns a null setting into an empty string, so the template
            // always receives a string.
            get { return ModuleInfo["Param_Target"] + ""; }
            set { ModuleInfo["Param_Target"] = value; }
        }

        /// <summary>
        /// 新闻显示模式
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

        /// <summary>
        /// 延时
        /// </summary>
        public int Param_DelayTime
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_DelayTime"]); }
            set { ModuleInfo["Param_DelayTime"] = value; }
        }

        /// <summary>
        /// 滚动速度
        /// </summary>
        public int Param_ScrollStep
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ScrollStep"]); }
            set { ModuleInfo["Param_ScrollStep"] = value; }
        }

        /// <summary>
        /// 置顶的信息ID，为逗号隔离的数字
        /// </summary>
        public string Param_TopArticleID
        {
            // Holds IDs such as "7, 3,9"; GetArticleList both filters by these IDs and orders its
            // result by their position in this string.
            get { return ModuleInfo["Param_TopArticleID"].ToString(); }
            set { ModuleInfo["Param_TopArticleID"] = value; }
        }

        #region class构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public ModuleNewsTop()
        { }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModleID"></param>
        public ModuleNewsTop(Velleto.Db.DbLib db, int ModleID)
        {
            // Settings come either from Load with a database handle and module ID or from Init
            // with a row already read; the parameterless constructor calls neither.
            Load(db, ModleID);
        }

        /// <summary>
        /// 构造方法，从一个有效的模块行创建模块实现
        /// </summary>
        /// <param name="modleInfo"></param>
        public ModuleNewsTop(DataRow modleInfo)
        {
            Init(modleInfo);
        }
        #endregion


        /// <summary>
        /// 获取需要处理的文章列表
        /// </summary>
        public DataTable GetArticleList(SiteDataAdapter dataAdapter)
        {
            string limit = " tbl_Article.SiteID = " + dataAdapter.WebSiteInfo.GetString("SiteID") + "  AND Status = 1 ";

            //置顶的
            string TopArticleID = Param_TopArticleID;

            // Only entries that parse as integers reach the SQL, and they are rewritten from the
            // parsed value, so "7, 3,x" yields the filter list 7,3 and blanks or text are dropped.
            List<string> safeIds = new List<string>();
            foreach (string id in TopArticleID.Split(','))
            {
                int n;
                if (int.TryParse(id.Trim(), out n)) safeIds.Add(n.ToString());
            }
            if (safeIds.Count == 0)
            {
                // With no usable ID the condition is made always false, so the query returns no
                // rows instead of every active article of the site.
                limit += " and 1=2";
            }
            else
            {
                limit = limit + " And ArticleID  in (" + string.Join(",", safeIds.ToArray()) + ") ";
            }

            // The ranking map is built from the raw split, trimmed, so "7, 3,9" gives 7→0, 3→1,
            // 9→2; an ID listed twice keeps its last position.
            string[] ddArticleId = TopArticleID.Split(',');
            Hashtable hsArticleId = new Hashtable();
            for (int i = 0; i < ddArticleId.Length; i++)
            {
                hsArticleId[ddArticleId[i].Trim()] = i;
            }

            // The query adds the language join from Common.GetLeftByLang and passes 0 and 10 in
            // the positions where ModuleProductList passes its start row and page size.
            DataTable data = dataAdapter.DbFactory.GetData("select * from tbl_Article  " + Common.GetLeftByLang("tbl_Article", "ArticleID", "ArticleID_1") + " where " + limit + " ", 0, 10);
            // Index exists only to sort the rows; it remains as a column in the returned table.
            data.Columns.Add("Index", typeof(int));
            for (int i = 0; i < data.Rows.Count; i++)
            {
                string ArticleID = data.Rows[i]["ArticleID"].ToString();
                if (hsArticleId.ContainsKey(ArticleID))
                {
                    data.Rows[i]["Index"] = hsArticleId[ArticleID];
                }
                else
                {
                    // A row whose ID text is not a key of the map gets position 0 and sorts
                    // together with the first pinned item.
                    data.Rows[i]["Index"] = 0;
                }
            }
            // A limit of 0 disables truncation for that field; with Param_MaxChar 10, a
            // 15-character title becomes its first 10 characters plus "...", 13 in all.
            if (Param_MaxChar > 0 || Param_MaxContentChar > 0)
            {
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    string Title = "" + data.Rows[i]["Title"];
                    if (Title.Length > Param_MaxChar && Param_MaxChar > 0)
                    {
                        Title = Title.Substring(0, Param_MaxChar) + "...";
                        data.Rows[i]["Title"] = Title;
                    }

                    string Descriptor = "" + data.Rows[i]["Descriptor"];
                    if (Descriptor.Length > Param_MaxContentChar && Param_MaxContentChar > 0)
                    {
                        Descriptor = Descriptor.Substring(0, Param_MaxContentChar) + "...";
                        data.Rows[i]["Descriptor"] = Descriptor;
                    }
                }
            }


            DataRow[] drs;
            // An empty filter selects all rows, ordered by Index, which gives 7, 3, 9 for the
            // example setting.
            drs = data.Select("", "Index Asc");//按置顶排序
            // Select returns only an ordered array, so the rows are copied column by column into
            // an empty clone to get a table whose row order matches.
            DataTable newdata = data.Clone();
            foreach (DataRow dr in drs)
            {
                DataRow newdr = newdata.NewRow();
                foreach (DataColumn dc in newdata.Columns)
                {
                    newdr[dc] = dr[dc.ColumnName];
                }
                newdata.Rows.Add(newdr);
            }
            data = null;
            return newdata;
        }



        /// <summary>
        /// 渲染模块输出
        /// </summary>
        /// <returns>模块渲染后的内容</returns>
        public override String Render(String tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext tpl = SetPublicTplVars(dataAdapter);

            // Exceptions from the query or from setting template values are logged and give an
            // empty string, so a failing module shows nothing; RenderAct runs after this block, so
            // its own exceptions are not caught here.
            try
            {
                DataTable data = GetArticleList(dataAdapter);

                // 载入模板文件
                tpl.AddType("Common", typeof(Common));
                // The template reads the sorted, possibly truncated rows under the name NewsTop.
                tpl.Set<DataTable>("NewsTop", data);
                tpl.Set<int>("Param_RepeatNum", Param_RepeatNum);
                tpl.Set<int>("Param_ShowType", Param_ShowType);
                tpl.Set<string>("Param_Target", Param_Target);
                tpl.Set<int>("ModuleID", ModuleID);
            }
            catch (System.Exception e)
            {
                //出错信息只记入日志，不输出到页面，也不再渲染
                Common.WriteLog("ModuleNewsTop " + ModuleID + " 出错：" + e.ToString());
                return "";
            }

            return this.RenderAct(tpl, tpldata);
        }
    }
}
