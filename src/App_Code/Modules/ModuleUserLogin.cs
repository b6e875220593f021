/*
 * Renders the user-login module, passing login state from the ASP.NET session and a layout switch
 * to the template. It needs a live HttpContext with session state, because Render reads
 * HttpContext.Current.Session directly.
 */
using System;
using System.Data;
using SiteBuilder.Web;
using Velleto.Db;
using Activa.LazyParser;
using System.Web;

namespace SiteBuilder.Modules
{
    /// <summary>
    /// 用户登录模块
    /// </summary>
    public class ModuleUserLogin : ModuleAbstract
    {
        /// <summary>
        /// 参数1：登录前后显示模式,0:登录后和登录前相同模式 1:登录后显示在登录前左边
        /// </summary>
        public int Param_ShowMode
        {
            get
            {
                // An unset value gives 0, the mode where the logged-in and logged-out views share
                // one layout.
                return Convert.ToInt32("0"+ModuleInfo["Param_ShowMode"]);
            }
            set { ModuleInfo["Param_ShowMode"] = value; }
        }

        /// <summary>
        /// 默认构造
        /// </summary>
        public ModuleUserLogin()
        {
        }
        /// <summary>
        /// 从数据库加载数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModleID"></param>
        public ModuleUserLogin(DbLib db,int ModleID)
        {
            Load(db,ModleID);
        }
        /// <summary>
        /// 加载模块信息
        /// </summary>
        /// <param name="modleInfo"></param>
        public ModuleUserLogin(DataRow modleInfo):base(modleInfo)
        {
            
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext context = SetPublicTplVars(dataAdapter);

            context.AddType("Common", typeof(Common));
            // Being logged in means only that Session["WebUserID"] is not null; its value is not
            // checked.
            context.Set<bool>("IsLogined", (HttpContext.Current.Session["WebUserID"] != null));
            context.Set<string>("WebUserName", HttpContext.Current.Session["WebUserName"] + "");
            context.Set<int>("Param_ShowMode",Param_ShowMode);
            // Any mode above 0 floats the block left: mode 1 gives "left" and mode 0 gives an
            // empty string.
            context.Set<string>("CssFloat", Param_ShowMode > 0 ? "left" : "");
            
            return RenderAct(context, tpldata);
        }
    }
}
