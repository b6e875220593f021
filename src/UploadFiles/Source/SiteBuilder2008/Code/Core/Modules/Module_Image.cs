/*
 * Renders an image module: an image tag, linked when a URL is set, or for a ".swf" source nested
 * object tags sized from the SWF's own header. The markup goes to the template as ImageStr, with
 * DefaultBanner read from the current skin's folder and Param_ExpandAttr passed through unchanged.
 * ModuleFactory builds it through the DataRow constructor.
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
    /// 图片模块
    /// </summary>
    public class ModuleImage : ModuleAbstract
    {
        /// <summary>
        /// Getters concatenate with "" so a null or DBNull column reads as "". Setters write
        /// straight into ModuleInfo.
        /// </summary>
        public string Param_Src
        {
            get { return ModuleInfo["Param_Src"] + ""; }
            set { ModuleInfo["Param_Src"] = value; }
        }
        public string Param_Url
        {
            get { return ModuleInfo["Param_Url"] + ""; }
            set { ModuleInfo["Param_Url"] = value; }
        }
        public string Param_UrlTarget
        {
            get { return ModuleInfo["Param_UrlTarget"] + ""; }
            set { ModuleInfo["Param_UrlTarget"] = value; }
        }
        public string Param_ExpandAttr
        {
            get { return ModuleInfo["Param_ExpandAttr"] + ""; }
            set { ModuleInfo["Param_ExpandAttr"] = value; }
        }
        public ModuleImage()
        { }
        public ModuleImage(DbLib db, int ModleID)
        {
            this.Load(db, ModleID);
        }
        public ModuleImage(DataRow modleInfo)
        {
            this.Init(modleInfo);
        }
        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext data = this.SetPublicTplVars(dataAdapter);
            string strImageStr = "";
            // An empty source leaves ImageStr empty, but the template still gets DefaultBanner.
            if (this.Param_Src != "")
            {
                // The extension test is case-insensitive, so ".SWF" also takes this branch.
                if (Param_Src.ToLower().EndsWith(".swf")) 
                {
                    try
                    {
                        FlashInfo objFlashInfo = null;
                        // An http or https source is downloaded fully into memory so FlashInfo can
                        // read width and height from a stream. Any other value is read as a path
                        // under the application base directory.
                        if (Param_Src.ToLower().StartsWith("http://") || Param_Src.ToLower().StartsWith("https://"))
                        {
                            byte[] s;
                            using (System.Net.WebClient client = new System.Net.WebClient())
                            {
                                s = client.DownloadData(Param_Src);
                            }
                            System.IO.MemoryStream ms = new System.IO.MemoryStream(s);
                            objFlashInfo = new FlashInfo(ms);
                            ms.Close();
                            ms.Dispose();
                            s = null;
                        }
                        else 
                        {
                            objFlashInfo = new FlashInfo(System.AppDomain.CurrentDomain.BaseDirectory + Param_Src);
                        }
                        // Both object tags take the width and height read from the file. The inner
                        // tag sits inside conditional comments so only one of the nested objects
                        // is used by a given browser.
                        strImageStr = "<object classid='clsid:D27CDB6E-AE6D-11cf-96B8-444553540000' width='" + objFlashInfo.Width + "' height='" + objFlashInfo.Height + "'>";
                        strImageStr += "<param name='movie' value='" + Param_Src + "'>";
                        strImageStr += "<param name='quality' value='high'>";
                        strImageStr += "<param name='wmode' value='transparent'>";
                        strImageStr += "<param name='swfversion' value='6.0.65.0'>";
                        strImageStr += "<!-- 此 param 标签提示使用 Flash Player 6.0 r65 和更高版本的用户下载最新版本的 Flash Player。如果您不想让用户看到该提示，请将其删除。 -->";
                        strImageStr += "<param name='expressinstall' value='Scripts/expressInstall.swf'>";
                        strImageStr += "<!-- 下一个对象标签用于非 IE 浏览器。所以使用 IECC 将其从 IE 隐藏。 -->";
                        strImageStr += "<!--[if !IE]>-->";
                        strImageStr = strImageStr + "<object type='application/x-shockwave-flash' data='" + Param_Src + "' width='" + objFlashInfo.Width + "' height='" + objFlashInfo.Height + "'>";
                        strImageStr += "<!--<![endif]-->";
                        strImageStr += "<param name='quality' value='high'>";
                        strImageStr += "<param name='wmode' value='transparent'>";
                        strImageStr += "<param name='swfversion' value='6.0.65.0'>";
                        strImageStr += "<param name='expressinstall' value='Scripts/expressInstall.swf'>";
                        strImageStr += "<!-- 浏览器将以下替代内容显示给使用 Flash Player 6.0 和更低版本的用户。 -->";
                        strImageStr += "<div>";
                        strImageStr += "<h4>此页面上的内容需要较新版本的 Adobe Flash Player。</h4>";
                        strImageStr += "<p><a href='http://www.adobe.com/go/getflashplayer'><img src='http://www.adobe.com/images/shared/download_buttons/get_flash_player.gif' alt='获取 Adobe Flash Player' width='112' height='33' /></a></p>";
                        strImageStr += "</div>";
                        strImageStr += "<!--[if !IE]>-->";
                        strImageStr += "</object>";
                        strImageStr += "<!--<![endif]-->";
                        strImageStr += "</object>";
                    }
                    catch (Exception ex)
                    {
                        // Any failure here, such as a download error, a missing file or an
                        // unreadable header, is caught, and its message replaces the markup.
                        strImageStr = "获取FLASH信息出错:"+ex.Message;
                    }
                }
                else
                {
                    //默认标签
                    strImageStr = "<image src='" + this.Param_Src + "' border='0' align='absmiddle'>";
                    // The image is wrapped in a link only when Param_Url is set; Param_UrlTarget
                    // may be empty.
                    if (this.Param_Url != "")
                    {
                        strImageStr = "<a href='" + this.Param_Url + "' target='" + this.Param_UrlTarget + "'>" + strImageStr + "</a>";
                    }
                }
            }
            string strDefaultBanner = "";
            System.Web.HttpServerUtility Server = System.Web.HttpContext.Current.Server;
            // MapPath resolves "../skin/<skin>/defaultbanner.html" against the current request's
            // path. A missing file leaves DefaultBanner empty.
            string defaultBannerFile = Server.MapPath("../skin/" + Common.GetSkin() + "/defaultbanner.html");
            if (System.IO.File.Exists(defaultBannerFile))
            {
                strDefaultBanner = Util.ReadFile(defaultBannerFile);
            }


            // Lets the template call static members of Common.
            data.AddType("Common", typeof(Common));
            data.Set("DefaultBanner", strDefaultBanner);
            data.Set<string>("ImageStr", strImageStr);
            data.Set("Param_ExpandAttr", Param_ExpandAttr);
            return this.RenderAct(data, tpldata);
        }
    }
}
