<%@ Application Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<script runat="server">
    // Host example: provisions what the farm holds for the solution, the "Change Requests" list
    // that the change request form and its workflow fill.
    void Application_Start(object sender, EventArgs e)
    {
        SPWeb web = new SPSite("http://localhost/").RootWeb;
        SPList list = web.Lists[web.Lists.Add("Change Requests", "Change requests of parts", web.ListTemplates["Custom List"])];
        list.Fields.Add("Part Id", SPFieldType.Text, true);
        list.Fields.Add("Owner", SPFieldType.Text, true);
        list.Fields.Add("Description", SPFieldType.Note, false);
        list.Fields.Add("Reason", SPFieldType.Note, false);
        list.Fields.Add("Change Request Workflow", SPFieldType.WorkflowStatus, false);
        list.DefaultView.ViewFields.DeleteAll();
        foreach (string field in new[] { "Part Id", "Owner", "Description", "Reason", "Created", "Change Request Workflow" })
        {
            list.DefaultView.ViewFields.Add(field);
        }
    }
</script>
