<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%@ Register TagPrefix="sec" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Host.Stubs" %>
<%-- All forums by category, with the new forum button. --%>
<p><asp:LinkButton ID="createNewButton" runat="server" Text="Create a forum" /></p>
<cms:MessageControl ID="messageControl" runat="server" />
<asp:PlaceHolder ID="emptyWindow" runat="server">
    <p>There are no forums yet. <asp:LinkButton ID="createNewEmpty" runat="server" Text="Create the first forum" /></p>
</asp:PlaceHolder>
<asp:Repeater ID="test" runat="server">
    <ItemTemplate>
        <h3><%# Eval("Name") %></h3>
        <asp:GridView ID="inner" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:TemplateField><ItemTemplate><asp:LinkButton ID="btnForumSettings" runat="server" CommandName="Settings" Text="Settings" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><ItemTemplate><asp:LinkButton ID="btnDeleteForum" runat="server" CommandName="DeleteForum" Text="Delete" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Forum"><ItemTemplate><asp:LinkButton ID="btnOpenForum" runat="server" CommandName="OpenForum" Text='<%# Eval("Name") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Last post"><ItemTemplate>
                    <asp:LinkButton ID="goToPost" runat="server"><asp:Label ID="lastPostDate" runat="server" /></asp:LinkButton>
                    <asp:Label ID="byText" runat="server" Text="by" /> <sec:ManageProfile ID="lastPostAuthor" runat="server" />
                    <asp:Label ID="noPosts" runat="server" Text="No posts" />
                </ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
    </ItemTemplate>
</asp:Repeater>
<h3><asp:Literal ID="uncategorizedHeader" runat="server" Text="Uncategorized" /></h3>
<asp:GridView ID="Uncategorized" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:TemplateField><ItemTemplate><asp:LinkButton ID="btnForumSettings" runat="server" CommandName="Settings" Text="Settings" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><ItemTemplate><asp:LinkButton ID="btnDeleteForum" runat="server" CommandName="DeleteForum" Text="Delete" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Forum"><ItemTemplate><asp:LinkButton ID="btnOpenForum" runat="server" CommandName="OpenForum" Text='<%# Eval("Name") %>' /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Last post"><ItemTemplate>
            <asp:LinkButton ID="goToPost" runat="server"><asp:Label ID="lastPostDate" runat="server" /></asp:LinkButton>
            <asp:Label ID="byText" runat="server" Text="by" /> <sec:ManageProfile ID="lastPostAuthor" runat="server" />
            <asp:Label ID="noPosts" runat="server" Text="No posts" />
        </ItemTemplate></asp:TemplateField>
    </Columns>
</asp:GridView>
