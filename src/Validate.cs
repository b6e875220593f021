using System;
using System.Data.SqlClient;
using System.Web;
using Velleto;
using Velleto.Common;
using System.Text.RegularExpressions;

namespace SiteBuilder.Web
{
    /// <summary> 
    /// 提供了一系列的供参数验证的静态方法 
    /// </summary> 
    public class Validate
    {
        public Validate()
        {
            ModuleSetup.ModuleInitializer.Initialize();
        }

        /// <summary>
        /// 验证参数值是否是数字
        /// </summary>
        public static bool IsNumeric(object o)
        {
            string input = o.ToString();
            // The number may have a minus sign and a fraction. "-12.5" passes, but "+1", ".5",
            // "1." and "1e3" do not.
            Regex r = new Regex(@"^(\-)?[0-9]+(\.\d+)?$");
            return r.IsMatch(input);
        }

        /// <summary> 
        /// 判断 input 是否为 patten 格式。 
        /// </summary> 
        public static bool IsMatch(object input, string patten)
        {
            string strInput = input.ToString();
            Regex r = new Regex(patten);
            return r.IsMatch(strInput);
        }

        /// <summary>
        /// 判断参数值是否只是字母
        /// </summary>
        public static bool IsLetter(object o)
        {
            string input = o.ToString();
            Regex r = new Regex(@"^[a-zA-Z]+$");
            return r.IsMatch(input);
        }

        /// <summary>
        /// 判断参数是否是Email格式
        /// </summary>
        public static bool IsEmail(object o)
        {
            string input = o.ToString();
            Regex r = new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
            return r.IsMatch(input);
        }

        /// <summary>
        /// 判断参数是否是手机格式
        /// </summary>
        public static bool IsMobile(object o)
        {
            string input = o.ToString();
            // Only 11 or 12 plain digits are accepted, with no "+", spaces or dashes.
            Regex r = new Regex(@"^[0-9]{11,12}$");
            return r.IsMatch(input);
        }

        /// <summary>
        /// 安全的获取请求参数,去除首尾空格,并转换之
        /// </summary>
        /// <param name="key">参数名</param>
        /// <param name="IsNumer">是否为数字</param>
        /// <returns>返回值是转换后的参数值</returns>
        public static string SafeRequest(string key, bool IsNumer)
        {
            HttpRequest Request = HttpContext.Current.Request;
            // Adding "" makes a missing key an empty string, and the value is trimmed before any
            // other check.
            string value = (Request[key] + "").Trim();
            if (Common.GetCurrentLang() == "big5")
            {
                // The big5 conversion happens before the empty and numeric checks.
                value = Iconv.Trans(value, 1);
            }
            if (value == "")
            {
                return "";
            }
            else
            {
                if (IsNumer == true)
                {
                    if (IsNumeric(value) == true)
                    {
                        return value;
                    }
                    else
                    {
                        // A value that is not numeric throws rather than giving "".
                        throw new Exception("参数 " + key + " 的值非法，它只能是数字");
                    }
                }
                else
                {
                    // Only text values get their quotes doubled, so "O'Neil" becomes "O''Neil" for
                    // use inside a quoted SQL literal.
                    return value.Replace("'", "''");
                }
            }
        }

        /// <summary>
        /// 判断SQL语句是否安全
        /// </summary>
        /// <param name="sql">sql语句</param>
        public static bool IsSafeSql(string sql)
        {
            //制表符、换行、括号及结尾都按空格处理
            sql = Regex.Replace(sql.ToLower(), @"[\s(]", " ") + " ";
            // The trailing space in each word means "update x" matches but "updated" does not. The
            // space appended above lets a word at the very end match. "sp_" and "xp_" match
            // anywhere, even inside a longer name.
            string[] mismatchWords = "delete ,truncate ,update ,exec ,drop ,sp_,xp_,insert ,create ".Split(',');
            for (int i = 0; i < mismatchWords.Length; i++)
            {
                if (sql.ToLower().IndexOf(mismatchWords[i].ToLower()) > -1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
