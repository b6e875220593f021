/*
 * Renders a product category list. Render fetches the categories for the configured class through
 * the site data adapter. It then puts that list, the display settings and the adapter itself into
 * the parser context from the base class before rendering the template.
 */
using System;
using System.Collections.Generic;
using Velleto.Db;
using System.Data;
using Activa.LazyParser;
using SiteBuilder.Web;


namespace SiteBuilder.Modules
{
    /// <summary>
    /// 产品类别
    /// </summary>
    public class ModuleProductCls : ModuleAbstract
    {
        /// <summary>
        /// 选择显示产品类别
        /// </summary>
        public int Param_ClassID
        {
            // An unset class reads as 0 through the "0" prefix and is passed to GetProductCls
            // unchanged.
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ClassID"]); }
            set { ModuleInfo["Param_ClassID"] = value; }
        }


        /// <summary>
        /// 是否显示子类
        /// </summary>
        public int Param_ShowSub
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowSub"]); }
            set { ModuleInfo["Param_ShowSub"] = value; }
        }

        /// <summary>
        /// 允许子类全部展开
        /// </summary>
        public int Param_SubExpend
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_SubExpend"]); }
            set { ModuleInfo["Param_SubExpend"] = value; }
        }


        /// <summary>
        /// 显示主题条数
        /// </summary>
        public int Param_RepeatNum
        {
            get
            {
                // Values below 1 are raised to 1, so a missing or "0" setting gives 1 and the
                // template always gets a count of at least one.
                int ret = Convert.ToInt32("0" + ModuleInfo["Param_RepeatNum"]);
                if (ret < 1) ret = 1;
                return ret;
            }
            set { ModuleInfo["Param_RepeatNum"] = value; }
        }

        /// <summary>
        /// 显示子类条数
        /// </summary>
        public int Param_SubRepeatNum
        {
            get
            {
                // The subcategory count gets the same floor of 1 as the main count.
                int ret = Convert.ToInt32("0" + ModuleInfo["Param_SubRepeatNum"]);
                if (ret < 1) ret = 1;
                return ret;
            }
            set { ModuleInfo["Param_SubRepeatNum"] = value; }
        }

        /// <summary>
        /// 链接打开方式
        /// </summary>
        public string Param_Target
        {
            get { return ModuleInfo["Param_Target"] + ""; }
            set { ModuleInfo["Param_Target"] = value; }
        }



        #region class构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public ModuleProductCls()
        { }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModleID"></param>
        public ModuleProductCls(Velleto.Db.DbLib db, int ModleID)
        {
            // Settings are loaded by module ID here, or taken from an existing row by the
            // constructor below.
            Load(db, ModleID);
        }

        /// <summary>
        /// 构造方法，从一个有效的模块行创建模块实现
        /// </summary>
        /// <param name="modleInfo"></param>
        public ModuleProductCls(DataRow modleInfo)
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
            //产品类别
            List<DataRow> listCls = dataAdapter.GetProductCls(this.Param_ClassID);


            ParserContext tpl = this.SetPublicTplVars(dataAdapter);
            tpl.Set<List<DataRow>>("ClsList", listCls);
            tpl.AddType("Common", typeof(Common));
            tpl.Set<int>("Param_RepeatNum", Param_RepeatNum);
            tpl.Set<int>("Param_SubRepeatNum", Param_SubRepeatNum);
            // The integer switch reaches the template as a boolean: any positive value means true.
            tpl.Set<bool>("Param_ShowSub", Param_ShowSub > 0);
            tpl.Set<string>("Param_Target", Param_Target);
            // Exposing the adapter lets the template query further data itself, beyond the list
            // passed as ClsList.
            tpl.Set<SiteDataAdapter>("DataAdapter", dataAdapter);

            return this.RenderAct(tpl, tpldata);
        }
    }
}
