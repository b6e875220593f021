using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Velleto.Common
{
	/// <summary>
	/// Cryptography 加密解密
	/// </summary>
	public class Cryptography
	{
		//程序固定的RC2密钥及初始向量
		private static readonly byte[] RC2Key = Encoding.ASCII.GetBytes("Vt.SiteBuilder08");
		private static readonly byte[] RC2IV = Encoding.ASCII.GetBytes("Velleto8");

		/// <summary>
		/// MD5摘要，返回32位小写十六进制
		/// </summary>
		public static string MD5(string text)
		{
			// Null input is hashed as an empty string. Each of the 16 hash bytes becomes two
			// lowercase hex digits, giving 32 characters.
			byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text + ""));
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// RC2加密，返回Base64
		/// </summary>
		public static string RC2Encrypt(string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text + "");
			return Convert.ToBase64String(RC2Transform(data, true));
		}

		/// <summary>
		/// RC2解密，非本程序的密文抛出异常
		/// </summary>
		public static string RC2Decrypt(string text)
		{
			// Null or non-Base64 text throws here, before any decryption.
			byte[] data = Convert.FromBase64String(text);
			return Encoding.UTF8.GetString(RC2Transform(data, false));
		}

		private static byte[] RC2Transform(byte[] data, bool encrypt)
		{
			using (RC2 rc2 = RC2.Create())
			{
				// KeySize is set from the key's length in bits so it matches the key passed to the
				// transform. For example, 16 bytes give 128.
				rc2.KeySize = RC2Key.Length * 8;
				using (ICryptoTransform transform = encrypt ? rc2.CreateEncryptor(RC2Key, RC2IV) : rc2.CreateDecryptor(RC2Key, RC2IV))
				using (MemoryStream ms = new MemoryStream())
				using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
				{
					cs.Write(data, 0, data.Length);
					// FlushFinalBlock writes the padded last block, or strips the padding when
					// decrypting. Reading the memory stream before it would lose the tail.
					cs.FlushFinalBlock();
					return ms.ToArray();
				}
			}
		}
	}
}
