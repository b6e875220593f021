/*
 * Packages one site as a standalone download: it copies the application tree, rewrites the copy's
 * web.config for a file database, builds that database from the live tables, and zips the result.
 * Page_Init opens the shared db handle and loads SiteInfo, and Page_Load checks the SiteAdm
 * permission and sets SiteID. ExportClick runs DoExport, which depends on both. DoExport first
 * gates the export on the site's serial-number record, then calls ExportData, which uses
 * CreateTabel to recreate each table's columns and indexes in the copied .mdb file before copying
 * the site's rows into it.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SiteBuilder.Aspx 
{
	/// <summary>
	/// export 网站数据导出操作
	/// </summary>
	public class export : Page
	{
		/// <summary>
		/// Source connection for DoExport, ExportData and CreateTabel; closed in Page_Unload.
		/// </summary>
		private Velleto.Db.DbLib db = null;
		private Velleto.Db.DataReaderEx SiteInfo = null;
		/// <summary>
		/// Stays 0 until Page_Load reads it from SiteInfo.
		/// </summary>
		private int SiteID = 0;
		protected Label lbResult;

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
			this.Init += new EventHandler(Page_Init);
			this.Load += new EventHandler(Page_Load);
			this.Unload += new EventHandler(Page_Unload);
		}
		private void Page_Init(object sender, EventArgs e)
		{
			db = SiteBuilder.Web.Common.GetDbLib();
			SiteInfo = SiteBuilder.Web.Common.GetSiteInfo();
		}
		private void Page_Unload(object sender, EventArgs e)
		{
			db.Close();
		}
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			SiteBuilder.Web.SiteAdmin.Security.CheckPerm("SiteAdm");
			SiteID = SiteInfo.GetInt("SiteID");
		}
		public void ExportClick(Object sender, System.EventArgs e)
		{
			// Any failing step is reported in lbResult with its message and stack trace; staged
			// files written before the failure remain.
			try {
				DoExport();
			} catch (Exception e2) {
				lbResult.Text = "导出网站出错：" + e2.Message + "<hr>" + e2.StackTrace;
			}
		}

		public void DoExport() 
		{
			string fSNProd  = SiteInfo.GetString("fSNProd");
			int    fIDProd  = SiteInfo.GetInt("fIDProd");
			string OriDN    = SiteInfo.GetString("DomainName2");
			//fIDProd == 3199 特殊 去除序列号确认的步骤
			if(fIDProd != 3199)
			{
				//检查是否有绑定的域名
				if(OriDN == "")
				{
					lbResult.Text = "<font color='red'><b>检查到您的网站所绑定的域名不同步，请联系我司客服帮助解决！</b></font>";
					return;
				}
				//获取序列号服务器发次信息
				SiteBuilder.Web.SNInfo sninfo = SiteBuilder.Web.RandNum.GetSNInfo(fSNProd);
				//如果服务器上没有记录
				if(sninfo == null) {
					fSNProd = "";
					string snDate = "1";
					if(fIDProd > 3102 && fIDProd < 3110) snDate = "2";
					DateTime ExTime = SiteInfo.GetDateTime("ExTime");
					string expTime   = ExTime.ToString("yyyy-MM-dd");
					fSNProd = SiteBuilder.Web.RandNum.CreRan(OriDN + ",.sitevendor.example", snDate, expTime);
					//将产生的序列号保存
					db.ExecuteNonQuery("Update tbl_Site set fSNProd = '" + fSNProd + "' , OriDN = '" + SiteInfo.GetString("DomainName2") + "' ,  SNCrTime = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where SiteID = " + SiteID );
				} 
				//如果有记录 并且当前域名是第一次使用的域名 就继续导出网站
				else if(sninfo.CheckDomain(OriDN)) {
				}
				//如果有记录 当前域名不是第一次使用的域名  就提示已经导出过网站，不能重复导出
				else 
				{	
					lbResult.Text = "<font color='red'><b>对不起，您已经更改过网站所绑定的域名，并且在更改域名之前，已经成功执行过导出网站操作。</b></font>";
					return;
				}		
			}
			//导出的目录
			string parentPath = new System.IO.DirectoryInfo(Server.MapPath("../../")).FullName;
			if(!parentPath.EndsWith("\\") && !parentPath.EndsWith("/")) {
				parentPath += "\\";
			}
			parentPath += "export" + System.IO.Path.DirectorySeparatorChar;
			// For SiteID 12 the staging folder is parentPath + "w12\".
			string exportPath = parentPath + "w" + SiteID + "\\";
			// Comma-separated entries passed as the CopyFolder filter; comdata and skin are then
			// copied selectively below.
			string filter = "/72ad,/aspnet_merge,/App_Code_C,/export,/logs/,/skin,/comdata,/ReStoreDemoData,/RECYCLER";
			filter += ",/admin/FileManager,/admin/site/export.aspx,/admin/site/skin,.bat,sn.config";
			filter += ",/template/remote_download.aspx";
			Velleto.Common.Util.CopyFolder(Server.MapPath("../../"), exportPath, true, filter);
			//修改web.config
			System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
			xd.Load(exportPath + "web.config");
			System.Xml.XmlElement xe;
			xe = (System.Xml.XmlElement)xd.SelectSingleNode("/configuration/appSettings/add[@key='DbDriver']");
			xe.SetAttribute("value", "OleDbDriver");
			xe = (System.Xml.XmlElement)xd.SelectSingleNode("/configuration/appSettings/add[@key='DbConnString']");
			xe.SetAttribute("value", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\\database.cs");
			xe = (System.Xml.XmlElement)xd.SelectSingleNode("/configuration/appSettings/add[@key='SysDomain']");
			xe.SetAttribute("value", "alldomain.com");
			xe = (System.Xml.XmlElement)xd.SelectSingleNode("/configuration/appSettings/add[@key='SN']");
			xe.SetAttribute("value", "");
			xe = (System.Xml.XmlElement)xd.SelectSingleNode("/configuration/appSettings/add[@key='ApiUser']");
			xe.SetAttribute("value", "");
			xe = (System.Xml.XmlElement)xd.SelectSingleNode("/configuration/appSettings/add[@key='ApiPass']");
			xe.SetAttribute("value", "");
			xe = (System.Xml.XmlElement)xd.SelectSingleNode("/configuration/appSettings/add[@key='CtlPanelHost']");
			xe.SetAttribute("value", "");
			xe = (System.Xml.XmlElement)xd.SelectSingleNode("/configuration/system.web/sessionState");
			xe.SetAttribute("mode", "InProc");
			xd.Save(exportPath + "web.config");
			//复制comdata目录
			Velleto.Common.Util.CopyFolder(Server.MapPath("../../comdata/" + SiteID), exportPath + "comdata\\" + SiteID, true, null);
			//复制skin目录
			Velleto.Common.Util.CopyFolder(Server.MapPath("../../skin/" + SiteBuilder.Web.Common.GetSkin()), exportPath + "skin\\default", true, null);
			//复制10个常用的skin目录
			DataTable dt = db.GetData("select top 10 SkinID from tbl_Skin where SkinID < 'C105' and SkinID <> '" + SiteInfo.GetString("Skin") + "' order by SkinID desc");
			foreach(DataRow dr in dt.Rows) {
				try {
					// A skin folder that fails to copy is skipped without stopping the export.
					Velleto.Common.Util.CopyFolder(Server.MapPath("../../skin/" + dr["SkinID"]), exportPath + "skin\\" + dr["SkinID"], true, null);
				} catch {}
			}
			Velleto.Common.Util.CopyFolder(Server.MapPath("../../skin/modules"), exportPath + "skin\\modules", true, null);
			//生成文件skin.aspx
			string fSkin = "<%@ Page Language='C#' %><% Response.Redirect(\"ManaSkin.aspx\");%>";
			Velleto.Common.Util.WriteFile(exportPath + "admin\\site\\skin.aspx", fSkin);
			//生成数据库文件到export\站点ID\app_Data\Database.cs
			string sysPath = parentPath + "AutoWeb.mdb";
			string dbPath  = exportPath + "App_Data\\Database.cs";
			Velleto.Common.Util.CreateDirs(exportPath + "App_Data");
			System.IO.File.Copy(sysPath, dbPath, true);
			//生成数据库文件
			ExportData(dbPath, fSNProd);
			//删除export目录下已经存在的压缩包
			string[] exportFiles = System.IO.Directory.GetFileSystemEntries(parentPath, "w" + SiteID + "_*.zip");
			foreach(string fName in exportFiles) {
				System.IO.File.Delete(fName);
			}
			//删除/export/目录下已经存在的压缩包
			string[] exportFiles2 = System.IO.Directory.GetFileSystemEntries(Server.MapPath("../../export/"), "w" + SiteID + "_*.zip");
			foreach(string fName in exportFiles2) {
				System.IO.File.Delete(fName);
			}
			//压缩文件到export目录中
			string zipfile = parentPath + "w" + SiteID + "_" + Velleto.Common.Util.GetRandomString(5) + ".zip";
			SharpZipLib.ZipClass.Zip(exportPath, zipfile, 6, "");
			//删除export\站点ID目录
			Velleto.Common.Util.DeleteFolder(exportPath);
			lbResult.Text += "数据导出成功，<a href='../../export/" + (new System.IO.FileInfo(zipfile)).Name + "' target='_blank'>下载数据</a>";
		}
		/// <summary>
		/// Opens a Jet connection on the copied file, creates every listed table through
		/// CreateTabel, then copies rows table by table from db; the finally block closes the
		/// connection on every path.
		/// </summary>
		private void ExportData(string dbpath, string fSNProd) 
		{
			string providerXls  = "PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA Source=" + dbpath + ";";
			Velleto.Db.DbLib oledb = new Velleto.Db.DbLib(providerXls, "OleDbDriver");
			oledb.Open();
			try
			{
				//创建表
				string tables_common = "tbl_SiteUser,tbl_SiteAdmin,tbl_Site,tbl_SinglePage,tbl_ProductClass,tbl_Product,tbl_PageConfig,tbl_Order,tbl_OnlineIM_Item,tbl_OnlineIM";
				tables_common += ",tbl_Metier,tbl_Modules,tbl_Message,tbl_Menu,tbl_Links,tbl_DownClass,tbl_Down,tbl_Counter,tbl_Cert,tbl_ArticleClass,tbl_Article";
				tables_common += ",Count_Year,Count_Visitor,Count_Site,Count_Month,Count_Local,Count_Browser,tbl_Skin";
				tables_common += ",tbl_Site_en,tbl_Site_cn,tbl_SinglePage_en,tbl_SinglePage_cn,tbl_ProductClass_en,tbl_ProductClass_cn,tbl_Product_en,tbl_Product_cn";
				tables_common += ",tbl_OnlineIM_Item_en,tbl_OnlineIM_Item_cn,tbl_Menu_en,tbl_Menu_cn,tbl_DownClass_en,tbl_DownClass_cn,tbl_Down_en,tbl_Down_cn";
				tables_common += ",tbl_Cert_en,tbl_Cert_cn,tbl_ArticleClass_en,tbl_ArticleClass_cn,tbl_Article_en,tbl_Article_cn";
				CreateTabel(tables_common, providerXls, oledb);
				string[] tablelist;
				tablelist = tables_common.Split(',');
				foreach(string tablename in tablelist ) {
					// A one-row query exposes the columns; the first SiteID or SiteID_1 column
					// found filters rows to this site, and tables with neither are copied whole.
					string SelectSql = "select top 1 * from " + tablename;
					DataTable dt = db.GetData(SelectSql);
					string SiteIdField = null;
					foreach(DataColumn col in dt.Columns) {
						if(col.ColumnName == "SiteID") {
							SiteIdField = "SiteID";
							break;
						}
						if(col.ColumnName == "SiteID_1") {
							SiteIdField = "SiteID_1";
							break;
						}
					}
					if(SiteIdField != null) {
						SelectSql = "select * from " + tablename + " where " + SiteIdField + " = " + SiteID;
					}  else {
						SelectSql = "select * from " + tablename;
					}
					// tbl_Skin overrides the filter with the same ten-skin selection that DoExport
					// copies folders for.
					if(tablename == "tbl_Skin") {
						SelectSql = "select top 10 * from " + tablename + " where SkinID < 'C105' and SkinID <> '" + SiteInfo.GetString("Skin") + "' order by SkinID desc ";
					}
					dt = db.GetData(SelectSql);
					// Clears any rows the template table may already hold before inserting.
					oledb.ExecuteNonQuery("delete from " + tablename);
					for(int i = 0; i < dt.Rows.Count; i++) 
					{
						Hashtable ht = new Hashtable();
						foreach(DataColumn col in dt.Columns) 
						{
							ht[col.ColumnName] = dt.Rows[i][col];
							// String columns are joined with "" so DBNull becomes ""; other types
							// keep DBNull.
							if(col.DataType == typeof(string)) 
							{
								ht[col.ColumnName] = dt.Rows[i][col] + "";
							}
							// In tbl_Site the Skin is set to "default", fIDProd 3199 becomes
							// "3104", and SN gets the serial from DoExport.
							if(tablename == "tbl_Site" && col.ColumnName == "Skin") {
								ht[col.ColumnName] = "default";
							}
							if(tablename == "tbl_Site" && col.ColumnName == "fIDProd" && (ht[col.ColumnName] + "") == "3199") {
								ht[col.ColumnName] = "3104";
							}
							if(tablename == "tbl_Site" && col.ColumnName == "SN") {
								ht[col.ColumnName] = fSNProd;
							}
						}
						oledb.Insert(tablename, ht);
					}
					// The site's own skin row is added last with SkinID and SkinName "default".
					// Mark is set to RC2Encrypt("default_0") when the original ID sorts at or
					// below "C104", e.g. "C090", and otherwise to "default_1". If the row is
					// missing, Rows[0] throws.
					if(tablename == "tbl_Skin") {
						DataTable dtTmp = db.GetData("select * from tbl_Skin where SkinID = '" + SiteInfo.GetString("Skin") + "'");
						System.Collections.Hashtable ht = new System.Collections.Hashtable();
						foreach(DataColumn col in dtTmp.Columns) 
						{
							ht[col.ColumnName] = dtTmp.Rows[0][col];
							if(col.DataType == typeof(string)) 
							{
								ht[col.ColumnName] = dtTmp.Rows[0][col] + "";
							}
							if(col.ColumnName.ToLower() == "skinid" || col.ColumnName.ToLower() == "skinname") {
								ht[col.ColumnName] = "default";
							}
							if(col.ColumnName.ToLower() == "mark")
							{
								string SkinID = (dtTmp.Rows[0]["SkinID"] + "").Trim();
								if(SkinID.CompareTo("C104") <= 0) {
									ht[col.ColumnName] = Velleto.Common.Cryptography.RC2Encrypt("default_0");
								}  else {
									ht[col.ColumnName] = Velleto.Common.Cryptography.RC2Encrypt("default_1");
								}
							}
						}
						oledb.Insert(tablename, ht);
					}
				}
				// Every exported site row gets an empty DomainName and DemoSite 0.
				oledb.ExecuteNonQuery("update tbl_site set DomainName = '',DemoSite=0");
			}
			finally
			{
				oledb.Close();
			}
		}

		/// <summary>
		/// For each table, reads column metadata from the SQL Server system tables, maps it to Jet
		/// types, runs CREATE TABLE on oledb, then recreates the indexes listed by sp_helpindex.
		/// </summary>
		private void CreateTabel(string tables, string provider, Velleto.Db.DbLib oledb) 
		{
			string[] tablelist = tables.Split(',');
			foreach(string tablename in tablelist) 
			{
				//写创建表脚本
				string sql_table="SELECT ";
				sql_table+=" 字段名     = a.name,";
				sql_table+="标识       = case when COLUMNPROPERTY( a.id,a.name,'IsIdentity')=1 then 'Y'else 'N' end,";
				sql_table+="主键       = case when exists(SELECT 1 FROM sysobjects where xtype='PK' and parent_obj=a.id and name in (";
				sql_table+=" SELECT name FROM sysindexes WHERE indid in(";
				sql_table+="SELECT indid FROM sysindexkeys WHERE id = a.id AND colid=a.colid))) then 'Y' else 'N' end,";
				sql_table+=" 类型       = b.name,";
				sql_table+="长度       = COLUMNPROPERTY(a.id,a.name,'PRECISION'),";
				sql_table+="小数位数   = isnull(COLUMNPROPERTY(a.id,a.name,'Scale'),0),";
				sql_table+="允许空     = case when a.isnullable=1 then 'Y'else 'N' end,";
				sql_table+="默认值     = isnull(e.text,'') ";
				sql_table+="FROM ";
				sql_table+="    syscolumns a ";
				sql_table+="left join ";
				sql_table+="    systypes b ";
				sql_table+="on ";
				sql_table+="    a.xusertype=b.xusertype ";
				sql_table+="inner join ";
				sql_table+="    sysobjects d ";
				sql_table+="on ";
				sql_table+="    a.id=d.id  and d.xtype='U' and  d.name<>'dtproperties' ";
				sql_table+="left join ";
				sql_table+="    syscomments e ";
				sql_table+="on ";
				sql_table+="    a.cdefault=e.id ";
				sql_table+="left join ";
				sql_table+="    sysproperties g ";
				sql_table+="on ";
				sql_table+="    a.id=g.id and a.colid=g.smallid  ";
				sql_table+="left join ";
				sql_table+="    sysproperties f ";
				sql_table+="on ";
				sql_table+="    d.id=f.id and f.smallid=0 ";
				sql_table+="where ";
				sql_table+="    d.name='"+tablename+"'  ";//自已要导出的表名
				sql_table+="order by ";
				sql_table+="    a.id,a.colorder";
				// Result columns by position: 0 name, 1 identity Y/N, 2 primary key Y/N, 3 type, 4
				// precision, 5 scale.
				DataTable dt_tableschema = db.GetData(sql_table);//得到表结构
				//用得到的结构创建表脚本
				string tableschema= "";
				tableschema = "create table " + tablename + "(";
				// The branch order matters: identity becomes autoincrement whatever its type, then
				// names ending in "int" map to Integer. Char types over 255 map to Memo, otherwise
				// Text(n). Unknown types fall to Char(50). An nvarchar(100) column Title gives
				// "[Title] Text(100)  ,".
				for(int i = 0; i < dt_tableschema.Rows.Count;i++)
				{
					tableschema = tableschema + "[" + dt_tableschema.Rows[i][0].ToString() + "] ";
					if((dt_tableschema.Rows[i][1].ToString() == "Y"))
					{
						tableschema += " autoincrement ";
					}                                    
					else if((dt_tableschema.Rows[i][1].ToString() != "Y")&&(dt_tableschema.Rows[i][3].ToString().EndsWith("int")))
					{
						tableschema += "Integer ";
					}
					else if(dt_tableschema.Rows[i][3].ToString()=="decimal")
					{
						tableschema += "Decimal(" + dt_tableschema.Rows[i][4].ToString() + "," + dt_tableschema.Rows[i][5].ToString() + ") ";
					}
					else if(dt_tableschema.Rows[i][3].ToString().EndsWith("char"))
					{
						if(Convert.ToInt32(dt_tableschema.Rows[i][4])>255)
						{
							tableschema+="Memo";
						}
						else
						{
							tableschema = tableschema + "Text(" + dt_tableschema.Rows[i][4].ToString() + ") ";
						}
					}
					else if(dt_tableschema.Rows[i][3].ToString().EndsWith("datetime"))
					{
						tableschema+="DateTime ";
					}
					else if(dt_tableschema.Rows[i][3].ToString().EndsWith("money"))
					{
						tableschema += "Currency(" + dt_tableschema.Rows[i][4].ToString() + "," + dt_tableschema.Rows[i][5].ToString() + ") ";
					}
					else if(dt_tableschema.Rows[i][3].ToString().EndsWith("text"))
					{
						tableschema += "Memo ";
					}
					else
					{
						tableschema += "Char(50) ";
					}                
					if(dt_tableschema.Rows[i][2].ToString() == "Y")//如是主键则primary key
					{
						tableschema += "primary key ";
					}
					tableschema += " ,";     

				}
				// Drops the last trailing comma before closing the column list.
				tableschema = tableschema.Substring(0, tableschema.Length - 1);
				tableschema += ")";
				//创建表
				try
				{
					// On failure the connection is closed and only the message is rethrown;
					// ExportData's finally then closes it again.
					oledb.ExecuteNonQuery(tableschema);
				}
				catch(Exception e)
				{
					oledb.Close();
					throw new Exception(e.Message);
				}
				//写创建索引脚本
				string sql_index="create  index  ";
				string sql1="sp_helpindex  '" + tablename + "'";
				// sp_helpindex rows give the index name in column 0 and its key list in column 2.
				DataTable dt_indexschema= db.GetData(sql1);
				if(dt_indexschema.Rows.Count > 0) 
				{
					for (int i=0;i<dt_indexschema.Rows.Count;i++)
					{
						sql_index=sql_index+dt_indexschema.Rows[i][0].ToString()+"  on   "+tablename+"("+dt_indexschema.Rows[i][2].ToString()+")";
						//创建索引
                        
						try
						{
							oledb.ExecuteNonQuery(sql_index);
							// Resets the statement after each success so the next index starts
							// from "create index".
							sql_index="create  index  ";
						}
						catch(Exception e)
						{
							oledb.Close();
							throw new Exception(e.Message);
						}
					}
				}
			}
		}

	}
}
