<%@ Control Language="C#" %>
<%@ Register TagPrefix="rad" Namespace="Telerik.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%-- New or edited thread: used by EditPost and by the edit-thread view of Forums. --%>
<p>Title <asp:TextBox ID="tbThreadTitle" runat="server" /></p>
<rad:RadEditor ID="editor" runat="server" />
<p>
    <asp:Button ID="saveButton" runat="server" Text="Save" />
    <asp:Button ID="cancelButton" runat="server" Text="Cancel" />
</p>
