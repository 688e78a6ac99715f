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
    </ul>
</body>
</html>
