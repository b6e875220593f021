/*
 * Renders the product search template with its display settings. It runs no query of its own; it
 * turns the two display switches into booleans, passes the mode, and derives a CSS float value
 * from that mode.
 */
using System;
using Velleto.Db;
using System.Data;
using Activa.LazyParser;
using SiteBuilder.Web;


namespace SiteBuilder.Modules
{
    /// <summary>
    /// Settings are read from ModuleInfo with the "0" prefix, so an unset value reads as 0 and
    /// turns off the related display.
    /// </summary>
    public class ModuleProductSearch : ModuleAbstract
    {
        /// <summary>
        /// 显示产品类别
        /// </summary>
        public int Param_ShowClass
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowClass"]); }
            set { ModuleInfo["Param_ShowClass"] = value; }
        }

        /// <summary>
        /// 显示价格区间
        /// </summary>
        public int Param_ShowPrice
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowPrice"]); }
            set { ModuleInfo["Param_ShowPrice"] = value; }
        }

        /// <summary>
        /// 显示样式
        /// </summary>
        public int Param_ShowMode
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowMode"]); }
            set { ModuleInfo["Param_ShowMode"] = value; }
        }

        #region class构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public ModuleProductSearch()
        { }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModleID"></param>
        public ModuleProductSearch(Velleto.Db.DbLib db, int ModleID)
        {
            // Settings are loaded by module ID here, or taken from an existing row by the
            // constructor below.
            Load(db, ModleID);
        }

        /// <summary>
        /// 构造方法，从一个有效的模块行创建模块实现
        /// </summary>
        /// <param name="modleInfo"></param>
        public ModuleProductSearch(DataRow modleInfo)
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

            tpl.AddType("Common", typeof(Common));
            // Any positive value of either switch reaches the template as true.
            tpl.Set<bool>("Param_ShowClass", Param_ShowClass > 0);
            tpl.Set<bool>("Param_ShowPrice", Param_ShowPrice > 0);
            tpl.Set<int>("Param_ShowMode", Param_ShowMode);
            // Any positive mode floats the content left, e.g. mode 1 gives "left"; mode 0 gives an
            // empty value.
            tpl.Set<string>("CssFloat", Param_ShowMode > 0 ? "left" : "");

            return this.RenderAct(tpl, tpldata);
        }
    }
}
