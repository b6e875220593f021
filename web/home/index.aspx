<%@ Page Language="C#" %>
<% string PageTemplate = "index.html"; string PageLeftHtml = ""; %>
<!-- #include file="page.inc" -->
