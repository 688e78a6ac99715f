<%@ Control Language="C#" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%-- The post editor: a title (hidden for a reply), the content, save and cancel. --%>
<h3><asp:Literal ID="title" runat="server" /></h3>
<p>
    <asp:Label ID="lblTitle" runat="server" AssociatedControlID="tbTitle">Title
        <asp:RequiredFieldValidator ID="rfvTitle" runat="server" ControlToValidate="tbTitle" Text="Required" /></asp:Label>
    <asp:TextBox ID="tbTitle" runat="server" />
</p>
<p><telerik:RadEditor ID="content" runat="server" />
    <asp:RequiredFieldValidator ID="rfvContent" runat="server" ControlToValidate="content" Text="Required" /></p>
<p>
    <asp:LinkButton ID="saveButton" runat="server"><asp:Literal ID="saveButtonLiteral" runat="server" /></asp:LinkButton>
    or <asp:LinkButton ID="cancelButton" runat="server" Text="Cancel" CausesValidation="false" />
</p>
