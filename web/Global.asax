<%@ Application Language="C#" %>
<script runat="server">
void Application_BeginRequest(object sender, EventArgs e)
{
    SiteBuilder.Web.Common.InitWebData();
}
</script>
