using System;
using System.Web;
using System.Web.SessionState;
using Velleto;
using SiteBuilder.Web.SiteAdmin;

/// <summary>
/// Security 权限管理类
/// </summary>

namespace SiteBuilder.Web.SysAdmin
{
    public class Security
    {
        public Security()
        {
            ModuleSetup.ModuleInitializer.Initialize();
        }

        public static void CheckLogin()
        {
            HttpSessionState Session = HttpContext.Current.Session;
            HttpResponse Response = HttpContext.Current.Response;

            // Response.End stops the page, so nothing after a failed check runs for a visitor who
            // is not logged in.
            if (Session["SysUserName"] == null)
            {
                // No-store keeps the redirect script out of the cache, so it is not replayed after
                // login.
                Response.Cache.SetNoStore();
                Response.CacheControl = "no-cache";
                Response.Write("<script>top.location='/72ad/login.aspx';</script>");
                Response.End();
            }
        }

        public static void CheckPerm(string perm)
        {
            HttpResponse Response = HttpContext.Current.Response;
            CheckLogin();
            if (HasPerm(perm) == false)
            {
                Response.Cache.SetNoStore();
                Response.CacheControl = "no-cache";
                Response.Write("<script>top.location='/72ad/login.aspx?msg=没有 " + perm + " 的权限';</script>");
                Response.End();
            }
        }

        public static bool HasPerm(string perm)
        {
            HttpSessionState Session = HttpContext.Current.Session;
            // Unlike the SiteAdmin version, a missing SysPerms value throws here instead of giving
            // no permissions.
            string perms_str = Session["SysPerms"].ToString();
            string[] perms = perms_str.Split(',');

            bool hasPerm = false;
            for (int i = 0; i < perms.Length; i++)
            {
                // "sysadm" grants every permission. List items are lower-cased and trimmed, but
                // perm is only lower-cased.
                if (perms[i].ToLower().Trim() == "sysadm" || perms[i].ToLower().Trim() == perm.ToLower())
                {
                    hasPerm = true;
                    break;
                }
            }
            return hasPerm;
        }
    }
}
