<%@ Control Language="C#" %>
<%@ Register TagPrefix="sec" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Host.Stubs" %>
<%-- A thread and its posts: used by SingleThread and by the single-thread view of Forums. --%>
<h1><asp:Label ID="threadTitle" runat="server" /></h1>
<p>
    <asp:LinkButton ID="backToThreadsButton" runat="server" Text="Back to the threads" />
    <asp:LinkButton ID="postReplyButton1" runat="server" Text="Post reply" />
</p>
<div class="post">
    <p>
        <sec:ManageProfile ID="userProfile" runat="server" />
        <asp:Label ID="anonymousName" runat="server" Text="Anonymous" />
        <asp:Label ID="authorRole" runat="server" />
        posts: <asp:Label ID="authorPostCount" runat="server" />
        | <asp:Label ID="threadDate" runat="server" />
    </p>
    <asp:Literal ID="threadContent" runat="server" />
    <p>
        <asp:LinkButton ID="replyToThread" runat="server" Text="Reply" />
        <asp:LinkButton ID="editThreadButton" runat="server" Text="Edit" />
        <asp:LinkButton ID="deleteThreadButton" runat="server" Text="Delete" />
    </p>
</div>
<asp:Repeater ID="allPosts" runat="server">
    <ItemTemplate>
        <div class="post">
            <p>
                <sec:ManageProfile ID="userProfile" runat="server" />
                <asp:Label ID="anonymousName" runat="server" Text="Anonymous" />
                <asp:Label ID="authorRole2" runat="server" />
                posts: <asp:Label ID="authorPostCount2" runat="server" />
                | <asp:Label ID="postDate" runat="server" />
            </p>
            <asp:Literal ID="postContent" runat="server" />
            <p>
                <asp:LinkButton ID="btnReply" runat="server" Text="Reply" />
                <asp:LinkButton ID="btnEdit" runat="server" Text="Edit" />
                <asp:LinkButton ID="btnDelete" runat="server" Text="Delete" />
            </p>
        </div>
    </ItemTemplate>
</asp:Repeater>
<p><asp:LinkButton ID="postReplyButton2" runat="server" Text="Post reply" /></p>
