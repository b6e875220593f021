/*
 * Renders a video module that embeds a player chosen by the media file's extension. Param_Src,
 * Param_Width and Param_Height come from ModuleInfo. GetPlayerHtml turns them into a Flash,
 * RealPlayer or Windows Media object tag, and Render places that markup in the template as
 * VideoStr. Unset sizes become 0, so the tag then carries width='0' and height='0'.
 */
using System;
using System.Data;
using SiteBuilder.Web;
using Velleto.Db;
using Activa.LazyParser;

namespace SiteBuilder.Modules
{
    public class ModuleVideo : ModuleAbstract
    {
        /// <summary>
        /// 播放的媒体文件地址
        /// </summary>
        public string Param_Src
        {
            get
            {
                // Appending "" turns a null or DBNull column into an empty string, so
                // GetPlayerHtml can call ToLower on it without a null check.
                return ModuleInfo["Param_Src"]+"";
            }
            set { ModuleInfo["Param_Src"] = value; }
        }

        /// <summary>
        /// 播放器宽度
        /// </summary>
        public int Param_Width
        {
            get
            {
                return Convert.ToInt32("0" + ModuleInfo["Param_Width"]);
            }
            set { ModuleInfo["Param_Width"] = value; }
        }

        /// <summary>
        /// This is read like Param_Width: a missing value gives 0, digits parse normally, and any
        /// other text throws a FormatException.
        /// </summary>
        public int Param_Height
        {
            get
            {
                return Convert.ToInt32("0" + ModuleInfo["Param_Height"]);
            }
            set { ModuleInfo["Param_Height"] = value; }
        }

        /// <summary>
        /// 默认构造
        /// </summary>
        public ModuleVideo()
        {
        }
        /// <summary>
        /// 从数据库加载数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModleID"></param>
        public ModuleVideo(DbLib db,int ModleID)
        {
            Load(db,ModleID);
        }
        /// <summary>
        /// 加载模块信息
        /// </summary>
        /// <param name="modleInfo"></param>
        public ModuleVideo(DataRow modleInfo):base(modleInfo)
        {
            
        }

        /// <summary>
        /// 根据文件扩展名生成播放器代码
        /// </summary>
        /// <returns></returns>
        public string GetPlayerHtml()
        {
            // The lowered copy is used only for the extension tests, so "Clip.FLV" still matches
            // ".flv". The markup below keeps Param_Src in its stored case.
            string url = this.Param_Src.ToLower();
            string str = "";

            //flv
            if (url.EndsWith(".flv"))
            {
                // In the Flash video branch, the file reaches Flvplayer.swf through FlashVars,
                // given twice: once in the object's param and once in the embed's flashvars. Both
                // copies must name the same file.
                str = "";
                // Width and height come from the integer properties, so the object and the embed
                // get the same numbers.
                str += "<object classid='clsid:d27cdb6e-ae6d-11cf-96b8-444553540000' codebase='http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,29,0' width='" + this.Param_Width + "' height='" + this.Param_Height + "'>";
                str += "<param name='movie' value='/images/Flvplayer.swf?autostart=true' />";
                str += "<param name='quality' value='high' />";
                str += "<param name='allowFullScreen' value='true' />";
                str += "<param name='wmode' value='transparent' />";
                str += "<param name='FlashVars' value='file=" + this.Param_Src + "&autostart=true' />";
                str += "<embed src='/images/Flvplayer.swf' allowfullscreen='true' flashvars='file=" + this.Param_Src + "&autostart=true' quality='high' pluginspage='http://www.macromedia.com/go/getflashplayer' type='application/x-shockwave-flash' width='" + this.Param_Width + "' height='" + this.Param_Height + "'></embed>";
                str += "</object>";

            }
            // realplay           
            else if (url.EndsWith(".rm") || url.EndsWith(".rmvb"))
            {
                // This branch is reached for names ending in .rm or .rmvb. The source is set both
                // in the SRC param and in the embed tag, and the two must stay in step.
                str = "";
                str += "<object classid='clsid:cfcdaa03-8be4-11cf-b84b-0020afbbccfa' height='" + this.Param_Height + "' width='" + this.Param_Width + "'>";
                str += "<param name='AUTOSTART' value='1'>";
                str += "<param name='SHUFFLE' value='0'>";
                str += "<param name='PREFETCH' value='0'>";
                str += "<param name='NOLABELS' value='0'>";
                str += "<param name='TRANSPARENT' value='1'>";
                str += "<param name='SRC' value='" + this.Param_Src + "'>";
                str += "<param name='CONTROLS' value='ImageWindow'>";
                str += "<param name='CONSOLE' value='Clip1'>";
                str += "<param name='LOOP' value='0'>";
                str += "<param name='NUMLOOP' value='0'>";
                str += "<param name='CENTER' value='0'>";
                str += "<param name='MAINTAINASPECT' value='0'>";
                str += "<param name='BACKGROUNDCOLOR' value='#000000'>";
                str += "<embed SRC='" + this.Param_Src + "' type='audio/x-pn-realaudio-plugin' CONSOLE='Clip1' CONTROLS='ImageWindow' HEIGHT='" + this.Param_Height + "' WIDTH='" + this.Param_Width + "' AUTOSTART='true'>";
                str += "</object>";
            }

            // windows media           
            else
            {
                // This is the fallback for every other name, including an empty Param_Src or
                // extensions such as .mp4 or .wmv, which all produce the Windows Media object.
                str = "";
                str += "<object classid='clsid:22d6f312-b0f6-11d0-94ab-0080c74c7e95' width='" + this.Param_Width + "' height='" + this.Param_Height + "' codebase='http://activex.microsoft.com/activex/controls/mplayer/en/nsmp2inf.cab#Version=6,4,5,715' standby='Loading Microsoft Windows Media Player components...' type='application/x-oleobject'>";
                // The settings in this block are constants: AutoStart and ShowControls are 1,
                // while the tracker, status bar and context menu are 0, for every video.
                str += "<param name='AutoRewind' value='1'>";
                str += "<param name='FileName' value='" + this.Param_Src + "'>";
                str += "<param name='ShowControls' value='1'>";
                str += "<param name='ShowPositionControls' value='0'>";
                str += "<param name='ShowAudioControls' value='1'>";
                str += "<param name='ShowTracker' value='0'>";
                str += "<param name='ShowDisplay' value='0'>";
                str += "<param name='ShowStatusBar' value='0'>";
                str += "<param name='ShowGotoBar' value='0'>";
                str += "<param name='ShowCaptioning' value='0'>";
                str += "<param name='AutoStart' value='1'>";
                str += "<param name='Volume' value='-2500'>";
                str += "<param name='AnimationAtStart' value='0'>";
                str += "<param name='TransparentAtStart' value='1'>";
                str += "<param name='AllowChangeDisplaySize' value='0'>";
                str += "<param name='AllowScan' value='0'>";
                str += "<param name='EnableContextMenu' value='0'>";
                str += "<param name='ClickToPlay' value='0'>";
                str += "</object>";
            }

            // Returns one of three markup strings; str is never left empty because the else branch
            // catches every remaining case.
            return str;
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext context = SetPublicTplVars(dataAdapter);
            // The player markup is built before the context is filled, and the template reaches it
            // only through VideoStr.
            string playerhtml = GetPlayerHtml();

            context.AddType("Common", typeof(Common));
            context.Set<string>("VideoStr", playerhtml);
            return RenderAct(context, tpldata);
        }
    }
}
