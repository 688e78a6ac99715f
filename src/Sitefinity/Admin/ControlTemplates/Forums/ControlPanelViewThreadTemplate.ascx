<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%@ Register TagPrefix="sec" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Host.Stubs" %>
<%-- A thread and its posts: status, reply, quote, edit, delete and moderation. --%>
<p>
    <asp:LinkButton ID="btnToAllThreads" runat="server" Text="Back to the threads" CausesValidation="false" />
    <asp:LinkButton ID="postReplyButton1" runat="server" Text="Post reply" />
    Status <asp:DropDownList ID="ddlThreadStatus" runat="server" AutoPostBack="true" />
</p>
<cms:MessageControl ID="messageControl" runat="server" />
<h2><asp:Literal ID="threadTitle" runat="server" /></h2>
<div class="post">
    <p>
        <sec:ManageProfile ID="userProfile" runat="server" />
        <asp:Label ID="anonymousName" runat="server" Text="Anonymous" />
        <asp:Label ID="authorRole" runat="server" />
        posts: <asp:Label ID="authorPostCount" runat="server" />
        <asp:Label ID="authorIP" runat="server" />
        | <asp:Label ID="threadDate" runat="server" />
    </p>
    <asp:Literal ID="threadContent" runat="server" />
    <p>
        <asp:LinkButton ID="replyToThread" runat="server" Text="Reply" />
        <asp:LinkButton ID="editThread" runat="server" Text="Edit" />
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
                <asp:Label ID="authorIP" runat="server" />
                | <asp:Label ID="postDate" runat="server" />
            </p>
            <asp:Literal ID="Content" runat="server" />
            <p>
                <asp:Label ID="statusMessage" runat="server"><asp:Label ID="lblStatus" runat="server" /> <asp:LinkButton ID="btnStatus" runat="server" /></asp:Label>
                <asp:LinkButton ID="btnReply" runat="server" CommandName="ReplyToPost" Text="Reply" />
                <asp:LinkButton ID="btnEdit" runat="server" CommandName="EditPost" Text="Edit" />
                <asp:LinkButton ID="btnDelete" runat="server" CommandName="DeletePost" Text="Delete" />
            </p>
        </div>
    </ItemTemplate>
</asp:Repeater>
<p><asp:LinkButton ID="postReplyButton2" runat="server" Text="Post reply" /></p>
