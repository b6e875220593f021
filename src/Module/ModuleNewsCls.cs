/*
 * Renders a news category block. Integer and string settings are read from and written to the
 * module's ModuleInfo store, each under its own key. Render takes the rows that GetNewsCls returns
 * for Param_ClassID and passes them, with the display settings, to the template engine. An
 * instance is filled either by Load from a database and module ID or by Init from a DataRow; the
 * parameterless constructor does neither.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SiteBuilder.Web;
using Velleto.Db;

namespace SiteBuilder.Modules
{
    // 资讯栏目
    public class ModuleNewsCls : ModuleAbstract
    {
        #region Param_ClassID
        /// <summary>
        /// 栏目ID
        /// </summary>
        public int Param_ClassID
        {
            // Prefixing "0" turns a missing or empty setting into "0", so an unset class ID reads
            // as 0, while "12" becomes "012", which converts to 12; the stored value has to be
            // plain digits for the conversion to succeed.
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ClassID"]); }
            set { this.ModuleInfo["Param_ClassID"] = value; }
        }
        #endregion

        #region Param_ShowSub
        /// <summary>
        /// 显示子节点
        /// </summary>
        public int Param_ShowSub
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowSub"]); }
            set { this.ModuleInfo["Param_ShowSub"] = value; }
        }
        #endregion

        #region Param_SubExpend
        /// <summary>
        /// 子节点展开状态
        /// </summary>
        public int Param_SubExpend
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Param_SubExpend"]); }
            set { this.ModuleInfo["Param_SubExpend"] = value; }
        }
        #endregion

        #region Param_RepeatNum
        /// <summary>
        /// 重复次数
        /// </summary>
        public int Param_RepeatNum
        {
            get 
            {
                // An unset or zero value is raised to 1, so the template always gets a repeat
                // count of at least one: an empty setting gives "0", then 0, then 1.
                int num = Convert.ToInt32("0" + this.ModuleInfo["Param_RepeatNum"]);
                if (num < 1) num = 1;
                return num;
            }
            set { this.ModuleInfo["Param_RepeatNum"] = value; }
        }
        #endregion

        #region Param_SubRepeatNum
        /// <summary>
        /// 栏目列显示数目
        /// </summary>
        public int Param_SubRepeatNum
        {
            get 
            {
                // Clamped to at least 1 in the same way as Param_RepeatNum.
                int num = Convert.ToInt32("0" + this.ModuleInfo["Param_SubRepeatNum"]);
                if (num < 1) num = 1;
                return num;
            }
            set { this.ModuleInfo["Param_SubRepeatNum"] = value; }
        }
        #endregion

        #region Param_Target
        /// <summary>
        /// 链接打开窗口
        /// </summary>
        public string Param_Target
        {
            // Appending "" turns a missing setting into an empty string instead of null.
            get { return this.ModuleInfo["Param_Target"] + ""; }
            set { this.ModuleInfo["Param_Target"] = value; }
        }
        #endregion

        public ModuleNewsCls() : base() { }

        public ModuleNewsCls(DbLib db, int ModleID) : base()
        {
            this.Load(db, ModleID);
        }

        public ModuleNewsCls(DataRow modleInfo) : base()
        {
            this.Init(modleInfo);
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            // The base class builds the shared template context first, and the module's own values
            // are added to it afterwards.
            Activa.LazyParser.ParserContext context = this.SetPublicTplVars(dataAdapter);

            List<DataRow> ClsList = dataAdapter.GetNewsCls(this.Param_ClassID);

            // Registers SiteBuilder.Web.Common under the name Common so template expressions can
            // reach it.
            context.AddType("Common", typeof(SiteBuilder.Web.Common));
            context.Set("ClsList", ClsList);
            context.Set("Param_RepeatNum", this.Param_RepeatNum);
            context.Set("Param_SubRepeatNum", this.Param_SubRepeatNum);
            // Passed as a boolean so the template can test it directly; any stored value above
            // zero means true.
            context.Set("Param_ShowSub", this.Param_ShowSub > 0);
            context.Set("Param_Target", this.Param_Target);

            return this.RenderAct(context, tpldata);
        }
    }
}
