<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Edit post</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="Forums.aspx">Forums</a> | <a href="ForumList.aspx">Forum list</a> | <a href="Login.aspx">Sign in</a> | <%= User.Identity.IsAuthenticated ? User.Identity.Name : "anonymous" %></p>
        <forums:EditPost ID="editPost" runat="server" SingleForumPage="~/SingleForum.aspx" SingleThreadPage="~/SingleThread.aspx" LoginPage="~/Login.aspx" />
    </form>
</body>
</html>
