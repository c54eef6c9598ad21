<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- Host example: stands in for SharePoint's list views; a list's items in the columns of its default view --%>
<% SPList list = SPContext.Current.Web.Lists[Request.QueryString["List"]]; %>
<!DOCTYPE html>
<html>
<head><title><%: list.Title %></title></head>
<body>
    <h1><%: list.Title %></h1>
    <table>
        <tr><% foreach (string field in list.DefaultView.ViewFields) { %><th><%: list.Fields[field].Title %></th><% } %></tr>
        <% foreach (SPListItem item in list.Items) { %>
        <tr><% foreach (string field in list.DefaultView.ViewFields) { %><td><%: item.GetFormattedValue(field) %></td><% } %></tr>
        <% } %>
    </table>
</body>
</html>
