/*
 * Signs a site administrator in against tbl_SiteAdmin for the current site and keeps their
 * identity and permissions in session, or clears them on logout. Page_Init opens the db handle
 * that DoLogin queries, and Page_Unload closes it, so the handle lasts one request. Page_Load acts
 * on request fields: a UserName starts a login, Action=Logout clears the session keys, and msg is
 * shown HTML-encoded in lMessage.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SiteBuilder.Web;
using SiteBuilder.Web.SiteAdmin;
using System.Data.SqlClient;
using Velleto.Db;
using Velleto.Common;

namespace SiteBuilder.Aspx 
{
	/// <summary>
	/// login 管理员登陆
	/// </summary>
	public class admin_login : Page
	{
		/// <summary>
		/// Null until Page_Init runs; DoLogin relies on it being open.
		/// </summary>
		private DbLib db = null;
		protected Label lMessage;

		/// <summary>
		/// The handlers are attached before base.OnInit raises Init, so Page_Init is called for
		/// this request.
		/// </summary>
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
			db = Common.GetDbLib();
		}

		private void Page_Unload(object sender, EventArgs e)
		{
			db.Close();
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			string UserName = Request["UserName"];
			string Password = Request["Password"];
			// Only an absent field is null; an empty UserName still goes through DoLogin.
			if(UserName != null ) 
			{
				DoLogin(UserName, Password);
			}
			if(Request["Action"] == "Logout") 
			{
				DoLogout();
			}
			if(Request["msg"] != null) 
			{
				lMessage.Text = HttpUtility.HtmlEncode(Request["msg"]);
			}
		}
		public void DoLogout() 
		{
			Session["SiteUserName"] = null;
			Session["SiteRealName"] = null;
			Session["SitePerms"]    = null;
		}
		public void DoLogin(string UserName, string Password) 
		{
			DataReaderEx SiteInfo = Common.GetSiteInfo();
			//检查站点状态
			if(SiteInfo.GetInt("Status") == 0) 
			{
				lMessage.Text = "<br><br>网站未生效，不能登录";
				return;
			}
			// Appending "" turns a missing HashKey into "", which selects password mode.
			string HashKey = Request["HashKey"] + "" ;
			string sqlSelect = "select * from tbl_SiteAdmin where SiteID = " + SiteInfo.GetInt("SiteID") + " AND UserName='" + UserName.Replace("'", "''") + "'";
			// With a HashKey the password clause is left out, so the row is matched on user name
			// alone and the key is checked later against MD5 of SiteID plus ApiPass.
			if(HashKey == "") {
				sqlSelect += "  AND Password='" + Velleto.Common.Cryptography.RC2Encrypt(Password) + "'";
			}
			DataTable dt = db.GetData(sqlSelect);
			DataReaderEx DRE = new DataReaderEx(dt);
			// Exactly one row is required; no match and duplicate rows both end in the same error
			// message.
			if(dt.Rows.Count == 1)
			{
				//检查签名
				if(HashKey != "" && HashKey != Cryptography.MD5(SiteInfo.GetInt("SiteID") + System.Configuration.ConfigurationSettings.AppSettings["ApiPass"] )) {
					lMessage.Text = "<br><br>数字签名校验失败";
					return;
				}
				if(DRE.GetInt("Status") == 0) 
				{
					lMessage.Text = "<br><br>用户未生效，不能登录";
					return;
				}
				DataRow dr = dt.Rows[0];
				// RealName and Perms are joined with "" so a DBNull is stored as an empty string.
				Session["SiteAdminID"] = (int)dr["AdminID"];
				Session["SiteUserName"]= (string)dr["UserName"];
				Session["SiteRealName"]= dr["RealName"] + "";
				Session["SitePerms"]   = dr["Perms"] + "";
				db.ExecuteNonQuery("update tbl_SiteAdmin set LastLogin = '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where SiteID =" + SiteInfo.GetInt("SiteID") + " and UserName = '" + UserName.Replace("'", "''") + "' " );
				// The redirect ends the response, so nothing after a successful login in Page_Load
				// runs.
				Response.Redirect("index.aspx");
			} 
			else 
			{
				lMessage.Text = "<br><br>用户名或密码错误";
			}
		}
	}
}
