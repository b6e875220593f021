/*
 * Holds the shared enumerations for module placement, site status and page type, plus a static
 * dictionary that maps each page type's integer value to a display label. The static constructor
 * fills the dictionary once, before any member of Constants is first used, so callers can look
 * labels up without any setup step.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

namespace SiteBuilder.Core
{
    public class Constants
    {
        /// <summary>
        /// Values run from 0 to 9, with Unknow last; they are plain integers, so existing numbers
        /// should keep their values when members are added.
        /// </summary>
        public enum ModuleLocation
        {
            Banner = 0,
            Left = 1,
            Right = 2,
            Main = 3,
            MainTop = 4,
            MainBottom = 5,
            MainLeft = 6,
            MainRight = 7,
            Bottom = 8,
            Unknow = 9
        }
        public enum SiteStatus
        {
            未生效 = 0,
            试用中 = 1,
            试用停用 = 2,
            已生效 = 3,
            已停用 = 4
        }
        /// <summary>
        /// Keyed by the integer cast of PageType, so a raw number can be looked up directly; the
        /// indexer throws KeyNotFoundException for an integer with no entry (for example 14), so
        /// use TryGetValue on unchecked input.
        /// </summary>
        public static readonly Dictionary<int, string> DicPageType = new Dictionary<int, string>();
        /// <summary>
        /// The numbers are not contiguous: content pages use 1 to 13, the custom header, footer,
        /// index and welcome parts use 50 to 53, and Customize is 99. A new member also needs its
        /// own DicPageType entry in the static constructor.
        /// </summary>
        public enum PageType
        {
            Home =  1,
            Product =  2,
            Article =  3,
            Download =  4,
            GuestBook =  5,
            Intro =  6,
            ContactInfo =  7,
            Culture =  8,
            Histology =  9,
            Growth =  10,
            Qualification =  11,
            Certificate =  12,
            Jobs =  13,
            Top = 50,
            Foot = 51,
            Index = 52,
            WelCome = 53,
            Customize = 99
        }
        /// <summary>
        /// Entries are set through the indexer rather than Add, so a repeated key would silently
        /// overwrite the earlier label instead of throwing.
        /// </summary>
        static Constants()
        {
            DicPageType[(int)PageType.Home] = "网站首页";
            DicPageType[(int)PageType.Product] = "产品展示";
            DicPageType[(int)PageType.Article] = "文章系统(新闻)";
            DicPageType[(int)PageType.Download] = "下载频道";
            DicPageType[(int)PageType.GuestBook] = "留言本";
            DicPageType[(int)PageType.Intro] = "公司简介";
            DicPageType[(int)PageType.ContactInfo] = "联系方式";
            DicPageType[(int)PageType.Culture] = "企业文化";
            DicPageType[(int)PageType.Histology] = "组织结构";
            DicPageType[(int)PageType.Growth] = "成长历程";
            DicPageType[(int)PageType.Qualification] = "资质证书";
            DicPageType[(int)PageType.Certificate] = "荣誉证书";
            DicPageType[(int)PageType.Jobs] = "人才招聘";
            DicPageType[(int)PageType.Top] = "自定义页头";
            DicPageType[(int)PageType.Foot] = "自定义页尾";
            DicPageType[(int)PageType.Index] = "自定义首页";
            DicPageType[(int)PageType.WelCome] = "自定义欢迎页";
            DicPageType[(int)PageType.Customize] = "自定义";
        }
    }
}
