/*
 * Renders a map module. GetMapFrame builds an iframe pointing at a map service, passing
 * Param_LocalID and the size, or falls back to the localised "mark" text when no ID is set. Render
 * passes that markup to the template as MapStr.
 */
using System;
using System.Data;

using SiteBuilder.Web;
using Velleto.Db;
using Velleto.Common;
using Activa.LazyParser;

namespace SiteBuilder.Modules
{
    /// <summary>
    /// 地图模块
    /// </summary>
    public class ModuleMap : ModuleAbstract
    {
        public string Param_LocalID
        {
            get { return ModuleInfo["Param_LocalID"] + ""; }
            set { ModuleInfo["Param_LocalID"] = value; }
        }
        public int Param_Width
        {
            // A null or empty column reads as 0 through the "0" prefix; Param_Height works the
            // same way.
            get { return Convert.ToInt32("0" + ModuleInfo["Param_Width"]); }
            set { ModuleInfo["Param_Width"] = value; }
        }
        public int Param_Height
        {
            get { return Convert.ToInt32("0" + ModuleInfo["Param_Height"]); }
            set { ModuleInfo["Param_Height"] = value; }
        }
        public ModuleMap()
        { }
        public ModuleMap(DbLib db, int ModleID)
        {
            this.Load(db, ModleID);
        }
        public ModuleMap(DataRow modleInfo)
        {
            this.Init(modleInfo);
        }


        /// <summary>
        /// 地图框架
        /// </summary>
        /// <returns></returns>
        public string GetMapFrame()
        {
            // Used as-is when Param_LocalID is empty.
            string strMapStr = Common.lg("mark");
            if (Param_LocalID != "")
            {
                // Width and height appear both as iframe attributes and in the query string, and
                // Param_LocalID is sent as nid.
                strMapStr = "<iframe width='" + Param_Width + "' height='" + Param_Height + "' scrolling='no' border='0' frameborder='0' src='http://searchbox.mapbar.com/publish/template/template1010/index.jsp?CID=YOUR_MAPBAR_CID&tid=tid1010&nid=" + Param_LocalID + "&width=" + Param_Width + "&height=" + Param_Height + "&control=2&infopoi=1&infoname=1&zoom=10&showSearchDiv=1'></iframe>";
            }
            return strMapStr;
        }
        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext data = this.SetPublicTplVars(dataAdapter);
            data.AddType("Common", typeof(Common));
            data.Set<string>("MapStr", GetMapFrame());
            return this.RenderAct(data, tpldata);
        }
    }
}
