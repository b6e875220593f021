using System;
using System.Globalization;

namespace Velleto.Domain
{
	/// <summary>
	/// PunycodeEx 国际化域名转换
	/// </summary>
	public class PunycodeEx
	{
		/// <summary>
		/// 取IDN域名的Unicode形式，不是punycode的原样返回
		/// </summary>
		public static string Decode(string host)
		{
			if (string.IsNullOrEmpty(host) || host.ToLower().IndexOf("xn--") == -1)
			{
				return host;
			}
			try
			{
				return new IdnMapping().GetUnicode(host);
			}
			catch (ArgumentException)
			{
				return host;
			}
		}
	}
}
