/*
 * Renders a link list module. It fetches up to Param_ShowNum × Param_RepeatNum rows of type
 * Param_Type through the data adapter and gives them to the template with the repeat count and the
 * more-link flag. Settings are read from ModuleInfo columns, and empty values become 0.
 */
using System;
using System.Data;
using System.Collections.Generic;
using SiteBuilder.Web;
using Velleto.Db;
using Velleto.Common;
using Activa.LazyParser;

namespace SiteBuilder.Modules
{
    /// <summary>
    /// 友情链接模块
    /// </summary>
    public class ModuleLinkList : ModuleAbstract
    {
        public int Param_Type
        {
            get
            {
                // Negative values are parsed as they stand. Otherwise a "0" prefix turns null or
                // "" into "0" (0) and "5" into "05" (5). Non-numeric text throws FormatException.
                return (Convert.ToString(ModuleInfo["Param_Type"]).StartsWith("-") ? 
                Convert.ToInt32(ModuleInfo["Param_Type"]) 
                : 
                Convert.ToInt32("0" + ModuleInfo["Param_Type"]));
            }
            set { ModuleInfo["Param_Type"] = value; }
        }
        public int Param_LinkPage
        {
            // The "0" prefix makes a null or empty column read as 0.
            get { return Convert.ToInt32("0" + ModuleInfo["Param_LinkPage"]); }
            set { ModuleInfo["Param_LinkPage"] = value; }
        }
        public int Param_ShowNum
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowNum"]); }
            set { ModuleInfo["Param_ShowNum"] = value; }
        }
        public int Param_RepeatNum
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_RepeatNum"]); }
            set { ModuleInfo["Param_RepeatNum"] = value; }
        }

        public int Param_ShowMoreLink
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_ShowMoreLink"]); }
            set { ModuleInfo["Param_ShowMoreLink"] = value; }
        }
        public ModuleLinkList()
        { }
        public ModuleLinkList(DbLib db, int ModleID)
        {
            this.Load(db, ModleID);
        }
        public ModuleLinkList(DataRow modleInfo)
        {
            this.Init(modleInfo);
        }
        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            // Requests Param_ShowNum × Param_RepeatNum rows from offset 0, e.g. 5 per row and 2
            // rows give 10.
            List<DataRow> dtData = dataAdapter.GetFriendLink(Param_Type, 0, Param_ShowNum * Param_RepeatNum,null);
            ParserContext data = this.SetPublicTplVars(dataAdapter);
            data.AddType("Common", typeof(Common));
            data.Set("LinkList", dtData);
            data.Set("Param_RepeatNum", Param_RepeatNum);
            data.Set("Param_ShowMoreLink", Param_ShowMoreLink);
            return this.RenderAct(data, tpldata);
        }
    }
}
