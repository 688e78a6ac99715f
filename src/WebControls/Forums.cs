/*
 * Renders a forum as one of four views: the forum list grouped by category, the threads of one
 * forum, the posts of one thread, or a form to create or edit a thread or post. On the first
 * request CreateChildControls reads the view and the forum, thread, post and parent IDs from the
 * query string. On postbacks it uses the values restored from control state or set by event
 * handlers. It then calls the matching Create* method, which loads a provider template into a
 * container class, binds data and wires the buttons. Each command either redirects to a configured
 * page with a query string or switches mode and clears ChildControlsCreated so the view is rebuilt
 * in the same request.
 */
namespace Telerik.Forums.WebControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.Design;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Text;
    using System.ComponentModel;

    using Telerik.Framework.Web;
	using Telerik.Cms.Web;
	using Telerik.Cms.Web.UI;
	using Telerik.Cms.Engine;
	using Telerik.Cms;
    using Telerik.Security;
    using Telerik.Security.Permissions;
    using Telerik.Security.WebControls;

	using Resources = Telerik.Forums.Resources.Messages;
    using Telerik.Web.UI;

    /// <summary>
    /// Works as a composite control whose whole child tree is rebuilt from the mode and the
    /// selected IDs. IEmptyControl support looks only at the all-forums data, and IForums exposes
    /// the page URL properties.
    /// </summary>
    public class Forums : CompositeControl, IEmptyControl, IForums
    {
        # region Fields

        /// <summary>
        /// Null or empty means the default provider. CreateChildControls fills it in and builds a
        /// new ForumManager whenever this name differs from the current manager's provider.
        /// </summary>
        protected string providerName;
        /// <summary>
        /// The view to build. It starts as AllForums, the first enum member and so the default
        /// value, which means a first request with no known mode shows the forum list.
        /// </summary>
        protected Mode mode;
        /// <summary>
        /// Kept in control state so a value set on the first request survives postbacks.
        /// CreateEditPostView redirects here when the user is denied access, and falls back to the
        /// current path for anonymous users when it is empty.
        /// </summary>
        protected string loginPage = String.Empty;
        /// <summary>
        /// The four page URLs decide how navigation works. When a URL is set, the handlers redirect
        /// there with a mode query string that CreateChildControls parses on that page's first
        /// request. When it is empty, the control switches its own mode instead.
        /// </summary>
        protected string singleForumPage;
        protected string singleThreadPage;
        protected string allForumsPage;
        protected string editPostPage;

        /// <summary>
        /// The bound lists are kept after binding. IsEmpty reads allForumsDataSource, which only
        /// CreateAllForums assigns.
        /// </summary>
        protected IList allForumsDataSource;
        protected IList singleForumDataSource;
        protected IList singleThreadDataSource;

        /// <summary>
        /// Reused across calls to CreateChildControls while the provider name stays the same.
        /// </summary>
        protected ForumManager manager;

        /// <summary>
        /// Guid.Empty means nothing is selected. CreateThreadOrPost treats an empty selectedPostID
        /// as a new item, and CreateEditPostView treats an empty selectedThreadID in thread mode as
        /// a new thread.
        /// </summary>
        protected Guid selectedForumID;
        protected Guid selectedThreadID;
        protected Guid selectedPostID;
        protected Guid selectedParentID;

        /// <summary>
        /// A new container is created each time a view is built. Its typed properties find the
        /// controls that the template declared.
        /// </summary>
        protected AllForumsContainer cntAllForums;
        protected SingleForumContainer cntSingleForum;
        protected SingleThreadContainer cntSingleThread;
        protected EditPostContainer cntEditPost;

        /// <summary>
        /// Only tmpAllForums is reused once loaded. The other three templates are fetched from the
        /// provider again on every build of their view.
        /// </summary>
        protected ITemplate tmpAllForums;
        protected ITemplate tmpSingleForum;
        protected ITemplate tmpSingleThread;
        protected ITemplate tmpEditPost;

        #endregion

        #region Public properties

        [Description("The URL of the page that contains a Login control and lets forum users log in.")]
        [Browsable(true)]
        [WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
        public string LoginPage
        {
            get { return this.loginPage; }
            set { this.loginPage = value; }
        }

        [Browsable(true)]
        [Category("Data")]
        public string ProviderName
        {
            get { return providerName; }
            set { providerName = value; }
        }

		[Description("The URL of the page that lists all forums. The page has to contain either a Forums List control, or a Forums control.")]
		[Browsable(true)]
		[WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
        public string AllForumsPage
        {
            get { return allForumsPage; }
            set { allForumsPage = value; }
        }

        [Description("The URL of the page that lists threads in a single forum. The page has to contain either a SingleForum control, or a Forums control.")]
        [Browsable(true)]
		[WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
        public string SingleForumPage
        {
            get { return singleForumPage; }
            set { singleForumPage = value; }
        }

        [Description("The URL of the page that shows posts in a single thread. The page has to contain either a SingleThread, or a Forums control")]
        [Browsable(true)]
		[WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
        public string SingleThreadPage
        {
            get { return singleThreadPage; }
            set { singleThreadPage = value; }
        }

        [Description("The URL of the page used to create and edit posts or threads. The page has to contain either an EditPost control, or a Forums control.")]
		[Browsable(true)]
		[WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
        public string EditPostPage
        {
            get { return editPostPage; }
            set { editPostPage = value; }
        }

        #endregion

        /// <summary>
        /// Control state is only saved and loaded for controls that register for it. Without this
        /// call, the mode, the IDs and loginPage would reset on every postback, and buttons handled
        /// in place would act on the wrong item.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Slot order must match SaveControlState exactly. Slot 0 holds the base state, slot 1 the
        /// mode, slots 2 to 5 the forum, thread, post and parent IDs, and slot 6 the login page. A
        /// null savedState leaves every field at its current value.
        /// </summary>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] myState = (object[])savedState;
                base.LoadControlState(myState[0]);
                mode = (Mode)myState[1];
                selectedForumID = (Guid)myState[2];
                selectedThreadID = (Guid)myState[3];
                selectedPostID = (Guid)myState[4];
                selectedParentID = (Guid)myState[5];
				loginPage = myState[6].ToString();
            }
        }

        /// <summary>
        /// Uses a fixed seven-slot array. Any new persisted field needs a new slot here and the
        /// same index in LoadControlState.
        /// </summary>
        protected override object SaveControlState()
        {
            object[] myState = new object[7];

            myState[0] = base.SaveControlState();
            myState[1] = mode;
            myState[2] = selectedForumID;
            myState[3] = selectedThreadID;
            myState[4] = selectedPostID;
            myState[5] = selectedParentID;
			myState[6] = loginPage;
            return (myState);
        }

        protected override void CreateChildControls()
        {
            // always clear controls first
            this.Controls.Clear();

            // The whole build is guarded. Any exception, such as a malformed Guid in the query
            // string or a failed manager call, replaces the partly built view with a literal
            // showing the exception source and message.
            try
            {
                # region Obtain manager; and check if we have extra parameters (forum/thread etc.)

                if (String.IsNullOrEmpty(providerName))
                {
                    providerName = ForumManager.DefaultProviderName;
                }

                // A manager is created only when there is none yet or the configured provider
                // changed, so repeated builds in one request share one manager.
                if (manager == null || manager.Provider.Name != providerName)
                {
                    manager = new ForumManager(providerName);
                }

                // The query string is read only on the first request. On postbacks it is ignored,
                // so values already in the fields from control state or from a command handler
                // decide what is shown.
                if (!Page.IsPostBack)
                {
                    // obtain possible parameters:

                    // obtain and validate user selection:
                    switch (HttpContext.Current.Request.QueryString["mode"])
                    {
                        case "allForums":
                            mode = Mode.AllForums;
                            break;

                        // The forum parameter must be present and a valid Guid. new Guid throws on
                        // null or on a bad format, and the catch block below then shows the error
                        // text.
                        case "singleForum":
                            selectedForumID = new Guid(HttpContext.Current.Request.QueryString["forum"]);
                            mode = Mode.SingleForum;
                            break;

                        case "singleThread":
                            // The forum is taken from the thread's post so that the back button
                            // and forum-lock checks have a forum to work with even though the URL
                            // names only the thread.
                            selectedThreadID = new Guid(HttpContext.Current.Request.QueryString["thread"]);
                            selectedForumID = manager.GetPost(selectedThreadID).ForumID.ID;
                            mode = Mode.SingleThread;
                            break;

                        // A thread parameter means editing that existing thread, and sets the
                        // thread, post and forum IDs. A forum parameter, as sent by CreateThread,
                        // sets only the forum, so selectedThreadID stays empty and a new thread
                        // form is built. If both are given, the explicit forum wins.
                        case "editThread":
                            if (HttpContext.Current.Request.QueryString["thread"] != null)
                            {
                                Guid threadId = new Guid(HttpContext.Current.Request.QueryString["thread"]);
                                selectedThreadID = threadId;
                                selectedPostID = threadId;
                                selectedForumID = manager.GetPost(threadId).ForumID.ID;
                            }

                            if (HttpContext.Current.Request.QueryString["forum"] != null)
                            {
                                selectedForumID = new Guid(HttpContext.Current.Request.QueryString["forum"]);
                            }
                            mode = Mode.CreateEditThread;
                            break;

                        // A post parameter loads an existing post to edit and takes its parent,
                        // forum and thread. A parent parameter starts a reply. In that case the
                        // thread is the parent's thread, or the parent itself when it has no
                        // thread, which means the parent is a thread's top post.
                        case "editPost":
                            if (HttpContext.Current.Request.QueryString["post"] != null)
                            {
                                selectedPostID = new Guid(HttpContext.Current.Request.QueryString["post"]);
                                IPost selectedPost = manager.GetPost(selectedPostID);
                                selectedParentID = selectedPost.Parent.ID;
                                selectedForumID = selectedPost.ForumID.ID;
                                selectedThreadID = selectedPost.Thread.ID;
                            }

                            if (HttpContext.Current.Request.QueryString["parent"] != null)
                            {
                                selectedParentID = new Guid(HttpContext.Current.Request.QueryString["parent"]);
                                selectedForumID = manager.GetPost(selectedParentID).ForumID.ID;

                                if (manager.GetPost(selectedParentID).Thread != null)
                                {
                                    selectedThreadID = manager.GetPost(selectedParentID).Thread.ID;
                                }
                                else
                                {
                                    selectedThreadID = selectedParentID;
                                }
                            }

                            mode = Mode.CreateEditPost;
                            break;

                        // An unknown or missing mode leaves the current mode as it is, which is
                        // AllForums on a fresh control.
                        default:
                            break;
                    }
                }

                # endregion

                # region Create the contents in the appropriate mode

                // NewForum and ForumSettings have no branch here, so those modes render no child
                // controls.
                switch (mode)
                {
                    case Mode.AllForums:
                        CreateAllForums();
                        break;

                    case Mode.SingleForum:
                        CreateSingleForum();
                        break;

                    case Mode.SingleThread:
                        CreateSingleThread();
                        break;

                    case Mode.CreateEditThread:
                    case Mode.CreateEditPost:
                        CreateEditPostView();
                        break;
                }

                # endregion
            }
            catch (Exception ex)
            {
                // Removes whatever was added before the failure so only the error literal is
                // rendered.
                this.Controls.Clear(); // clear controls on error
                Literal lit = new Literal();
                lit.Text = ex.Source + " " + ex.Message;
                this.Controls.Add(lit);
            }
        }

        # region All forums view

        /// <summary>
        /// Creates the all forums view.
        /// </summary>
        protected virtual void CreateAllForums()
        {
            // The template is loaded only when none is set yet, so a template assigned earlier on
            // this instance is kept.
            cntAllForums = new AllForumsContainer(this);
            if (tmpAllForums == null)
            {
                this.tmpAllForums = ControlUtils.GetTemplate<DefaultAllForumsTemplate>(manager.Provider.ForumListTemplate);
            }
            tmpAllForums.InstantiateIn(cntAllForums);

            Controls.Add(cntAllForums);

            // Handlers are attached before DataBind because ItemCreated and ItemDataBound fire
            // during binding. ItemCreated wires each category's inner grid, and ItemDataBound
            // loads that category's forums into it.
            allForumsDataSource = manager.GetCategories();

            cntAllForums.ForumsRepeater.DataSource = allForumsDataSource;
            cntAllForums.ForumsRepeater.ItemCreated += new RepeaterItemEventHandler(this.ForumsRepeater_ItemCreated);
            cntAllForums.ForumsRepeater.ItemDataBound += new RepeaterItemEventHandler(this.ForumsRepeater_ItemDataBound);
            cntAllForums.ForumsRepeater.DataBind();

            // Forums with no category go into a separate grid. When there are none, only the
            // header text is blanked and the empty grid is still bound.
            IList uncategorized = manager.GetForumsUncategorized(true);

            if (uncategorized.Count == 0)
            {
                cntAllForums.UncategorizedHeader.Text = String.Empty;
            }

            cntAllForums.Uncategorized.DataSource = uncategorized;
            cntAllForums.Uncategorized.RowCreated += new GridViewRowEventHandler(this.ForumsGrid_RowCreated);
            cntAllForums.Uncategorized.RowDataBound += new GridViewRowEventHandler(this.ForumsGrid_RowDataBound);
            cntAllForums.Uncategorized.RowCommand += new GridViewCommandEventHandler(this.ForumsGrid_RowCommand);
            cntAllForums.Uncategorized.DataBind();
            // Column 0 is shown only to members of the Administrators role. ForumsGrid_RowCreated
            // puts a confirmation prompt on the link buttons in that cell.
            if (!Roles.IsUserInRole("Administrators"))
            {
                cntAllForums.Uncategorized.Columns[0].Visible = false;
            }
        }

        # endregion

        #region Single Forum View

        /// <summary>
        /// Creates the single forum view.
        /// </summary>
        protected virtual void CreateSingleForum()
        {
            // The template is fetched from the provider on every build, unlike the all-forums
            // template.
            cntSingleForum = new SingleForumContainer(this);
            this.tmpSingleForum = ControlUtils.GetTemplate<DefaultSingleForumTemplate>(manager.Provider.SingleForumTemplate);
            tmpSingleForum.InstantiateIn(cntSingleForum);

            Controls.Add(cntSingleForum);

            // These threads of the selected forum form the grid rows. Each row is filled in by
            // AllThreads_RowDataBound, and its open link is handled by AllThreads_RowCommand.
            singleForumDataSource = manager.GetForumThreads(selectedForumID, true);

            cntSingleForum.AllThreads.DataSource = singleForumDataSource;
			// The empty message is optional in the template. When present it is shown only when
			// the forum has no threads, for example a count of 0 makes it visible.
			if (cntSingleForum.EmptyMessage != null)
			{
				(cntSingleForum.EmptyMessage as WebControl).Visible = singleForumDataSource.Count == 0;
			}
            cntSingleForum.AllThreads.RowCommand += new GridViewCommandEventHandler(AllThreads_RowCommand);
            cntSingleForum.AllThreads.RowDataBound += new GridViewRowEventHandler(AllThreads_RowDataBound);
            cntSingleForum.AllThreads.RowCreated += new GridViewRowEventHandler(AllThreads_RowCreated);
            cntSingleForum.AllThreads.DataBind();
            // As in the forum list, the first grid column is visible only to the Administrators
            // role.
            if (!Roles.IsUserInRole("Administrators"))
            {
                cntSingleForum.AllThreads.Columns[0].Visible = false;
            }

            cntSingleForum.ForumTitle.Text = manager.GetForum(selectedForumID).Name;

            // Both back buttons and both new-thread buttons route through Button_Command. The
            // command name picks the case there.
            cntSingleForum.BackToForumsButton1.CommandName = "BackToAllForums";
            cntSingleForum.BackToForumsButton2.CommandName = "BackToAllForums";

            cntSingleForum.BackToForumsButton1.Command += new CommandEventHandler(Button_Command);
            cntSingleForum.BackToForumsButton2.Command += new CommandEventHandler(Button_Command);

            cntSingleForum.NewThreadButton1.CommandName = "CreateThread";
            cntSingleForum.NewThreadButton2.CommandName = "CreateThread";
            cntSingleForum.NewThreadButton1.Command += new CommandEventHandler(Button_Command);
            cntSingleForum.NewThreadButton2.Command += new CommandEventHandler(Button_Command);

            (cntSingleForum.NewThreadButton1 as WebControl).Enabled = manager.GetForum(selectedForumID).Status != ForumStatus.Locked;
            (cntSingleForum.NewThreadButton2 as WebControl).Enabled = manager.GetForum(selectedForumID).Status != ForumStatus.Locked;

            // only admin and authenticated users should be allowed to create threads
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                (cntSingleForum.NewThreadButton2 as WebControl).Visible = this.manager.GetPermission(CrudRights.Create).CheckDemand();
                (cntSingleForum.NewThreadButton1 as WebControl).Visible = this.manager.GetPermission(CrudRights.Create).CheckDemand();
            }
        }

        /// <summary>
        /// Writes the edit form into a thread or post and saves it. Nothing happens when no forum
        /// is selected. An empty selectedPostID creates a new item owned by the current user in the
        /// selected forum, and otherwise the existing post is loaded and overwritten. Afterwards
        /// selectedThreadID points at the saved item's thread so the caller can show it.
        /// </summary>
        protected void CreateThreadOrPost(bool isThread)
        {
            if (selectedForumID != Guid.Empty)
            {
                IForum forum = manager.GetForum(selectedForumID);
                IPost thread;

                if (selectedPostID == Guid.Empty)
                {
                    // edit is new thread or new post:
                    thread = manager.CreatePost();
                    // Creation date, forum and owner are set only for new items. Edits keep the
                    // values already stored.
                    thread.DateCreated = DateTime.Now;
                    thread.ForumID = forum;
                    thread.Owner = SecurityManager.GetCurrentUserName();
                }
                else
                {
                    // edit is editing thread or post:
                    thread = manager.GetPost(selectedPostID);
                }

                if (isThread == true)
                {
                    // Content is stored after UnresolveLinks. The view and edit code call
                    // ResolveLinks on the stored text before showing it.
                    thread.Content = LinkParser.UnresolveLinks(this.cntEditPost.Editor.Content);
                    thread.Parent = null;
                    thread.Thread = null;
                    thread.Title = cntEditPost.ThreadTitle.Text;
                    thread.Status = PostStatus.ThreadVisible;
                }
                else
                {
                    // When the template has a quote editor, its text is prepended to the reply.
                    // CreateEditPostView later splits this outer quote block back out when the
                    // post is edited.
                    string quote = this.cntEditPost.Quote != null ? cntEditPost.Quote.Content : string.Empty;
                    thread.Content = LinkParser.UnresolveLinks(quote + this.cntEditPost.Editor.Content);
                    thread.Parent = manager.GetPost(selectedParentID);
                    thread.Thread = manager.GetPost(selectedThreadID);
                    thread.Title = null;
                    // In a forum that moderates posts, replies are saved as pending instead of
                    // visible. Threads are always saved as ThreadVisible.
                    thread.Status = forum.ModeratePosts ? PostStatus.PostPending : PostStatus.PostVisible;
                }

                // After saving, a new thread has no Thread of its own, so its own ID is used. For
                // example, a new thread saved with ID T sets selectedThreadID to T, while a reply
                // in thread T also sets T.
                manager.SavePost(thread);

                // in case of new threads, we need to make sure the selectedThread also points to this thread
                if (thread.Thread != null)
                {
                    selectedThreadID = thread.Thread.ID;
                }
                else
                {
                    selectedThreadID = thread.ID;
                }
            }
        }

        #endregion

        #region Single Thread View

        /// <summary>
        /// Creates the single thread view.
        /// </summary>
        protected virtual void CreateSingleThread()
        {
            // Builds the thread page. It shows the top post with its author panel and action
            // buttons, then binds the replies to the AllPosts repeater.
            cntSingleThread = new SingleThreadContainer(this);
            this.tmpSingleThread = ControlUtils.GetTemplate<DefaultSingleThreadTemplate>(manager.Provider.SingleThreadTemplate);
            tmpSingleThread.InstantiateIn(cntSingleThread);

            Controls.Add(cntSingleThread);

            // get single thread posts
            singleThreadDataSource = manager.GetPosts(selectedThreadID, false, true);

            // set thread title
            IPost threadPost = manager.GetPost(selectedThreadID);
            // The title is HTML-encoded, but the content is written as resolved HTML, because
            // posts are stored as editor markup.
            cntSingleThread.ThreadTitle.Text = HttpUtility.HtmlEncode(threadPost.Title);
            cntSingleThread.ThreadDate.Text = threadPost.DateCreated.ToString();

            // set thread topmost content

            string content = LinkParser.ResolveLinks(threadPost.Content, new GetItemUrl(ContentManager.ResolveItemUrl));

            cntSingleThread.ThreadContent.Text = content;

            // back to all threads
            cntSingleThread.BackToThreadsButton.CommandName = "BackToAllThreads";
            // Returns to the thread list of selectedForumID, either by redirect or in place.
            cntSingleThread.BackToThreadsButton.Command += new CommandEventHandler(Button_Command);

            // post thread reply
            cntSingleThread.ReplyToThread.CommandName = "CreatePost";
            cntSingleThread.ReplyToThread.Command += new CommandEventHandler(Button_Command);
            // The command argument is the thread's ID, so a reply made here has the top post as
            // its parent.
            cntSingleThread.ReplyToThread.CommandArgument = threadPost.ID.ToString() ;

            // Visibility is set only for signed-in users, so anonymous users see the template's
            // default. The button is disabled when the thread or its forum is locked.
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                (cntSingleThread.ReplyToThread as WebControl).Visible = this.manager.GetPermission(CrudRights.Create).CheckDemand();
                (cntSingleThread.ReplyToThread as WebControl).Enabled = threadPost.Status != PostStatus.ThreadLocked && threadPost.ForumID.Status != ForumStatus.Locked;
            }

            // edit thread


            cntSingleThread.EditThreadButton.CommandName = "EditThread";
            cntSingleThread.EditThreadButton.Command += new CommandEventHandler(Button_Command);
            // The thread ID becomes selectedPostID in Button_Command, which makes a later save
            // overwrite this thread instead of creating one.
            cntSingleThread.EditThreadButton.CommandArgument = threadPost.ID.ToString();

            (cntSingleThread.EditThreadButton as WebControl).Enabled = threadPost.Status != PostStatus.ThreadLocked && threadPost.ForumID.Status != ForumStatus.Locked;
            (cntSingleThread.EditThreadButton as WebControl).Visible = this.manager.GetPermission(CrudRights.Modify).CheckDemand() || threadPost.Owner == SecurityManager.GetCurrentUserName()
                && !String.IsNullOrEmpty(threadPost.Owner);

            // create delete thread button

            cntSingleThread.DeleteThreadButton.CommandName = "DeletePost";
            cntSingleThread.DeleteThreadButton.Command += new CommandEventHandler(Button_Command);
            // The visibility test below binds as Delete permission OR (owner matches the current
            // user AND owner is non-empty), because && binds tighter than ||. An anonymous thread
            // with an empty owner is therefore deletable only with Delete permission.
            cntSingleThread.DeleteThreadButton.CommandArgument = threadPost.ID.ToString();

            // The confirmation prompt is added only when neither the thread nor the forum is
            // locked. In that case the button is disabled anyway.
            if (threadPost.Status != PostStatus.ThreadLocked && threadPost.ForumID.Status != ForumStatus.Locked)
            {
                (cntSingleThread.DeleteThreadButton as LinkButton).Attributes["onclick"] = "return confirm('" + Resources.AreYouSurePosts + "');";
            }

            (cntSingleThread.DeleteThreadButton as WebControl).Visible = this.manager.GetPermission(CrudRights.Delete).CheckDemand() || threadPost.Owner == SecurityManager.GetCurrentUserName()
                && !String.IsNullOrEmpty(threadPost.Owner);

            (cntSingleThread.DeleteThreadButton as WebControl).Enabled = threadPost.Status != PostStatus.ThreadLocked && threadPost.ForumID.Status != ForumStatus.Locked;

            // author
            cntSingleThread.UserProfile.Mode = ManageProfile.Modes.View;
            // An empty owner marks an anonymous post. The profile, post count and role are then
            // cleared, and the anonymous name is shown instead.
            cntSingleThread.UserProfile.ViewTemplateUrl = manager.Provider.CtrlPnlUserProfileTemplate;

            if (String.IsNullOrEmpty(threadPost.Owner))
            {
                cntSingleThread.UserProfile.Visible = false;
                cntSingleThread.AuthorPostCount.Text = String.Empty;
                cntSingleThread.AuthorRole.Text = String.Empty;
                (cntSingleThread.AnonymousName as WebControl).Visible = true;
            }
            else
            {
                cntSingleThread.UserProfile.Username = threadPost.Owner;
                (cntSingleThread.AnonymousName as WebControl).Visible = false;
                // The post count is the length of the author's full post list. The role text is
                // "Administrator" only for members of that role and is blank otherwise.
                IList posts = manager.GetPostsByAuthor(threadPost.Owner);
                cntSingleThread.AuthorPostCount.Text = posts.Count.ToString();
                cntSingleThread.AuthorRole.Text = Roles.IsUserInRole(threadPost.Owner, "Administrators") ? "Administrator" : String.Empty;
            }

            // all thread posts here
            cntSingleThread.AllPosts.DataSource = singleThreadDataSource;
            // As with the forum repeater, the handlers must be attached before DataBind to run for
            // each post.
            cntSingleThread.AllPosts.ItemCreated += new RepeaterItemEventHandler(this.AllPosts_ItemCreated);
            cntSingleThread.AllPosts.ItemDataBound += new RepeaterItemEventHandler(this.AllPosts_ItemDataBound);
            cntSingleThread.AllPosts.DataBind();

            // Both bottom reply buttons, like ReplyToThread, reply to the top post. Their
            // visibility is set only for signed-in users, and they are disabled when the thread or
            // forum is locked.
            cntSingleThread.PostReplyButton1.CommandName = "CreatePost";
            cntSingleThread.PostReplyButton2.CommandName = "CreatePost";
            cntSingleThread.PostReplyButton1.CommandArgument = threadPost.ID.ToString();
            cntSingleThread.PostReplyButton2.CommandArgument = threadPost.ID.ToString();
            cntSingleThread.PostReplyButton1.Command += new CommandEventHandler(Button_Command);
            cntSingleThread.PostReplyButton2.Command += new CommandEventHandler(Button_Command);

            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                (cntSingleThread.PostReplyButton1 as WebControl).Visible = this.manager.GetPermission(CrudRights.Create).CheckDemand();
                (cntSingleThread.PostReplyButton2 as WebControl).Visible = this.manager.GetPermission(CrudRights.Create).CheckDemand();
            }

            (cntSingleThread.PostReplyButton1 as WebControl).Enabled = threadPost.Status != PostStatus.ThreadLocked && threadPost.ForumID.Status != ForumStatus.Locked;
            (cntSingleThread.PostReplyButton2 as WebControl).Enabled = threadPost.Status != PostStatus.ThreadLocked && threadPost.ForumID.Status != ForumStatus.Locked;

        }

        #endregion

        #region Create and edit posts

        /// <summary>
        /// Builds the create or edit form for the current mode after checking access. First,
        /// anonymous users of a forum that denies anonymous access are sent to the login page with
        /// a ReturnUrl. Then the template is chosen by mode. Finally any existing content is
        /// loaded, with a further Create or Modify check that redirects to loginPage on failure.
        /// </summary>
        protected virtual void CreateEditPostView()
        {
			// The forum must already be selected, because its DenyAnonymous flag drives both the
			// login redirect and the later checks.
			bool denyAnonymous = this.manager.GetForum(selectedForumID).DenyAnonymous;
			bool isUserAuthenticated = HttpContext.Current.User.Identity.IsAuthenticated;

            // redirect unauthenticated users to login url:
			if (!isUserAuthenticated)
			{
				if (denyAnonymous)
				{
					// The return URL is added with "&" when the target already has a query string
					// and with "?" otherwise. For example, "/login.aspx" becomes
					// "/login.aspx?ReturnUrl=..." and "/login.aspx?x=1" becomes
					// "/login.aspx?x=1&ReturnUrl=...".
					string redirectUrl = string.Empty;

					if (string.IsNullOrEmpty(loginPage))
					{
						redirectUrl = HttpContext.Current.Request.Url.AbsolutePath;
					}
					else
					{
						redirectUrl = loginPage;
					}

					if (redirectUrl.IndexOf ('?') != - 1)
					{
						redirectUrl += "&";
					}
					else
					{
						redirectUrl += "?";
					}

					// The return URL is URL-encoded as a whole so its own "?" and "&" stay inside
					// the single ReturnUrl value.
					redirectUrl += "ReturnUrl=" + HttpContext.Current.Server.UrlEncode(GetReturnUrl());

					// Response.Redirect(string) ends the current request, so no form is built for
					// the redirected user.
					this.Page.Response.Redirect(redirectUrl);
				}
			}

			// Replies and post edits use the provider's post template, and threads use its thread
			// template. Both fall back to the same default template type.
			cntEditPost = new EditPostContainer(this);
            if (this.mode == Mode.CreateEditPost)
            {
                this.tmpEditPost = ControlUtils.GetTemplate<DefaultEditPostTemplate>(manager.Provider.EditPostTemplate);
            }
            else if (this.mode == Mode.CreateEditThread)
            {
                this.tmpEditPost = ControlUtils.GetTemplate<DefaultEditPostTemplate>(manager.Provider.EditThreadTemplate);
            }


            tmpEditPost.InstantiateIn(cntEditPost);

            Controls.Add(cntEditPost);

            // load existing thread or post:
            if (this.mode == Mode.CreateEditThread)
            {
                // An existing thread is edited. A signed-in user needs Modify permission or must
                // be the thread's non-empty owner. An anonymous user is redirected when the forum
                // denies anonymous access or when Modify is not granted.
                if (selectedThreadID != Guid.Empty)
                {
                    IPost post = this.manager.GetPost(selectedThreadID);

					if (isUserAuthenticated)
					{
						if (!this.manager.GetPermission(CrudRights.Modify).CheckDemand() && (post.Owner != SecurityManager.GetCurrentUserName() || String.IsNullOrEmpty(post.Owner)))
						{
							this.Page.Response.Redirect(loginPage);
						}
					}
					else if (denyAnonymous || !this.manager.GetPermission(CrudRights.Modify).CheckDemand())
					{
						this.Page.Response.Redirect(loginPage);
					}

                    // Stored content is resolved back to usable links before it goes into the
                    // editor. The title goes into the optional title box.
                    cntEditPost.Editor.Content = LinkParser.ResolveLinks(post.Content, new GetItemUrl(ContentManager.ResolveItemUrl), null, true);
                    cntEditPost.ThreadTitle.Text = post.Title;
                }
                else
                {
					// For a new thread, a signed-in user needs Create permission, while an
					// anonymous user is stopped only when the forum denies anonymous access.
					if (isUserAuthenticated)
					{
						if (!this.manager.GetPermission(CrudRights.Create).CheckDemand())
						{
							this.Page.Response.Redirect(loginPage);
						}
					}
					else if (denyAnonymous)
					{
						this.Page.Response.Redirect(loginPage);
					}
                    
                    cntEditPost.Editor.Content = string.Empty;
                }

                // The command name tells Button_Command to save through CreateThreadOrPost(true).
                cntEditPost.SaveButton.CommandName = "SaveThread";

            }
            else if (this.mode == Mode.CreateEditPost)
            {

				// The quote is filled only when the template has a quote editor. It wraps the
				// parent's content as a quote block. For example, parent content "<p>Hi</p>"
				// becomes "<div class="quote"><p>{author}
				// {Said}:</p><blockquote><p>Hi</p></blockquote></div>".
				if (cntEditPost.Quote != null)
				{
					IPost parentPost = this.manager.GetPost(selectedParentID);

					cntEditPost.Quote.Content = LinkParser.ResolveLinks(parentPost.Content, new GetItemUrl(ContentManager.ResolveItemUrl), null, true);

					// An anonymous parent post is credited with the Anonymous resource text
					// instead of an empty name.
					string postAuthor = string.IsNullOrEmpty(parentPost.Owner) ? Resources.Anonymous : parentPost.Owner;

					cntEditPost.QuoteAuthor.Text = String.Format(Resources.QuoteAuthor, postAuthor);

					string quoteBegin = "<div class=\"quote\"><p>" + postAuthor + " " + Resources.Said + ":</p><blockquote>";
					
					// Inserting at index 0 and at the current length prepends the opening markup
					// and appends the closing markup.
					cntEditPost.Quote.Content = cntEditPost.Quote.Content.Insert(0, quoteBegin);
					cntEditPost.Quote.Content = cntEditPost.Quote.Content.Insert(cntEditPost.Quote.Content.Length, "</blockquote></div>");
				}

                // An existing post is edited under the same access rules as an existing thread.
                if (selectedPostID != Guid.Empty)
                {
                    IPost post = this.manager.GetPost(selectedPostID);

					if (isUserAuthenticated)
					{
						if (!this.manager.GetPermission(CrudRights.Modify).CheckDemand() && (post.Owner != SecurityManager.GetCurrentUserName() || String.IsNullOrEmpty(post.Owner)))
						{
							this.Page.Response.Redirect(loginPage);
						}
					}
					else if (denyAnonymous || !this.manager.GetPermission(CrudRights.Modify).CheckDemand())
					{
						this.Page.Response.Redirect(loginPage);
					}

                    // Stored reply content is quote block plus reply text, as written by
                    // CreateThreadOrPost. The outer block runs from the first opening div to the
                    // end of the last closing "</blockquote></div>", which is 19 characters. For
                    // example, with the opening at 0 and the last closing at 60, the quote is
                    // characters 0 to 78 and the editor keeps the text from 79 on. Without a
                    // matching pair, the quote stays empty.
                    string postContent = LinkParser.ResolveLinks(post.Content, new GetItemUrl(ContentManager.ResolveItemUrl), null, true);
                    string quote = string.Empty;

                    int firstQuoteIndex = postContent.IndexOf("<div class=\"quote\">");
                    int lastQuoteIndex = postContent.LastIndexOf("</blockquote></div>") + "</blockquote></div>".Length;

                    if (firstQuoteIndex > -1 && lastQuoteIndex - "</blockquote></div>".Length > firstQuoteIndex)
                    {
                        quote = postContent.Substring(firstQuoteIndex, lastQuoteIndex - firstQuoteIndex);

                        firstQuoteIndex = postContent.IndexOf("<div class=\"quote\">");
                        lastQuoteIndex = postContent.LastIndexOf("</blockquote></div>") + "</blockquote></div>".Length;
                        postContent = postContent.Remove(firstQuoteIndex, lastQuoteIndex - firstQuoteIndex);

                        cntEditPost.Editor.Content = postContent;
                    }

					// When editing, the quote editor shows the quote taken from the post itself,
					// which replaces the parent quote built above. When no quote was found it is
					// cleared, and the editor gets the full content.
					if (cntEditPost.Quote != null)
					{
						cntEditPost.Quote.Content = quote;
					}
                    cntEditPost.Editor.Content = postContent;
                }
                else
                {
					// For a new reply, a signed-in user needs Create permission, while an
					// anonymous user is stopped only when the forum denies anonymous access.
					if (isUserAuthenticated)
					{
						if (!this.manager.GetPermission(CrudRights.Create).CheckDemand())
						{
							this.Page.Response.Redirect(loginPage);
						}
					}
					else if (denyAnonymous)
					{
						this.Page.Response.Redirect(loginPage);
					}

                    cntEditPost.Editor.Content = string.Empty;
                }

                // The command name tells Button_Command to save through CreateThreadOrPost(false).
                cntEditPost.SaveButton.CommandName = "SavePost";
            }

            // Save and cancel are wired the same way in both modes. Only the save command name
            // differs.
            cntEditPost.SaveButton.Command += new CommandEventHandler(Button_Command);

            // cancel button
            cntEditPost.CancelButton.CommandName = "CancelEditPost";
            cntEditPost.CancelButton.Command += new CommandEventHandler(Button_Command);
        }

		/// <summary>
		/// Rebuilds the current path and query string while dropping any ReturnUrl key, matched
		/// without regard to case, so the login page does not get a nested one. Values are
		/// URL-encoded and keys are appended as they are. For example,
		/// "/f.aspx?mode=editPost&amp;parent=G&amp;returnurl=x" yields
		/// "/f.aspx?mode=editPost&amp;parent=G".
		/// </summary>
		protected string GetReturnUrl()
		{
			StringBuilder returnUrl = new StringBuilder(HttpContext.Current.Request.Url.AbsolutePath);
			bool isFirst = true;

			foreach (string item in HttpContext.Current.Request.QueryString.AllKeys)
			{
				if (!String.Equals(item, "ReturnUrl", StringComparison.InvariantCultureIgnoreCase))
				{
					if (isFirst)
					{
						returnUrl.AppendFormat("?{0}={1}", item, HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString[item]));
						isFirst = false;
					}
					else
					{
						returnUrl.AppendFormat("&{0}={1}", item, HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString[item]));
					}
				}
			}

			return returnUrl.ToString();
		}

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles every button command in the views. Each case updates the selected IDs and then
        /// either redirects with a mode query string, when the matching page URL is set, or changes
        /// mode and clears ChildControlsCreated so the control rebuilds its children with the new
        /// mode later in this request.
        /// </summary>
        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                // Goes back to the forum list.
                case "BackToAllForums":
                    if (!string.IsNullOrEmpty(allForumsPage))
                    {
                        HttpContext.Current.Response.Redirect(allForumsPage + "?mode=allForums");
                    }
                    else
                    {
                        this.mode = Mode.AllForums;
                        ChildControlsCreated = false;
                    }
                    break;

                // Uses selectedForumID, which the single-forum and single-thread views keep set.
                case "BackToAllThreads":
                    // set user options: model:
                    if (!string.IsNullOrEmpty(singleForumPage))
                    {
                        HttpContext.Current.Response.Redirect(singleForumPage + "?mode=singleForum&forum=" + selectedForumID.ToString());
                    }
                    else
                    {
                        this.mode = Mode.SingleForum;
                        ChildControlsCreated = false;
                    }
                    break;

                // The argument is the parent post: the thread's ID from the thread-level buttons,
                // or a reply's ID from its own reply button. Clearing selectedPostID makes both
                // the form and the save treat this as a new post. The redirect carries only the
                // parent, from which the edit page finds the forum and thread.
                case "CreatePost":
                    selectedParentID = new Guid(e.CommandArgument.ToString());
                    selectedPostID = Guid.Empty; // is new post
                    if (string.IsNullOrEmpty(editPostPage))
                    {
                        this.mode = Mode.CreateEditPost;
                        ChildControlsCreated = false;
                    }
                    else
                    {
                        HttpContext.Current.Response.Redirect(editPostPage + "?mode=editPost&parent=" + selectedParentID.ToString());
                    }
                    break;

                // Both IDs are cleared so the form opens empty and the save creates a new thread
                // in the current forum.
                case "CreateThread":
                    selectedThreadID = Guid.Empty; // is new thread
                    selectedPostID = Guid.Empty;
                    if (string.IsNullOrEmpty(editPostPage))
                    {
                        this.mode = Mode.CreateEditThread;
                        this.ChildControlsCreated = false;
                    }
                    else
                    {
                        HttpContext.Current.Response.Redirect(editPostPage + "?mode=editThread&forum=" + selectedForumID.ToString());
                    }
                    break;

                // Cancelling a reply or the edit of an existing thread returns to that thread.
                // Cancelling a new thread, where selectedThreadID is empty, returns to the forum.
                // The rebuild flag is cleared after either branch.
                case "CancelEditPost":

                    if (mode == Mode.CreateEditPost || (mode == Mode.CreateEditThread && selectedThreadID != Guid.Empty))
                    {
                        // go back to selected thread:
                        if (string.IsNullOrEmpty(singleThreadPage))
                        {
                            this.mode = Mode.SingleThread;
                        }
                        else
                        {
                            HttpContext.Current.Response.Redirect(singleThreadPage + "?mode=singleThread&thread=" + selectedThreadID.ToString());
                        }
                    }
                    else if (mode == Mode.CreateEditThread && selectedThreadID == Guid.Empty)
                    {
                        // go back to selected forum:
                        if (string.IsNullOrEmpty(singleForumPage))
                        {
                            this.mode = Mode.SingleForum;
                        }
                        else
                        {
                            HttpContext.Current.Response.Redirect(singleForumPage + "?mode=singleForum&forum=" + selectedForumID.ToString());
                        }
                    }
                    this.ChildControlsCreated = false;
                    break;

                // CreateThreadOrPost runs first because it sets selectedThreadID to the saved
                // thread. The redirect or in-place view needs that ID.
                case "SaveThread":
                    CreateThreadOrPost(true);
                    if (!string.IsNullOrEmpty(singleThreadPage))
                    {
                        HttpContext.Current.Response.Redirect(singleThreadPage + "?mode=singleThread&thread=" + selectedThreadID.ToString());
                    }
                    else
                    {
                        this.mode = Mode.SingleThread;
                        this.ChildControlsCreated = false;
                    }
                    break;

                // The parent is cleared after saving so a later in-place reply does not reuse it.
                case "SavePost":
                    CreateThreadOrPost(false);
                    selectedParentID = Guid.Empty;
                    if (string.IsNullOrEmpty(singleThreadPage))
                    {
                        this.mode = Mode.SingleThread;
                        this.ChildControlsCreated = false;
                    }
                    else
                    {
                        HttpContext.Current.Response.Redirect(singleThreadPage + "?mode=singleThread&thread=" + selectedThreadID.ToString());
                    }
                    break;

                // The post is loaded to find its parent, which the edit form quotes. In place, the
                // current selectedThreadID and selectedForumID are kept.
                case "EditPost":
                    IPost selectedPost = this.manager.GetPost(new Guid(e.CommandArgument.ToString()));
                    selectedPostID = selectedPost.ID;
                    selectedParentID = selectedPost.Parent.ID;
                    if (string.IsNullOrEmpty(editPostPage))
                    {
                        this.mode = Mode.CreateEditPost;
                        ChildControlsCreated = false;
                    }
                    else
                    {
                        HttpContext.Current.Response.Redirect(editPostPage + "?mode=editPost&post=" + selectedPostID.ToString());
                    }
                    break;

                // The argument is the thread's ID set in CreateSingleThread. As selectedPostID it
                // makes CreateThreadOrPost overwrite that thread.
                case "EditThread":
                    selectedPostID = new Guid(e.CommandArgument.ToString());
                    if (string.IsNullOrEmpty(editPostPage))
                    {
                        this.mode = Mode.CreateEditThread;
                        ChildControlsCreated = false;
                    }
                    else
                    {
                        HttpContext.Current.Response.Redirect(editPostPage + "?mode=editThread&thread=" + selectedThreadID.ToString());
                    }
                    break;

                // A post without a parent is a thread's top post. This is recorded before
                // deletion, and after deleting the view goes to the forum for a thread and back to
                // the thread for a reply.
                case "DeletePost":
                    IPost post = this.manager.GetPost(new Guid(e.CommandArgument.ToString()));
                    bool isThread = post.Parent == null;
                    manager.DeletePost(post.ID);
                    if (!isThread)
                    {
                        if (string.IsNullOrEmpty(singleThreadPage))
                        {
                            this.mode = Mode.SingleThread;
                            ChildControlsCreated = false;
                        }
                        else
                        {
                            HttpContext.Current.Response.Redirect(singleThreadPage + "?mode=singleThread&thread=" + selectedThreadID.ToString());
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(singleForumPage))
                        {
                            this.mode = Mode.SingleForum;
                            ChildControlsCreated = false;
                        }
                        else
                        {
                            HttpContext.Current.Response.Redirect(singleForumPage + "?mode=singleForum&forum=" + selectedForumID.ToString());
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// ItemCreated fires before ItemDataBound for the same item. The inner grid's row handlers
        /// are therefore attached before ForumsRepeater_ItemDataBound binds it. Header, footer and
        /// separator items have no inner grid and are skipped.
        /// </summary>
        private void ForumsRepeater_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;

            if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
            {
                // handling the GridView events:
                GridView gridView = (GridView)item.FindControl("inner");
                gridView.RowCreated += new GridViewRowEventHandler(this.ForumsGrid_RowCreated);
                gridView.RowCommand += new GridViewCommandEventHandler(this.ForumsGrid_RowCommand);
                gridView.RowDataBound += new GridViewRowEventHandler(this.ForumsGrid_RowDataBound);
            }
        }

        /// <summary>
        /// Handles the open links in the forum grids. Both cases clear the rebuild flag, but only
        /// the in-place branch reaches that line, because a redirect ends the request.
        /// </summary>
        private void ForumsGrid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "OpenForum":
                    selectedForumID = new Guid(e.CommandArgument.ToString());
					if (string.IsNullOrEmpty(singleForumPage))
					{
						this.mode = Mode.SingleForum;
						
					}
					else
					{
						HttpContext.Current.Response.Redirect(singleForumPage + "?mode=singleForum&forum=" + selectedForumID.ToString());
					}
                    ChildControlsCreated = false;
                    break;

                case "OpenThread":
                    // The argument is a thread ID, set by ForumsGrid_RowDataBound from the forum's
                    // latest post. The post's forum is also selected, so the back button works.
                    IPost p = manager.GetPost(new Guid(e.CommandArgument.ToString()));
                    selectedThreadID = p.ID;
                    selectedForumID = p.ForumID.ID;
					if (string.IsNullOrEmpty(singleThreadPage))
					{
						this.mode = Mode.SingleThread;
					}
					else
					{
						HttpContext.Current.Response.Redirect(singleThreadPage + "?mode=singleThread&thread=" + selectedThreadID.ToString());
					}
					ChildControlsCreated = false;
                    break;
            }
        }

        /// <summary>
        /// Loads each category's forums into its inner grid. A category with no forums hides its
        /// whole repeater item, but the grid is still bound. The first column is hidden for anyone
        /// outside the Administrators role.
        /// </summary>
        private void ForumsRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;

            if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
            {
                GridView gridView = (GridView)item.FindControl("inner");

                IList forums = manager.GetForums(((ICategory)item.DataItem).ID, true);

                if (forums.Count <= 0)
                {
                    item.Visible = false;
                }

                gridView.DataSource = forums;
                gridView.DataBind();
                if (!Roles.IsUserInRole("Administrators"))
                {
                    gridView.Columns[0].Visible = false;
                }
            }
        }

        /// <summary>
        /// Only data rows are touched. Every link button in the first cell gets a confirmation
        /// prompt, and the last-post author panel is switched to read-only view mode.
        /// </summary>
        private void ForumsGrid_RowCreated(object sender, GridViewRowEventArgs e)
        {
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				foreach (Control control in e.Row.Cells[0].Controls)
				{
					if (control is LinkButton)
					{
						(control as LinkButton).Attributes["onclick"] = "return confirm('" + Resources.AreYouSurePosts + "');";
					}
				}

				ManageProfile lastPostAuthor = (ManageProfile)e.Row.FindControl("lastPostAuthor");
				lastPostAuthor.Mode = ManageProfile.Modes.View;
			}
        }

        /// <summary>
        /// Fills one forum row: an open link carrying the forum ID, the description, a status label
        /// with a matching cell class, and the first entry returned by GetForumPosts as the last
        /// post. A forum with no posts hides the author, the "by" text and the go-to link, and
        /// shows the no-posts label.
        /// </summary>
        private void ForumsGrid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow gridRow = e.Row;

            if (gridRow.RowType == DataControlRowType.DataRow)
            {
                LinkButton button = (LinkButton)gridRow.FindControl("btnOpenForum");
                button.Text = ((IForum)gridRow.DataItem).Name;
                button.CommandName = "OpenForum";
                button.CommandArgument = ((IForum)gridRow.DataItem).ID.ToString();
                // Locked forums get the fLocked class on their link. The status switch below also
                // marks the first cell.
                if (((IForum)e.Row.DataItem).Status == ForumStatus.Locked) button.CssClass = "fLocked";

                ITextControl descr = (ITextControl)gridRow.FindControl("lblDescription");
                descr.Text = ((IForum)gridRow.DataItem).Description;

                ITextControl lblStatus = (ITextControl)gridRow.FindControl("forumStatus");

                // set correct status:
                switch (((IForum)gridRow.DataItem).Status)
                {
                    // A status outside these three cases leaves the label and the cell class
                    // unchanged.
                    case ForumStatus.Hidden:
                        lblStatus.Text = Resources.PostStatus_Hidden;
                        gridRow.Cells[0].CssClass = "hidden";
                        break;

                    case ForumStatus.Locked:
                        lblStatus.Text = Resources.PostStatus_Locked;
                        gridRow.Cells[0].CssClass = "locked";
                        break;

                    case ForumStatus.Visible:
                        lblStatus.Text = Resources.PostStatus_Visible;
                        gridRow.Cells[0].CssClass = "visible";
                        break;
                }

                IList posts = manager.GetForumPosts(((IForum)gridRow.DataItem).ID);

                ITextControl lastPostDate = (ITextControl)gridRow.FindControl("lastPostDate");
				ManageProfile lastPostAuthor = (ManageProfile)gridRow.FindControl("lastPostAuthor");
                ITextControl byText = (ITextControl)gridRow.FindControl("byText");
                Label noPosts = (Label)gridRow.FindControl("noPosts");
                IButtonControl goToPost = (IButtonControl)gridRow.FindControl("goToPost");
                goToPost.CommandName = "OpenThread";

                // The go-to link opens the thread of the latest post. When that post is itself a
                // thread, with Thread null, its own ID is used, so both cases give a thread ID for
                // ForumsGrid_RowCommand.
                if (posts.Count > 0)
                {
                    noPosts.Visible = false;
                    lastPostDate.Text = ((IPost)posts[0]).DateCreated.ToString();
                    lastPostAuthor.Username = ((IPost)posts[0]).Owner;
                    goToPost.CommandArgument = ((IPost)posts[0]).Thread == null ? ((IPost)posts[0]).ID.ToString() :  ((IPost)posts[0]).Thread.ID.ToString();
                }
                else
                {
                    (byText as WebControl).Visible = false;
                    noPosts.Visible = true;
                    lastPostAuthor.Visible = false;
                    (goToPost as WebControl).Visible = false;
                }
            }
        }

        /// <summary>
        /// Switches the last-post author panel of each thread row to read-only view mode before
        /// binding.
        /// </summary>
        private void AllThreads_RowCreated(object sender, GridViewRowEventArgs e)
        {
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				ManageProfile lastPostAuthor = (ManageProfile)e.Row.FindControl("lastPostAuthor");
				lastPostAuthor.Mode = ManageProfile.Modes.View;
			}
        }

        /// <summary>
        /// Fills one thread row. The first entry returned by GetPosts for the thread gives the last
        /// author, date and go-to target. When the thread has no replies, its own owner, date and
        /// ID are used. Both paths give the thread's ID, because a reply's Thread is this thread.
        /// </summary>
        private void AllThreads_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow gridRow = e.Row;

            if (gridRow.RowType == DataControlRowType.DataRow)
            {
                // last author, last date:

                IList posts = manager.GetPosts(((IPost)gridRow.DataItem).ID, true, false);
                ITextControl lastPostDate = (ITextControl)e.Row.FindControl("lastPostDate");
                ManageProfile lastPostAuthor = (ManageProfile)e.Row.FindControl("lastPostAuthor");
                LinkButton goToPost = (LinkButton)gridRow.FindControl("goToPost");
                goToPost.CommandName = "OpenThread";

                if (posts.Count > 0)
                {
                    lastPostAuthor.Username = ((IPost)posts[0]).Owner;
                    lastPostDate.Text = ((IPost)posts[0]).DateCreated.ToString();
                    goToPost.CommandArgument = ((IPost)posts[0]).Thread.ID.ToString();
                }
                else
                {
                    lastPostAuthor.Username = ((IPost)gridRow.DataItem).Owner;
                    lastPostDate.Text = ((IPost)e.Row.DataItem).DateCreated.ToString();
                    goToPost.CommandArgument = ((IPost)gridRow.DataItem).ID.ToString();
                }

                // created date
                ITextControl dateCreated = (ITextControl)gridRow.FindControl("dateCreated");
                dateCreated.Text = ((IPost)gridRow.DataItem).DateCreated.ToString();

                // The second cell's first child must be a LinkButton in the template, or this cast
                // throws. It carries the thread ID for the open command.
                LinkButton hlThreadOpen = (LinkButton)gridRow.Cells[1].Controls[0];

                // thread status
                ITextControl threadStatus = (ITextControl)gridRow.FindControl("threadStatus");

                // As in the forum grid, only the three thread statuses set the label and the first
                // cell's class.
                switch (((IPost)gridRow.DataItem).Status)
                {
                    case PostStatus.ThreadHidden:
                        threadStatus.Text = Resources.PostStatus_Hidden;
                        gridRow.Cells[0].CssClass = "hidden";
                        break;

                    case PostStatus.ThreadLocked:
                        threadStatus.Text = Resources.PostStatus_Locked;
                        gridRow.Cells[0].CssClass = "locked";
                        break;

                    case PostStatus.ThreadVisible:
                        threadStatus.Text = Resources.PostStatus_Visible;
                        gridRow.Cells[0].CssClass = "visible";
                        break;
                }

                // thread properties
                hlThreadOpen.CommandArgument = ((IPost)e.Row.DataItem).ID.ToString();
                // Locked threads get the fLocked class, and any other status clears it.
                hlThreadOpen.CssClass = ((IPost)gridRow.DataItem).Status == PostStatus.ThreadLocked ? "fLocked" : string.Empty ;
            }
        }

        /// <summary>
        /// Opens a thread from the thread list. The forum is taken from the post so later back
        /// navigation has a forum.
        /// </summary>
        private void AllThreads_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "OpenThread":
                    IPost p = manager.GetPost(new Guid(e.CommandArgument.ToString()));
                    selectedThreadID = p.ID;
                    selectedForumID = p.ForumID.ID;
					if (string.IsNullOrEmpty(singleThreadPage))
					{
						this.mode = Mode.SingleThread;
					}
					else
					{
						HttpContext.Current.Response.Redirect(singleThreadPage + "?mode=singleThread&thread=" + selectedThreadID.ToString());
					}
                    ChildControlsCreated = false;
                    break;
            }
        }

        /// <summary>
        /// Switches each post's profile panel to read-only view mode.
        /// </summary>
        private void AllPosts_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
				ManageProfile userProfile = (ManageProfile)item.FindControl("userProfile");
				userProfile.Mode = ManageProfile.Modes.View;
            }

        }


        /// <summary>
        /// Wires one reply's buttons and fills its author panel. Every bound post must have a
        /// Thread, because its status is read here. All three buttons are disabled when the forum
        /// or thread is locked. Reply always shows for anonymous users and needs Create permission
        /// for signed-in ones. Edit and delete show with the matching permission, or for the post's
        /// non-empty owner, because &amp;&amp; binds tighter than ||.
        /// </summary>
        private void AllPosts_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // reply button
                IButtonControl btnReply = (IButtonControl)item.FindControl("btnReply");
                // The reply's parent is this post, so the new reply's form quotes it.
                btnReply.CommandArgument = ((IPost)e.Item.DataItem).ID.ToString();
                btnReply.CommandName = "CreatePost";
                btnReply.Command += new CommandEventHandler(this.Button_Command);

                (btnReply as WebControl).Enabled = ((IPost)e.Item.DataItem).ForumID.Status != ForumStatus.Locked && ((IPost)e.Item.DataItem).Thread.Status != PostStatus.ThreadLocked;

                (btnReply as WebControl).Visible = HttpContext.Current.User.Identity.IsAuthenticated ? this.manager.GetPermission(CrudRights.Create).CheckDemand() : true;
                // edit button
                IButtonControl btnEdit = (IButtonControl)item.FindControl("btnEdit");
                btnEdit.CommandArgument = ((IPost)e.Item.DataItem).ID.ToString();
                btnEdit.CommandName = "EditPost";
                btnEdit.Command += new CommandEventHandler(this.Button_Command);

                (btnEdit as WebControl).Enabled = ((IPost)e.Item.DataItem).ForumID.Status != ForumStatus.Locked && ((IPost)e.Item.DataItem).Thread.Status != PostStatus.ThreadLocked;
                (btnEdit as WebControl).Visible = this.manager.GetPermission(CrudRights.Modify).CheckDemand() || ((IPost)item.DataItem).Owner == SecurityManager.GetCurrentUserName()
                    && !String.IsNullOrEmpty(((IPost)item.DataItem).Owner);

                // delete button
                IButtonControl btnDelete = (IButtonControl)item.FindControl("btnDelete");
                // The delete confirmation is added only when neither the thread nor the forum is
                // locked, which matches the cases where the button is enabled.
                btnDelete.CommandArgument = ((IPost)e.Item.DataItem).ID.ToString();
                btnDelete.CommandName = "DeletePost";
                btnDelete.Command += new CommandEventHandler(this.Button_Command);

                if (((IPost)e.Item.DataItem).Thread.Status != PostStatus.ThreadLocked && ((IPost)e.Item.DataItem).ForumID.Status != ForumStatus.Locked)
                {
                    (btnDelete as WebControl).Attributes["onclick"] = "return confirm('" + Resources.AreYouSurePosts + "');";
                }

                (btnDelete as WebControl).Enabled = ((IPost)e.Item.DataItem).ForumID.Status != ForumStatus.Locked && ((IPost)e.Item.DataItem).Thread.Status != PostStatus.ThreadLocked;
                (btnDelete as WebControl).Visible = this.manager.GetPermission(CrudRights.Delete).CheckDemand() || ((IPost)item.DataItem).Owner == SecurityManager.GetCurrentUserName() 
                    && !String.IsNullOrEmpty(((IPost)item.DataItem).Owner);

                // created date
                ITextControl postDate = (ITextControl)item.FindControl("postDate");
                postDate.Text = ((IPost)e.Item.DataItem).DateCreated.ToString();

                IPost post = (IPost)e.Item.DataItem;

                ManageProfile userProfile = (ManageProfile)item.FindControl("userProfile");

                ITextControl anonymousName = (ITextControl)e.Item.FindControl("anonymousName");
                ITextControl authorRole = (ITextControl)item.FindControl("authorRole2");
                ITextControl authorPostCount = (ITextControl)item.FindControl("authorPostCount2");
                ITextControl postContent = (ITextControl)item.FindControl("postContent");

                // Content is resolved and written as HTML, like the thread's top post.
                postContent.Text = LinkParser.ResolveLinks(post.Content, new GetItemUrl(ContentManager.ResolveItemUrl));

                // An empty owner means an anonymous post. It shows the anonymous name and blanks
                // the count and role, the same way CreateSingleThread handles the top post.
                if (String.IsNullOrEmpty(post.Owner))
                {
					userProfile.Visible = false;
					authorPostCount.Text = String.Empty;
					authorRole.Text = String.Empty;
					(anonymousName as WebControl).Visible = true;
                }
                else
                {
					userProfile.Username = post.Owner;
					(anonymousName as WebControl).Visible = false;
					IList posts = manager.GetPostsByAuthor(post.Owner);					
					authorPostCount.Text = posts.Count.ToString();					
					authorRole.Text = Roles.IsUserInRole(post.Owner, "Administrators") ? "Administrator" : String.Empty;
				}
            }
        }

        #endregion

        #region IEmptyControl Members
        /// <summary>
        /// Reports empty when no forum list has been bound on this instance or the category list
        /// has no entries. In the other views the list is never assigned, so those views also count
        /// as empty.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                if (allForumsDataSource == null || allForumsDataSource.Count == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the NoForums resource text as the message to show when the control is empty.
        /// </summary>
        public string SetEmptyControlDefaultMessage()
        {
            return Telerik.Forums.Resources.Messages.NoForums;
        }
        #endregion

        #region Container Templates

        /// <summary>
        /// Gives typed access to the controls of the forum-list template. Each control is found by
        /// its ID on first access and cached in its field.
        /// </summary>
        protected class AllForumsContainer : GenericContainer<Forums>
        {
            private Repeater forumsRepeater;
            private GridView uncategorized;
            private ITextControl uncategorizedHeader;

            public AllForumsContainer(Forums owner) : base(owner)
            {
            }

            public GridView Uncategorized
            {
                get
                {
                    if (uncategorized == null)
                    {
                        uncategorized = FindRequiredControl<GridView>("Uncategorized");
                    }
                    return uncategorized;
                }
            }
            /// <summary>
            /// The control found as uncategorizedHeader must implement ITextControl, or the cast
            /// throws InvalidCastException.
            /// </summary>
            public ITextControl UncategorizedHeader
            {
                get
                {
                    if (uncategorizedHeader == null)
                    {
                        uncategorizedHeader = (ITextControl)FindRequiredControl<Control>("uncategorizedHeader");
                    }
                    return uncategorizedHeader;
                }
            }

            public Repeater ForumsRepeater
            {
                get
                {
                    if (forumsRepeater == null)
                    {
                        forumsRepeater = FindRequiredControl<Repeater>("forumsRepeater");
                    }
                    return forumsRepeater;
                }
            }
        }

        /// <summary>
        /// Gives typed access to the thread-list template. Required controls are cached after the
        /// first lookup, and the message and empty-message controls are optional.
        /// </summary>
        public class SingleForumContainer : GenericContainer<Forums>
        {
            bool optionalLoaded;

            private GridView allThreads;
            private MessageControl msgCtrl;
            private IButtonControl newThreadButton1;
            private IButtonControl newThreadButton2;
            private IButtonControl backToForumsButton1;
            private IButtonControl backToForumsButton2;
            private ITextControl forumTitle;
            private ITextControl emptyMessage;

            public SingleForumContainer(Forums owner) : base(owner)
            {
            }

            public ITextControl ForumTitle
            {
                get
                {
                    if (forumTitle == null)
                    {
                        forumTitle = (ITextControl)this.FindRequiredControl<Control>("forumTitle");
                    }
                    return forumTitle;
                }
            }

            public IButtonControl BackToForumsButton1
            {
                get
                {
                    if (backToForumsButton1 == null)
                    {
                        backToForumsButton1 = (IButtonControl)this.FindRequiredControl<Control>("backToForumsButton1");
                    }
                    return backToForumsButton1;
                }
            }

            public IButtonControl BackToForumsButton2
            {
                get
                {
                    if (backToForumsButton2 == null)
                    {
                        backToForumsButton2 = (IButtonControl)this.FindRequiredControl<Control>("backToForumsButton2");
                    }
                    return backToForumsButton2;
                }
            }

            public IButtonControl NewThreadButton1
            {
                get
                {
                    if (newThreadButton1 == null)
                    {
                        newThreadButton1 = (IButtonControl)this.FindRequiredControl<Control>("newThreadButton1");
                    }
                    return newThreadButton1;
                }
            }

            public IButtonControl NewThreadButton2
            {
                get
                {
                    if (newThreadButton2 == null)
                    {
                        newThreadButton2 = (IButtonControl)this.FindRequiredControl<Control>("newThreadButton2");
                    }
                    return newThreadButton2;
                }
            }

            public GridView AllThreads
            {
                get
                {
                    if (allThreads == null)
                    {
                        allThreads = FindRequiredControl<GridView>("allThreads");
                    }
                    return allThreads;
                }
            }

            /// <summary>
            /// Null when the template has no emptyMessage control. CreateSingleForum checks for
            /// that before using it.
            /// </summary>
            public ITextControl EmptyMessage
            {
                get
                {
                    this.LoadOptionalControls();
                    return this.emptyMessage;
                }
            }
            
            /// <summary>
            /// Looks up the optional controls. The flag is set to false again here, so each
            /// EmptyMessage read repeats the lookup.
            /// </summary>
            private void LoadOptionalControls()
            {
                if (!this.optionalLoaded)
                {
                    // form controls:
                    this.msgCtrl = this.FindOptionalControl<MessageControl>("messageControl");
                    this.emptyMessage = (ITextControl) this.FindOptionalControl<Control>("emptyMessage");
                    this.optionalLoaded = false;
                }
            }
        }

        /// <summary>
        /// Gives typed access to the thread template: title, date, content, the top post's author
        /// panel, its action buttons, the reply buttons and the replies repeater. Each control is
        /// cached after the first lookup by ID.
        /// </summary>
        protected class SingleThreadContainer : GenericContainer<Forums>
        {
            private Repeater allPosts;
            private IButtonControl deleteThreadButton;
            private IButtonControl backToThreadsButton;
            private ITextControl threadTitle;
            private ITextControl threadContent;
            private ITextControl threadDate;
            private IButtonControl replyToThread;
            private IButtonControl editThreadButton;

			private ManageProfile userProfile;
			private ITextControl anonymousName;
            private ITextControl authorRole;
            private ITextControl authorPostCount;

            private IButtonControl postReplyButton1;
            private IButtonControl postReplyButton2;

            public SingleThreadContainer(Forums owner) : base(owner)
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
			/// The author panel is typed as ManageProfile because CreateSingleThread sets its Mode,
			/// template URL, user name and visibility.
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

        /// <summary>
        /// Gives typed access to the edit template. The editor, save, cancel and quote-author
        /// controls are required. The title box and quote editor are optional and are looked up
        /// together once.
        /// </summary>
        protected class EditPostContainer : GenericContainer<Forums>
        {
            bool optionalLoaded;
            private ITextControl threadTitle;
            private RadEditor quote;
            private RadEditor editor;
            private IButtonControl saveButton;
            private IButtonControl cancelButton;
            private ITextControl quoteAuthor;

            public EditPostContainer(Forums owner) : base(owner)
            {
            }

            public RadEditor Editor
            {
                get
                {
                    if (editor == null)
                    {
                        editor = this.FindRequiredControl<RadEditor>("editor");
                    }
                    return editor;
                }
            }

            public IButtonControl SaveButton
            {
                get
                {
                    if (saveButton == null)
                    {
                        saveButton = (IButtonControl)this.FindRequiredControl<Control>("saveButton");
                    }
                    return saveButton;
                }
            }

            public IButtonControl CancelButton
            {
                get
                {
                    if (cancelButton == null)
                    {
                        cancelButton = (IButtonControl)this.FindRequiredControl<Control>("cancelButton");
                    }
                    return cancelButton;
                }
            }

            public ITextControl ThreadTitle
            {
                get
                {
                    this.LoadOptionalControls();
                    return this.threadTitle;
                }
            }

            /// <summary>
            /// Null when the template has no tbQuote editor. CreateEditPostView and
            /// CreateThreadOrPost then skip quoting. QuoteAuthor is only read when this is
            /// non-null.
            /// </summary>
            public RadEditor Quote
            {
                get
                {
                    this.LoadOptionalControls();
                    return quote;
                }
            }

            public ITextControl QuoteAuthor
            {
                get
                {
                    if (quoteAuthor == null)
                    {
                        quoteAuthor = (ITextControl)this.FindRequiredControl<Control>("quoteAuthor");
                    }
                    return quoteAuthor;
                }
            }

            /// <summary>
            /// Finds tbThreadTitle as an editable text control and tbQuote as the editor type, both
            /// optional. It then sets the flag so later reads reuse the first result.
            /// </summary>
            private void LoadOptionalControls()
            {
                if (!optionalLoaded)
                {
                    this.threadTitle = (IEditableTextControl)this.FindControl(typeof(IEditableTextControl), "tbThreadTitle", false);
                    this.quote = (RadEditor)this.FindControl(typeof(RadEditor), "tbQuote", false);
                    this.optionalLoaded = true;
                }
            } 
        }

        #region Default templates

        /// <summary>
        /// Adds no controls. These four types serve as the fallback type arguments in the
        /// ControlUtils.GetTemplate calls above.
        /// </summary>
        private class DefaultAllForumsTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }

        private class DefaultSingleForumTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }

        private class DefaultSingleThreadTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }

        private class DefaultEditPostTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }
        #endregion

        #endregion

        #region Mode enumerator

        /// <summary>
        /// Values are stored in control state as the enum itself. AllForums, the first member, is
        /// the default. NewForum and ForumSettings have no branch in CreateChildControls.
        /// </summary>
        protected enum Mode
        {
            AllForums,
            SingleForum,
            NewForum,
            ForumSettings,
            SingleThread,
            CreateEditPost,
            CreateEditThread
        }

        #endregion
    }
}
