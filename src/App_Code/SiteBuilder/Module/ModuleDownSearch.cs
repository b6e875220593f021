/*
 * Renders a download search box whose layout depends on two integer settings kept in the inherited
 * ModuleInfo store. Render copies them into the template context, with the class-dropdown flag
 * turned into a bool.
 */
using System;
using System.Data;
using System.Web;
using Velleto.Db;

using Activa.LazyParser;

using SiteBuilder.Web;

namespace SiteBuilder.Modules
{
    public class ModuleDownSearch : ModuleAbstract
    {
        /// <summary>
        /// 显示下拉分类
        /// </summary>
        public int Param_ShowClass
        {
            get
            {
                // Missing or empty settings parse as 0 because "0" is prefixed, and any positive
                // value turns the dropdown on in Render.
                return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowClass"]);
            }
            set
            {
                this.ModuleInfo["Param_ShowClass"] = value;
            }
        }

        /// <summary>
        /// 显示方式
        /// 0 - 纵向排列
        /// 1 - 横向排列
        /// </summary>
        public int Param_ShowMode
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowMode"]);
            }
            set
            {
                this.ModuleInfo["Param_ShowMode"] = value;
            }
        }

        public ModuleDownSearch()
            : base()
        {

        }

        public ModuleDownSearch(DbLib db, int ModleID)
            : base()
        {
            Load(db, ModleID);
        }

        public ModuleDownSearch(DataRow modleInfo)
            : base()
        {
            Init(modleInfo);
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            Activa.LazyParser.ParserContext context = SetPublicTplVars(dataAdapter);

            context.AddType("Common", typeof(Common));

            context.Set("Param_ShowClass", (this.Param_ShowClass > 0));
            context.Set("Param_ShowMode", this.Param_ShowMode);
            // A positive Param_ShowMode gives the template the CSS float value "left"; 0 or a
            // missing setting gives an empty string.
            context.Set("CssFloat", this.Param_ShowMode > 0 ? "left" : "");
            
            return RenderAct(context, tpldata);
        }

    }

}
