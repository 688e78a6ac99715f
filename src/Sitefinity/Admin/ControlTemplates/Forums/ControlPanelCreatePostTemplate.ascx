<%@ Control Language="C#" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%-- Reply in the control panel. --%>
<p><asp:LinkButton ID="btnCancelAndGoBack" runat="server" Text="Back" CausesValidation="false" /></p>
<fieldset>
    <legend>Reply</legend>
    <p><asp:Label ID="quoteAuthor" runat="server" /></p>
    <p><telerik:RadEditor ID="tbQuote" runat="server" /></p>
    <p><telerik:RadEditor ID="postEditor" runat="server" /></p>
    <p><asp:LinkButton ID="saveButton1" runat="server" Text="Save" /> or <asp:LinkButton ID="cancelButton1" runat="server" Text="Cancel" CausesValidation="false" /></p>
</fieldset>
