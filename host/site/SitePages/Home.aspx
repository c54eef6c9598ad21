<%@ Page Language="C#" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Register TagPrefix="fx" Namespace="Fenromex.SP.Innovator.WebParts.StructureBrowserWebPart" Assembly="Fenromex.SP.Innovator.WebParts" %>
<%@ Register TagPrefix="fx" Namespace="Fenromex.SP.Innovator.WebParts.CompositeWebPart" Assembly="Fenromex.SP.Innovator.WebParts" %>
<script runat="server">
    // Host example: the site's web part page. It connects the provider to the consumer as ASP.NET's
    // WebPartManager does, at LoadComplete, and renders each part's contents where a zone draws its
    // frame (Mono's WebPart cannot render its own frame).
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        structureZone.SetRenderMethodDelegate(RenderPartContents);
        compositeZone.SetRenderMethodDelegate(RenderPartContents);
    }

    protected override void OnLoadComplete(EventArgs e)
    {
        compositeWebPart.SynchData(structureWebPart.GetStructureData());
        base.OnLoadComplete(e);
    }

    private static void RenderPartContents(HtmlTextWriter writer, Control zone)
    {
        MethodInfo renderContents = typeof(WebControl).GetMethod("RenderContents", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (Control part in zone.Controls)
        {
            if (part is WebControl)
            {
                renderContents.Invoke(part, new object[] { writer });
            }
        }
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>Home</title>
    <style type="text/css">
        td { vertical-align: top; padding: 8px; }
        .tabActive { font-weight: bold; }
        .tabNonActive { font-weight: normal; }
    </style>
</head>
<body>
    <form runat="server">
        <asp:ScriptManager runat="server" />
        <a href="/_layouts/listview.aspx?List=Workspaces">Workspaces</a> | <a href="/_layouts/listview.aspx?List=Change Requests">Change Requests</a>
        <table>
            <tr>
                <td><asp:PlaceHolder ID="structureZone" runat="server"><fx:StructureBrowserWebPart ID="structureWebPart" runat="server" /></asp:PlaceHolder></td>
                <td><asp:PlaceHolder ID="compositeZone" runat="server"><fx:CompositeWebPart ID="compositeWebPart" runat="server" /></asp:PlaceHolder></td>
            </tr>
        </table>
    </form>
</body>
</html>
