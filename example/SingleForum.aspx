<%@ Page Language="C#" %>
<%-- ?forum= names the forum; ?provider= picks the forums provider (else the default). --%>
<script runat="server">
    void Page_Init(object sender, EventArgs e)
    {
        singleForum.ProviderName = Request.QueryString["provider"];
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Forum</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="Forums.aspx">Forums</a> | <a href="ForumList.aspx">Forum list</a> | <a href="Login.aspx">Sign in</a> | <%= User.Identity.IsAuthenticated ? User.Identity.Name : "anonymous" %></p>
        <forums:SingleForum ID="singleForum" runat="server" AllForumsPage="~/ForumList.aspx" SingleThreadPage="~/SingleThread.aspx" EditPostPage="~/EditPost.aspx" />
    </form>
</body>
</html>
