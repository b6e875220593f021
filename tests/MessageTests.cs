using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SiteBuilder.Tests
{
    /// <summary>SMS through the gateway stand-in, and mail to an SMTP server on this machine.</summary>
    [Collection("site")]
    public class MessageTests
    {
        private readonly SiteFixture Site;

        public MessageTests(SiteFixture site)
        {
            Site = site;
        }

        /// <summary>
        /// The sms job without a mobile number only asks for the balance, answered as "OK|" and the
        /// count.
        /// </summary>
        private int Balance()
        {
            string r = Site.Call("sms");
            Assert.StartsWith("OK|", r);
            return int.Parse(r.Substring(3));
        }

        [Fact]
        public void SendingAnSmsTakesOneFromTheBalanceAndIsRecorded()
        {
            int before = Balance();
            string r = Site.Call("sms", "&mobile=13800138000&msg=" + System.Web.HttpUtility.UrlEncode("您好，测试短信", SiteFixture.Gb2312));
            Assert.Equal("OK|" + (before - 1), r);
            Assert.Equal(before - 1, Balance());
            // Every sent message is appended to run/sms-sent.txt as tab-separated fields.
            Assert.Contains("\t13800138000\t您好，测试短信\n", File.ReadAllText(Path.Combine(Site.Root, "run", "sms-sent.txt")));
        }

        [Fact]
        public void AWrongSmsPasswordIsRefused()
        {
            Site.Sql("update tbl_Site set SmsPassword = 'wrong' where SiteID = 1000");
            try
            {
                Assert.StartsWith("ERROR|wrong user or password|", Site.Call("sms"));
            }
            finally
            {
                Site.Sql("update tbl_Site set SmsPassword = 'demo888' where SiteID = 1000");
            }
        }

        [Fact]
        public void MailReachesTheSmtpServer()
        {
            // The listener must be up before the mail job runs, or the site's connection to
            // SmtpPort is refused.
            TcpListener smtp = new TcpListener(IPAddress.Loopback, Site.SmtpPort);
            smtp.Start();
            // A minimal SMTP server. It sends a 220 greeting and 250 to every other command, 354
            // after DATA up to the lone "." line, and 221 on QUIT. Only the lines after DATA are
            // kept.
            Task<string> received = Task.Run(() =>
            {
                using (TcpClient c = smtp.AcceptTcpClient())
                {
                    StreamReader reader = new StreamReader(c.GetStream(), Encoding.ASCII);
                    StreamWriter writer = new StreamWriter(c.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 localhost");
                    StringBuilder data = new StringBuilder();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("DATA"))
                        {
                            writer.WriteLine("354 go on");
                            while ((line = reader.ReadLine()) != ".") data.Append(line).Append("\n");
                            writer.WriteLine("250 queued");
                        }
                        else if (line.StartsWith("QUIT"))
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else writer.WriteLine("250 ok");
                    }
                    return data.ToString();
                }
            });
            try
            {
                Assert.EndsWith("sent", Site.Call("mail", "&to=boss@demo.example&subject=Quarterly%20report&body=Sales%20went%20up"));
                // The wait is bounded, so a mail that never arrives fails the test instead of
                // blocking it.
                Assert.True(received.Wait(30000));
                string message = received.Result;
                Assert.Contains("Subject: Quarterly report", message);
                Assert.Contains("To: boss@demo.example", message);
                // The headers end at the first blank line. A base64 body is decoded as UTF-8
                // before the check.
                string body = message.Substring(message.IndexOf("\n\n") + 2).Trim();
                if (message.Contains("Content-Transfer-Encoding: base64")) body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
                Assert.Contains("Sales went up", body);
            }
            finally
            {
                smtp.Stop();
            }
        }
    }
}
