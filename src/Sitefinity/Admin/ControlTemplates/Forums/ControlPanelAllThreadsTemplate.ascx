<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%@ Register TagPrefix="sec" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Host.Stubs" %>
<%-- A forum's threads, with the new thread and settings buttons. --%>
<p>
    <asp:LinkButton ID="newThreadButton" runat="server" Text="New thread" />
    <asp:LinkButton ID="changeSettings" runat="server" Text="Forum settings" />
</p>
<cms:MessageControl ID="messageControl" runat="server" />
<asp:PlaceHolder ID="emptyWindow" runat="server">
    <p>This forum has no threads yet. <asp:LinkButton ID="createNewEmpty" runat="server" Text="Start the first thread" /></p>
</asp:PlaceHolder>
<asp:GridView ID="allThreads2" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:TemplateField><ItemTemplate><asp:LinkButton ID="btnDeleteThread" runat="server" CommandName="DeleteThread" Text="Delete" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Status"><ItemTemplate><asp:Label ID="threadStatus" runat="server" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Thread"><ItemTemplate><asp:LinkButton ID="btnSelectThread" runat="server" CommandName="OpenThread" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Started"><ItemTemplate><asp:Label ID="dateCreated" runat="server" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Last post"><ItemTemplate>
            <asp:LinkButton ID="goToPost" runat="server"><asp:Label ID="lastPostDate" runat="server" /></asp:LinkButton>
            by <sec:ManageProfile ID="lastPostAuthor" runat="server" />
        </ItemTemplate></asp:TemplateField>
    </Columns>
</asp:GridView>
