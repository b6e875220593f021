/*
 * Sends text messages and asks for the remaining message count through an HTTP API. Its URL comes
 * from the SmsApiUrl app setting, with a built-in address used when that setting is missing. Both
 * calls read the account ID and password from the site info, trim them and send the password as an
 * MD5 hash. SendMessage builds a gb2312-encoded query string and sends it through WebRequest.
 * GetSumSms posts a form body with HttpWebRequest and reads the reply line by line.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections;
using System.Web;
using Velleto.Db;

namespace SiteBuilder.Web
{
    /// <summary>
    /// 短信相关操作
    /// </summary>
    public class Sms
    {
        /// <summary>
        /// 网站基本信息
        /// </summary>
        private static DataReaderEx SiteInfo { get { return Common.GetSiteInfo(); } }

        public Sms()
        { }

        /// <summary>
        /// 发短信
        /// </summary>
        /// <param name="mobile">接受短信号码</param>
        /// <param name="content">短信内容</param>
        public static String SendMessage(string mobile, string content)
        {
            // 向72dns发送短信的接口
            string url = System.Configuration.ConfigurationManager.AppSettings["SmsApiUrl"] ?? "http://www.72dns.com/smsadmin/Sms_Api.aspx";
            // 72dns给企业的账户编号
            string UserID = SiteInfo.GetString("SmsUserID").Trim();
            // 72dns给企业的账户密码
            string Password = Velleto.Common.Cryptography.MD5(SiteInfo.GetString("SmsPassword").Trim());

            //Hashtable 是键值对的对应关系
            Hashtable ht = new Hashtable();
            //发送什么内容(合并参数时统一UrlEncode)
            ht["message"] = content;
            //接受短信的号码
            ht["mobile"] = mobile;

            // The values stored in ht are URL-encoded only here, when the parameters are joined.
            string sendpara = "";

            // Hashtable gives no fixed enumeration order, so message and mobile can appear in
            // either order.
            foreach (DictionaryEntry de in ht)
            {
                // 合并短信参数
                sendpara = sendpara + "&" + de.Key + "=" + HttpUtility.UrlEncode(de.Value.ToString(), Encoding.GetEncoding("gb2312"));//传输数
            }

            // The result looks like "?UserID=…&PassWord=…&action=SendSms&message=…&mobile=…". The
            // ID and hash are added without URL encoding.
            string para = "?UserID=" + UserID + "&PassWord=" + Password + "&action=SendSms" + sendpara;
            byte[] bs = Encoding.GetEncoding("gb2312").GetBytes(para);//传输编码
            // The same parameters go both in the URL and, as gb2312 bytes, in the POST body. No
            // credentials are given.
            string res = WebRequest(url + para, "POST", "gb2312", bs, null, null);

            // The reply, already decoded as gb2312, goes through Util.TransEncoding with "gb2312"
            // and "utf-8" before it is returned.
            res = Velleto.Common.Util.TransEncoding("gb2312", "utf-8", res);

            return res;
        }

        /// <summary>
        /// 远程访问WEB
        /// </summary>
        /// <param name="Url">填路径网址</param>
        /// <param name="method">指定传送的方式(GET/POST)</param>
        /// <param name="TargetUrlEncoding">TargetUrl文档编码，用来解析文档</param>
        /// <param name="data">传出时发送的数据包</param>
        /// <param name="user">网址连接的账户产生需求认证</param>
        /// <param name="password">账户密码</param>
        public static string WebRequest(string Url, string method, string TargetUrlEncoding, byte[] data, string user, string password)
        {
            WebClient Client = new WebClient();
            // Credentials are set only when a user name is given. The password is then taken as it
            // is, even if null.
            if (user != null)
                Client.Credentials = new NetworkCredential(user, password);//如果访问的网站需要账户验证
            if (data != null)
            {
                // With data present, the bytes are sent with the given method, and the raw reply
                // is decoded with TargetUrlEncoding.
                byte[] responseData = Client.UploadData(Url, method, data); // 接受返回信息
                return Encoding.GetEncoding(TargetUrlEncoding).GetString(responseData);
            }
            else
            {
                // Without data, the URL is only read, and the method argument is not used.
                StreamReader sr = new StreamReader(Client.OpenRead(Url), Encoding.GetEncoding(TargetUrlEncoding));
                string result = sr.ReadToEnd();
                sr.Close();
                return result;
            }
        }

        /// <summary>
        /// 查询剩余条数
        /// </summary>
        public static string GetSumSms()
        {
            // 向72dns发送短信的接口
            string Url = System.Configuration.ConfigurationManager.AppSettings["SmsApiUrl"] ?? "http://www.72dns.com/smsadmin/Sms_Api.aspx";
            // 72dns给企业的账户编号
            string UserID = SiteInfo.GetString("SmsUserID").Trim();
            // 72dns给企业的账户密码
            string Password = Velleto.Common.Cryptography.MD5(SiteInfo.GetString("SmsPassword").Trim());

            string res = "";    //返回内容
            string postData = "";   //发送的内容
            postData = "UserID=" + UserID + "&PassWord=" + Password + "&action=CheckSumSms";
            byte[] bs = Encoding.ASCII.GetBytes(postData);  //编码
            HttpWebRequest myReq = (HttpWebRequest)HttpWebRequest.Create(Url);
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            // ContentLength has to equal the number of bytes written to the request stream below.
            myReq.ContentLength = bs.Length;
            using (Stream reqStream = myReq.GetRequestStream())
            {
                reqStream.Write(bs, 0, bs.Length);
            }

            HttpWebResponse httpWebResponse = (HttpWebResponse)myReq.GetResponse();
            Stream respStream = httpWebResponse.GetResponseStream();
            // Encoding.Default is the system's default code page here, not the gb2312 used by
            // SendMessage.
            StreamReader reader = new StreamReader(respStream, Encoding.Default);
            string str;

            // ReadLine drops line breaks, so a reply of "a\nb" is returned as "ab".
            while ((str = reader.ReadLine()) != null)
            {
                res += str;
            }
            respStream.Close();

            return res;
        }
    }
}
