/*
 * Extracts a zip archive, optionally password-protected, from a file path or an open stream into a
 * target folder, creating folders as needed. Each entry name is combined with the target folder,
 * and IsInsideFolder skips any entry that resolves outside it. The stream overload takes ownership
 * of the stream and closes it when done.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace SharpZipLib
{
	public class UnZipClass
	{
		/// <summary>
		/// 解压缩
		/// </summary>
		/// <param name="FileToUpZip">被解压的文件</param>
		/// <param name="UnZipFolder">被解压的文件将要存放的目录</param>
		/// <param name="Password">解压密码</param>
		public static void UnZip(String FileToUpZip, String UnZipFolder, String Password)
		{
			// A missing archive returns silently.
			if (!File.Exists(FileToUpZip)) return;

			// The opened stream is handed to the stream overload, which closes it in its finally
			// block.
			Stream srm = File.OpenRead(FileToUpZip);            
			UnZip(srm, UnZipFolder, Password);              
		}

		/// <summary>
		/// 解压缩
		/// </summary>
		/// <param name="stream">要解压缩的stream</param>
		/// <param name="ZipedFolder">被解压的文件将要存放的目录</param>
		/// <param name="Password">解压密码</param>
		public static void UnZip(Stream stream, String ZipedFolder, String Password)
		{
			if (!Directory.Exists(ZipedFolder))
				Directory.CreateDirectory(ZipedFolder);
            
            ZipInputStream zipStream=null;
		ZipEntry entry=null;
		FileStream fs=null;
		
            // ZipInputStream 类支持对Zip格式文件压缩包的浏览
			try
			{
				zipStream = new ZipInputStream(stream);

				//设置密码
				zipStream.Password =Password;
                
				//浏览压缩包中的每个文件
				while ((entry = zipStream.GetNextEntry()) != null)
				{
					if (entry.Name != string.Empty)    //如果不是包文件，创建这个文件
					{
						String name=Path.Combine(ZipedFolder, entry.Name);
						// An absolute entry name or one containing ".." can resolve outside
						// ZipedFolder; such entries are skipped, not written.
						if (!IsInsideFolder(ZipedFolder, name))   //条目路径不在解压目录内时跳过
						{
							continue;
						}
						// Names ending in a separator are folder entries and only create the
						// folder.
						if (name.EndsWith("/") ||name.EndsWith("\\"))   //如果这个实体是文件夹，则创建它,文件夹以/结尾
						{
							Directory.CreateDirectory(name);
						}
						else
						{
							Directory.CreateDirectory(Path.GetDirectoryName(name));   //压缩包里没有单独的文件夹条目时先建上级目录
							fs = File.Create(name);
                        
							int size = 2048;
							byte[] data = new byte[2048];	//缓冲区大小2048，可调整为与文件系统的簇大小来提高性能
							while (true)
							{
								// Read returns 0 at the end of the current entry's data, which
								// ends the copy for this file.
								size = zipStream.Read(data, 0, data.Length);
								if (size > 0)
								{
									fs.Write(data, 0, size);
								}
								else
								{
									break;
								}
							}
							fs.Close();
						}
					}
				}

				zipStream.Close();
			}
			finally
			{
				//出错时也关闭各个流
				if(stream!=null)
				{
					stream.Close();
				}
				if(fs!=null)
				{
					fs.Close();
				}
				if(entry!=null)
				{
					entry = null;
				}
				if(zipStream!=null)
				{
					zipStream.Close();
				}
			}
		}

		/// <summary>
		/// 判断路径是否位于指定目录之内
		/// </summary>
		/// <param name="folder">目录</param>
		/// <param name="path">要判断的路径</param>
		/// <returns>是否位于目录之内</returns>
		private static bool IsInsideFolder(String folder, String path)
		{
			char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
			// Both paths get exactly one trailing separator before comparing, so "C:\out\" does
			// not prefix "C:\outside\x\", while the folder itself counts as inside; case is
			// ignored.
			String root = Path.GetFullPath(folder).TrimEnd(separators) + Path.DirectorySeparatorChar;
			String full = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
	}
}
