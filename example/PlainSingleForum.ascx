<%@ Control Language="C#" %>
<%@ Register TagPrefix="sec" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Host.Stubs" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%-- The example's forum view for the Plain provider: a forum's threads, without the optional empty message. --%>
<h1><asp:Label ID="forumTitle" runat="server" /></h1>
<p>
    <asp:LinkButton ID="backToForumsButton1" runat="server" Text="All forums" />
    <asp:LinkButton ID="newThreadButton1" runat="server" Text="New thread" />
</p>
<cms:MessageControl ID="messageControl" runat="server" />
<asp:GridView ID="allThreads" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:TemplateField HeaderText="Status">
            <ItemTemplate><asp:Label ID="threadStatus" runat="server" /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="Thread">
            <ItemTemplate><asp:LinkButton ID="openThread" runat="server" CommandName="OpenThread" Text='<%# HttpUtility.HtmlEncode((string)Eval("Title")) %>' /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="Started">
            <ItemTemplate><asp:Label ID="dateCreated" runat="server" /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="Last post">
            <ItemTemplate>
                <asp:Label ID="lastPostDate" runat="server" />
                <sec:ManageProfile ID="lastPostAuthor" runat="server" />
                <asp:LinkButton ID="goToPost" runat="server" Text="Go to last post" />
            </ItemTemplate>
        </asp:TemplateField>
    </Columns>
</asp:GridView>
<p>
    <asp:LinkButton ID="backToForumsButton2" runat="server" Text="All forums" />
    <asp:LinkButton ID="newThreadButton2" runat="server" Text="New thread" />
</p>
