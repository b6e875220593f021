<%@ Page Language="C#" %>
<% string PageTemplate = "contact.html"; string PageLeftHtml = new SiteBuilder.Web.PageContactLeft().GetHtml(); %>
<!-- #include file="page.inc" -->
