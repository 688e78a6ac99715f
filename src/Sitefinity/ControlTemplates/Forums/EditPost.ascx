<%@ Control Language="C#" %>
<%@ Register TagPrefix="rad" Namespace="Telerik.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%-- New or edited reply: used by EditPost and by the edit-post view of Forums. --%>
<p><asp:Label ID="quoteAuthor" runat="server" /></p>
<rad:RadEditor ID="tbQuote" runat="server" />
<p>Your message</p>
<rad:RadEditor ID="editor" runat="server" />
<p>
    <asp:Button ID="saveButton" runat="server" Text="Save" />
    <asp:Button ID="cancelButton" runat="server" Text="Cancel" />
</p>
