<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<%-- The example's plainest form of Central Administration's own Application Management page. --%>
<html>
<head><title>Application Management</title></head>
<body>
<h1>Application Management</h1>
<h2>Web applications</h2>
<ul>
<% foreach (SPWebApplication application in SPFarm.Local.WebApplications) { %>
  <li><%= HttpUtility.HtmlEncode(application.Name) %>: <%= application.Url %></li>
<% } %>
</ul>
</body>
</html>
