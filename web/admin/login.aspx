<%@ Page Language="C#" Inherits="SiteBuilder.Aspx.admin_login" AutoEventWireup="false" %>
<html><head><title>Site admin login</title><link href="/skin/default/skinsrc/style.css" rel="stylesheet" type="text/css" /></head>
<body>
<form method="post" action="login.aspx">
<p>User name <input type="text" name="UserName" /></p>
<p>Password <input type="password" name="Password" /></p>
<p><input type="submit" value="Login" /></p>
<asp:Label ID="lMessage" runat="server" />
</form>
</body></html>
