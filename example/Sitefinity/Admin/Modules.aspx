<%@ Page Language="C#" %>
<%-- The host's admin page for the forums module: signed-in users only. It places the module's
     control panel and command panels and shows the panel's title; the panels read the provider,
     id and tid parameters of the query string themselves. --%>
<script runat="server">
    Telerik.Web.ControlPanelBase panel;

    void Page_Init(object sender, EventArgs e)
    {
        if (!User.Identity.IsAuthenticated)
        {
            FormsAuthentication.RedirectToLoginPage();
            Response.End();
        }
        panel = (Telerik.Web.ControlPanelBase)new Telerik.Forums.ForumsModule().CreateControlPanel(this);
        panel.ID = "controlPanel";
        for (int i = 0; i < panel.CommandPanels.Length; i++)
        {
            panel.CommandPanels[i].ID = "commandPanel" + i;
            commands.Controls.Add(panel.CommandPanels[i]);
        }
        main.Controls.Add(panel);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Forums admin</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="../../index.aspx">Home</a> | <a href="../../Forums.aspx">Forums</a> | <%= User.Identity.Name %></p>
        <div id="commands" runat="server"></div>
        <h1><%= HttpUtility.HtmlEncode(panel.Title) %></h1>
        <asp:PlaceHolder ID="main" runat="server" />
    </form>
</body>
</html>
