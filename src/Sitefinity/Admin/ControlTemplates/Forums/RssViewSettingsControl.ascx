<%@ Control Language="C#" %>
<%-- The forums RSS channel's saved settings, read-only. --%>
<ul class="rssView">
    <li id="forumProviderLi" runat="server">Forums provider: <asp:Literal ID="forumProvider" runat="server" Mode="Encode" /></li>
    <li>Forums: <asp:Literal ID="selectedForums" runat="server" Mode="Encode" /></li>
    <li>Single thread page: <asp:Literal ID="postUrl" runat="server" Mode="Encode" /></li>
    <li>Number of items: <asp:Literal ID="itemCount" runat="server" Mode="Encode" /></li>
    <li>Content: <asp:Literal ID="syndicationType" runat="server" Mode="Encode" /></li>
    <li id="summaryLengthLi" runat="server">Summary length: <asp:Literal ID="summaryLength" runat="server" Mode="Encode" /></li>
</ul>
