/*
 * Renders a news search block controlled by two integer settings, Param_ShowClass and
 * Param_ShowMode, which are kept in ModuleInfo. Render runs no query of its own. It adds the two
 * settings and a CSS float value to the shared template context and hands that context to
 * RenderAct.
 */
using System;
using System.Data;
using SiteBuilder.Web;
using Velleto.Db;

namespace SiteBuilder.Modules
{
    /// <summary>
    /// 新闻搜索
    /// </summary>
    public class ModuleNewsSearch : ModuleAbstract
    {
        #region Param_ShowClass
        /// <summary>
        /// 显示分类
        /// </summary>
        public int Param_ShowClass
        {
            // The "0" prefix makes a missing setting read as 0, which Render passes on as false.
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowClass"]); }
            set { this.ModuleInfo["Param_ShowClass"] = value; }
        }
        #endregion

        #region Param_ShowMode
        /// <summary>
        /// 排版方式
        /// </summary>
        public int Param_ShowMode
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowMode"]); }
            set { this.ModuleInfo["Param_ShowMode"] = value; }
        }
        #endregion

        public ModuleNewsSearch() : base() { }

        public ModuleNewsSearch(DbLib db, int ModleID) : base()
        {
            this.Load(db, ModleID);
        }

        public ModuleNewsSearch(DataRow modleInfo) : base()
        {
            this.Init(modleInfo);
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            Activa.LazyParser.ParserContext context = this.SetPublicTplVars(dataAdapter);

            context.AddType("Common", typeof(SiteBuilder.Web.Common));
            context.Set("Param_ShowClass", (this.Param_ShowClass > 0));
            context.Set("Param_ShowMode", this.Param_ShowMode);
            // Any mode above zero yields "left", for example mode 2, while mode 0 yields an empty
            // string.
            context.Set("CssFloat", this.Param_ShowMode > 0 ? "left" : "");

            return this.RenderAct(context, tpldata);
        }
    }
}
