<%@ Page Language="C#" %>
<%@ Import Namespace="Telerik.Forums" %>
<%-- Hosts the PostEditor control: ?forum= starts a thread in that forum, ?parent= replies to that
     post, ?post= edits that post; ?provider= picks the forums provider (else the default). It lists
     the forums to start a thread in, and a forum's threads to reply to or edit. --%>
<script runat="server">
    ForumManager manager;

    void Page_Init(object sender, EventArgs e)
    {
        manager = new ForumManager(Request.QueryString["provider"]);
        Guid id;
        if (Guid.TryParse(Request.QueryString["post"], out id))
        {
            IPost post = manager.GetPost(id);
            editor.PostId = id;
            editor.ParentId = post.Parent == null ? Guid.Empty : post.Parent.ID;
            editor.ParentForumId = post.ForumID.ID;
        }
        else if (Guid.TryParse(Request.QueryString["parent"], out id))
        {
            editor.ParentId = id;
            editor.ParentForumId = manager.GetPost(id).ForumID.ID;
        }
        else if (Guid.TryParse(Request.QueryString["forum"], out id))
        {
            editor.ParentForumId = id;
        }
        editor.ProviderName = manager.Provider.Name;
        editor.Visible = manager.GetPermission(Telerik.Security.Permissions.CrudRights.Create).CheckDemand();
        denied.Visible = !editor.Visible;
        editor.Saved += delegate { editor.Visible = false; saved.Visible = true; };
        editor.Canceled += delegate { Response.Redirect(back.NavigateUrl); };
        back.NavigateUrl = "SingleForum.aspx?forum=" + editor.ParentForumId;
        back.Visible = editor.ParentForumId != Guid.Empty;
    }

    void Page_PreRender(object sender, EventArgs e)
    {
        links.DataSource = editor.ParentForumId == Guid.Empty ? manager.GetForums(true) : manager.GetForumThreads(editor.ParentForumId, true);
        links.DataBind();
    }

    // A forum links to a new thread in it; a thread links to a reply to it and to its edit.
    string Item(object item)
    {
        IForum forum = item as IForum;
        if (forum != null)
            return Link("forum", forum.ID, forum.Name);
        IPost thread = (IPost)item;
        return Server.HtmlEncode(thread.Title) + ": " + Link("parent", thread.ID, "reply") + " " + Link("post", thread.ID, "edit");
    }

    string Link(string key, Guid id, string text)
    {
        return string.Format("<a href=\"PostEditor.aspx?{0}={1}&amp;provider={2}\">{3}</a>", key, id, editor.ProviderName, Server.HtmlEncode(text));
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Post editor</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="index.aspx">Home</a> | <asp:HyperLink ID="back" runat="server" Text="The forum" /> | <%= User.Identity.IsAuthenticated ? User.Identity.Name : "anonymous" %></p>
        <p id="denied" runat="server">You may not post in this forum.</p>
        <p id="saved" runat="server" visible="false">The post is saved.</p>
        <forums:PostEditor ID="editor" runat="server" />
        <asp:Repeater ID="links" runat="server">
            <HeaderTemplate><ul></HeaderTemplate>
            <ItemTemplate><li><%# Item(Container.DataItem) %></li></ItemTemplate>
            <FooterTemplate></ul></FooterTemplate>
        </asp:Repeater>
    </form>
</body>
</html>
