/*
 * Renders a rich-text module that stores a default HTML body and an English HTML body in
 * ModuleInfo. Render expands both bodies as templates with the shared context. It then exposes
 * whichever body matches Common.GetCurrentLang as Param_Text to the outer template.
 */
using System.Data;
using SiteBuilder.Web;
using Velleto.Db;
using Activa.LazyParser;

namespace SiteBuilder.Modules
{
    public class ModuleText : ModuleAbstract
    {
        /// <summary>
        /// 参数：html文本
        /// </summary>
        public string Param_Text
        {
            get
            {
                return ModuleInfo["Param_Text"] + "";
            }
            set { ModuleInfo["Param_Text"] = value; }
        }

        /// <summary>
        /// 参数：英文html文本
        /// </summary>
        public string Param_Text_en
        {
            get
            {
                return ModuleInfo["Param_Text_en"] + "";
            }
            set { ModuleInfo["Param_Text_en"] = value; }
        }

        /// <summary>
        /// 默认构造
        /// </summary>
        public ModuleText()
        {
        }
        /// <summary>
        /// 从数据库加载数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModleID"></param>
        public ModuleText(DbLib db,int ModleID)
        {
            Load(db,ModleID);
        }
        /// <summary>
        /// 加载模块信息
        /// </summary>
        /// <param name="modleInfo"></param>
        public ModuleText(DataRow modleInfo):base(modleInfo)
        {
            
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext context = SetPublicTplVars(dataAdapter);
            // Each stored body is run through RenderAct first, so template tags written inside the
            // text are expanded before insertion. The locals shadow the properties, which is why
            // the reads use this.
            string Param_Text = RenderAct(context, this.Param_Text);
            string Param_Text_en = RenderAct(context, this.Param_Text_en);

            string lg = Common.GetCurrentLang();
            // Only the exact value "en" selects the English body; any other language, null
            // included, gets the default text.
            if (lg == "en")
            {
                context.Set<string>("Param_Text", Param_Text_en);
            }
            else
            {
                context.Set<string>("Param_Text", Param_Text);
            }

            return RenderAct(context, tpldata);
        }
    }
}
