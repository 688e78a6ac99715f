<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Example host</title></head>
<body>
    <h1>Example host site</h1>
    <p>Signed in as: <%= User.Identity.IsAuthenticated ? User.Identity.Name : "anonymous" %> (<a href="Login.aspx">sign in</a>)</p>
    <ul>
        <li><a href="Forums.aspx">Forums (all in one)</a></li>
        <li><a href="ForumList.aspx">Forum list</a></li>
        <li><a href="Sitefinity/Admin/Modules.aspx?module=Forums">Forums admin</a> (signed-in users)</li>
        <li><a href="PostEditor.aspx">Post editor</a> (new thread, reply, edit)</li>
        <li><a href="Dashboard.aspx">Dashboard</a> (dashboard items, forum settings, my recent items)</li>
        <li><a href="RssSettings.aspx">RSS channel settings</a> and <a href="Rss.ashx">its feed</a></li>
    </ul>
</body>
</html>
