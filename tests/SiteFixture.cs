using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SiteBuilder.Tests
{
    /// <summary>
    /// Starts the site with the README's start script on its own port, from a copy of web/ with its own database
    /// and the test pages of tests/pages under /home/test/; stops it at the end.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public static readonly Encoding Gb2312 = Encoding.GetEncoding("gb2312");
        public readonly string Repo;
        public readonly string Root;
        public readonly int Port;
        public readonly int SmtpPort;
        private readonly Process Site;

        public SiteFixture()
        {
            Repo = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the folder holding SiteBuilder.sln. TrimEnd drops
            // the trailing slash, so that GetDirectoryName goes one level up instead of only
            // removing the slash.
            while (!File.Exists(Path.Combine(Repo, "SiteBuilder.sln")))
            {
                Repo = Path.GetDirectoryName(Repo.TrimEnd('/'));
            }
            // The process ID keeps concurrent runs apart. A leftover folder with the same ID is
            // removed first.
            Root = Path.Combine(Path.GetTempPath(), "sitebuilder-test-" + Process.GetCurrentProcess().Id);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            Copy(Path.Combine(Repo, "web"), Path.Combine(Root, "web"));
            Copy(Path.Combine(Repo, "tests", "pages"), Path.Combine(Root, "web", "home", "test"));
            Port = FreePort();
            SmtpPort = FreePort();
            int smsPort = FreePort();
            string config = Path.Combine(Root, "web", "web.config");
            // Only the copied web.config is changed. It is pointed at the SMS and SMTP ports
            // chosen here.
            File.WriteAllText(config, File.ReadAllText(config)
                .Replace("127.0.0.1:8025", "127.0.0.1:" + smsPort)
                .Replace("port=\"2525\"", "port=\"" + SmtpPort + "\""));
            Site = Process.Start(new ProcessStartInfo("bash", "start.sh --no-build --port " + Port + " --root " + Root)
            {
                WorkingDirectory = Repo,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Both output streams are drained so the site never stalls on a full pipe.
            Site.OutputDataReceived += (s, e) => { };
            Site.ErrorDataReceived += (s, e) => { };
            Site.BeginOutputReadLine();
            Site.BeginErrorReadLine();
            // The site counts as up once /error.aspx answers with NoExists. Failed requests are
            // retried every second for up to three minutes, or until the process exits.
            DateTime until = DateTime.Now.AddMinutes(3);
            while (true)
            {
                try
                {
                    if (Get(NewClient(), "/error.aspx").Contains("NoExists")) break;
                }
                catch (Exception)
                {
                    if (DateTime.Now > until || Site.HasExited) throw;
                    Thread.Sleep(1000);
                }
            }
        }

        private static void Copy(string src, string dest)
        {
            Directory.CreateDirectory(dest);
            foreach (string f in Directory.GetFiles(src))
            {
                // .zip files, and folders named logs or 1000, are left out of the copy.
                if (!f.EndsWith(".zip")) File.Copy(f, Path.Combine(dest, Path.GetFileName(f)), true);
            }
            foreach (string d in Directory.GetDirectories(src))
            {
                string name = Path.GetFileName(d);
                if (name != "logs" && name != "1000") Copy(d, Path.Combine(dest, name));
            }
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // A port whose next number would reach 65535 is not used, and another one is asked
            // for.
            return port + 1 < 65535 ? port : FreePort();
        }

        /// <summary>A visitor: its own cookies (session), no redirects followed.</summary>
        public HttpClient NewClient()
        {
            HttpClientHandler handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            return new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:" + Port), Timeout = TimeSpan.FromMinutes(3) };
        }

        public string Get(HttpClient client, string url)
        {
            return Read(client.GetAsync(url).Result);
        }

        public string Post(HttpClient client, string url, string form)
        {
            return Read(client.PostAsync(url, new ByteArrayContent(Gb2312.GetBytes(form))
            {
                Headers = { { "Content-Type", "application/x-www-form-urlencoded" } }
            }).Result);
        }

        public static string Read(HttpResponseMessage resp)
        {
            string body = Gb2312.GetString(resp.Content.ReadAsByteArrayAsync().Result);
            // Redirects are not followed, so the Location header goes in front of the body for
            // tests to check.
            if (resp.Headers.Location != null) body = "Location: " + resp.Headers.Location + "\n" + body;
            return body;
        }

        /// <summary>Runs a job of the test page /home/test/call.aspx in a request of a fresh visitor.</summary>
        public string Call(string job, string query = "")
        {
            return Get(NewClient(), "/home/test/call.aspx?job=" + job + query);
        }

        /// <summary>Runs SQL on the site's database through the program's DbLib.</summary>
        public string Sql(string sql)
        {
            // The SQL is URL-encoded in GB2312 so that its Chinese text reaches the site
            // unchanged.
            return Call("sql", "&sql=" + System.Web.HttpUtility.UrlEncode(sql, Gb2312));
        }

        public void Dispose()
        {
            // The start script stops the site first. The process is killed if it still runs after
            // 10 seconds, and only then is the copy deleted.
            Process.Start(new ProcessStartInfo("bash", "start.sh stop --root " + Root) { WorkingDirectory = Repo, UseShellExecute = false }).WaitForExit();
            if (!Site.WaitForExit(10000)) Site.Kill();
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
