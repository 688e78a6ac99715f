<%@ Control Language="C#" %>
<%-- A forum's settings in the forum editor. --%>
<fieldset>
    <legend>Forum settings</legend>
    <p>Name <asp:TextBox ID="forumNameText" runat="server" /></p>
    <p>Description <asp:TextBox ID="forumDescriptionText" runat="server" TextMode="MultiLine" /></p>
    <p>Category <asp:DropDownList ID="ddlForumCategory" runat="server" AppendDataBoundItems="true"><asp:ListItem Value="None">None</asp:ListItem></asp:DropDownList></p>
    <p>Status <asp:DropDownList ID="ddlForumStatus" runat="server" /></p>
    <p>Deny anonymous users
        <asp:RadioButtonList ID="denyAnonymous" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal">
            <asp:ListItem Value="Yes" /><asp:ListItem Value="No" />
        </asp:RadioButtonList></p>
    <p>Moderated
        <asp:RadioButtonList ID="moderatePosts" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal">
            <asp:ListItem Value="Yes" /><asp:ListItem Value="No" />
        </asp:RadioButtonList></p>
    <p><asp:LinkButton ID="saveChangesButton" runat="server" Text="Save changes" /></p>
</fieldset>
