<%@ Page Language="C#" Inherits="SiteBuilder.Aspx.export" AutoEventWireup="false" %>
<html><head><title>Export site</title></head>
<body>
<form runat="server">
<p>Export the site with its data as a zip file.</p>
<asp:Button ID="btnExport" runat="server" Text="Export" OnClick="ExportClick" />
<p><asp:Label ID="lbResult" runat="server" /></p>
</form>
</body></html>
