<%@ Page Language="C#" %>
<%
SiteBuilder.Modules.ModuleSlides slides = SiteBuilder.Modules.ModuleFactory.CreateInstance(Convert.ToInt32("0" + Request["moduleId"])) as SiteBuilder.Modules.ModuleSlides;
Response.ContentType = "text/xml";
if (slides != null)
{
    Response.Write(slides.GetXml());
}
%>
