<%@ Control Language="C#" %>
<%@ Register TagPrefix="sec" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Host.Stubs" %>
<%-- Forums by category: used by ForumList and by the all-forums view of Forums. --%>
<asp:Repeater ID="forumsRepeater" runat="server">
    <ItemTemplate>
        <h2><%# Eval("Name") %></h2>
        <asp:GridView ID="inner" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:TemplateField HeaderText="Status">
                    <ItemTemplate><asp:Label ID="forumStatus" runat="server" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Forum">
                    <ItemTemplate>
                        <asp:LinkButton ID="btnOpenForum" runat="server" />
                        <asp:Label ID="lblDescription" runat="server" />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Last post">
                    <ItemTemplate>
                        <asp:Label ID="lastPostDate" runat="server" />
                        <asp:Label ID="byText" runat="server" Text="by" />
                        <sec:ManageProfile ID="lastPostAuthor" runat="server" />
                        <asp:Label ID="noPosts" runat="server" Text="No posts" />
                        <asp:LinkButton ID="goToPost" runat="server" Text="Go to last post" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </ItemTemplate>
</asp:Repeater>
<h2><asp:Label ID="uncategorizedHeader" runat="server" Text="Uncategorized" /></h2>
<asp:GridView ID="Uncategorized" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:TemplateField HeaderText="Status">
            <ItemTemplate><asp:Label ID="forumStatus" runat="server" /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="Forum">
            <ItemTemplate>
                <asp:LinkButton ID="btnOpenForum" runat="server" />
                <asp:Label ID="lblDescription" runat="server" />
            </ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="Last post">
            <ItemTemplate>
                <asp:Label ID="lastPostDate" runat="server" />
                <asp:Label ID="byText" runat="server" Text="by" />
                <sec:ManageProfile ID="lastPostAuthor" runat="server" />
                <asp:Label ID="noPosts" runat="server" Text="No posts" />
                <asp:LinkButton ID="goToPost" runat="server" Text="Go to last post" />
            </ItemTemplate>
        </asp:TemplateField>
    </Columns>
</asp:GridView>
