/*
 * Zips a single file or a whole folder tree into a .zip with a given compression level and
 * password. Zip chooses the folder or file branch; the folder branch opens one ZipOutputStream,
 * and the recursive ZipDir writes a folder entry and each file under a path built from the parent
 * folder names, then descends into subfolders. Failures turn into a false result, except a missing
 * file in ZipFile, which throws.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace SharpZipLib
{
	public class ZipClass
	{
		/// <summary>
		/// 压缩文件夹(包含文件夹本身)
		/// </summary>
		/// <param name="FolderToZip">被压缩文件夹地址</param>
		/// <param name="s">压缩输出流</param>
		/// <param name="ParentFolderName">文件相对父文件夹的相对路径</param>
		/// <returns>压缩结果,压缩成功返回true,压缩失败返回false</returns>
		static bool ZipDir(string FolderToZip,ZipOutputStream s,string ParentFolderName)
		{
			//递归压缩文件
			bool res=true;
			String[] folders,filenames;
			ZipEntry entry=null;
			FileStream fs=null;
			Crc32 crc = new Crc32();	

			//创建当前文件夹
			try
			{
				// The entry name is the parent path plus this folder's name plus "/"; at the root
				// ParentFolderName is "", so a folder "site" gives "site/".
				entry = new ZipEntry(Path.Combine(ParentFolderName,Path.GetFileName(FolderToZip)+"/"));				
				// A root path ending in a separator has an empty name, which gives "/"; no folder
				// entry is written then.
				if (entry.Name != "/")   //压缩根目录本身时没有目录条目
				{
					s.PutNextEntry(entry);
					s.Flush();
				}
			
				//先压缩文件，再递归压缩文件夹
				filenames = Directory.GetFiles(FolderToZip);

				foreach (string file in filenames) 
				{				
					//打开压缩文件
					fs=File.OpenRead(file);
					                    
                    // Files nest under their folder's name; when that name is empty the path
                    // starts with "/", which is removed below.
                    string fileName=Path.Combine(ParentFolderName,Path.GetFileName(FolderToZip)+"/"+Path.GetFileName(file));
                    // 去掉开头的 / ，以免条目路径以 / 开头
                    if (fileName.StartsWith("/")) {
                        fileName = fileName.Substring(1);
                    }
					entry = new ZipEntry(fileName);//具体的某个文件的压缩路径

					entry.DateTime = DateTime.Now;			
					entry.Size = fs.Length;

					s.PutNextEntry(entry);

					//缓存大小
					long bufferSize=10485760;
					
					//文件太小的情况下，减少缓存
                    if (bufferSize > fs.Length)
						bufferSize=fs.Length;
                    
					// The buffer holds at most 10485760 bytes, shrunk to the file's length: a
					// 3000-byte file gets a 3000-byte buffer, and an empty file gets a zero-length
					// one and the loop below never runs.
					byte[] buffer = new byte[bufferSize];
					int size=0;
					// The position advances by the bytes actually read until the file's length is
					// reached.
					for(int i=0;i<fs.Length;i=i+size)
					{
						size = fs.Read(buffer,0,buffer.Length);
						s.Write(buffer, 0, size);
					}

					fs.Close();
				}		
			} 
			catch 
			{
				// Any exception ends this folder's remaining files and makes the result false, but
				// the subfolders below are still processed.
				res=false;
			} 
			finally
			{
				if(fs!=null)
				{
					fs.Close();
					fs=null;
				}
				if(entry!=null)
				{
					entry=null;
				}
			}

			folders = Directory.GetDirectories(FolderToZip);
			foreach(string folder in folders)
			{
				// A false from any subfolder returns at once, skipping the remaining sibling
				// folders.
				if(!ZipDir(folder,s,Path.Combine(ParentFolderName,Path.GetFileName(FolderToZip))))
					return false;
			}		

			return res;
		}

		/// <summary>
		/// 压缩文件
		/// </summary>
		/// <param name="FolderToZip">带压缩的文件夹</param>
		/// <param name="ZipedFile">压缩后的文件名</param>
		/// <param name="CompressLevel">压缩级别(0-9)</param>
		/// <param name="Password">压缩密码</param>
		/// <returns>是否成功</returns>
		private static bool ZipDir(string FolderToZip,string ZipedFile,int CompressLevel,string Password)
		{
			bool res;
			if (!Directory.Exists(FolderToZip))
				return false;

			// File.Create replaces any existing archive at ZipedFile.
			ZipOutputStream s = new ZipOutputStream(File.Create(ZipedFile)); 

			s.SetLevel(CompressLevel); //压缩级别 0-9
			s.Password =Password; //Zip密码

			try
			{
				// The root call uses an empty parent path, so entries start with the root folder's
				// own name.
				res = ZipDir(FolderToZip,s,"");
			}
			finally
			{
				// Finish writes the archive's closing records; doing it in finally keeps the file
				// closed and complete even when ZipDir throws.
				s.Finish();
				s.Close();
			}

			return res;
		}	

		/// <summary>
		/// 压缩.zip文件
		/// </summary>
		/// <param name="FileToZip">要进行压缩的文件名</param>
		/// <param name="ZipedFile">压缩后生成的压缩文件名</param>
		/// <param name="CompressLevel">压缩等级(0-9)</param>
		/// <param name="Password">压缩密码</param>
		/// <returns>是否压缩成功</returns>
		private static bool  ZipFile(string FileToZip,string ZipedFile, int CompressLevel,string Password)
		{		
			//如果文件没有找到，则报错
			if (!System.IO.File.Exists(FileToZip))
			{
				// This check sits outside the try, so a missing file throws instead of returning
				// false like the other failures.
				throw new System.IO.FileNotFoundException("指定要压缩的文件: " + FileToZip + " 不存在!");
			}

			FileStream	fs = null;
			ZipOutputStream zipStream=null;
			ZipEntry zipEntry=null;
			bool res=true;
			try
			{
				fs=File.OpenRead(FileToZip);

				long length=fs.Length;
				zipStream = new ZipOutputStream(File.Create(ZipedFile));
				zipStream.Password =Password;  //Zip密码

				zipEntry = new ZipEntry(Path.GetFileName(FileToZip));

				zipStream.PutNextEntry(zipEntry);

				zipStream.SetLevel(CompressLevel); //压缩级别 0-9		

				//缓存大小
				long bufferSize=10485760;
                
				//文件太小的情况下，减少缓存
                if (bufferSize > length)bufferSize=length;

				byte[] buffer = new byte[bufferSize];
				
				int size=0;
				for(int i=0;i<length;i=i+size)
				{
					size = fs.Read(buffer, 0, buffer.Length);
					zipStream.Write(buffer, 0, size);
				}
			
				fs.Close();
			}
			catch
			{
				res=false;
			}
			finally
			{
				if(zipEntry!=null)
				{
					zipEntry=null;
				}
				if(zipStream!=null)
				{
					zipStream.Finish();
					zipStream.Close();
				}
				if(fs!=null)
				{
					fs.Close();
					fs=null;
				}
			}

			return res;
		}

		/// <summary>
		/// 压缩文件夹或文件
		/// </summary>
		/// <param name="FileToZip">准备被压缩的文件或文件夹路径</param>
		/// <param name="ZipedFile">压缩后的Zip文件路径</param>
		/// <param name="CompressLevel">压缩等级 (0-9)</param>
		/// <param name="Password">压缩密码</param>
		/// <returns>是否压缩成功</returns>
		public static bool Zip(string FileToZip,string ZipedFile,int CompressLevel,string Password)
		{			
			// Backslashes become the platform separator so Windows-style paths work elsewhere; a
			// folder is checked before a file, and a path that is neither returns false.
			FileToZip = FileToZip.Replace('\\', Path.DirectorySeparatorChar);
			if(Directory.Exists(FileToZip))
			{
				return ZipDir(FileToZip, ZipedFile , CompressLevel, Password);
			}			
			else if(System.IO.File.Exists(FileToZip))
			{
				return ZipFile(FileToZip, ZipedFile , CompressLevel, Password);
			}
			else return false;
		}
	}
}
