<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenromex.SP.Innovator.WebParts.CompositeWebPart.ViewerWebPartUserControl" %>
<asp:HiddenField ID="hdnId" runat="server" />
<asp:HiddenField ID="hdnMarkup" runat="server" />
<asp:HiddenField ID="hdnUrl3d" runat="server" />
<a href="<%: hdnUrl3d.Value %>">3D model</a>
