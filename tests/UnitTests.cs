using System;
using System.IO;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using SiteBuilder.Web;
using Xunit;

namespace SiteBuilder.Tests
{
    /// <summary>Jobs that run without the site: zip, request validation, domain names.</summary>
    public class UnitTests
    {
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sb-unit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ZipOfAFolderUnzipsToTheSameFiles()
        {
            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "site", "sub"));
            File.WriteAllText(Path.Combine(dir, "site", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(dir, "site", "sub", "b.txt"), "beta");
            string zip = Path.Combine(dir, "site.zip");
            // The archive keeps the folder name as its top entry, so the files unzip under
            // out/site.
            Assert.True(SharpZipLib.ZipClass.Zip(Path.Combine(dir, "site"), zip, 6, ""));
            SharpZipLib.UnZipClass.UnZip(zip, Path.Combine(dir, "out"), "");
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "out", "site", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(dir, "out", "site", "sub", "b.txt")));

            // A single file is zipped without a folder and unzips straight into the target.
            Assert.True(SharpZipLib.ZipClass.Zip(Path.Combine(dir, "site", "a.txt"), Path.Combine(dir, "one.zip"), 6, ""));
            SharpZipLib.UnZipClass.UnZip(Path.Combine(dir, "one.zip"), Path.Combine(dir, "one"), "");
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "one", "a.txt")));
            // A missing source gives false rather than an exception.
            Assert.False(SharpZipLib.ZipClass.Zip(Path.Combine(dir, "missing"), Path.Combine(dir, "none.zip"), 6, ""));
            // outside a request too, as the demo restore copies
            Velleto.Common.Util.CopyFolder(Path.Combine(dir, "site"), Path.Combine(dir, "copy"), true);
            Assert.True(Directory.Exists(Path.Combine(dir, "copy")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void UnzipSkipsAnEntryOutsideTheTarget()
        {
            string dir = NewFolder();
            string zip = Path.Combine(dir, "evil.zip");
            using (ZipOutputStream s = new ZipOutputStream(File.Create(zip)))
            {
                // One entry climbs above the target with "..". The other two must still be
                // written.
                foreach (string name in new[] { "../evil.txt", "good.txt", "sub/deep.txt" })
                {
                    s.PutNextEntry(new ZipEntry(name));
                    s.Write(new byte[] { 65 }, 0, 1);
                }
            }
            SharpZipLib.UnZipClass.UnZip(zip, Path.Combine(dir, "out"), "");
            Assert.True(File.Exists(Path.Combine(dir, "out", "good.txt")));
            Assert.True(File.Exists(Path.Combine(dir, "out", "sub", "deep.txt")));
            // dir is the parent of out, where "../evil.txt" would have landed.
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void UnzipOfACorruptArchiveClosesItsStream()
        {
            MemoryStream notZip = new MemoryStream(System.Text.Encoding.ASCII.GetBytes("this is not a zip archive at all"));
            Assert.ThrowsAny<Exception>(() => SharpZipLib.UnZipClass.UnZip(notZip, NewFolder(), ""));
            // CanRead turns false once the stream is closed, which shows UnZip closed it even
            // though it threw.
            Assert.False(notZip.CanRead);
        }

        [Fact]
        public void ValidateChecksFormatsAndRequestValues()
        {
            Assert.True(Validate.IsNumeric("-12.5"));
            Assert.False(Validate.IsNumeric("12a"));
            Assert.True(Validate.IsMatch("ab12", "^[a-z]+[0-9]+$"));
            Assert.True(Validate.IsLetter("abcXYZ"));
            Assert.False(Validate.IsLetter("abc1"));
            Assert.True(Validate.IsEmail("user@mail.example"));
            Assert.False(Validate.IsEmail("user.mail.example"));
            Assert.False(Validate.IsEmail("mail me at user@mail.example"));
            Assert.True(Validate.IsMobile("13800138000"));
            Assert.False(Validate.IsMobile("1380013800"));
            Assert.True(Validate.IsSafeSql("select * from tbl_Article"));
            // A second statement after ";" is refused, also when it is split over lines.
            Assert.False(Validate.IsSafeSql("1; drop table tbl_Site"));
            Assert.False(Validate.IsSafeSql("select 1;\ndelete\nfrom tbl_Site"));

            // SafeRequest reads HttpContext.Current, so a request with this query string is set
            // for it and cleared at the end.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/home/a.aspx", "id=12&name=O'Neil&bad=1x"), new HttpResponse(new StringWriter()));
            Assert.Equal("12", Validate.SafeRequest("id", true));
            // With false, single quotes are doubled instead of refused.
            Assert.Equal("O''Neil", Validate.SafeRequest("name", false));
            // A parameter that is not in the request gives an empty string, not an exception.
            Assert.Equal("", Validate.SafeRequest("missing", true));
            // With true, a value that is not numeric throws and names the parameter.
            Exception ex = Assert.Throws<Exception>(() => Validate.SafeRequest("bad", true));
            Assert.Contains("参数 bad 的值非法", ex.Message);
            HttpContext.Current = null;
        }

        [Fact]
        public void WebRequestReadsTheAnswerInTheGivenEncoding()
        {
            string url = "http://127.0.0.1:" + SiteFixture.FreePort() + "/";
            System.Net.HttpListener server = new System.Net.HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            System.Threading.Tasks.Task.Run(() =>
            {
                System.Net.HttpListenerContext ctx = server.GetContext();
                byte[] answer = SiteFixture.Gb2312.GetBytes("收到");
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            });
            // The answer is GB2312 bytes with no charset, so only the given encoding turns them
            // back into the text.
            Assert.Equal("收到", Velleto.Common.Util.WebRequest(url, "POST", "gb2312", new byte[] { 65 }, null, null));
            server.Stop();
        }

        [Fact]
        public void SocketRequestSendsNoMoreThanItsBody()
        {
            System.Net.Sockets.TcpListener server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, SiteFixture.FreePort());
            server.Start();
            System.Threading.Tasks.Task<string> sent = System.Threading.Tasks.Task.Run(() =>
            {
                using (System.Net.Sockets.TcpClient client = server.AcceptTcpClient())
                {
                    // The pause lets the whole request arrive, so that a single Read gets all of
                    // it.
                    System.Threading.Thread.Sleep(300);
                    byte[] buffer = new byte[4096];
                    int size = client.GetStream().Read(buffer, 0, buffer.Length);
                    byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n\r\nok");
                    client.GetStream().Write(answer, 0, answer.Length);
                    return System.Text.Encoding.ASCII.GetString(buffer, 0, size);
                }
            });
            int port = ((System.Net.IPEndPoint)server.LocalEndpoint).Port;
            Assert.EndsWith("ok", Velleto.Common.Util.SocketHttpRequest("127.0.0.1", port, "/", "POST", System.Text.Encoding.ASCII.GetBytes("a=1")));
            // The request must end with the body itself, with no bytes after "a=1".
            Assert.EndsWith("\r\n\r\na=1", sent.Result);
            server.Stop();
        }

        [Fact]
        public void PunycodeHostsDecodeAndOthersStay()
        {
            // Only xn-- labels are decoded. A host without them comes back unchanged.
            Assert.Equal("中国.cn", Velleto.Domain.PunycodeEx.Decode("xn--fiqs8s.cn"));
            Assert.Equal("www.demo.example", Velleto.Domain.PunycodeEx.Decode("www.demo.example"));
        }
    }
}
