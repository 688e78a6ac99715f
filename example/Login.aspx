<%@ Page Language="C#" %>
<%-- The host's login page: checks the user against the forms credentials in web.config. --%>
<script runat="server">
    void SignIn(object sender, EventArgs e)
    {
        if (FormsAuthentication.Authenticate(userName.Text, password.Text))
        {
            FormsAuthentication.RedirectFromLoginPage(userName.Text, false);
        }
        else
        {
            error.Text = "Wrong user name or password.";
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
    <form id="form1" runat="server">
        <p>User name <asp:TextBox ID="userName" runat="server" /></p>
        <p>Password <asp:TextBox ID="password" runat="server" TextMode="Password" /></p>
        <asp:Button ID="signIn" runat="server" Text="Sign in" OnClick="SignIn" />
        <asp:Label ID="error" runat="server" />
    </form>
</body>
</html>
