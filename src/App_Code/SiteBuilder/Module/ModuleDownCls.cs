/*
 * Renders a list of download categories under a configured parent category. Settings live in the
 * inherited ModuleInfo store and are exposed as integer or string properties that turn a missing
 * value into 0 or an empty string. Render fetches the categories through the data adapter first.
 * It then places them with the display settings into the template context and renders the supplied
 * template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Velleto.Db;

using Activa.LazyParser;

using SiteBuilder.Web;

namespace SiteBuilder.Modules
{
    public class ModuleDownCls : ModuleAbstract
    {
        /// <summary>
        /// 栏目ID
        /// </summary>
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
        /// 是否显示下级类别(0=不显示 1=显示)
        /// </summary>
        public int Param_ShowSub
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_ShowSub"]);
            }
            set
            {
                this.ModuleInfo["Param_ShowSub"] = value;
            }
        }

        /// <summary>
        /// 是否显示下级类别扩展(0=不显示 1=显示)
        /// </summary>
        public int Param_SubExpend
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_SubExpend"]);
            }
            set
            {
                this.ModuleInfo["Param_SubExpend"] = value;
            }
        }

        /// <summary>
        /// 每行显示记录数量
        /// </summary>
        public int Param_RepeatNum
        {
            get
            {
                // A missing, empty or zero setting would give 0 records per row, so the value is
                // raised to at least 1; "4" stays 4.
                int i = Convert.ToInt32("0" + this.ModuleInfo["Param_RepeatNum"]);

                if (!(i >= 1)) i = 1;

                return i;
            }
            set
            {
                this.ModuleInfo["Param_RepeatNum"] = value;
            }
        }

        /// <summary>
        /// 子类别输出赋值
        /// </summary>
        public int Param_SubRepeatNum
        {
            get
            {
                // The same floor of 1 as Param_RepeatNum applies here, so a missing setting yields
                // 1.
                int i = Convert.ToInt32("0" + this.ModuleInfo["Param_SubRepeatNum"]);

                if (!(i >= 1)) i = 1;

                return i;
            }
            set
            {
                this.ModuleInfo["Param_SubRepeatNum"] = value;
            }
        }

        public string Param_Target
        {
            get
            {
                // Appending "" turns a missing setting into an empty string instead of null.
                return this.ModuleInfo["Param_Target"] + "";
            }
            set
            {
                this.ModuleInfo["Param_Target"] = value;
            }
        }

        public ModuleDownCls()
            : base()
        {

        }

        public ModuleDownCls(DbLib db, int ModleID)
            : base()
        {
            Load(db, ModleID);
        }

        public ModuleDownCls(DataRow modleInfo)
            : base()
        {
            Init(modleInfo);
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            // The category list is fetched before the context is built and is exposed to the
            // template as ClsList.
            List<DataRow> list = dataAdapter.GetDownloadCls(this.Param_ClassID);

            Activa.LazyParser.ParserContext context = SetPublicTplVars(dataAdapter);
            context.AddType("Common", typeof(Common));

            context.Set("ClsList", list);
            context.Set("Param_RepeatNum", this.Param_RepeatNum);
            context.Set("Param_SubRepeatNum", this.Param_SubRepeatNum);
            // The template receives a bool rather than the stored integer, so any positive value
            // shows sub-categories.
            context.Set("Param_ShowSub", (this.Param_ShowSub>0));
            context.Set("Param_Target", this.Param_Target);

            return RenderAct(context, tpldata);
        }

    }

}
