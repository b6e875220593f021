using System.Net.Http;
using System.Text;
using Xunit;

namespace SiteBuilder.Tests
{
    /// <summary>The front pages of the demo site: page blocks, modules, paging, languages.</summary>
    [Collection("site")]
    public class FrontTests
    {
        private readonly SiteFixture Site;

        public FrontTests(SiteFixture site)
        {
            Site = site;
        }

        private string Index(string query = "")
        {
            return Site.Get(Site.NewClient(), "/home/index.aspx" + query);
        }

        [Fact]
        public void SiteIsFoundAndAnInactiveOrMissingSiteGoesToTheErrorPage()
        {
            // Each call is a fresh visitor, so the later calls without InitSiteID show that the
            // site is still found without it.
            Assert.Contains("示例科技有限公司", Index("?InitSiteID=1000"));
            // Every test shares one database through the "site" collection, so each change is
            // undone in a finally even when the assertion fails.
            Site.Sql("update tbl_Site set Status = 2 where SiteID = 1000");
            try
            {
                Assert.Contains("NoActive", Index());
            }
            finally
            {
                Site.Sql("update tbl_Site set Status = 3 where SiteID = 1000");
            }
            // The rows are parked in a copy table and put back afterwards, since the other tests
            // need the site row as it was.
            Site.Sql("create table tbl_SiteKeep as select * from tbl_Site; delete from tbl_Site");
            try
            {
                Assert.Contains("NoExists", Index());
            }
            finally
            {
                Site.Sql("insert into tbl_Site select * from tbl_SiteKeep; drop table tbl_SiteKeep");
            }
        }

        [Fact]
        public void PageTopShowsLogoBannerMenusAndTheCustomTop()
        {
            string html = Index();
            Assert.Contains("<img src='../comdata/1000/logo.gif' border='0' width='180' height='60' />", html);
            Assert.Contains("width='760' height='120'", html);
            Assert.Contains("<a href='ProductIndex.aspx' target='_self'>产品展示</a>", html);
            Assert.Contains("<a href='Contact.aspx' target='_self'>联系我们</a>", html);
            Assert.DoesNotContain("隐藏菜单", html);
            Assert.DoesNotContain("您当前使用的", html);
            Site.Sql("update tbl_Site set UseCustomTop = 1 where SiteID = 1000");
            try
            {
                Assert.Contains("自定义页头", Index());
            }
            finally
            {
                Site.Sql("update tbl_Site set UseCustomTop = 0 where SiteID = 1000");
            }
        }

        [Fact]
        public void PageTopShowsChargeTipsForAPaidOrTamperedSkinWhileUnlicensed()
        {
            Site.Sql("update tbl_Skin set Mark = 'U7fdyuotXu3+wdflbtcNNg==' where SkinID = 'default'");
            try
            {
                Assert.Contains("您当前使用的是需要付费的模板", Index());
                // A Mark that is not a valid cipher gives the changed-data message, not the
                // paid-template one.
                Site.Sql("update tbl_Skin set Mark = 'not a cipher' where SkinID = 'default'");
                Assert.Contains("您当前使用的模板有效数据已被更改", Index());
            }
            finally
            {
                // The Mark is put back to the value the other tests run with, whichever step
                // failed.
                Site.Sql("update tbl_Skin set Mark = 'U7fdyuotXu0iZlgqS+JICQ==' where SkinID = 'default'");
            }
        }

        [Fact]
        public void PageFootShowsCompanyCopyrightCounterAndTheCustomFoot()
        {
            string html = Index();
            Assert.Contains("010-12345678", html);
            Assert.Contains("北京市海淀区示例路1号", html);
            Assert.Contains("示ICP备00000000号", html);
            Assert.Contains(SiteBuilder.Web.Common.CopyRight, html);
            Assert.Contains("<!-- counter 1000 -->", html);
            // The drag-sort script is only added for a logged-in site admin, as the next test
            // shows.
            Assert.DoesNotContain("DragSort.js", html);
            Site.Sql("update tbl_Site set UseCustomFoot = 1 where SiteID = 1000");
            try
            {
                Assert.Contains("自定义页尾", Index());
            }
            finally
            {
                Site.Sql("update tbl_Site set UseCustomFoot = 0 where SiteID = 1000");
            }
        }

        [Fact]
        public void PageFootAddsTheAdminScriptsForALoggedInSiteAdmin()
        {
            HttpClient admin = Site.NewClient();
            // The same client keeps the session cookie from the login, so the next Get runs as the
            // admin.
            Site.Post(admin, "/admin/login.aspx", "UserName=admin&Password=demo888");
            Assert.Contains("DragSort.js", Site.Get(admin, "/home/index.aspx"));
        }

        [Fact]
        public void ContactLeftLinksOnlyThePagesTheSiteHas()
        {
            string html = Site.Get(Site.NewClient(), "/home/Contact.aspx");
            foreach (string page in new[] { "Culture.aspx", "Growth.aspx", "Jobs.aspx", "Qualification.aspx", "Certificate.aspx" })
            {
                Assert.Contains(page, html);
            }
            Assert.DoesNotContain("Histology.aspx", html);
            Assert.Contains("电话：010-12345678", html);
        }

        [Theory]
        [InlineData("ModuleText", "示例科技有限公司成立于2008年")]
        [InlineData("ModuleImage", "<image src='/comdata/1000/banner.gif' border='0' align='absmiddle'>")]
        [InlineData("ModuleLinkList", "示例网站")]
        [InlineData("ModuleMap", "暂未标注地图位置")]
        [InlineData("ModuleSlides", "/share/bcastr4.swf?xml=/home/LoadSlidesModuleXml.aspx?moduleId=3")]
        [InlineData("ModuleVideo", "file=/comdata/1000/demo.flv")]
        [InlineData("ModuleUserLogin", "name=\"Password\"")]
        [InlineData("ModuleShopCart", "购物车中有 <b>0</b> 件商品")]
        [InlineData("ModuleNewsList", "媒体报道：示例科技发布新一代智能手表")]
        [InlineData("ModuleNewsCls", "媒体报道")]
        [InlineData("ModuleNewsSearch", "NewsList")]
        [InlineData("ModuleNewsTop", "多家媒体报道了示例科技新品发布会")]
        [InlineData("ModuleProductList", "多功能打印机E5")]
        [InlineData("ModuleProductCls", "手机配件")]
        [InlineData("ModuleProductSearch", "ProductList")]
        [InlineData("ModuleDownList", "打印机驱动程序")]
        [InlineData("ModuleDownCls", "驱动程序")]
        [InlineData("ModuleDownSearch", "DownList")]
        [InlineData("ModuleContainer", "Container cell one")]
        public void EachModuleShowsItsData(string type, string shown)
        {
            string html = Index();
            // The slice runs from the module's div to the next clearing div, so each check sees
            // only that module's output.
            int id = html.IndexOf("ModuleItem' id='module_" + ModuleId(type) + "'");
            Assert.True(id > -1, type + " not on the page");
            int end = html.IndexOf("<div style='clear:both;margin-bottom:2px;'></div>", id);
            Assert.Contains(shown, html.Substring(id, end - id));
        }

        private static int ModuleId(string type)
        {
            // The position in this array is the module's ID in the demo data. The empty first
            // entry makes IDs start at 1. A type that is not listed gives -1, and the check that
            // the module is on the page then fails.
            string[] ids = { "", "ModuleImage", "ModuleText", "ModuleSlides", "ModuleNewsList", "ModuleNewsTop", "ModuleProductList", "ModuleDownList",
                "ModuleUserLogin", "ModuleProductCls", "ModuleProductSearch", "ModuleNewsCls", "ModuleNewsSearch", "ModuleDownCls", "ModuleDownSearch",
                "ModuleLinkList", "ModuleMap", "ModuleVideo", "ModuleShopCart", "ModuleContainer" };
            return System.Array.IndexOf(ids, type);
        }

        [Fact]
        public void ImageAndVideoModulesPickTheirTagByExtension()
        {
            // Module 1 is the image module and module 17 the video one. The upper-case name checks
            // that ".SWF" is still not taken for an image.
            Site.Sql("update tbl_Modules set Params = replace(replace(Params, 'banner.gif', 'BANNER.SWF'), 'demo.flv', 'demo.rm') where ModuleID in (1, 17)");
            try
            {
                string html = Index();
                Assert.DoesNotContain("<image src='/comdata/1000/BANNER.SWF'", html);
                Assert.Contains("<embed SRC='/comdata/1000/demo.rm'", html);
            }
            finally
            {
                // Undoes both replacements in reverse, leaving the shared data as before.
                Site.Sql("update tbl_Modules set Params = replace(replace(Params, 'BANNER.SWF', 'banner.gif'), 'demo.rm', 'demo.flv') where ModuleID in (1, 17)");
            }
        }

        [Fact]
        public void ModulesShowOnlyPublishedAtTheirPagesAndPlaces()
        {
            string index = Index();
            string contact = Site.Get(Site.NewClient(), "/home/Contact.aspx");
            Assert.DoesNotContain("module_23'", index);
            Assert.DoesNotContain("module_24'", index);
            Assert.DoesNotContain("module_22'", index);
            Assert.Contains("module_22'", contact);
            Assert.Contains("module_1'", contact);
            Assert.DoesNotContain("module_4'", contact);
            Assert.True(index.IndexOf("module_4'") < index.IndexOf("module_5'"));
        }

        [Fact]
        public void TopNewsFollowTheGivenOrder()
        {
            string html = Index();
            // The search starts at the top-news block, so links to the same items elsewhere on the
            // page do not count.
            int top = html.IndexOf("id='newstop_5'");
            int a3 = html.IndexOf("NewsDetail-3.aspx", top), a1 = html.IndexOf("NewsDetail-1.aspx", top), a2 = html.IndexOf("NewsDetail-2.aspx", top);
            Assert.True(top < a3 && a3 < a1 && a1 < a2);
        }

        [Fact]
        public void ListsShowThePagerAndTheSecondPage()
        {
            string first = Index();
            // 3 records at ShowNum 2 per page give 2 pages.
            Assert.Contains("<b>3</b>  条记录/<b>2</b> 页分页:", first);
            Assert.Contains("NewsList-201.aspx?PageNo=2", first);
            // loadpage names the page whose modules show, as when a module is loaded on its own
            string second = Index("?PageNo=2&loadpage=index.aspx");
            Assert.Contains("NewsDetail-1.aspx", second);
            Assert.DoesNotContain("NewsDetail-4.aspx", second);
            Assert.Contains("ProductDetail-3.aspx", second);
            Assert.DoesNotContain("ProductDetail-5.aspx", second);
            Assert.Contains("DownDetail-1.aspx", second);
            // A PageNo that is not a number falls back to the first page, where item 4 shows.
            Assert.Contains("NewsDetail-4.aspx", Index("?PageNo=x&loadpage=index.aspx"));
            // char(60) builds '<' inside the SQL, so the query string carries no "<!" that ASP.NET
            // request validation could refuse. With ShowNum 0 the 3 records fit on 1 page.
            Site.Sql("update tbl_Modules set Params = replace(Params, 'ShowNum>' || char(60) || '![CDATA[2]', 'ShowNum>' || char(60) || '![CDATA[0]') where ModuleID in (4, 6, 7)");
            try
            {
                Assert.Contains("<b>3</b>  条记录/<b>1</b> 页", Index());
            }
            finally
            {
                Site.Sql("update tbl_Modules set Params = replace(Params, 'ShowNum>' || char(60) || '![CDATA[0]', 'ShowNum>' || char(60) || '![CDATA[2]') where ModuleID in (4, 6, 7)");
            }
            // The ampersands in the pager link are written as &amp;.
            Assert.Contains("href='/3g/list.aspx?page=2&amp;job=wappager&amp;kw=x'", Site.Call("wappager", "&kw=x"));
        }

        [Fact]
        public void EnglishAndTraditionalChineseVersions()
        {
            string en = Index("?Lang=en");
            // Long names are cut to 20 characters followed by "...": "Shanghai Branch Offi" is 20.
            Assert.Contains("Shanghai Branch Offi...", en);
            Assert.Contains("Cart: <b>0</b> item(s)", en);
            Assert.Contains("record(s)", en);
            HttpResponseMessage resp = Site.NewClient().GetAsync("/home/index.aspx?Lang=big5").Result;
            // The body is decoded as big5 here, because Read always decodes as GB2312.
            string big5 = Encoding.GetEncoding("big5").GetString(resp.Content.ReadAsByteArrayAsync().Result);
            Assert.Contains("新聞資訊", big5);
            Assert.Contains("charset=big5", big5);
        }

        [Fact]
        public void ResponseFilterFillsPlaceholdersAndSkinPaths()
        {
            string html = Index();
            Assert.Contains("<title>示例科技有限公司</title>", html);
            Assert.Contains("charset=gb2312", html);
            Assert.Contains("/skin/default/skinsrc/style.css", html);
            Assert.DoesNotContain("{#", html);
            // a page longer than one chunk of the response keeps its characters and placeholders
            Assert.Equal("a" + new string('中', 40000) + "示例科技有限公司", Site.Call("filter"));
        }

        [Fact]
        public void CartModuleShowsThisVisitorsCart()
        {
            HttpClient buyer = Site.NewClient();
            // The cart lives in the buyer's session. One line of 2 × 299.9 gives 599.8, while a
            // new visitor still sees 0.
            Site.Get(buyer, "/home/test/call.aspx?job=cart&id=1&name=A1&num=2&price=299.9");
            Assert.Contains("购物车中有 <b>1</b> 件商品，金额<b>599.8</b>", Site.Get(buyer, "/home/index.aspx"));
            Assert.Contains("购物车中有 <b>0</b> 件商品", Index());
        }

        [Fact]
        public void DataAdapterReadsCertificatesAndSearchesProducts()
        {
            // The keyword is URL-encoded as GB2312, the encoding the site reads its requests in.
            string r = Site.Call("adapter", "&loadpage=index.aspx&cert=3&keyword=" + System.Web.HttpUtility.UrlEncode("打印", SiteFixture.Gb2312));
            Assert.Contains("certs=2,3\n", r);
            Assert.Contains("onecert=年度优秀企业奖\n", r);
            Assert.Contains("products=1\n", r);
            // the limit counts the modules shown at the place, not those before them in the list
            Assert.Contains("right2=2\n", r);
        }

        [Fact]
        public void SlidesModuleServesItsXml()
        {
            string xml = Site.Get(Site.NewClient(), "/home/LoadSlidesModuleXml.aspx?moduleId=3");
            Assert.StartsWith("<data><channel><item><link>/</link><image>/comdata/1000/banner.gif</image><title>Slide one</title></item>", xml);
            Assert.Contains("<autoPlayTime>3</autoPlayTime>", xml);
            Assert.Contains("<titleFont>微软雅黑</titleFont></config></data>", xml);
        }

        [Fact]
        public void FlashBannerSizeComesFromTheSwfHeader()
        {
            Assert.Contains("<object width='550' height='400'", Site.Call("flash", "&w=550&h=400"));
        }
    }
}
