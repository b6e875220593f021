// Stand-in for the 72dns SMS gateway (Sms_Api.aspx) that src/AppCode/Sms.cs calls. It is not the
// real service: a small HTTP server on 127.0.0.1 for one account given on the command line, written
// from the two actions the code sends. It checks the account (the password arrives as its MD5),
// keeps the balance (each message sent takes one), appends each accepted message to a record file
// (tab separated: time, mobile, message) and answers "OK|<remaining>" or "ERROR|<reason>|<remaining>".
//   mono SmsGateway.exe --port 8025 --user demo --password demo888 --balance 100 --record sms.txt
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace SmsGateway
{
    public class Program
    {
        private static readonly Encoding Gb2312 = Encoding.GetEncoding("gb2312");

        public static void Main(string[] args)
        {
            NameValueCollection opt = new NameValueCollection();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                opt[args[i].TrimStart('-')] = args[i + 1];
            }
            string passwordMd5 = Md5(opt["password"]);
            int balance = int.Parse(opt["balance"] ?? "0");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + opt["port"] + "/");
            listener.Start();
            Console.WriteLine("SMS gateway stand-in on 127.0.0.1:" + opt["port"] + " for " + opt["user"] + ", balance " + balance);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream, Gb2312).ReadToEnd();
                // SendSms puts its fields in the URL's query, CheckSumSms in the form body
                NameValueCollection q = HttpUtility.ParseQueryString(ctx.Request.Url.Query.TrimStart('?'), Gb2312);
                if (q["action"] == null)
                {
                    q = HttpUtility.ParseQueryString(body, Gb2312);
                }
                string answer;
                if (q["UserID"] != opt["user"] || !string.Equals(q["PassWord"], passwordMd5, StringComparison.OrdinalIgnoreCase))
                {
                    answer = "ERROR|wrong user or password|" + balance;
                }
                else if (q["action"] == "CheckSumSms")
                {
                    answer = "OK|" + balance;
                }
                else if (q["action"] != "SendSms")
                {
                    answer = "ERROR|unknown action|" + balance;
                }
                else if (balance < 1)
                {
                    answer = "ERROR|no balance|0";
                }
                else
                {
                    string message = q["message"] + "";
                    balance--;
                    File.AppendAllText(opt["record"], DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + q["mobile"] + "\t" + message + "\n", Encoding.UTF8);
                    answer = "OK|" + balance;
                }
                byte[] bytes = Gb2312.GetBytes(answer);
                ctx.Response.ContentType = "text/plain; charset=gb2312";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private static string Md5(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text + "")))
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
