<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%-- The categories: create, rename and delete. --%>
<cms:MessageControl ID="messageControl" runat="server" />
<p>
    New category <asp:TextBox ID="categoryName" runat="server" />
    <asp:RequiredFieldValidator ID="rfvCategoryName" runat="server" ControlToValidate="categoryName" ValidationGroup="create" Text="Required" />
    <asp:LinkButton ID="btnCreateCategory" runat="server" Text="Create" ValidationGroup="create" />
</p>
<asp:PlaceHolder ID="emptyWindow" runat="server"><p>There are no categories yet.</p></asp:PlaceHolder>
<h3><asp:Literal ID="title" runat="server" Text="Categories" /></h3>
<asp:GridView ID="allCategories" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:BoundField DataField="Name" HeaderText="Category" />
        <asp:BoundField DataField="Description" HeaderText="Description" />
        <asp:TemplateField><ItemTemplate>
            <asp:LinkButton ID="renameButton" runat="server" Text="Rename" />
            <div id="renamePopup<%# HttpUtility.HtmlAttributeEncode((string)Eval("Name")) %>" style="display:none">
                <asp:TextBox ID="tbCategoryName" runat="server" />
                <asp:RequiredFieldValidator ID="rfvRename" runat="server" ControlToValidate="tbCategoryName" Text="Required" />
                <asp:LinkButton ID="btnSubmitRename" runat="server" Text="Save" />
            </div>
        </ItemTemplate></asp:TemplateField>
        <asp:TemplateField><ItemTemplate><asp:LinkButton ID="btnDeleteCategory" runat="server" CommandName="DeleteCategory" Text="Delete" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
    </Columns>
</asp:GridView>
