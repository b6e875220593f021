using System;
using System.IO;

namespace Velleto.Common
{
	/// <summary>
	/// FlashInfo 读取SWF文件头中的宽度及高度
	/// </summary>
	public class FlashInfo
	{
		private int _Width;
		private int _Height;

		public int Width
		{
			get { return _Width; }
		}

		public int Height
		{
			get { return _Height; }
		}

		public FlashInfo(string path)
		{
			using (FileStream fs = File.OpenRead(path))
			{
				ReadHeader(fs);
			}
		}

		public FlashInfo(Stream stream)
		{
			ReadHeader(stream);
		}

		private void ReadHeader(Stream stream)
		{
			byte[] head = new byte[8];
			if (stream.Read(head, 0, 8) != 8)
			{
				throw new Exception("不是有效的SWF文件");
			}
			string sign = System.Text.Encoding.ASCII.GetString(head, 0, 3);
			if (sign == "CWS")
			{
				//跳过zlib头两个字节后为deflate数据
				stream.ReadByte();
				stream.ReadByte();
				stream = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress);
			}
			else if (sign != "FWS")
			{
				throw new Exception("不是有效的SWF文件");
			}
			//RECT: 5位字段长度，随后Xmin Xmax Ymin Ymax，单位twips
			byte[] rect = new byte[17];
			int read = 0;
			while (read < rect.Length)
			{
				int n = stream.Read(rect, read, rect.Length - read);
				if (n <= 0) break;
				read += n;
			}
			int nbits = rect[0] >> 3;
			if (read < (5 + nbits * 4 + 7) / 8)
			{
				throw new Exception("不是有效的SWF文件");
			}
			int[] values = new int[4];
			int bit = 5;
			for (int i = 0; i < 4; i++)
			{
				int v = 0;
				for (int j = 0; j < nbits; j++, bit++)
				{
					v = (v << 1) | ((rect[bit / 8] >> (7 - bit % 8)) & 1);
				}
				values[i] = v;
			}
			_Width = (values[1] - values[0]) / 20;
			_Height = (values[3] - values[2]) / 20;
		}
	}
}
