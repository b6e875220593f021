/*
 * Renders a layout module that splits its area into sub-containers, each holding the HTML of other
 * modules assigned to it. Settings are read from and written to the inherited ModuleInfo store
 * through typed properties. Render parses Param_SubContainer into one hashtable per container. It
 * then renders each container's child-module slot through the template engine with the same
 * context, and passes the resulting list to the page template as "Containers".
 */
using System;
using System.Web;
using System.Collections;
using System.Data;
using System.Collections.Generic;

using Velleto.Db;

using SiteBuilder.Web;

namespace SiteBuilder.Modules
{
    public class ModuleContainer : ModuleAbstract
    {

        /// <summary>
        /// 每行显示列数
        /// </summary>
        public int Param_Columns
        {
            get
            {
                // Prefixing "0" lets a missing or empty setting parse as 0, while "3" becomes "03"
                // and parses as 3.
                return Convert.ToInt32("0" + this.ModuleInfo["Param_Columns"]);
            }
            set
            {
                this.ModuleInfo["Param_Columns"] = value;
            }
        }

        /// <summary>
        /// 类表类型
        /// 0 - 横向排列
        /// 1 - 纵向排列
        /// </summary>
        public int Param_Type
        {
            get
            {
                return Convert.ToInt32("0" + this.ModuleInfo["Param_Type"]);
            }
            set
            {
                this.ModuleInfo["Param_Type"] = value;
            }
        }

        /// <summary>
        /// Container layout, written as groups separated by '&amp;', each a comma list of
        /// name:value pairs; for example "width:30%&amp;width:70%" describes two containers.
        /// </summary>
        public string Param_SubContainer
        {
            get
            {
                return this.ModuleInfo["Param_SubContainer"] + "";
            }
            set
            {
                this.ModuleInfo["Param_SubContainer"] = value;
            }
        }

        public ModuleContainer()
            : base()
        {

        }

        public ModuleContainer(DbLib db, int ModuleID)
            : base()
        {
            Load(db, ModuleID);
        }

        public ModuleContainer(DataRow moduleinfo)
            : base()
        {
            Init(moduleinfo);
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            Activa.LazyParser.ParserContext context = SetPublicTplVars(dataAdapter);
            context.AddType("Common", typeof(Common));

            context.Set("ModuleID", this.ModuleID);
            context.Set("Param_Columns", this.Param_Columns);
            context.Set("Param_Type", this.Param_Type);

            #region 子模块
            List<Hashtable> clist1 = new List<Hashtable>();
            // An empty setting still splits into one empty group, so one container without a width
            // is produced.
            string[] subconstrs = this.Param_SubContainer.Split('&');

            for (int i = 0; i < subconstrs.Length; i++)
            {
                string[] cellcfgs = subconstrs[i].Split(',');

                Hashtable newcells1 = new Hashtable();
                for (int j = 0; j < cellcfgs.Length; j++)
                {

                    // Pairs without a colon are skipped; the split is at the first colon, so a
                    // value may itself contain colons.
                    int cfgpos = cellcfgs[j].IndexOf(":");
                    if (cfgpos < 0) continue;
                    string cfgname = cellcfgs[j].Substring(0, cfgpos);
                    string cfgvalue = cellcfgs[j].Substring(cfgpos + 1);

                    // Hashtable.Add throws if a name repeats within one group.
                    newcells1.Add(cfgname, cfgvalue);
                }

                clist1.Add(newcells1);
            }

            List<Hashtable> containers = new List<Hashtable>();

            for (int i = 0; i < clist1.Count; i++)
            {
                Hashtable r = clist1[i];

                Hashtable newr = new Hashtable();
                
                // The child slot key is "Sub_" + ModuleID + "_" + position counted from 1, so with
                // ModuleID 12 the second container renders "Sub_12_2"; it is built as a template
                // expression so it is evaluated with the same context as the page template.
                string SubActiveModuleHtml = "$[DataAdapter.GetModulesHtml(\"Sub_" + this.ModuleID + "_" + (i + 1) + "\",0)]";
                string SubActiveModuleRenderedHtml = RenderAct(context, SubActiveModuleHtml);
                newr.Add("Sub_Modules", SubActiveModuleRenderedHtml);

                newr.Add("loaderid", (i + 1).ToString());
                // Only width is carried over from the parsed pairs; a group without it gets a null
                // width.
                newr.Add("width", r["width"]);
                
                containers.Add(newr);
            }

            context.Set("Containers", containers);
            #endregion

            return RenderAct(context, tpldata);
        }
    }
}
