<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Thread</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="Forums.aspx">Forums</a> | <a href="ForumList.aspx">Forum list</a> | <a href="Login.aspx">Sign in</a> | <%= User.Identity.IsAuthenticated ? User.Identity.Name : "anonymous" %></p>
        <forums:SingleThread ID="singleThread" runat="server" SingleForumPage="~/SingleForum.aspx" EditPostPage="~/EditPost.aspx" />
    </form>
</body>
</html>
