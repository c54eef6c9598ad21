<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenromex.SP.Innovator.WebParts.StructureBrowserWebPart.StructureBrowserWebPartUserControl" %>
<script type="text/javascript">
    // collapses or expands a tree node; collapsed nodes are kept in hdnCollapsedIds as "col<id>"
    function toggleNode(id) {
        var hidden = document.getElementById('<%= hdnCollapsedIds.ClientID %>');
        var collapse = document.getElementById('div' + id).style.display != 'none';
        var ids = hidden.value ? hidden.value.split(',') : [];
        document.getElementById('div' + id).style.display = collapse ? 'none' : '';
        document.getElementById('img' + id).src = '/_layouts/images/Fenromex.SP.Innovator.WebParts/' + (collapse ? 'Expand8x8.png' : 'Collapse8x8.png');
        ids = ids.filter(function (node) { return node != 'col' + id; });
        if (collapse) {
            ids.push('col' + id);
        }
        hidden.value = ids.join(',');
    }
</script>
<asp:HiddenField ID="hdnCollapsedIds" runat="server" />
<asp:HiddenField ID="hdnCurrentItem" runat="server" />
<asp:HiddenField ID="hdnCurrentStructureXml" runat="server" />
<asp:HiddenField ID="hdnSelectedClientId" runat="server" />
<div>
    <asp:Button ID="btnCreateSite" runat="server" Text="Create Workspace" OnClick="OnCreateSite" />
    <asp:Button ID="btnInitChangeRequest" runat="server" Text="Start Change Request" OnClick="OnInitChangeRequest" />
</div>
<asp:Label ID="lblStructure" runat="server" />
