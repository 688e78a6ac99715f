<%@ Control Language="C#" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%-- The forums RSS channel's settings form: provider, forums, thread page, item count and content. --%>
<ul class="rssSettings">
    <li id="providerNameLi" runat="server">
        Forums provider <asp:DropDownList ID="forumProvider" runat="server" />
    </li>
    <li>
        <label><input type="radio" id="allForums" name="forumsOption" value="AllForums" checked="true" runat="server" /> All forums</label>
        <label><input type="radio" id="chooseForums" name="forumsOption" value="ChooseForums" runat="server" /> Chosen forums</label>
        <telerik:RadTreeView ID="selectedForums" runat="server" />
    </li>
    <li>
        Single thread page <asp:TextBox ID="postUrl" runat="server" />
        <asp:LinkButton ID="selectedPostUrl" runat="server" Text="Select" />
    </li>
    <li>Number of items <asp:TextBox ID="itemsCount" runat="server" /></li>
    <li>Content <asp:DropDownList ID="syndicationType" runat="server" /></li>
    <li id="summaryLengthLi" runat="server">Summary length <asp:TextBox ID="summaryLength" runat="server" /></li>
</ul>
