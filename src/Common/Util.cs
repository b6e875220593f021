/*
 * Static helpers for a web application: recursive folder creation, random lowercase alphanumeric
 * strings, text file reads and writes in a named encoding (gb2312 by default), recursive deletion
 * and copying of files by extension or exclusion substring, string slicing and splitting, simple
 * HTML escaping and tag stripping, and HTTP requests sent either through WebClient or over a raw
 * TcpClient. The methods are independent apart from overloads that forward default arguments, and
 * the private IsExclude, which CopyFolder consults for every file and folder it visits. The only
 * shared state is the static Random, which GetRandomString locks around each draw. Folder paths
 * are split and joined with backslashes, so the folder helpers expect Windows-style separators.
 */
using System;
using System.Web;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Net.Sockets;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Velleto.Common
{
	/// <summary>
	/// Util 的摘要说明
	/// </summary>
	public class Util
	{
		/// <summary>
		/// The constructor does nothing; every member is static and is called as Util.Member.
		/// </summary>
		public Util()
		{
		}
		/// <summary>
		/// 创建文件夹的支撑目录
		/// </summary>
		/// <param name="path">路径</param>
		public static void CreateDirs(string path)
		{
			// Only backslashes are split on, so a path written with forward slashes is treated as
			// a single segment.
			string[] paths = path.Split('\\');
			string part = "";
			for(int j = 0;j<paths.Length;j++)
			{
				// The prefix grows by one segment each pass, keeping a trailing backslash: for
				// "C:\a\b" the checks run on "C:\", "C:\a\", then "C:\a\b\", creating each missing
				// level in order.
				part = part+paths[j]+@"\";
				if(!System.IO.Directory.Exists(part))
				{
					System.IO.Directory.CreateDirectory(part);
				}
			}
		}

		//共用一个随机数发生器，连续调用时不会得到相同的串
		private static Random random=new Random();

		/// <summary>
		/// 生成一个长度固定的由小写字母及数字组成的随机数
		/// </summary>
		/// <param name="len">字符串长度</param>
		/// <returns>包含字母及数字的字符串</returns>
		public static string GetRandomString(int len)
		{
			StringBuilder sb=new StringBuilder();
			// A len of zero or less skips the loop and returns an empty string.
			for(int i=0;i<len;i++)
			{
				int num;
				// Random is not thread-safe and this instance is shared by all callers, so each
				// draw is taken under a lock on it.
				lock(random) num=random.Next(36);
				// Each character is one draw from 0 to 35: values 0-9 append the digit itself, and
				// values 10-35 become letters.
				if(num<10)
				{
					sb.Append(num);
				}
				else
				{
					// Adding 87 in effect maps 10 to 97 ('a') and 35 to 122 ('z').
					sb.Append(Convert.ToChar(num-10+97));
				}
			}
			return sb.ToString();
		}
	#region 文件操作
		/// <summary>
		/// 新建文件
		/// </summary>
		/// <param name="path">路径（绝对路径）</param>
		/// <param name="filedata">文件内容</param>
		public static  void WriteFile(string path,string filedata)
		{
			// Text written here must be read with the same encoding; ReadFile's one-argument
			// overload uses the same gb2312 default.
			WriteFile(path,filedata,"gb2312");
		}

		/// <summary>
		/// 新建文件
		/// </summary>
		/// <param name="path">路径（绝对路径）</param>
		/// <param name="filedata">文件内容</param>
		/// <param name="encode">目标编码</param>
		public static  void WriteFile(string path,string filedata, string encode)
		{
			StreamWriter sw=null;
			try
			{
				// Any existing file is removed first, so the file always ends up holding exactly
				// the new content.
				if(File.Exists(path))
					File.Delete(path);

				sw = new StreamWriter(path,false,System.Text.Encoding.GetEncoding(encode));
				// WriteLine adds a line terminator after filedata, so ReadFile later returns the
				// content with that trailing newline.
				sw.WriteLine(filedata);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				// The writer is closed in finally, so the file handle is released even when
				// writing throws.
				if(sw!=null)
					sw.Close();
			}
		}
		/// <summary>
		/// 读取文件并返回文件内容
		/// </summary>
		/// <param name="path">绝对路径</param>
		/// <returns>文件的内容</returns>
		public static  string ReadFile(string path)
		{
			// Uses the same gb2312 default as the one-argument WriteFile.
			return ReadFile(path,"gb2312");
		}

		/// <summary>
		/// 读取文件并返回文件内容
		/// </summary>
		/// <param name="path">绝对路径</param>
		/// <param name="encode">原编码</param>
		/// <returns>文件的内容</returns>
		public static  string ReadFile(string path,string encode)
		{
            StreamReader sr = null;
			try
			{
                // This StreamReader constructor also honours a byte order mark at the start of the
                // file, which then takes precedence over the named encoding.
                sr = new StreamReader(path, Encoding.GetEncoding(encode));
                // Returning inside try still runs the finally block, so the reader is closed
                // before the text reaches the caller.
                return sr.ReadToEnd();

			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
                if (sr != null)
                    sr.Close();
			}
		}
	#endregion
	
		#region 删除文件夹下定义扩展名的文件
		 /// <summary>
        /// 删除文件夹下定义扩展名的文件,以,号为分隔符
        /// </summary>
        /// <param name="Dir">文件夹</param>
        /// <param name="FileExts">文件名扩展名列表,逗号分隔符</param>
        public static void DeleteDirFiles(string Dir, string FileExts)
        {
            // A missing folder is a silent no-op, which also ends the recursion.
            if (!Directory.Exists(Dir))
            {
                return;
            }
            // Depth-first: every subfolder is cleaned before this folder's own files.
            string[] SubDirs = Directory.GetDirectories(Dir);
            foreach (string SubDir in SubDirs)
            {
                    DeleteDirFiles(SubDir, FileExts);
            }
            // Entries are trimmed and compared case-insensitively as suffixes, so "jpg" and ".jpg"
            // both match "a.JPG"; an empty entry, such as one left by a trailing comma, matches
            // every file because every string ends with "".
            string[] fileExtsArr=FileExts.Split(',');
            string[] Files = Directory.GetFiles(Dir);
            foreach (string File in Files)
            {
				// Files named thumbs.db are never deleted, whatever the list contains.
				if(File.ToLower().EndsWith("thumbs.db")) continue;

                foreach (string FileExt in fileExtsArr)
                {
                    if (File.ToLower().EndsWith(FileExt.ToLower().Trim()))
                    {
                        System.IO.File.Delete(File);
                    }
                }
            }
        }
		/// <summary>
        /// 删除文件夹下除定义扩展名以外的文件,以,号为分隔符
        /// </summary>
        /// <param name="Dir">文件夹</param>
        /// <param name="FileExts">保留的文件名扩展名列表,逗号分隔符</param>
        public static void DeleteDirFiles2(string Dir, string FileExts)
        {
            // A missing folder returns at once, as in DeleteDirFiles.
            if (!Directory.Exists(Dir))
            {
                return;
            }
            string[] SubDirs = Directory.GetDirectories(Dir);
            foreach (string SubDir in SubDirs)
            {
                DeleteDirFiles2(SubDir, FileExts);
            }
            // Same suffix rule as DeleteDirFiles, but inverted: the list names what to keep, so an
            // empty entry keeps every file.
            string[] fileExtsArr = FileExts.Split(',');
            string[] Files = Directory.GetFiles(Dir);
            foreach (string File in Files)
            {
                if (File.ToLower().EndsWith("thumbs.db")) continue;

				// A file is deleted only when no entry matches; the first match ends the inner
				// loop.
				bool couldDelete=true;
				foreach (string FileExt in fileExtsArr)
                {
					if (File.ToLower().EndsWith(FileExt.ToLower().Trim()))
                    {
						couldDelete=false;
                        break;
                    }
                }
				if(couldDelete)
				{
					System.IO.File.Delete(File);
				}
            }
        }
		#endregion

		#region 替换字符串的特殊字符

		/// <summary>
		/// 替换字符串中的全角字母、数字及横线为半角小写字符
		/// </summary>
		/// <param name="input">要处理的字符串</param>
		/// <returns>替换后的字符串</returns>
		public static string ReplaceSpecialChars(string input)
		{
			// The two strings are aligned by position, so the j-th character of str maps to the
			// j-th character of tempc (full-width 'Ｑ' becomes 'q'). Only full-width digits, the
			// full-width hyphen and uppercase full-width letters are listed; every other character
			// passes through unchanged.
			string str = "１２３４５６７８９０－ＱＷＥＲＴＹＵＩＯＰＡＳＤＦＧＨＪＫＬＺＸＣＶＢＮＭ";
			string tempc = "1234567890-qwertyuiopasdfghjklzxcvbnm";

			for(int i = 0;i<input.Length;i++)
			{
				string tempstr = input.Substring(i,1);
				for(int j = 0;j<str.Length;j++)
				{
					string tstr = str.Substring(j,1);
					if(tempstr == tstr)
					{
						string replacestr = tempc.Substring(j,1); 
						// Replace swaps every occurrence of that character in the whole string at
						// once. Each swap replaces one character with one, so the length and the
						// indexes used by the outer loop stay valid.
						input = input.Replace(tstr,replacestr);
					}

				}
			}
			return input;
		}
		#endregion
        
		#region 编码与解码
		/// <summary>
		/// 转换编码格式
		/// </summary>
		/// <param name="srcEnc">原编码类型</param>
		/// <param name="destEnc">目标编码类型</param>
		/// <param name="input">要转换的字符串</param>
		/// <returns>已转换编码格式的字符串</returns>
		public static string TransEncoding(string srcEnc, string destEnc, string input)
		{
			// GetEncoding throws for an unknown encoding name. Characters the destination encoding
			// cannot represent come out as its fallback character.
			Encoding srcE = Encoding.GetEncoding(srcEnc);
			Encoding destE = Encoding.GetEncoding(destEnc);
			//以原编码格式，获取二进制串
			byte[] srcByte = srcE.GetBytes(input);

			//以目标编码格式转换二进制串
			byte[] destByte = Encoding.Convert(srcE, destE, srcByte);

			//用目标编码格式，生成字符串
			input = destE.GetString(destByte);
			return input;
		}
		#endregion

		#region 找出两个标记之间的文本
		/// <summary>
		/// 找出在input中，str1和str2之间的文本，可以指定在input中找出第1个还是最后一个
		/// </summary>
		/// <param name="input">要处理的文本</param>
		/// <param name="str1">开始标记</param>
		/// <param name="str2">结束标记</param>
		/// <returns>找出的文本</returns>
		public static string Mid(string input, string str1, string str2)
		{
			// Defaults to the first occurrence of str1.
			return Mid(input,str1,str2,false);
		}
		/// <summary>
		/// 找出在input中，str1和str2之间的文本，可以指定在input中找出第1个还是最后一个
		/// </summary>
		/// <param name="input">要处理的文本</param>
		/// <param name="str1">开始标记</param>
		/// <param name="str2">结束标记</param>
		/// <param name="isLast">true代表找最后一个str1，false代表找第1个str1</param>
		/// <returns>找出的文本</returns>
		public static string Mid(string input, string str1, string str2, bool isLast)
		{
			string output = "";
			int index1;
			int index2;
			// The first occurrence is found by default; with isLast the last occurrence of str1
			// replaces it.
			index1 = input.IndexOf(str1);
			if (isLast)
			{
				index1 = input.LastIndexOf(str1);
			}
			if (index1 > -1)
			{
				// The search for str2 starts just past str1. Example: input "<a> x </a>", str1
				// "<a>", str2 "</a>" gives index1 0+3=3 and index2 6, and the result is "x" after
				// Trim.
				index1 += str1.Length;
				index2 = input.IndexOf(str2, index1);
				// The test is strict, so adjacent markers (an empty span) return "", the same
				// result as a missing str1 or str2.
				if (index2 > index1)
				{
					output = input.Substring(index1, index2 - index1).Trim();
				}
			}
			return output;
		}
		#endregion

		#region 获得指定主机的IP地址
		/// <summary>
		/// 获得指定主机的IP地址
		/// </summary>
		/// <param name="HostName">主机名或Ip地址</param>
		/// <returns>若无法解析，则返回null，否则返回ip地址</returns>
		public static string GetIpByName(string HostName)
		{
			try
			{
				// Only the first resolved address is returned, IPv4 or IPv6 in whatever order the
				// resolver gives; an empty address list throws on the index and lands in the
				// catch.
				return System.Net.Dns.GetHostEntry(HostName).AddressList[0].ToString();
			}
			catch(System.Exception)
			{
				// Every failure, including an unknown host, becomes null, so callers must check
				// for null rather than catch.
				return null;
			}
		}
		#endregion
		#region 将字符串分割成指定字符数的字符串数组 SplitWithCharCount

		/// <summary>
		/// 将字符串分割成指定字符数的字符串数组
		/// </summary>
		/// <param name="Input">要分割的字符串</param>
		/// <param name="CharCount">每个子字符串的指定字符数</param>
		/// <returns>指定字符数的字符串数组</returns>
		public static string[] SplitWithCharCount(string Input,int CharCount)
		{
			// Characters accumulate one at a time and a chunk is emitted when it reaches
			// CharCount; "abcde" with 2 gives ["ab","cd","e"]. A CharCount of zero or less never
			// matches, so the whole input comes back as one element.
			string _StringTanString = "";
			ArrayList _SplitedArrayList = new ArrayList();
			for(int i=0;i<Input.Length;i++)
			{
				string _Char = Input.Substring(i,1);
				_StringTanString = _StringTanString + _Char;

				if(_StringTanString.Length == CharCount)
				{
					_SplitedArrayList.Add(_StringTanString);
					_StringTanString = "";
				}

				// After an exact-multiple chunk the buffer is empty, so no empty tail is added
				// ("abcd" with 2 gives two elements).
				if(_StringTanString != "" && i == Input.Length -1)
				{
					_SplitedArrayList.Add(_StringTanString);
				}
			}

			// Empty input returns null, not an empty array.
			if(_SplitedArrayList.Count == 0)
			{
				return null;
			}
			else
			{
				string[] _Return = new string[_SplitedArrayList.Count];
				for(int i=0;i<_SplitedArrayList.Count;i++)
				{
					_Return[i] = _SplitedArrayList[i].ToString();
				}
				return _Return;
			}
		}
		#endregion

		#region 将字符串分割成指定指定UTF-8编码字节数的字符串数组 SplitWithBytesCount

		/// <summary>
		/// 将字符串分割成指定指定UTF-8编码字节数的字符串数组
		/// </summary>
		/// <param name="Input">要分割的字符串</param>
		/// <param name="BytesCount">每个子字符串的指定字节数</param>
		/// <returns>指定字节数的字符串数组</returns>
		public static string[] SplitWithBytesCount(string Input,int BytesCount)
		{
			// Chunks are bounded by UTF-8 byte count instead of character count; a character is
			// never split across chunks.
			string _StringTanString = "";
			ArrayList _SplitedArrayList = new ArrayList();
			System.Text.Encoding _Encoding = System.Text.Encoding.GetEncoding("utf-8");
			for(int i=0;i<Input.Length;i++)
			{
				string _Char = Input.Substring(i,1);
				int _CharBytesCount =_Encoding.GetByteCount(_Char);
				// The current chunk is re-encoded on every pass to get its byte count.
				int _StringBytesCount = _Encoding.GetByteCount(_StringTanString);
				// Example "a中b" with BytesCount 3, where '中' is 3 UTF-8 bytes: "a" fits; 1+3>3
				// flushes "a" and starts "中"; 3+1>3 flushes "中" and starts "b"; the last index
				// adds "b", giving ["a","中","b"].
				if(_CharBytesCount + _StringBytesCount <= BytesCount)
				{
					_StringTanString = _StringTanString + _Char;
				}
				else
				{
					// A character wider than BytesCount still forms a chunk of its own; if it is
					// the first character, an empty string is flushed before it (BytesCount 2 with
					// "中" gives ["","中"]).
					_SplitedArrayList.Add(_StringTanString);
					_StringTanString = _Char;
				}

				if(_StringTanString != "" && i == Input.Length -1)
				{
					_SplitedArrayList.Add(_StringTanString);
				}
			}

			// Empty input returns null, as in SplitWithCharCount.
			if(_SplitedArrayList.Count == 0)
			{
				return null;
			}
			else
			{
				string[] _Return = new string[_SplitedArrayList.Count];
				for(int i=0;i<_SplitedArrayList.Count;i++)
				{
					_Return[i] = _SplitedArrayList[i].ToString();
				}
				return _Return;
			}
		}
		#endregion

		#region 执行某Http请求,相当于客户端发送报文

		/// <summary>
		/// 以GPC方式发送GET\POST报文请求，并返回结果
		/// </summary>
		/// <param name="Url">请求的URL地址</param>
		/// <param name="method">GET或者POST</param>
		/// <param name="TargetUrlEncoding">对方网页的编码</param>
		/// <param name="data">POST文本内容</param>
		/// <param name="user">访问使用的账号</param>
		/// <param name="password">访问使用的密码</param>
		/// <returns>返回POST、GET的应答结果</returns>
		public static string WebRequest(string Url,string method,string TargetUrlEncoding,byte[] data,string user,string password)
		{
			// The using block disposes the client once the response has been read.
			using(WebClient client = new WebClient())
			{
				// Credentials are attached only when user is non-null.
				if(user!=null)
					client.Credentials   =   new   NetworkCredential(user,password);
				// The presence of data, not method, picks the path: with data, UploadData sends it
				// using the given verb; without it, OpenRead issues a GET and method is ignored.
				if(data!=null)
				{
					byte[] responseData = client.UploadData(Url,method,data);
					// The response bytes are decoded with the caller's encoding name; response
					// headers are not consulted.
					return System.Text.Encoding.GetEncoding(TargetUrlEncoding).GetString(responseData);
				}
				else
				{
					using(StreamReader sr = new StreamReader(client.OpenRead(Url) , System.Text.Encoding.GetEncoding(TargetUrlEncoding)))
					{
						return sr.ReadToEnd();
					}
				}
			}
		}
		#endregion

		#region 去除HTML标记

		/// <summary>
		/// 去除HTML标记
		/// </summary>
		/// <param name="input">包含HTML标记的字符串</param>
		/// <returns>去除HTML标记后的字符串</returns>
		public static string StripTags(string input)
		{
			// Everything from a '<' to the next '>' is removed, so "<b>hi</b>" becomes "hi"; a
			// stray '<' followed later by a '>' also removes the text between them.
			Regex regex = new Regex(@"<\/?[^>]+>", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			input = regex.Replace(input, "");
			return input;
		}
		#endregion

		#region 将文本进行简单的HTML编码

		/// <summary>
		/// 将文本进行简单的HTML编码
		/// </summary>
		/// <param name="input">要处理的文本</param>
		/// <returns>处理后的文本</returns>
		public static string TransHtml(string input)
		{
			// Angle brackets are escaped before line breaks become <br>, so the inserted tags are
			// not escaped themselves.
			input = input.Replace("<", "&lt;");
			input = input.Replace(">", "&gt;");
			// CRLF is replaced before a bare LF, so a Windows line break yields one <br> with no
			// leftover carriage return.
			input = input.Replace("\r\n", "<br>");
			input = input.Replace("\n", "<br>");
			// Every space becomes &nbsp;, so runs of spaces survive HTML rendering; none of the
			// inserted markup contains a space.
			input = input.Replace(" ", "&nbsp;");
			return input;
		}
		#endregion

		#region 利用Soket发送HTTP请求，并获得返回的内容
		/// <summary>
		/// 利用Soket发送HTTP请求，并获得返回的内容
		/// 此方法不通过第三方，速度快很多，比继承COM对象的方法要稳定，但还是无法回避域名解析的问题，到时候还得换IP来请求
		/// </summary>
		/// <param name="Host">发送请求的主机地址,如主机名或者127.0.0.1</param>
		/// <param name="Port">发送请求的主机端口，通常为80</param>
		/// <param name="Path">被请求的目标地址，如/Index.aspx?ParentID=2</param>
		/// <param name="Method">请求方式GET或POST</param>
		/// <param name="data">内容</param>
		/// <returns>请求目标后，目标返回的内容</returns>
		public static string SocketHttpRequest(string Host, int Port, string Path,string Method,byte[] data)
		{
			// 第1步：使用参数Host和Port 创建套接字，并连接到服务器对方。
			TcpClient client = new TcpClient(Host, Port);
			// The try/finally closes the connection even when sending or reading throws.
			try
			{
				// Each send and receive waits at most 1000 ms; a slower server makes the call
				// throw.
				client.SendTimeout = 1000;
				client.ReceiveTimeout = 1000;


				// 第2步：我们来构建 报文发送 要使用的字符串。
				// 请求报文由三个部分组成：请求行、请求头和请求正文
				Stream stream = client.GetStream();
				string crlf = "\r\n";
				// Method goes into the request line verbatim; only a case-insensitive "post" adds
				// the form headers below.
				string httpRequestString = Method + " " + Path + " HTTP/1.1" + crlf;
				if(Method.ToLower() == "post")
				{
					httpRequestString += "Content-Type: application/x-www-form-urlencoded" + crlf;
					// For POST, data must be non-null, because its Length is read here.
					httpRequestString += "Content-Length: " + data.Length + crlf;
				}
				// The Host header carries only the host name, without the port.
				httpRequestString += "Host: " + Host + crlf;
				// Connection: Close makes the server end the connection after its reply, which is
				// what lets ReadToEnd below return.
				httpRequestString += "Connection: Close" + crlf ;
				httpRequestString += crlf;  // 额外的CRLF，表示头的结束


				// 第3步： 将报文请求行和头发送到对方。 此时对方响应了一个包含HTML文本的返回报文。
				// 对方发给我方的既可能是ASCII编码、也有可能是Unicode编码，视很多因素而定，
				//   所以，我们要以ASCII编码方式写入。更通用的作法是用TextWriter写入。
				//   使用TextReader可以根据返回报文的编码格式读出内容，这里由于不知道对方的编码方式所以并没有使用TextReader
				byte[] requestHeaderBytes = Encoding.ASCII.GetBytes(httpRequestString);
				stream.Write(requestHeaderBytes, 0, requestHeaderBytes.Length);
				// The body is written whenever data is non-null, whatever the method.
				if(data != null)
				{
					stream.Write(data,0,data.Length);
				}

				//// 第4步：响应报文处理
				// 响应报文的头也是由许多“ 响应头: 值” 对组成的。
				//   响应报文头从第0个开始，它的最后一个字节是0D，而0D 0A即CrLf表示头的信息结束了，下面是开始响应报文正文！
				//   从2.0开始，可以用StreamReader.ReadToEnd轻易得到全部
				StreamReader sr = new StreamReader(client.GetStream(), Encoding.GetEncoding("gb2312"));
				// The result is the raw response, status line and headers included, decoded as
				// gb2312 whatever charset the server declares.
				string result = sr.ReadToEnd();
				sr.Close();
				return result;
			}
			finally
			{
				// 第5步：关闭资源
				client.Close();
			}
		}
		#endregion

		#region 执行系统CMD命令，并返回其输出
		/// <summary>
		/// Starts the executable directly, not through the shell, with both output streams
		/// redirected, waits for it to exit, and returns its standard output followed by its
		/// standard error.
		/// </summary>
		public static string ExecuteCmd(string CommandFileName,string Arguments)
		{
			Process myproc = new Process();
			//*Starts   the   executable  
			myproc.StartInfo.WindowStyle=System.Diagnostics.ProcessWindowStyle.Maximized;
			myproc.StartInfo.CreateNoWindow=true;
			// Redirecting the standard streams requires UseShellExecute to be false.
			myproc.StartInfo.UseShellExecute=false;
			myproc.StartInfo.RedirectStandardOutput=true;
			myproc.StartInfo.RedirectStandardError=true;
			myproc.StartInfo.FileName =CommandFileName;
			myproc.StartInfo.Arguments =Arguments;
			myproc.Start();

			// Standard output is read to the end before standard error, and the two are joined
			// without a separator.
			string output = myproc.StandardOutput.ReadToEnd() + myproc.StandardError.ReadToEnd();
			// Waiting after the streams are drained ensures the process has finished before Close
			// releases its handles.
			myproc.WaitForExit();
			myproc.Close();
			return output;
		}

		#endregion

		#region 文件夹操作
		#region 新建文件夹
		/// <summary>
		/// 新建文件夹
		/// </summary>
		/// <param name="FolderPath">文件夹物理路径</param>
		/// <param name="OverWrite">当新建文件夹，而文件夹已经存在时，是否删除原有文件夹</param>
		public static void CreateFolder(string FolderPath, bool OverWrite)
		{
			// With OverWrite an existing folder is deleted with all its contents, so the caller
			// always ends up with an empty folder; without it an existing folder is left as it is.
			if (OverWrite && Directory.Exists(FolderPath))
			{
				//文件夹路径存在
				Directory.Delete(FolderPath,true);
			}
			if (!Directory.Exists(FolderPath))
			{
				Directory.CreateDirectory(FolderPath);
			}
		}
		#endregion

		#region 移动文件夹
		/// <summary>
		/// 移动文件夹
		/// </summary>
		/// <param name="Src">原始去路径</param>
		/// <param name="Dest">目标文件路径</param>
		/// <param name="OverWrite">目标文件是否可以覆盖</param>
		public static void MoveFolder(string Src,string Dest, bool OverWrite)
		{
			// A missing source is a silent no-op.
			if(!Directory.Exists(Src))
			{
				//old path is not exists
				return;
			}
			// With OverWrite the whole destination tree is removed before the move.
			if(OverWrite&&Directory.Exists(Dest))
			{
				Directory.Delete(Dest,true);
			}
			// Without OverWrite an existing destination means nothing is moved and no error is
			// raised.
			if(!Directory.Exists(Dest)&&Directory.Exists(Src))
			{
				Directory.Move(Src,Dest);
			}
		}
		#endregion

		#region 迭代拷贝文件夹
		/// <summary>
		/// 迭代拷贝文件夹到新的目标路径
		/// </summary>
		/// <param name="Src">原始文件路径</param>
		/// <param name="Dest">目标文件路径</param>
		/// <param name="OverWrite">目标文件是否可以覆盖</param>
		public static void CopyFolder(string Src,string Dest, bool OverWrite)
		{
			// A null exclusion list excludes nothing.
			CopyFolder(Src,Dest,OverWrite,null);
		}
		/// <summary>
		/// 判断文件或文件夹是否和文件排除字符匹配,用于备份数据库和上传模板时排除一些不需要的文件.
		/// </summary>
		/// <param name="fileOrDir">文件或文件夹路径</param>
		/// <param name="ExcludeStr">排除字符串,以","号进行分隔</param>
		/// <returns>是否被排除</returns>
		private static bool IsExclude(String fileOrDir,string ExcludeStr)
		{
			// Null means no exclusions.
			if(ExcludeStr==null)return false;
			// Slashes are normalised on both sides, so an entry "a/b" matches the path "x\a\b".
			ExcludeStr=ExcludeStr.Replace("/","\\");
			string[] excludeStrings=ExcludeStr.Split(',');
			for(int i=0;i<excludeStrings.Length;i++)
			{
				// Case-insensitive substring match over the whole path, not just the name: ".svn"
				// excludes "C:\site\.svn\entries". An empty entry matches every path because
				// IndexOf("") is 0.
				if(fileOrDir.Replace("/","\\").ToLower().IndexOf(excludeStrings[i].Trim().ToLower())>-1)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// 迭代拷贝文件夹到新的目标路径
		/// </summary>
		/// <param name="Src">原始文件路径</param>
		/// <param name="Dest">目标文件路径</param>
		/// <param name="OverWrite">目标文件是否可以覆盖</param>
		/// <param name="ExcludeStr">排除字符串,如果文件名或路径包含则排除,以","号进行分隔排除的字符串</param>
		public static void CopyFolder(string Src,string Dest, bool OverWrite,string ExcludeStr)
		{
			// The source itself is checked first, so an excluded root copies nothing; each
			// recursive call repeats this check for its subfolder.
			if(IsExclude(Src,ExcludeStr))return;
			if(Directory.Exists(Src))
			{
				//被copy文件夹存在
				bool Exists=false;
				if(Directory.Exists(Dest))
				{
					Exists=true;
				}
				// An existing destination without OverWrite returns at once, leaving it untouched.
				if(Exists&&!OverWrite)
				{
					return; //目标文件夹已存在，并且指定不能复盖
				}

				if(Exists)
				{
					// With OverWrite the destination tree is deleted completely, so files that
					// exist only in Dest are lost.
					Directory.Delete(Dest,true);
				}
				Directory.CreateDirectory(Dest);
				string[] strFiles = Directory.GetFiles(Src);
				foreach(string tmpFile in strFiles)
				{
					if(IsExclude(tmpFile,ExcludeStr))continue;
					// File.Copy without its overwrite flag is enough here, because Dest was just
					// recreated empty.
					File.Copy(tmpFile,Dest +"\\" + Path.GetFileName(tmpFile));
				}
				string[] strDirs = Directory.GetDirectories(Src);
				foreach(string strDir in strDirs)
				{	
					string tmpDir= strDir;
					if(IsExclude(tmpDir,ExcludeStr))continue;
					string destDir = Dest + "\\" + Path.GetFileName(strDir);
					// Recursion keeps the same OverWrite flag and exclusion list for every level.
					CopyFolder(tmpDir,destDir,OverWrite,ExcludeStr);
				}
			}
		}
		#endregion

		#region 删除文件夹
		/// <summary>
		/// 删除文件夹,文件夹下的文件具有读写删除等属性
		/// </summary>
		/// <param name="FolderPath">被删除的文件夹</param>
		public static void DeleteFolder(string FolderPath)
		{
			// A missing folder is a no-op; otherwise the folder and everything under it is
			// removed.
			if (Directory.Exists(FolderPath))
			{
				Directory.Delete(FolderPath,true);
			}
		}
		#endregion

		#region 移动文件
		/// <summary>
		/// 移动文件
		/// </summary>
		/// <param name="Src">原始文件物理路径</param>
		/// <param name="Dest">目标文件物理路径</param>
		/// <param name="OverWrite">目标文件是否可以覆盖</param>
		public static void MoveFile(string Src, string Dest , bool OverWrite)
		{
			// A missing source is a silent no-op.
			if(!File.Exists(Src))
			{
				//old path is not exists
				return;
			}
			if(OverWrite&&File.Exists(Dest))
			{
				File.Delete(Dest);
			}
			// Without OverWrite an existing Dest leaves both files where they are and raises no
			// error.
			if(!File.Exists(Dest)&&File.Exists(Src))
			{
				File.Move(Src,Dest);
			}
		}
		#endregion

		#region 拷贝文件
		/// <summary>
		/// 拷贝文件
		/// </summary>
		/// <param name="Src">原始文件物理路径</param>
		/// <param name="Dest">目标文件物理路径</param>
		/// <param name="OverWrite">是否能复盖目标文件</param>
		public static void CopyFile(string Src, string Dest , bool OverWrite)
		{
			// Dest is removed before Src is checked, so with OverWrite and a missing Src the call
			// ends with neither file.
			if(OverWrite&&File.Exists(Dest))
			{
				File.Delete(Dest);
			}
			if(!File.Exists(Dest)&&File.Exists(Src))
			{
				File.Copy(Src,Dest);
			}
		}
		#endregion

		#region 删除文件
		/// <summary>
		/// 删除文件
		/// </summary>
		/// <param name="FilePath">文件物理路径</param>
		public static void DeleteFile(string FilePath)
		{
			// A missing file is a no-op.
			if (File.Exists(FilePath))
			{
				File.Delete(FilePath);
			}
		}


		#endregion
		#endregion
	}
}
