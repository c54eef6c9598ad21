<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Workflow" %>
<%@ Import Namespace="Fenromex.SP.Innovator.WebParts.ChangeRequestEventReceiver" %>
<script runat="server">
    // Host example: stands in for InfoPath Forms Services showing the "Change Request" form, and for
    // the "Change Request Workflow": a submitted form becomes an item of "Change Requests" whose
    // workflow starts, completes and raises WorkflowCompleted on the solution's event receiver.
    protected void OnSubmit(object sender, EventArgs e)
    {
        SPWeb web = SPContext.Current.Web;
        SPListItem item = web.Lists["Change Requests"].AddItem();
        item["Part Id"] = Request.QueryString["ID"];
        item["Owner"] = Request.QueryString["Owner"];
        item["Description"] = description.Text;
        item["Reason"] = reason.Text;
        item.Update();

        SPWorkflow workflow = new SPWorkflow(item, Guid.NewGuid());
        item["Change Request Workflow"] = "Completed";
        item.Update();
        new ChangeRequestEventReceiver().WorkflowCompleted(new SPWorkflowEventProperties { WebUrl = web.Url, InstanceId = workflow.InstanceId });

        Response.Redirect(Request.QueryString["Source"]);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Change Request</title></head>
<body>
    <form runat="server">
        <h1>Change Request</h1>
        <p>Part: <%: Request.QueryString["PartNo"] %></p>
        <p>Owner: <%: Request.QueryString["Owner"] %></p>
        <p>Description<br /><asp:TextBox ID="description" runat="server" TextMode="MultiLine" /></p>
        <p>Reason<br /><asp:TextBox ID="reason" runat="server" TextMode="MultiLine" /></p>
        <asp:Button ID="submit" runat="server" Text="Submit" OnClick="OnSubmit" />
    </form>
</body>
</html>
