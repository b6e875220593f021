/*
 * Base class for page modules whose settings come from one tbl_Modules row. All of its state is
 * held in the ModuleInfo hashtable, keyed by column name, and the typed properties read and write
 * that table. Init or Load fills it from a row and unpacks the XML Params column into "Param_"
 * entries. Save reverses this: it packs the entries back into XML and inserts or updates the row.
 * Subclasses implement Render, using SetPublicTplVars to build the template context and RenderAct
 * to run the template.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Web;
using System.Xml;

using Velleto.Db;
using Velleto.Common;
using SiteBuilder.Web;


using Activa.LazyParser;
using Activa.SharpTemplate;
using Activa.SharpTemplate.Config;

namespace SiteBuilder.Modules
{
    /// <summary>
    /// ModuleAbstract 模块基类
    /// </summary>
    public abstract class ModuleAbstract
    {
        #region 模块基本属性

        //模块ID
        public int ModuleID
        {
            // The "0" prefix turns a missing or DBNull value into "0", which reads as 0, and 5
            // into "05", which reads as 5. A negative stored value would not parse.
            get { return Convert.ToInt32("0" + this.ModuleInfo["ModuleID"]); }
            set { this.ModuleInfo["ModuleID"] = value; }
        }

        //标题
        public string Title
        {
            // A missing or non-string value reads as an empty string.
            get { return (this.ModuleInfo["Title"] as string) + ""; }
            set { this.ModuleInfo["Title"] = value; }
        }
        //标题
        public string Title_en
        {
            get { return (this.ModuleInfo["Title_en"] as string) + ""; }
            set { this.ModuleInfo["Title_en"] = value; }
        }
        //边框类型
        public int Border
        {
            // Unlike ModuleID, this has no "0" prefix, so a null value reads as 0 but DBNull
            // throws.
            get { return Convert.ToInt32(this.ModuleInfo["Border"]); }
            set { this.ModuleInfo["Border"] = value; }
        }

        //显示标题
        public int ShowTitle
        {
            get { return Convert.ToInt32(this.ModuleInfo["ShowTitle"]); }
            set { this.ModuleInfo["ShowTitle"] = value; }
        }
        //显示顺序
        public int ShowOrder
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["ShowOrder"]); }
            set { this.ModuleInfo["ShowOrder"] = value; }
        }
        //状态
        public int Publish
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["Publish"]); }
            set { this.ModuleInfo["Publish"] = value; }
        }

        //模版数据
        private Hashtable _ModuleInfo = new Hashtable();

        public Hashtable ModuleInfo
        {
            get { return _ModuleInfo; }
        }
        //位置
        public string Location
        {
            get { return (_ModuleInfo["Location"] as string) + ""; }
            set { _ModuleInfo["Location"] = value; }
        }

        //显示地址
        public string ShowUrl
        {
            get { return (_ModuleInfo["ShowUrl"] as string) + ""; }
            set { _ModuleInfo["ShowUrl"] = value; }
        }
        //模块类型名称
        public virtual string ModuleType
        {
            get
            {
                // Takes the text after the last dot of the runtime type name, e.g.
                // "SiteBuilder.Modules.NewsList" gives "NewsList". It also stores the name in
                // ModuleInfo, so reading it before saving puts it into the saved row.
                string s = GetType().FullName.Substring(GetType().FullName.LastIndexOf(".") + 1);
                _ModuleInfo["ModuleType"] = s;
                return s;
            }
        }
        //站点ID
        public int SiteID
        {
            get { return Convert.ToInt32("0" + this.ModuleInfo["SiteID"]); }
            set { _ModuleInfo["SiteID"] = value; }
        }
        #endregion
        public ModuleAbstract()
        {
        }
        public ModuleAbstract(DataRow modleInfo)
        {
            Init(modleInfo);
        }
        //初始化模块
        protected void Init(DataRow modleInfo)
        {
            // Copies every column as a raw value, including DBNull, so readers must allow for
            // that.
            foreach (DataColumn c in modleInfo.Table.Columns)
            {
                this.ModuleInfo[c.ColumnName] = modleInfo[c];
            }
            string ParamsXml = ModuleInfo["Params"] as string + "";
            //加载参数
            if (ParamsXml != "")
            {
                try
                {
                    XmlDocument doc = new XmlDocument();

                    // Control characters are replaced with spaces before parsing, since XML cannot
                    // contain them. Each child of the root element becomes "Param_" plus the
                    // element name, holding its inner text.
                    doc.LoadXml(ReplaceLowOrderASCIICharacters(ParamsXml));
                    foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                    {
                        ModuleInfo["Param_" + node.Name] = node.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    // Any parse failure is rethrown with the module ID, so a damaged row stops
                    // construction.
                    throw new Exception("加载模块 " + modleInfo["ModuleID"] + " 出错：" + ex.ToString());
                }
            }
        }
        protected void Load(DbLib db, int ModleID)
        {
            string sql = "select * from tbl_Modules where ModuleID = " + ModleID;
            DataTable dt = db.GetData(sql);
            // Anything other than exactly one matching row throws.
            if (dt.Rows.Count == 1)
            {
                this.Init(dt.Rows[0]);
            }
            else
                throw new Exception("Can not found modle " + ModleID);
        }

        #region 序列化
        private string ReplaceLowOrderASCIICharacters(string tmp)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char ch in tmp)
            {
                int c = (int)ch;
                // Removes codes 0 to 8, 11, 12 and 14 to 31, and keeps tab, line feed and carriage
                // return.
                if (!((c >= 0 && c <= 8) || (c >= 11 && c <= 12) || (c >= 14 && c <= 0x1f)))
                {
                    builder.Append(ch);
                }
                else
                {
                    builder.AppendFormat(" ", c);
                }
            }
            return builder.ToString();
        }

        public string GetParamsXml()
        {
            string s = "<?xml version='1.0' encoding='gb2312'?><Params>";
            foreach (string k in ModuleInfo.Keys)
            {
                if (k.StartsWith("Param_"))
                {
                    string key = k.Substring(6);
                    // Drops the 6-character "Param_" prefix to get the element name, so keys must
                    // be valid XML names. A "]]>" in a value is split across two CDATA sections,
                    // and reading InnerText in Init joins it back.
                    s += "<" + key + "><![CDATA[" + (ModuleInfo[k] + "").Replace("]]>", "]]]]><![CDATA[>") + "]]></" + key + ">\r\n";
                }
            }
            s += "</Params>";
            return s;
        }
        #endregion

        #region 保存模块数据
        public void Save(DbLib db)
        {
            // Read first so that ModuleType is copied into the clone below.
            string t = this.ModuleType;
            Hashtable ModuleInfoBase = (Hashtable)ModuleInfo.Clone();
            ModuleInfoBase.Remove("ModuleID");
            ModuleInfoBase["Params"] = this.GetParamsXml();
            // Loops over the original table while removing from the clone, so the table being
            // enumerated is never changed. The Param_ keys are dropped because their values now
            // live in Params.
            foreach (string k in ModuleInfo.Keys)
            {
                if (k.StartsWith("Param_"))
                {
                    ModuleInfoBase.Remove(k);
                }
            }
            //从数据库载入的模块已是MD5值，不再加密
            if (!(ModuleInfoBase["ShowUrl"] as string + "").StartsWith("ALL") && !System.Text.RegularExpressions.Regex.IsMatch(ModuleInfoBase["ShowUrl"] as string + "", "^[0-9a-f]{32}$"))
            {
                ModuleInfoBase["ShowUrl"] = Cryptography.MD5(ModuleInfoBase["ShowUrl"] as string + "");
            }
            // ModuleID 0 means the module is not stored yet, so the row is inserted; otherwise the
            // existing row is updated. ModuleID is removed from the column set in both cases.
            if (this.ModuleID == 0)
            {
                db.Insert("tbl_Modules", ModuleInfoBase);
            }
            else
                db.Update("tbl_Modules", ModuleInfoBase, "ModuleID = " + this.ModuleID);
        }
        #endregion

        #region 模版语法辅助函数
        public string RenderAct(ParserContext context, string tplstring)
        {
            try
            {
                SharpTemplate template =
                    new SharpTemplate<Activa.SharpTemplate.Config.ProMeshHtml>();
                // A blank template is replaced with "...".
                if (tplstring == null || tplstring.Trim() == "") tplstring = "...";
                return template.Render(template.Parse(tplstring), context);
            }
            catch (Exception ex)
            {
                // A template error is shown in the page as red text with the exception and the
                // template source, instead of being thrown.
                return "<font color='red'><b>Render Module Error:</b> " + ex.ToString() + "<hr>" + tplstring + "</font>";
            }
        }
        public ParserContext SetPublicTplVars(SiteDataAdapter dataAdapter)
        {
            HttpResponse Response = HttpContext.Current.Response;
            string lang = SiteBuilder.Web.Common.GetCurrentLang();
            ParserContext context = new CSharpContext();

            context.Set<bool>("ShowTitle", (this.ShowTitle > 0));
            // The English title is used only for the "en" language and only when it is not empty;
            // otherwise the default title is used.
            if (lang == "en" && !string.IsNullOrEmpty(this.Title_en))
            {
                context.Set<string>("Title", this.Title_en);
            }
            else
                context.Set<string>("Title", this.Title);
            context.Set<int>("Border", this.Border);
            context.Set<SiteDataAdapter>("DataAdapter", dataAdapter);
            return context;
        }
        #endregion
        /// <summary>
        /// Each subclass builds its HTML from the template text and the site data adapter.
        /// </summary>
        public abstract string Render(string tpldata,SiteDataAdapter dataAdapter);
    }
}
