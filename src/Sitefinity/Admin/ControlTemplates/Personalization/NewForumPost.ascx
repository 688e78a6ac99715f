<%@ Control Language="C#" %>
<%-- Dashboard item "new forum posts": the host binds DashboardGrid to the item's DataSource;
     column 1 is the provider column (ProviderColumnIndex). --%>
<asp:GridView ID="DashboardGrid" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:TemplateField HeaderText="Post">
            <ItemTemplate><asp:HyperLink runat="server" Text='<%# HttpUtility.HtmlEncode((string)Eval("Title")) %>'
                NavigateUrl='<%# string.Format("~/Sitefinity/Admin/Modules.aspx?module=Forums&id={0}&tid={1}&provider={2}", Eval("ForumID"), Eval("ID"), Eval("Provider")) %>' /></ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField HeaderText="Provider" DataField="Provider" />
        <asp:BoundField HeaderText="Author" DataField="Owner" />
        <asp:BoundField HeaderText="Created" DataField="DateCreated" />
    </Columns>
</asp:GridView>
