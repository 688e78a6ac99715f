<%@ Control Language="C#" %>
<%-- Dashboard item "new forum posts": the host binds DashboardGrid to the item's DataSource;
     column 1 is the provider column (ProviderColumnIndex). --%>
<asp:GridView ID="DashboardGrid" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:HyperLinkField HeaderText="Post" DataTextField="Title" DataNavigateUrlFields="ForumID,ID,Provider"
            DataNavigateUrlFormatString="~/Sitefinity/Admin/Modules.aspx?module=Forums&amp;id={0}&amp;tid={1}&amp;provider={2}" />
        <asp:BoundField HeaderText="Provider" DataField="Provider" />
        <asp:BoundField HeaderText="Author" DataField="Owner" />
        <asp:BoundField HeaderText="Created" DataField="DateCreated" />
    </Columns>
</asp:GridView>
