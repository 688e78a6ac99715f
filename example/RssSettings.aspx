<%@ Page Language="C#" %>
<%@ Import Namespace="Telerik.Rss" %>
<%@ Import Namespace="Telerik.Framework.Rss" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Linq" %>
<%-- The host's RSS channel page: the forums channel's settings control, saved for the feed
     (Rss.ashx), and its view control showing the saved settings. --%>
<script runat="server">
    IRssSettingsControl settingsControl;

    // The channel's settings are kept as one query string in this file (read by Rss.ashx too).
    string SettingsFile
    {
        get { return Server.MapPath("~/App_Data/ForumsRss.txt"); }
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        if (!User.IsInRole("Administrators"))
        {
            FormsAuthentication.RedirectToLoginPage();
            Response.End();
        }
        RssProviderInfo channel = new Telerik.Forums.ForumsModule().GetRssProviders()[0];
        channelName.Text = channel.Name;
        IDictionary<string, string> saved = null;
        if (File.Exists(SettingsFile))
        {
            var values = HttpUtility.ParseQueryString(File.ReadAllText(SettingsFile));
            saved = values.AllKeys.ToDictionary(k => k, k => values[k]);
        }

        Control settings = (Control)Activator.CreateInstance(Type.GetType(channel.SettingsControlType, true));
        settings.ID = "settings";
        settingsControl = (IRssSettingsControl)settings;
        settingsControl.InitSettings(saved ?? channel.Settings);
        settingsHolder.Controls.Add(settings);

        if (saved != null)
        {
            Control view = (Control)Activator.CreateInstance(Type.GetType(channel.ViewControlType, true));
            view.ID = "view";
            ((IRssViewControl)view).InitializeSettings(saved);
            viewHolder.Controls.Add(view);
        }
    }

    void Save(object sender, EventArgs e)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
        File.WriteAllText(SettingsFile, string.Join("&", settingsControl.SaveSettings().Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value ?? string.Empty))));
        Response.Redirect(Request.RawUrl);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>RSS channel</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="index.aspx">Home</a> | <a href="Rss.ashx">Feed</a> | <%= User.Identity.Name %></p>
        <h1><asp:Literal ID="channelName" runat="server" Mode="Encode" /></h1>
        <h2>Settings</h2>
        <asp:PlaceHolder ID="settingsHolder" runat="server" />
        <asp:Button ID="save" runat="server" Text="Save" OnClick="Save" />
        <h2>Saved settings</h2>
        <asp:PlaceHolder ID="viewHolder" runat="server" />
    </form>
</body>
</html>
