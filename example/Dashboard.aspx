<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Telerik.Forums" %>
<%@ Import Namespace="Telerik.Personalization" %>
<%-- The host's dashboard for signed-in users: the module's dashboard toggles, its dashboard items
     (each through its view, with rows per page), its setting panel and the user's recent items. --%>
<script runat="server">
    readonly ForumsModule module = new ForumsModule();
    readonly Dictionary<IPersonalizedDashboardItem, GridView> grids = new Dictionary<IPersonalizedDashboardItem, GridView>();

    static PersonalizationManager Settings
    {
        get { return PersonalizationManager.DefaultInstance; }
    }

    void Page_Init(object sender, EventArgs e)
    {
        if (!User.Identity.IsAuthenticated)
        {
            FormsAuthentication.RedirectToLoginPage();
            Response.End();
        }
        foreach (var setting in module.DashboardSettings)
        {
            toggles.Controls.Add(new CheckBox { ID = setting.Key, Text = setting.Value, Checked = Settings.GetGlobalValue<bool>(setting.Key,
                Telerik.Personalization.Configuration.ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible(setting.Key)) });
        }
        saveToggles.Visible = toggles.Controls.Count > 0;

        foreach (var item in module.DashboardItems)
        {
            var rows = new DropDownList { ID = item.RowPerPageSettingKey, AutoPostBack = true };
            foreach (string n in new[] { "1", "2", "5", "10", "20", "-1" })
            {
                rows.Items.Add(new ListItem(n == "-1" ? "all" : n, n));
            }
            rows.SelectedValue = Settings.GetModuleValue<int>(item.RowPerPageSettingKey, item.ModuleName, 5).ToString();
            var current = item;
            rows.SelectedIndexChanged += delegate { current.SaveRowPerPage(int.Parse(rows.SelectedValue)); };
            var view = LoadControl(item.TemplatePath);
            view.ID = item.CloseSettingKey + "View";
            grids.Add(item, (GridView)view.FindControl("DashboardGrid"));
            dashboard.Controls.Add(new LiteralControl("<h3>" + Server.HtmlEncode(item.Title) + "</h3><p>Rows per page "));
            dashboard.Controls.Add(rows);
            dashboard.Controls.Add(new LiteralControl("</p>"));
            dashboard.Controls.Add(view);
        }
        noItems.Visible = grids.Count == 0;

        var panel = module.CreateSettingPanel();
        if (panel.CanBecomeVisible)
        {
            settingText.Text = Server.HtmlEncode(panel.SettingText);
            ((PersonalizationSettingPanel)panel).SaveClicked += delegate(object s, SettingSavedEventArgs args) { settingMessage.Text = Server.HtmlEncode(args.Message); };
            settingPanel.Controls.Add((Control)panel);
        }
    }

    void SaveToggles(object sender, EventArgs e)
    {
        foreach (CheckBox box in toggles.Controls)
        {
            Settings.SaveGlobalValue<bool>(box.ID, box.Checked);
        }
        Response.Redirect(Request.RawUrl);
    }

    void Page_PreRender(object sender, EventArgs e)
    {
        // Bound after the events, so a changed rows-per-page shows the data source its Saved event set.
        foreach (var pair in grids)
        {
            pair.Value.Columns[pair.Key.ProviderColumnIndex].Visible = pair.Key.ShowProviderName;
            pair.Value.DataSource = pair.Key.DataSource;
            pair.Value.DataBind();
        }
        recentItems.DataSource = module.GetRecentItems(10);
        recentItems.DataBind();
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Dashboard</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="index.aspx">Home</a> | <a href="Login.aspx">Sign in</a> | <%= Server.HtmlEncode(User.Identity.Name) %></p>
        <h1>Dashboard</h1>
        <h2>Dashboard items</h2>
        <asp:PlaceHolder ID="toggles" runat="server" />
        <asp:Button ID="saveToggles" runat="server" Text="Save" OnClick="SaveToggles" />
        <asp:PlaceHolder ID="dashboard" runat="server" />
        <asp:Panel ID="noItems" runat="server">
            <p>The forums module offers you no dashboard items: no forums provider has rights set that give you View
            (an administrator sets them on the <a href="Sitefinity/Admin/Modules.aspx?module=Forums">admin</a> permissions page).</p>
        </asp:Panel>
        <h2>Settings</h2>
        <h3><asp:Literal ID="settingText" runat="server" /></h3>
        <asp:PlaceHolder ID="settingPanel" runat="server" />
        <asp:Label ID="settingMessage" runat="server" />
        <h2>My recent items</h2>
        <ul>
        <asp:Repeater ID="recentItems" runat="server">
            <ItemTemplate>
                <li><%# Server.HtmlEncode((string)Eval("Type")) %>:
                    <a href="<%# Server.HtmlEncode(ResolveUrl((string)Eval("Url"))) %>"><%# Server.HtmlEncode((string)Eval("Title")) %></a>
                    (<%# Eval("LastModified") %>)</li>
            </ItemTemplate>
        </asp:Repeater>
        </ul>
    </form>
</body>
</html>
