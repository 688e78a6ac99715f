/*
 * Shows one forum thread and its replies. The thread id comes from the query string on the first
 * request and from control state on postbacks; posts are loaded through a ForumManager and written
 * into controls that a provider-chosen template creates inside a container. Every button is wired
 * to one command handler, which redirects to the forum or edit pages or deletes a post and
 * rebuilds. Action buttons are disabled when the thread or its forum is locked; edit and delete
 * are shown to holders of the Modify or Delete permission or to the post's named owner.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using Telerik.Forums;
using Telerik.Framework;
using Telerik.Framework.Web;
using Telerik.Web;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Security.WebControls;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using System.Web.Security;
using Telerik.Cms.Engine;
using Resources = Telerik.Forums.Resources;
using Telerik.Web.UI;

namespace Telerik.Forums.WebControls
{
    /// <summary>
    /// Composite control that rebuilds all of its children in CreateChildControls; the manager and
    /// container fields are assigned there and used later by the event handlers.
    /// </summary>
    public class SingleThread : CompositeControl, IEmptyControl, ISingleThread
    {
        #region Fields

        /// <summary>
        /// When left empty, CreateChildControls replaces it with ForumManager.DefaultProviderName.
        /// </summary>
        protected string providerName;
        protected string singleForumPage;
        protected string editPostPage;

        /// <summary>
        /// Replies returned by the manager; stays null until CreateChildControls gets that far, and
        /// IsEmpty reads it.
        /// </summary>
        protected IList dataSource;
        /// <summary>
        /// Read from the thread query parameter on the first request and restored from control
        /// state on postbacks.
        /// </summary>
        protected Guid selectedThreadID;
        /// <summary>
        /// Assigned in CreateChildControls, which also attaches Button_Command; so any command
        /// reaching the handler finds the manager already set.
        /// </summary>
        protected ForumManager manager;
        protected SingleThreadContainer container;
        protected ITemplate singleThreadTemplate;

        #endregion

        #region Properties

        /// <summary>
        /// WebSysCategory resolves "Data" via the standard lookup or the Category_Data resource.
        /// </summary>
        [Browsable(true), WebSysCategory("Data")]
        public string ProviderName
        {
            get { return providerName; }
            set { providerName = value; }
        }

        /// <summary>
        /// The description text comes from the Description_SingleForumPage resource through
        /// WebSysDescriptionAttribute.
        /// </summary>
        [Browsable(true), WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms"), WebSysDescription("Description_SingleForumPage")]
        public string SingleForumPage
        {
            get { return singleForumPage; }
            set { singleForumPage = value; }
        }

        [Browsable(true), WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms"), WebSysDescription("Description_EditPostPage")]
        public string EditPostPage
        {
            get { return editPostPage; }
            set { editPostPage = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registering is needed for ASP.NET to call SaveControlState and LoadControlState; without
        /// it the thread id would be lost on every postback, because the query string is only read
        /// on the first request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// The array layout must match SaveControlState: index 0 the base state, 1 the thread id, 2
        /// the single forum page. The provider name and edit post page are not kept here.
        /// </summary>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] states = (object[])savedState;
                base.LoadControlState(states[0]);
                selectedThreadID = (Guid)states[1];
                singleForumPage = (string)states[2];
            }
        }

        protected override object SaveControlState()
        {
            return new object[] { base.SaveControlState(), selectedThreadID, singleForumPage };
        }
        
        /// <summary>
        /// Builds the whole thread view: resolves the thread id and manager, instantiates the
        /// template, fills the thread header, binds the replies and wires the buttons. Any
        /// exception clears the children, so the control renders nothing.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first lets the handler force a rebuild after deleting a reply without
            // duplicating children.
            Controls.Clear();
            try
            {
                container = new SingleThreadContainer(this);
                // Only on the first request; on postbacks the id comes from control state. A
                // malformed value makes the Guid constructor throw, which ends in the catch below.
                if (!Page.IsPostBack && HttpContext.Current.Request.QueryString["thread"] != null)
                {
                    selectedThreadID = new Guid(HttpContext.Current.Request.QueryString["thread"]);
                }
                if (string.IsNullOrEmpty(providerName))
                    providerName = ForumManager.DefaultProviderName;
                manager = new ForumManager(providerName);

                ////SINGLE THREAD 
                singleThreadTemplate = ControlUtils.GetTemplate<DefaultSingleThreadTemplate>(manager.Provider.SingleThreadTemplate);
                // The container properties used below look up controls by ID among whatever this
                // template creates.
                singleThreadTemplate.InstantiateIn(container);
                Controls.Add(container);

                // The replies feed the repeater and also decide IsEmpty.
                dataSource = manager.GetPosts(selectedThreadID, false, true);
                // If no thread is found, reading its Title throws and the catch clears the
                // control.
                IPost thread = manager.GetPost(selectedThreadID);

                // The title is HTML-encoded; the content goes through LinkParser.ResolveLinks with
                // ContentManager.ResolveItemUrl as its GetItemUrl callback.
                container.ThreadTitle.Text = HttpUtility.HtmlEncode(thread.Title);
                container.ThreadDate.Text = thread.DateCreated.ToString();
                container.ThreadContent.Text = LinkParser.ResolveLinks(thread.Content, new GetItemUrl(ContentManager.ResolveItemUrl));

                container.BackToThreadsButton.CommandName = "BackToAllThreads";
                container.BackToThreadsButton.Command += Button_Command;
                // The forum id travels in the command argument so the handler can redirect to that
                // forum's page.
                container.BackToThreadsButton.CommandArgument = thread.ForumID.ID.ToString();

                container.ReplyToThread.CommandName = "CreatePost";
                container.ReplyToThread.Command += Button_Command;
                // The thread id is the argument, so the reply is created with the thread as its
                // parent.
                container.ReplyToThread.CommandArgument = thread.ID.ToString();
                (container.ReplyToThread as WebControl).Enabled = thread.Status != PostStatus.ThreadLocked && thread.ForumID.Status != ForumStatus.Locked;
                // Only authenticated users are checked for the Create permission; for anonymous
                // users the button keeps the visibility the template gave it.
                if (HttpContext.Current.User.Identity.IsAuthenticated)
                    (container.ReplyToThread as WebControl).Visible = manager.GetPermission(CrudRights.Create).CheckDemand();

                container.EditThreadButton.CommandName = "EditThread";
                container.EditThreadButton.Command += Button_Command;
                // Edit is shown for the Modify permission or for the owner; the non-empty check
                // stops a thread with an empty owner from matching a current user name that is
                // also empty.
                container.EditThreadButton.CommandArgument = thread.ID.ToString();
                (container.EditThreadButton as WebControl).Enabled = thread.Status != PostStatus.ThreadLocked && thread.ForumID.Status != ForumStatus.Locked;
                (container.EditThreadButton as WebControl).Visible = manager.GetPermission(CrudRights.Modify).CheckDemand() || (thread.Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty(thread.Owner));

                container.DeleteThreadButton.CommandName = "DeletePost";
                container.DeleteThreadButton.Command += Button_Command;
                container.DeleteThreadButton.CommandArgument = thread.ID.ToString();
                // The delete control must be a LinkButton here: for another type the as-cast gives
                // null, the Attributes access throws and the catch clears the whole control. The
                // confirm script is only added while the button can be enabled.
                if (thread.Status != PostStatus.ThreadLocked && thread.ForumID.Status != ForumStatus.Locked)
                {
                    (container.DeleteThreadButton as LinkButton).Attributes["onclick"] = "return confirm('" + Resources.Messages.AreYouSurePosts + "');";
                }
                (container.DeleteThreadButton as WebControl).Visible = manager.GetPermission(CrudRights.Delete).CheckDemand() || (thread.Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty(thread.Owner));
                (container.DeleteThreadButton as WebControl).Enabled = thread.Status != PostStatus.ThreadLocked && thread.ForumID.Status != ForumStatus.Locked;

                // Put in view mode before the owner's name is set on it.
                container.UserProfile.Mode = ManageProfile.Modes.View;
                // An empty owner marks an anonymous post: the profile is hidden, the count and
                // role are blanked and the anonymous name is shown.
                if (string.IsNullOrEmpty(thread.Owner))
                {
                    container.UserProfile.Visible = false;
                    container.AuthorPostCount.Text = string.Empty;
                    container.AuthorRole.Text = string.Empty;
                    (container.AnonymousName as WebControl).Visible = true;
                }
                else
                {
                    container.UserProfile.Username = thread.Owner;
                    (container.AnonymousName as WebControl).Visible = false;
                    IList postsCount = manager.GetPostsByAuthor(thread.Owner);
                    // The count is the number of posts GetPostsByAuthor returns for that owner, so
                    // 12 posts shows "12".
                    container.AuthorPostCount.Text = postsCount.Count.ToString();
                    // Only membership in the Administrators role produces a label; every other
                    // role leaves it blank.
                    container.AuthorRole.Text = Roles.IsUserInRole(thread.Owner, "Administrators") ? "Administrator" : string.Empty;
                }

                //Repeater POSTS. Uses Container from above.
                container.AllPosts.DataSource = dataSource;
                // The handlers must be attached before DataBind, otherwise the items created
                // during binding would miss them.
                container.AllPosts.ItemCreated += AllPosts_ItemCreated;
                container.AllPosts.ItemDataBound += AllPosts_ItemDataBound;
                container.AllPosts.DataBind();

                // Both reply buttons get the same setup; the template places two of them.
                container.PostReplyButton1.CommandName = "CreatePost";
                container.PostReplyButton2.CommandName = "CreatePost";
                container.PostReplyButton1.CommandArgument = thread.ID.ToString();
                container.PostReplyButton2.CommandArgument = thread.ID.ToString();
                container.PostReplyButton1.Command += Button_Command;
                container.PostReplyButton2.Command += Button_Command;
                (container.PostReplyButton1 as WebControl).Enabled = thread.Status != PostStatus.ThreadLocked && thread.ForumID.Status != ForumStatus.Locked;
                (container.PostReplyButton2 as WebControl).Enabled = thread.Status != PostStatus.ThreadLocked && thread.ForumID.Status != ForumStatus.Locked;
                if (HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    (container.PostReplyButton1 as WebControl).Visible = manager.GetPermission(CrudRights.Create).CheckDemand();
                    (container.PostReplyButton2 as WebControl).Visible = manager.GetPermission(CrudRights.Create).CheckDemand();
                }
            }
            catch (Exception)
            {
                // If the failure came before dataSource was assigned, IsEmpty reports true.
                Controls.Clear();
            }
        }

        /// <summary>
        /// Dispatches on the command names set in CreateChildControls and AllPosts_ItemDataBound;
        /// the argument holds a thread, post or forum id as a string.
        /// </summary>
        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "BackToAllThreads":
                    // With singleForumPage "/forum.aspx" this goes to
                    // "/forum.aspx?mode=singleForum&forum=" followed by the forum's Guid.
                    HttpContext.Current.Response.Redirect(singleForumPage + "?mode=singleForum&forum=" + e.CommandArgument);
                    break;
                case "CreatePost":
                    HttpContext.Current.Response.Redirect(editPostPage + "?mode=editPost&parent=" + e.CommandArgument);
                    break;
                case "EditThread":
                    HttpContext.Current.Response.Redirect(editPostPage + "?mode=editThread&thread=" + e.CommandArgument);
                    break;
                case "DeletePost":
                    // Permission is checked again on the server, independent of whether the button
                    // was shown.
                    IPost post = manager.GetPost(new Guid(e.CommandArgument.ToString()));
                    if (!CanDeletePost(post))
                    {
                        break;
                    }
                    // Read before deleting, because after deletion the decision between rebuilding
                    // the thread and leaving it depends on it.
                    bool deleteThread = post.Parent == null;
                    manager.DeletePost(post.ID);
                    if (!deleteThread)
                    {
                        // A reply was deleted: the flag makes the control rebuild its children so
                        // the repeater no longer lists that reply.
                        ChildControlsCreated = false;
                    }
                    else
                    {
                        // The thread start was deleted, so there is no thread left to show and the
                        // user goes to the forum instead.
                        HttpContext.Current.Response.Redirect(singleForumPage + "?mode=singleForum&forum=" + post.ForumID.ID.ToString());
                    }
                    break;
                case "EditPost":
                    IPost postToEdit = manager.GetPost(new Guid(e.CommandArgument.ToString()));
                    // The id in the URL comes from the post the manager returns.
                    HttpContext.Current.Response.Redirect(editPostPage + "?mode=editPost&post=" + postToEdit.ID);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same rule as the delete buttons' visibility: the Delete permission, or being the post's
        /// non-empty owner.
        /// </summary>
        private bool CanDeletePost(IPost post)
        {
            return manager.GetPermission(CrudRights.Delete).CheckDemand() || (post.Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty(post.Owner));
        }

        /// <summary>
        /// Sets view mode as soon as each item's profile exists, before ItemDataBound gives it a
        /// user name.
        /// </summary>
        private void AllPosts_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            ////This is required because the ManageProfile is Composite control.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ManageProfile userProfile = (ManageProfile)e.Item.FindControl("userProfile");
                userProfile.Mode = ManageProfile.Modes.View;
            }
        }

        private void AllPosts_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;
            // Header, footer and separator items carry no post, so only data items are filled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Each reply's own id is the argument, so a reply can answer another reply.
                // Anonymous users always see it; authenticated users need the Create permission.
                // It is disabled when the post's forum or thread is locked.
                IButtonControl replyPostButton = (IButtonControl)item.FindControl("btnReply");
                replyPostButton.CommandArgument = ((IPost)e.Item.DataItem).ID.ToString();
                replyPostButton.CommandName = "CreatePost";
                replyPostButton.Command += Button_Command;
                (replyPostButton as WebControl).Enabled = ((IPost)e.Item.DataItem).ForumID.Status != ForumStatus.Locked && ((IPost)e.Item.DataItem).Thread.Status != PostStatus.ThreadLocked;
                (replyPostButton as WebControl).Visible = HttpContext.Current.User.Identity.IsAuthenticated ? manager.GetPermission(CrudRights.Create).CheckDemand() : true;

                // Edit shows for the Modify permission or for the post's non-empty owner, like the
                // thread-level button.
                IButtonControl editPostButton = (IButtonControl)item.FindControl("btnEdit");
                editPostButton.CommandArgument = ((IPost)e.Item.DataItem).ID.ToString();
                editPostButton.CommandName = "EditPost";
                editPostButton.Command += Button_Command;
                (editPostButton as WebControl).Enabled = ((IPost)e.Item.DataItem).ForumID.Status != ForumStatus.Locked && ((IPost)e.Item.DataItem).Thread.Status != PostStatus.ThreadLocked;
                (editPostButton as WebControl).Visible = manager.GetPermission(CrudRights.Modify).CheckDemand() || (((IPost)item.DataItem).Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty(((IPost)item.DataItem).Owner));

                IButtonControl deletePostButton = (IButtonControl)item.FindControl("btnDelete");
                deletePostButton.CommandArgument = ((IPost)e.Item.DataItem).ID.ToString();
                deletePostButton.CommandName = "DeletePost";
                deletePostButton.Command += Button_Command;
                // The lock check uses the post's Thread and forum, not the page's thread object.
                if (((IPost)e.Item.DataItem).Thread.Status != PostStatus.ThreadLocked && ((IPost)e.Item.DataItem).ForumID.Status != ForumStatus.Locked)
                {
                    (deletePostButton as WebControl).Attributes["onclick"] = "return confirm('" + Resources.Messages.AreYouSurePosts + "');";
                }
                (deletePostButton as WebControl).Enabled = ((IPost)e.Item.DataItem).ForumID.Status != ForumStatus.Locked && ((IPost)e.Item.DataItem).Thread.Status != PostStatus.ThreadLocked;
                (deletePostButton as WebControl).Visible = manager.GetPermission(CrudRights.Delete).CheckDemand() || (((IPost)item.DataItem).Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty(((IPost)item.DataItem).Owner));

                ITextControl postDate = (ITextControl)item.FindControl("postDate");
                // The date is formatted with the current culture's default DateTime format.
                postDate.Text = ((IPost)e.Item.DataItem).DateCreated.ToString();

                IPost post = (IPost)e.Item.DataItem;
                ManageProfile profile = (ManageProfile)item.FindControl("userProfile");

                // The per-item controls use authorRole2 and authorPostCount2, while the thread
                // header uses authorRole and authorPostCount.
                ITextControl anonymousName = (ITextControl)e.Item.FindControl("anonymousName");
                ITextControl authorRole = (ITextControl)item.FindControl("authorRole2");
                ITextControl authorPostCount = (ITextControl)item.FindControl("authorPostCount2");

                ITextControl postContent = (ITextControl)item.FindControl("postContent");
                postContent.Text = LinkParser.ResolveLinks(post.Content, new GetItemUrl(ContentManager.ResolveItemUrl));

                if (string.IsNullOrEmpty(post.Owner))
                {
                    profile.Visible = false;
                    authorPostCount.Text = string.Empty;
                    authorRole.Text = string.Empty;
                    (anonymousName as WebControl).Visible = true;
                }
                else
                {
                    profile.Username = post.Owner;
                    (anonymousName as WebControl).Visible = false;
                    // Runs once for each bound reply with a named owner, so a thread header plus
                    // 20 such replies makes 21 calls.
                    IList postsCount = manager.GetPostsByAuthor(post.Owner);
                    authorPostCount.Text = postsCount.Count.ToString();
                    authorRole.Text = Roles.IsUserInRole(post.Owner, "Administrators") ? "Administrator" : string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the item Url 
        /// </summary>
        /// <param name="provider">Provider name</param>
        /// <param name="id">Item's Id as a Guid</param>
        private string GetItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl)
        {
            if (ContentManager.Providers.ContainsKey(provider))
            {
                IContent item = ContentManager.Providers[provider].GetContent(id);
                if (item != null)
                {
                    return VirtualPathUtility.ToAbsolute(item.UrlWithExtension, Context.Request.ApplicationPath);
                }
            }
            else
            {
                SiteMapNode url = null;
                IUrlService service = UrlServices.GetLanguageService();

                //Try to find url as a global resources references
                if (service != null)
                {
                    ICmsUrlContext context = service.GetUrlContext(id);
                    if (context != null)
                    {
                        url = context.GetSiteMapNode();
                    }
                }
                else
                {
                    url = SiteMap.Provider.FindSiteMapNodeFromKey(id.ToString());
                }

                if (url != null)
                {
                    return VirtualPathUtility.ToAbsolute(url.Url, Context.Request.ApplicationPath);
                }
            }
            return Resources.Messages.ItemNotFound + ": [" + provider + "]" + id;
        }

        #endregion

        #region IEmptyControl Members

        /// <summary>
        /// True when the replies were never loaded or none exist, so a thread without replies
        /// counts as empty even though its header is shown.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                bool empty = false;
                if (dataSource == null || dataSource.Count == 0)
                {
                    empty = true;
                }
                return empty;
            }
        }

        /// <summary>
        /// Returns the Messages text meant for the empty state.
        /// </summary>
        public string SetEmptyControlDefaultMessage()
        {
            return Resources.Messages.SingleThreadEdit_Instruction;
        }

        #endregion

        #region Embedded container

        /// <summary>
        /// Wraps the controls the template creates and exposes them by role; each property finds
        /// its control by ID on first access and caches it. The container is recreated on every
        /// rebuild, so the cache never outlives one set of children.
        /// </summary>
        protected class SingleThreadContainer : GenericContainer<SingleThread>
        {
            private Repeater allPosts;
            private ITextControl threadTitle;
            private ITextControl threadContent;
            private ITextControl threadDate;
            private IButtonControl deleteThreadButton;
            private IButtonControl backToThreadsButton;
            private IButtonControl replyToThread;
            private IButtonControl editThreadButton;
            private ManageProfile userProfile;
            private ITextControl anonymousName;
            private ITextControl authorRole;
            private ITextControl authorPostCount;
            private IButtonControl postReplyButton1;
            private IButtonControl postReplyButton2;

            public SingleThreadContainer(SingleThread owner)
                : base(owner)
            {
            }

            public Repeater AllPosts
            {
                get
                {
                    if (allPosts == null)
                    {
                        allPosts = FindRequiredControl<Repeater>("allPosts");
                    }
                    return allPosts;
                }
            }

            public IButtonControl DeleteThreadButton
            {
                get
                {
                    if (deleteThreadButton == null)
                    {
                        // Found as a plain Control and cast to the interface, so any control
                        // implementing IButtonControl fits here, though CreateChildControls also
                        // needs it to be a LinkButton.
                        deleteThreadButton = (IButtonControl)FindRequiredControl<Control>("deleteThreadButton");
                    }
                    return deleteThreadButton;
                }
            }

            public IButtonControl BackToThreadsButton
            {
                get
                {
                    if (backToThreadsButton == null)
                    {
                        backToThreadsButton = (IButtonControl)FindRequiredControl<Control>("backToThreadsButton");
                    }
                    return backToThreadsButton;
                }
            }

            public ITextControl ThreadTitle
            {
                get
                {
                    if (threadTitle == null)
                    {
                        threadTitle = (ITextControl)FindRequiredControl<Control>("threadTitle");
                    }
                    return threadTitle;
                }
            }

            public ITextControl ThreadContent
            {
                get
                {
                    if (threadContent == null)
                    {
                        threadContent = (ITextControl)FindRequiredControl<Control>("threadContent");
                    }
                    return threadContent;
                }
            }

            public ITextControl ThreadDate
            {
                get
                {
                    if (threadDate == null)
                    {
                        threadDate = (ITextControl)FindRequiredControl<Control>("threadDate");
                    }
                    return threadDate;
                }
            }

            public IButtonControl ReplyToThread
            {
                get
                {
                    if (replyToThread == null)
                    {
                        replyToThread = (IButtonControl)FindRequiredControl<Control>("replyToThread");
                    }
                    return replyToThread;
                }
            }

            public IButtonControl EditThreadButton
            {
                get
                {
                    if (editThreadButton == null)
                    {
                        editThreadButton = (IButtonControl)FindRequiredControl<Control>("editThreadButton");
                    }
                    return editThreadButton;
                }
            }

            /// <summary>
            /// Shares the ID userProfile with the per-item profiles; each repeater item is its own
            /// naming container, so the lookups do not collide.
            /// </summary>
            public ManageProfile UserProfile
            {
                get
                {
                    if (userProfile == null)
                    {
                        userProfile = FindRequiredControl<ManageProfile>("userProfile");
                    }
                    return userProfile;
                }
            }

            public ITextControl AuthorRole
            {
                get
                {
                    if (authorRole == null)
                    {
                        authorRole = (ITextControl)FindRequiredControl<Control>("authorRole");
                    }
                    return authorRole;
                }
            }

            public ITextControl AnonymousName
            {
                get
                {
                    if (anonymousName == null)
                    {
                        anonymousName = (ITextControl)FindRequiredControl<Control>("anonymousName");
                    }
                    return anonymousName;
                }
            }

            /// <summary>
            /// Two reply buttons exist so the template can place one above and one below the
            /// replies; both get identical settings.
            /// </summary>
            public IButtonControl PostReplyButton1
            {
                get
                {
                    if (postReplyButton1 == null)
                    {
                        postReplyButton1 = (IButtonControl)FindRequiredControl<Control>("postReplyButton1");
                    }
                    return postReplyButton1;
                }
            }

            public IButtonControl PostReplyButton2
            {
                get
                {
                    if (postReplyButton2 == null)
                    {
                        postReplyButton2 = (IButtonControl)FindRequiredControl<Control>("postReplyButton2");
                    }
                    return postReplyButton2;
                }
            }

            public ITextControl AuthorPostCount
            {
                get
                {
                    if (authorPostCount == null)
                    {
                        authorPostCount = (ITextControl)FindRequiredControl<Control>("authorPostCount");
                    }
                    return authorPostCount;
                }
            }
        }

        #endregion

        /// <summary>
        /// Empty template given as the type argument to ControlUtils.GetTemplate; it adds no
        /// controls to the container.
        /// </summary>
        private class DefaultSingleThreadTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }
    }
}
