<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Forums</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="Forums.aspx">Forums</a> | <a href="ForumList.aspx">Forum list</a> | <a href="Login.aspx">Sign in</a> | <%= User.Identity.IsAuthenticated ? User.Identity.Name : "anonymous" %></p>
        <forums:Forums ID="forums" runat="server" LoginPage="~/Login.aspx" AllForumsPage="~/Forums.aspx" SingleForumPage="~/Forums.aspx" SingleThreadPage="~/Forums.aspx" EditPostPage="~/Forums.aspx" />
    </form>
</body>
</html>
