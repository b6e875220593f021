using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Xunit;

namespace SiteBuilder.Tests
{
    /// <summary>Admin and site-management jobs: login, permissions, export, site management, demo restore, modules, cart.</summary>
    [Collection("site")]
    public class AdminTests
    {
        /// <summary>
        /// Tests in the "site" collection share this one fixture and xUnit runs them one after
        /// another, so a test that changes rows puts them back in finally; otherwise a failed
        /// assert would leave the change for every later test.
        /// </summary>
        private readonly SiteFixture Site;

        public AdminTests(SiteFixture site)
        {
            Site = site;
        }

        /// <summary>
        /// Each call gives a fresh client and so its own session. A given form replaces the whole
        /// body, and user is then ignored.
        /// </summary>
        private HttpClient Login(string user, string form = null)
        {
            HttpClient client = Site.NewClient();
            Site.Post(client, "/admin/login.aspx", form ?? "UserName=" + user + "&Password=demo888");
            return client;
        }

        [Fact]
        public void LoginSetsTheSessionAndStampsLastLogin()
        {
            // Clearing LastLogin first makes the later match show that this login wrote it, not an
            // earlier test.
            Site.Sql("update tbl_SiteAdmin set LastLogin = null where AdminID = 1");
            HttpClient client = Site.NewClient();
            Assert.StartsWith("Location: /admin/index.aspx", Site.Post(client, "/admin/login.aspx", "UserName=admin&Password=demo888"));
            Assert.Contains("<p id=\"user\">admin (系统管理员)</p>", Site.Get(client, "/admin/index.aspx"));
            Assert.Matches(@"LastLogin=[^|]+\|", Site.Sql("select LastLogin from tbl_SiteAdmin where AdminID = 1"));
            // The same client is sent back to the login page after logout, which shows the session
            // itself was cleared.
            Site.Get(client, "/admin/login.aspx?Action=Logout");
            Assert.Contains("top.location='/admin/login.aspx'", Site.Get(client, "/admin/index.aspx"));
        }

        [Fact]
        public void LoginRefusesWrongPasswordsAndInactiveUsersAndSites()
        {
            Assert.Contains("用户名或密码错误", Site.Post(Site.NewClient(), "/admin/login.aspx", "UserName=admin&Password=wrong"));
            Assert.Contains("用户名或密码错误", Site.Post(Site.NewClient(), "/admin/login.aspx", "UserName=admin&Password="));
            Assert.Contains("用户未生效", Site.Post(Site.NewClient(), "/admin/login.aspx", "UserName=locked&Password=demo888"));
            Assert.Contains("hello admin", Site.Get(Site.NewClient(), "/admin/login.aspx?msg=hello%20admin"));
            // "<" and "&" in msg must come back encoded, so the message is not written into the
            // page raw.
            Assert.Contains("a &lt; b &amp; c", Site.Get(Site.NewClient(), "/admin/login.aspx?msg=a%20%3C%20b%20%26%20c"));
            Site.Sql("update tbl_Site set Status = 0 where SiteID = 1000");
            try
            {
                // the site lookup sends a site that is not active to the error page before the login checks it
                Assert.Contains("NoActive", Site.Post(Site.NewClient(), "/admin/login.aspx", "UserName=admin&Password=demo888"));
            }
            finally
            {
                // Restores the Status value 3 that the other tests log in with.
                Site.Sql("update tbl_Site set Status = 3 where SiteID = 1000");
            }
        }

        [Fact]
        public void HashKeyLoginPassesOnlyWithTheSignature()
        {
            string hash = Velleto.Common.Cryptography.MD5("1000local-api-pass");
            // A correct HashKey logs in even with a wrong password. The second request drops the
            // first hex digit and appends "0", which keeps the 32-character length but changes the
            // value.
            Assert.StartsWith("Location: /admin/index.aspx", Site.Post(Site.NewClient(), "/admin/login.aspx", "UserName=admin&Password=x&HashKey=" + hash));
            Assert.Contains("数字签名校验失败", Site.Post(Site.NewClient(), "/admin/login.aspx", "UserName=admin&Password=x&HashKey=" + hash.Substring(1) + "0"));
        }

        [Fact]
        public void PermissionChecksSendVisitorsToTheirLoginPages()
        {
            Assert.Contains("top.location='/admin/login.aspx'", Site.Get(Site.NewClient(), "/admin/index.aspx"));
            // editor lacks SiteAdm, so the redirect names the missing permission in msg.
            Assert.Contains("top.location='/admin/login.aspx?msg=没有 SiteAdm 的权限'", Site.Get(Login("editor"), "/admin/site/export.aspx"));
            Assert.Contains("name=\"btnExport\"", Site.Get(Login("admin"), "/admin/site/export.aspx"));
            Assert.Contains("top.location='/72ad/login.aspx'", Site.Call("sysperm", "&perm=SiteAdm"));
            Assert.Contains("top.location='/72ad/login.aspx?msg=没有 SiteAdm 的权限'", Site.Call("sysperm", "&user=sys&perms=NewsAdm&perm=SiteAdm"));
            // The test expects SysAdm in the list to grant any permission, and (next line) the
            // permission name to match regardless of case.
            Assert.EndsWith("passed", Site.Call("sysperm", "&user=sys&perms=NewsAdm,SysAdm&perm=SiteAdm"));
            Assert.EndsWith("passed", Site.Call("sysperm", "&user=sys&perms=NewsAdm&perm=newsadm"));
        }

        /// <summary>
        /// Export is a postback: the form repeats the __VIEWSTATE read from the page, escaped,
        /// along with the button name.
        /// </summary>
        private string Export(HttpClient admin)
        {
            string page = Site.Get(admin, "/admin/site/export.aspx");
            string state = Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
            return Site.Post(admin, "/admin/site/export.aspx", "__VIEWSTATE=" + Uri.EscapeDataString(state) + "&btnExport=Export");
        }

        [Fact]
        public void ExportZipsTheSiteWithItsDatabase()
        {
            // A title with a single quote (doubled in this SQL) checks that quoted text reaches
            // the exported database unchanged. The original title is put back in finally.
            Site.Sql("update tbl_Article_cn set Title = 'It''s news' where ArticleID_1 = 5");
            string dir = Path.Combine(Site.Root, "unzipped");
            try
            {
                HttpClient admin = Login("admin");
                string result = Export(admin);
                // The name is w1000_ plus five lowercase letters or digits. An empty group means
                // the success text or link was not in the page.
                string link = Regex.Match(result, "数据导出成功，<a href='../../export/(w1000_[a-z0-9]{5}\\.zip)'").Groups[1].Value;
                Assert.NotEqual("", link);
                byte[] zip = admin.GetByteArrayAsync("/export/" + link).Result;
                new ZipArchive(new MemoryStream(zip)).ExtractToDirectory(dir);
                foreach (string f in new[] { "web.config", "Global.asax", "bin/SiteBuilder.dll", "home/index.aspx", "comdata/1000/logo.gif", "skin/default/top.html", "skin/modules/ModuleText.html", "admin/site/skin.aspx" })
                {
                    Assert.True(File.Exists(Path.Combine(dir, f)), f);
                }
                // The export page, the demo restore folder and the export folder itself must stay
                // out of the archive.
                Assert.False(File.Exists(Path.Combine(dir, "admin/site/export.aspx")));
                Assert.False(Directory.Exists(Path.Combine(dir, "ReStoreDemoData")));
                Assert.False(Directory.Exists(Path.Combine(dir, "export")));
                string config = File.ReadAllText(Path.Combine(dir, "web.config"));
                Assert.Contains("key=\"DbDriver\" value=\"OleDbDriver\"", config);
                Assert.Contains("value=\"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\\database.cs\"", config);
                Assert.Contains("key=\"SysDomain\" value=\"alldomain.com\"", config);
                Assert.Contains("key=\"ApiPass\" value=\"\"", config);
                Assert.Contains("<sessionState mode=\"InProc\"", config);
                // The database in the archive is opened with SQLite to check its content: 50
                // tables, at least one index, DomainName empty, 11 skins.
                using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(dir, "App_Data", "Database.cs")))
                {
                    db.Open();
                    Assert.Equal("50", Scalar(db, "select count(*) from sqlite_master where type = 'table'"));
                    Assert.NotEqual("0", Scalar(db, "select count(*) from sqlite_master where type = 'index'"));
                    Assert.Equal("default|", Scalar(db, "select Skin || '|' || DomainName from tbl_Site where SiteID = 1000"));
                    Assert.Equal("11", Scalar(db, "select count(*) from tbl_Skin"));
                    Assert.Equal("default", Scalar(db, "select SkinName from tbl_Skin where SkinID = 'default'"));
                    Assert.Equal("It's news", Scalar(db, "select Title from tbl_Article_cn where ArticleID_1 = 5"));
                    Assert.Equal("6", Scalar(db, "select count(*) from tbl_Product"));
                }
            }
            finally
            {
                Site.Sql("update tbl_Article_cn set Title = '办公设备市场保持稳定增长' where ArticleID_1 = 5");
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ExportIsRefusedAfterTheDomainChangedOrWithoutOne()
        {
            HttpClient admin = Login("admin");
            try
            {
                Assert.Contains("数据导出成功", Export(admin));
                // After one successful export, changing DomainName2 must refuse the next export,
                // and clearing it gives a different refusal.
                Site.Sql("update tbl_Site set DomainName2 = 'other.example' where SiteID = 1000");
                Assert.Contains("您已经更改过网站所绑定的域名", Export(admin));
                Site.Sql("update tbl_Site set DomainName2 = '' where SiteID = 1000");
                Assert.Contains("检查到您的网站所绑定的域名不同步", Export(admin));
            }
            finally
            {
                // Also empties fSNProd and OriDN, so the next export starts from the same state.
                Site.Sql("update tbl_Site set DomainName2 = 'demo.example', fSNProd = '', OriDN = '' where SiteID = 1000");
            }
        }

        private static string Scalar(SqliteConnection db, string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            {
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void SiteManagerCreatesModifiesAndDeletesSites()
        {
            string created = Site.Call("sitemgr", "&op=create&id=2001&prod=3104");
            Assert.Contains("site=t2001.example,3,3104\n", created);
            Assert.Contains("sn=SELREVIA.NET,2,2030-01-01\n", created);
            Assert.Contains("admin=SysAdm|\n", created);
            Assert.Contains("menus=首页,产品介绍,新闻资讯,关于我们,客户留言\n", created);
            // The module list depends on the product number: 3104 starts with ModuleUserLogin, and
            // 3101 leaves it out.
            Assert.StartsWith("modules=ModuleUserLogin,ModuleProductCls,ModuleText,", created.Split('\n').First(l => l.StartsWith("modules=")));
            Assert.DoesNotContain("ModuleUserLogin", Site.Call("sitemgr", "&op=create&id=2002&prod=3101"));

            string modified = Site.Call("sitemgr", "&op=modify&id=2001");
            Assert.Contains("site=new2001.example,3,3120\n", modified);
            Assert.Contains("sn=SELREVIA.NET,0,2030-01-01\n", modified);
            Assert.Contains("fields=new2001.example\n", modified);
            // op=pass moves SysAdm from the first field of the admin line to the second.
            Assert.Contains("admin=|SysAdm\n", Site.Call("sitemgr", "&op=pass&id=2001"));

            // Deleting both sites leaves no site row, folders, admins, menus, modules or names, so
            // the test can run again with the same ids.
            foreach (string id in new[] { "2001", "2002" })
            {
                string deleted = Site.Call("sitemgr", "&op=delete&id=" + id);
                Assert.Contains("folders=False,False\n", deleted);
                Assert.DoesNotContain("site=", deleted);
                Assert.Contains("admin=|\nmenus=\nmodules=\nnames=0\n", deleted);
            }
        }

        [Fact]
        public void DemoRestoreReloadsTheDemoSiteAndNotesErrors()
        {
            Site.Sql("delete from tbl_Product where ProductID = 1");
            // Link id 1 is left taken by site 2999, so the restore must report an error. The text
            // after the last error notice must not claim success.
            Site.Sql("delete from tbl_Links where LinkID = 1; insert into tbl_Links (LinkID, SiteID, Type, Url) values (1, 2999, 1, 'x')");
            try
            {
                string failed = Site.Call("restore");
                Assert.DoesNotContain("自动执行恢复数据成功", failed.Substring(failed.LastIndexOf("执行恢复数据时发生错误")));
            }
            finally
            {
                Site.Sql("delete from tbl_Links where SiteID = 2999");
            }
            // Once the blocking row is gone, a second restore succeeds and brings back product 1,
            // link 1 of site 1000 and the logo.
            Assert.Contains("自动执行恢复数据成功", Site.Call("restore"));
            Assert.Contains("ProductID=1|", Site.Sql("select ProductID from tbl_Product where ProductID = 1"));
            Assert.Contains("LinkID=1|", Site.Sql("select LinkID from tbl_Links where LinkID = 1 and SiteID = 1000"));
            Assert.True(File.Exists(Path.Combine(Site.Root, "web", "comdata", "1000", "logo.gif")));
        }

        [Fact]
        public void ModuleRecordsSaveAndLoadBack()
        {
            string r = Site.Call("module", "&showurl=index.aspx");
            Assert.Contains("type=ModuleText\n", r);
            // Quotes, &, tags and ]]> must survive a save and load unchanged.
            Assert.Contains("text=Text with 'quotes' & <b>tags</b> ]]>\n", r);
            // showurl is stored as the MD5 of the page name, while ALL_News stays as given.
            Assert.Contains("showurl=" + Velleto.Common.Cryptography.MD5("index.aspx") + "\n", r);
            Assert.Contains("renamed=Renamed\nresaved=" + Velleto.Common.Cryptography.MD5("index.aspx") + "\n", r);
            Assert.Contains("showurl=ALL_News\n", Site.Call("module", "&showurl=ALL_News"));
        }

        [Fact]
        public void CartAddsChangesRemovesAndClears()
        {
            HttpClient buyer = Site.NewClient();
            Assert.Contains("count=0\nmoney=0\nroundtrip=:\n", Site.Get(buyer, "/home/test/call.aspx?job=cart"));
            Site.Get(buyer, "/home/test/call.aspx?job=cart&id=1&name=A&num=2&price=10.5");
            Site.Get(buyer, "/home/test/call.aspx?job=cart&id=2&name=B&num=1&price=3");
            string r = Site.Get(buyer, "/home/test/call.aspx?job=cart&id=1&name=A&num=3&price=10.5");
            // Re-adding id 1 replaces its quantity rather than adding to it: 3 × 10.5 + 1 × 3 =
            // 34.5, not 5 × 10.5 + 3 = 55.5. There are still two lines, and roundtrip lists ids
            // 1,2 and quantities 3,1.
            Assert.Contains("count=2\nmoney=34.5\nroundtrip=1,2:3,1\n", r);
            // Removing id 2 leaves 3 × 10.5 = 31.5.
            Assert.Contains("count=1\nmoney=31.5\n", Site.Get(buyer, "/home/test/call.aspx?job=cart&remove=2"));
            Assert.Contains("after=0\n", Site.Get(buyer, "/home/test/call.aspx?job=cart&clear=1"));
        }
    }
}
