<%@ Page Language="C#" %>
<%-- Host example: the "Part Workspace" web template; a new workspace starts with a copy of this folder --%>
<!DOCTYPE html>
<html>
<head><title>Part Workspace</title></head>
<body>
    <h1><%: Microsoft.SharePoint.SPContext.Current.Web.Url %></h1>
    <h2>Shared Documents</h2>
    <% foreach (string file in System.IO.Directory.GetFiles(Server.MapPath("Shared Documents"))) { %>
    <p><a href="Shared Documents/<%: System.IO.Path.GetFileName(file) %>"><%: System.IO.Path.GetFileName(file) %></a></p>
    <% } %>
</body>
</html>
