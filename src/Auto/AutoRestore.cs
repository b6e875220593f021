/*
 * Restores site 1000: DoRestore deletes that site, runs the SQL script from
 * ReStoreDemoData\AutowebDemo.config, then copies the comdata\999 folder to comdata\1000. Each
 * step catches its own errors, logs them through SaveNote and returns false. A success line is
 * written only when both steps return true, and the single & makes the copy run even after a
 * failed data step.
 */
using Velleto.Common;
using Velleto.Db;
using System;
using System.Text;
using System.IO;

namespace SiteBuilder.Web
{
    public class AutoRestore
    {
        /// <summary>
        /// 执行恢复操作
        /// </summary>
        public static void DoRestore()
        {
            //两步都执行，都成功时才记录成功
            if (DoUpdateData() & DoCopyFolder())
                SaveNote(" \t自动执行恢复数据成功");
        }

        /// <summary>
        /// 执行恢复数据，出错时返回false
        /// </summary>
        public static bool DoUpdateData()
        {
            DbLib db = Common.GetDbLib();
            //删除ID=1000的站点
            Core.SiteManager.DeleteSite(1000);
            string Sql = "";
            // Only the file read and the script run are inside try. GetDbLib and DeleteSite sit
            // above it, so an exception from them leaves the method instead of returning false.
            try
            {
                Sql = Util.ReadFile(AppDomain.CurrentDomain.BaseDirectory + "ReStoreDemoData\\AutowebDemo.config");
                // The whole file is executed as a single ExecuteNonQuery call.
                db.ExecuteNonQuery(Sql);
                db.Close();
                return true;
            }
            catch (Exception ex)
            {
                SaveNote("执行恢复数据时发生错误..." + ex.ToString());
                return false;
            }
            finally
            {
                if (db != null)
                    db.Close();
            }
        }

        /// <summary>
        /// 复制文件，出错时返回false
        /// </summary>
        public static bool DoCopyFolder()
        {
            string Floder = AppDomain.CurrentDomain.BaseDirectory;
            if (!Floder.EndsWith("\\"))
            {
                Floder += "\\";
            }
            Floder += "comdata\\";

            // Source is folder 999 and target is folder 1000 under comdata, matching the site id
            // deleted in DoUpdateData.
            string Source = Floder + "999";
            string Target = Floder + "1000";
            try
            {
                Util.CopyFolder(Source, Target, true);
                return true;
            }
            catch (Exception ex)
            {
                SaveNote("复制文件出错:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 保存日志
        /// </summary>
        public static void SaveNote(string content)
        {
            // Any logging error is swallowed, so a failing log never breaks a restore step.
            try
            {
                string FilePath = AppDomain.CurrentDomain.BaseDirectory + "logs\\RestoreLogs";
                Util.CreateDirs(FilePath);

                // The file name is today's date in yyyy-MM-dd form, so all entries for one day
                // share a file. Each line starts with the full timestamp, followed directly by
                // content.
                string filename = DateTime.Now.ToString("yyyy-MM-dd");
                string fileSrc = FilePath + "\\" + filename + ".txt";

                if (!File.Exists(fileSrc))
                {
                    File.Create(fileSrc).Close();
                }
                StreamWriter fs = new StreamWriter(fileSrc, true, System.Text.Encoding.GetEncoding("gb2312"));
                fs.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + content);
                fs.Flush();
                fs.Close();
            }
            catch { }
        }
    }
}
