<%@ Page Language="C#" %>
<% SiteBuilder.Web.SiteAdmin.Security.CheckLogin(); %>
<html><head><title>Site admin</title></head>
<body>
<p id="user"><%= Session["SiteUserName"] %> (<%= Session["SiteRealName"] %>)</p>
<ul>
<li><a href="site/export.aspx">Export site</a></li>
<li><a href="login.aspx?Action=Logout">Logout</a></li>
</ul>
</body></html>
