<%@ Control Language="C#" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%-- Edit the thread in the control panel. --%>
<p><asp:LinkButton ID="btnCancelAndGoBack" runat="server" Text="Back" CausesValidation="false" /></p>
<p><asp:LinkButton ID="saveButton2" runat="server" Text="Save changes" /> or <asp:LinkButton ID="cancelButton2" runat="server" Text="Cancel" CausesValidation="false" /></p>
<fieldset>
    <legend>Edit the thread</legend>
    <p>Title <asp:TextBox ID="tbThreadTitle" runat="server" />
        <asp:RequiredFieldValidator ID="rfvTitle" runat="server" ControlToValidate="tbThreadTitle" Text="Required" /></p>
    <p><telerik:RadEditor ID="postEditor" runat="server" /></p>
    <p><asp:LinkButton ID="saveButton1" runat="server" Text="Save" /> or <asp:LinkButton ID="cancelButton1" runat="server" Text="Cancel" CausesValidation="false" /></p>
</fieldset>
