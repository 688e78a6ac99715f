<%@ Control Language="C#" %>
<%-- The forums command panel: the provider switch and the forums commands, or a forum's commands. --%>
<asp:PlaceHolder ID="forumsCommands" runat="server">
    <asp:Panel ID="providersPanel" runat="server">
        Provider <asp:DropDownList ID="providersList" runat="server" AutoPostBack="true" />
    </asp:Panel>
    <ul>
        <li><asp:LinkButton ID="allForumsButton" runat="server" Text="All forums" CausesValidation="false" /></li>
        <li><asp:LinkButton ID="allCategoriesButton" runat="server" Text="Categories" CausesValidation="false" /></li>
        <li><asp:LinkButton ID="permissionsButton" runat="server" Text="Permissions" CausesValidation="false" /></li>
    </ul>
</asp:PlaceHolder>
<asp:PlaceHolder ID="postsCommands" runat="server">
    <ul>
        <li><asp:LinkButton ID="allThreadsButton" runat="server" Text="All threads" CausesValidation="false" /></li>
        <li id="newPostsLi" runat="server"><asp:LinkButton ID="newPostsButton" runat="server" Text="New posts" CausesValidation="false" /></li>
        <li><asp:LinkButton ID="forumSettingsButton" runat="server" Text="Forum settings" CausesValidation="false" /></li>
        <li><asp:LinkButton ID="toAllForumsButton" runat="server" Text="Back to all forums" CausesValidation="false" /></li>
    </ul>
</asp:PlaceHolder>
