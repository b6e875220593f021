/*
 * Holds the settings of a slide-show module and turns them into two outputs. The Param_ properties
 * read and write named columns of ModuleInfo, giving 0 or an empty string when a value is unset.
 * GetXml assembles a data document: the stored Param_Slides fragment goes into channel, and config
 * mixes stored settings with fixed values. Render emits only a Flash object tag whose xml query
 * points at LoadSlidesModuleXml.aspx with this ModuleID, sized by Param_Width and Param_Height.
 */
using System;
using System.Data;
using SiteBuilder.Web;
using Velleto.Db;
using SiteBuilder.Core;
using Velleto.Common;
using Activa.LazyParser;

namespace SiteBuilder.Modules
{
    public class ModuleSlides : ModuleAbstract
    {
        /// <summary>
        /// 参数1：宽度
        /// </summary>
        public int Param_Width
        {
            get
            {
                // Prefixing "0" turns a null or empty column into "0" and leaves digits unchanged,
                // so "300" becomes "0300" and parses as 300. Text that is not all digits, such as
                // "-5" becoming "0-5", makes Convert.ToInt32 throw a FormatException; the other
                // integer properties follow the same rule.
                return Convert.ToInt32("0" + ModuleInfo["Param_Width"]);
            }
            set { ModuleInfo["Param_Width"] = value; }
        }

        /// <summary>
        /// 参数2：高度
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
        /// 参数3：圆角
        /// </summary>
        public int Param_RoundCorner
        {
            get
            {
                return Convert.ToInt32("0" + ModuleInfo["Param_RoundCorner"]);
            }
            set { ModuleInfo["Param_RoundCorner"] = value; }
        }

        /// <summary>
        /// 参数4：自动播放间隔
        /// </summary>
        public int Param_AutoPlayTime
        {
            get
            {
                return Convert.ToInt32("0" + ModuleInfo["Param_AutoPlayTime"]);
            }
            set { ModuleInfo["Param_AutoPlayTime"] = value; }
        }

        /// <summary>
        /// 参数5：打开新窗口方式
        /// </summary>
        public string Param_WindowOpen
        {
            get
            {
                // Appending "" maps a null or DBNull column to an empty string, so GetXml writes
                // an empty element instead of failing.
                return ModuleInfo["Param_WindowOpen"] + "";
            }
            set { ModuleInfo["Param_WindowOpen"] = value; }
        }

        /// <summary>
        /// 参数6：按钮间距
        /// </summary>
        public string Param_BtnSetMargin
        {
            get
            {
                return ModuleInfo["Param_BtnSetMargin"] + "";
            }
            set { ModuleInfo["Param_BtnSetMargin"] = value; }
        }

        /// <summary>
        /// 参数7：图像切换方式
        /// </summary>
        public string Param_ChangImageMode
        {
            get
            {
                return ModuleInfo["Param_ChangImageMode"] + "";
            }
            set { ModuleInfo["Param_ChangImageMode"] = value; }
        }

        /// <summary>
        /// 参数8：是否显示按钮true/false
        /// </summary>
        public string Param_IsShowBtn
        {
            get
            {
                return ModuleInfo["Param_IsShowBtn"] + "";
            }
            set { ModuleInfo["Param_IsShowBtn"] = value; }
        }

        /// <summary>
        /// 参数9：是否显示标题true/false
        /// </summary>
        public string Param_IsShowTitle
        {
            get
            {
                return ModuleInfo["Param_IsShowTitle"] + "";
            }
            set { ModuleInfo["Param_IsShowTitle"] = value; }
        }

        /// <summary>
        /// 参数10：缩放模式
        /// </summary>
        public string Param_ScaleMode
        {
            get
            {
                return ModuleInfo["Param_ScaleMode"] + "";
            }
            set { ModuleInfo["Param_ScaleMode"] = value; }
        }

        /// <summary>
        /// 参数11：动画效果
        /// </summary>
        public string Param_Transform
        {
            get
            {
                return ModuleInfo["Param_Transform"] + "";
            }
            set { ModuleInfo["Param_Transform"] = value; }
        }

        /// <summary>
        /// 参数：模块XML
        /// </summary>
        public string Param_Slides
        {
            get
            {
                // The value is written into channel as stored, without escaping, so it must be a
                // well-formed XML fragment or the whole document from GetXml is malformed.
                return ModuleInfo["Param_Slides"] + "";
            }
            set { ModuleInfo["Param_Slides"] = value; }
        }

        /// <summary>
        /// 默认构造
        /// </summary>
        public ModuleSlides()
        {
        }
        /// <summary>
        /// 从数据库加载数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModuleID"></param>
        public ModuleSlides(DbLib db, int ModuleID)
        {
            Load(db, ModuleID);
        }
        /// <summary>
        /// 加载模块信息
        /// </summary>
        /// <param name="moduleinfo"></param>
        public ModuleSlides(DataRow moduleinfo)
            : base(moduleinfo)
        {
            
        }

        /// <summary>
        /// 返回XML格式的Slides数据
        /// </summary>
        /// <returns></returns>
        public string GetXml()
        {
            // The document is built by plain concatenation in order: data, then channel with the
            // slide items, then config with every player setting, then the closing tags.
            string xmlstr = "<data><channel>";
            xmlstr += Param_Slides;

            xmlstr += "</channel><config>";
            // Integer settings print as plain numbers, so an unset corner or interval appears as
            // 0.
            xmlstr += "<roundCorner>"+Param_RoundCorner.ToString()+"</roundCorner>";
            xmlstr += "<autoPlayTime>"+Param_AutoPlayTime.ToString()+"</autoPlayTime>";

            // From here through btnFocusColor every value is a constant, the same for every
            // module; only the lines that read a Param_ property vary.
            xmlstr += "<isHeightQuality>false</isHeightQuality>";

            xmlstr += "<blendMode>normal</blendMode>";
            xmlstr += "<transDuration>1</transDuration>";
            xmlstr += "<windowOpen>"+Param_WindowOpen+"</windowOpen>";
            xmlstr += "<btnSetMargin>"+Param_BtnSetMargin+"</btnSetMargin>";
            xmlstr += "<btnDistance>20</btnDistance>";
            xmlstr += "<titleBgColor>0xff6600</titleBgColor>";
            xmlstr += "<titleTextColor>0xffffff</titleTextColor>";
            xmlstr += "<titleBgAlpha>.75</titleBgAlpha>";
            xmlstr += "<titleMoveDuration>1</titleMoveDuration>";

            xmlstr += "<btnAlpha>.7</btnAlpha>";
            xmlstr += "<btnTextColor>0xffffff</btnTextColor>";
            xmlstr += "<btnDefaultColor>0x1B3433</btnDefaultColor>";
            xmlstr += "<btnHoverColor>0xff9900</btnHoverColor>";
            xmlstr += "<btnFocusColor>0xff6600</btnFocusColor>";

            // The remaining switches are copied as stored text. Their property comments expect
            // true or false for isShowBtn and isShowTitle, and nothing here checks that.
            xmlstr += "<changImageMode>" + Param_ChangImageMode + "</changImageMode>";
            xmlstr += "<isShowBtn>" + Param_IsShowBtn + "</isShowBtn>";
            xmlstr += "<isShowTitle>" + Param_IsShowTitle + "</isShowTitle>";
            xmlstr += "<scaleMode>" + Param_ScaleMode + "</scaleMode>";
            xmlstr += "<transform>" + Param_Transform + "</transform>";
            xmlstr += "<isShowAbout>true</isShowAbout>";
            // This is the only config value taken from Common.lg rather than from ModuleInfo or a
            // constant.
            xmlstr += "<titleFont>" + Common.lg("Microsoft") + "</titleFont>";
            xmlstr += "</config></data>";

            return xmlstr;
        }

        public override string Render(string tpldata,SiteDataAdapter dataAdapter)
        {
            // The shared template variables are set first, and Common is registered so the
            // template can refer to its members.
            ParserContext context = SetPublicTplVars(dataAdapter);
            context.AddType("Common", typeof(Common));
            
            //产生FOCUS动画代码
            string e = "";
            // The movie URL appears twice, in data and in the movie param, and both must carry the
            // same moduleId. The element id is a six-character string from Util.GetRandomString,
            // made anew on each render.
            e += "<object type='application/x-shockwave-flash' data='/share/bcastr4.swf?xml=/home/LoadSlidesModuleXml.aspx?moduleId=" + ModuleID + "' width='" + Param_Width.ToString() + "' height='" + Param_Height.ToString() + "' id='" + Util.GetRandomString(6) + "'>";
            e += "<param name='wmode' value='transparent' />";
            e += "<param name='movie' value='/share/bcastr4.swf?xml=/home/LoadSlidesModuleXml.aspx?moduleId=" + ModuleID + "' /></object>";
            // The template reaches the markup only through the Slides variable.
            context.Set<string>("Slides", e);
            return RenderAct(context, tpldata);
        }
    }
}
