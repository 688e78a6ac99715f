<%@ Control Language="C#" %>
<%-- Dashboard item "recently modified forums": the host binds DashboardGrid to the item's
     DataSource; column 1 is the provider column (ProviderColumnIndex). --%>
<asp:GridView ID="DashboardGrid" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:HyperLinkField HeaderText="Forum" DataTextField="Name" DataNavigateUrlFields="ID,Provider"
            DataNavigateUrlFormatString="~/Sitefinity/Admin/Modules.aspx?module=Forums&amp;id={0}&amp;provider={1}" />
        <asp:BoundField HeaderText="Provider" DataField="Provider" />
        <asp:BoundField HeaderText="Description" DataField="Description" />
        <asp:BoundField HeaderText="Created" DataField="DateCreated" />
    </Columns>
</asp:GridView>
