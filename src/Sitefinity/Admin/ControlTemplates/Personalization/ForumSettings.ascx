<%@ Control Language="C#" %>
<%-- ForumModulePersonalizationSetting: the user's default forums provider. --%>
<p>Default provider <asp:DropDownList ID="ProviderDropDownList" runat="server" />
    <asp:Button ID="SaveForumButton" runat="server" Text="Save" /></p>
