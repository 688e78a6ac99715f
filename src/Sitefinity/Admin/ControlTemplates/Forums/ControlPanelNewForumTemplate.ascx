<%@ Control Language="C#" %>
<%-- The new forum form of the forum editor. --%>
<fieldset>
    <legend>Create a forum</legend>
    <p>Name <asp:TextBox ID="forumNameText" runat="server" /></p>
    <p>Description <asp:TextBox ID="forumDescriptionText" runat="server" TextMode="MultiLine" /></p>
    <p>Category <asp:DropDownList ID="ddlForumCategory" runat="server" AppendDataBoundItems="true"><asp:ListItem Value="None">None</asp:ListItem></asp:DropDownList></p>
    <p>Status <asp:DropDownList ID="ddlForumStatus" runat="server" /></p>
    <p>
        <asp:LinkButton ID="createForumButton" runat="server" Text="Create this forum" />
        or <asp:LinkButton ID="cancelCreateForumButton" runat="server" Text="Cancel" />
    </p>
</fieldset>
