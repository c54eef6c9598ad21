<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenromex.SP.Innovator.WebParts.CompositeWebPart.CompositeWebPartUserControl" %>
<asp:HiddenField ID="hdnCurrentDisplayState" runat="server" />
<asp:HiddenField ID="hdnCurrentItemId" runat="server" />
<asp:HiddenField ID="hdnCurrentXml" runat="server" />
<asp:HiddenField ID="hdnInnovatorDatabaseName" runat="server" />
<asp:HiddenField ID="hdnInnovatorPassword" runat="server" />
<asp:HiddenField ID="hdnInnovatorServerUrl" runat="server" />
<asp:HiddenField ID="hdnInnovatorUserName" runat="server" />
<div>
    <asp:LinkButton ID="btnAttributes" runat="server" Text="Attributes" CssClass="tabNonActive" OnClick="OnCompositeDisplayChange" />
    <asp:LinkButton ID="btnDocuments" runat="server" Text="Documents" CssClass="tabNonActive" OnClick="OnCompositeDisplayChange" />
    <asp:LinkButton ID="btnChangeOrders" runat="server" Text="Change Orders" CssClass="tabNonActive" OnClick="OnCompositeDisplayChange" />
    <asp:LinkButton ID="btnTasks" runat="server" Text="Tasks" CssClass="tabNonActive" OnClick="OnCompositeDisplayChange" />
    <asp:LinkButton ID="btnGeometry" runat="server" Text="Geometry" CssClass="tabNonActive" OnClick="OnCompositeDisplayChange" />
</div>
<asp:Label ID="lblData" runat="server" />
