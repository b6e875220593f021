<%@ Page Language="C#" %>
<html><head><title>Error</title></head><body>
<% if (Request["Type"] == "NoActive") { %>
<p id="error">NoActive: this site is suspended or not active.</p>
<% } else { %>
<p id="error">NoExists: no site is configured for this address.</p>
<% } %>
</body></html>
