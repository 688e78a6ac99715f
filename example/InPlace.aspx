<%@ Page Language="C#" %>
<%-- The all-in-one Forums control with no pages set, so it changes views in place, on the Plain provider. --%>
<!DOCTYPE html>
<html>
<head><title>Forums in place</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="Forums.aspx">Forums</a> | <a href="Login.aspx">Sign in</a> | <%= User.Identity.IsAuthenticated ? User.Identity.Name : "anonymous" %></p>
        <forums:Forums ID="forums" runat="server" ProviderName="Plain" LoginPage="~/Login.aspx" />
    </form>
</body>
</html>
