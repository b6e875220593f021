using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Velleto.Common
{
	/// <summary>
	/// Iconv 简繁转换，交由 OpenCC (libopencc) 完成
	/// </summary>
	public class Iconv
	{
		[DllImport("libopencc.so.1.1")]
		private static extern IntPtr opencc_open(string configFileName);

		[DllImport("libopencc.so.1.1")]
		private static extern IntPtr opencc_convert_utf8(IntPtr opencc, byte[] input, UIntPtr length);

		[DllImport("libopencc.so.1.1")]
		private static extern void opencc_convert_utf8_free(IntPtr str);

		private static IntPtr[] Converters = new IntPtr[2];

		/// <summary>
		/// 转换文本
		/// </summary>
		/// <param name="text">文本</param>
		/// <param name="direction">0:简体到繁体 1:繁体到简体</param>
		public static string Trans(string text, int direction)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			IntPtr converter;
			lock (Converters)
			{
				if (Converters[direction] == IntPtr.Zero)
				{
					Converters[direction] = opencc_open(direction == 0 ? "s2t.json" : "t2s.json");
				}
				converter = Converters[direction];
			}
			if (converter == new IntPtr(-1))
			{
				throw new Exception("OpenCC 配置无法加载");
			}
			byte[] input = Encoding.UTF8.GetBytes(text);
			IntPtr result = opencc_convert_utf8(converter, input, new UIntPtr((uint)input.Length));
			if (result == IntPtr.Zero)
			{
				throw new Exception("OpenCC 转换失败");
			}
			int len = 0;
			while (Marshal.ReadByte(result, len) != 0)
			{
				len++;
			}
			byte[] output = new byte[len];
			Marshal.Copy(result, output, 0, len);
			opencc_convert_utf8_free(result);
			return Encoding.UTF8.GetString(output);
		}
	}
}
