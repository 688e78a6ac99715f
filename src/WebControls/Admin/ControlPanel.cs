/*
 * Implements an administration panel for a forum module that shows one view at a time: the forum
 * list, categories, one forum's threads, one thread's posts, a thread or post editor, forum
 * settings or permissions. The current view is kept in a Display mode, and the selected forum,
 * thread, post and parent ids are kept in control state so they survive postbacks. On each build,
 * CreateChildControls reads the query string on a first load, makes or reuses a ForumManager for
 * the provider, and calls one Create... method for the mode. That method fills a template
 * (provider-supplied or default) into a typed container that finds the named child controls and
 * wires their commands and grid events. Command handlers change the selected ids and assign
 * DisplayMode, whose setter rebuilds the children so the next view appears in the same request.
 * Permission checks through manager.GetPermission(...).CheckDemand() and locked forum or thread
 * states decide which buttons and grid columns are shown or enabled.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Forums;
using Telerik.Framework.Web;
using Telerik.Security;
using Telerik.Security.WebControls;
using System.Collections.Generic;
using Telerik.Forums.Resources;
using Telerik.Web.UI;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Forums.WebControls;
using Telerik.Cms.Engine;
using System.Resources;
using System.Data.SqlClient;
using Telerik.Security.Permissions;
using Telerik.Forums.Security;
using Telerik.Personalization;

namespace Telerik.Forums.WebControls.Admin
{
    /// <summary>
    /// Composite admin panel for the forum module; it chooses one view from the Display mode and
    /// routes every button, grid and repeater command back into its own handlers. It sits in the
    /// panel framework through ControlPanelBase and is hidden from the designer toolbox.
    /// </summary>
    [ToolboxItem(false)]
    public class ControlPanel : Telerik.Web.ControlPanelBase
    {
        /// <summary>
        /// The views the panel can build. CreateChildControls maps several of them onto one
        /// builder: NewForum shares the forum list, and EditForum shares the forum thread view.
        /// </summary>
        public enum Display
        {
            AllForums,
            /// <summary>
            /// Category management grid, built by CreateAllCategories.
            /// </summary>
            AllCategories,
            /// <summary>
            /// Same list view as AllForums; the only difference is that the empty-state window
            /// stays hidden so the forum editor can be seen.
            /// </summary>
            NewForum,
            ForumSettings,
            /// <summary>
            /// Threads of the forum in selectedForumId.
            /// </summary>
            ViewForum,
            /// <summary>
            /// Posts of the thread in selectedThreadId.
            /// </summary>
            ViewThread,
            EditForum,
            /// <summary>
            /// Covers both creating a thread (selectedPostId empty) and editing one (selectedPostId
            /// set).
            /// </summary>
            EditThread,
            /// <summary>
            /// Covers both replying (selectedPostId empty, selectedParentId set) and editing an
            /// existing post.
            /// </summary>
            EditPost,
            Permissions
        }

        #region events

        /// <summary>
        /// Subscribers hear about some view changes only: saving a forum from either editor, and
        /// opening a forum, its settings or a thread from a grid. Transitions made in
        /// Button_Command do not raise it.
        /// </summary>
        [WebSysCategory("Action")]
        public event EventHandler<EventArgs> ModeChanged
        {
            add { base.Events.AddHandler(ControlPanel.EventModeChangedKey, value); }
            remove { base.Events.RemoveHandler(ControlPanel.EventModeChangedKey, value); }
        }

        /// <summary>
        /// Key into the control's Events list; one static instance is shared by all panels, so add,
        /// remove and OnModeChanged all find the same handler chain.
        /// </summary>
        private static object EventModeChangedKey = new object();

        #endregion

        #region private members

        /// <summary>
        /// Current view. It is saved in control state, so a postback starts from the view the user
        /// last saw.
        /// </summary>
        private Display mode = Display.AllForums;
        /// <summary>
        /// Forum provider name. It is saved in control state; when empty, CreateChildControls falls
        /// back to ForumManager.DefaultProviderName.
        /// </summary>
        private string providerName;
        /// <summary>
        /// Manager for providerName. It is built in CreateChildControls and reused while the
        /// provider name matches. It is also handed to every ObjectDataSource through
        /// dataSource_ObjectCreating.
        /// </summary>
        private ForumManager manager;
        /// <summary>
        /// Status text for the next view. It is not saved in control state, so it lasts one
        /// request; the Create... methods copy it into the container's message control.
        /// </summary>
        private string message;
        /// <summary>
        /// Success or error styling for message. It is applied only in OnPreRender for the
        /// list-style views.
        /// </summary>
        private MessageMode msgMode;
        /// <summary>
        /// Forum whose threads or settings are shown. Guid.Empty means no forum is selected, and
        /// Title then falls back to the generic headings.
        /// </summary>
        private Guid selectedForumId = Guid.Empty;
        /// <summary>
        /// Post or thread being edited. Guid.Empty means the editor creates a new item instead;
        /// CreateEditPostView and CreateThreadOrPost both branch on this.
        /// </summary>
        private Guid selectedPostId = Guid.Empty;
        /// <summary>
        /// Post being replied to. It supplies the quoted text and becomes the new post's Parent in
        /// CreateThreadOrPost.
        /// </summary>
        private Guid selectedParentId = Guid.Empty;
        /// <summary>
        /// Thread whose posts are shown. It also becomes the Thread of a new reply.
        /// </summary>
        private Guid selectedThreadId = Guid.Empty;

        /// <summary>
        /// Templates are loaded from the provider the first time a view is built and then reused
        /// for the life of this instance. Clear drops only tmpAll.
        /// </summary>
        private ITemplate tmpAll;
        private ITemplate tmpFrm;
        private ITemplate tmpPermissions;
        private ITemplate tmpEditPost;
        private ITemplate tmpThread;
        private ITemplate tmpCategories;
        /// <summary>
        /// Containers for the current view. Each Create... method replaces its own container, and
        /// handlers write messages into whichever one was just rebuilt.
        /// </summary>
        private AllCategoriesContainer cntCategories;
        private AllForumsContainer cntAll;
        private ForumContainer cntFrm;
        private EditPostContainer cntEditPost;
        private ThreadContainer cntThread;
        /// <summary>
        /// Forum editor for the list view. OnPreRender registers its client startup script only
        /// when it exists.
        /// </summary>
        private ForumEditor editor;
        private PostEditor postEditor;
        private PermissionsContainer cntPermissions;

        /// <summary>
        /// Post id set by the GoToPost command so item binding can tell which post was targeted.
        /// </summary>
        private string postAnchor;

        #endregion

        #region constructor

        /// <summary>
        /// Gives the base class a single command panel bound to this control.
        /// </summary>
        public ControlPanel()
        {
            base.commandPnls = new CommandPanel[] { new CommandPanel(this) };
        }

        #endregion

        #region properties

        /// <summary>
        /// Changing the provider first resets view and selection through Clear, then rebuilds. The
        /// rebuild makes a new manager because the stored manager's provider name no longer
        /// matches. Assigning the same name does nothing.
        /// </summary>
        public string ProviderName
        {
            get { return providerName; }
            set
            {
                if (providerName != value)
                {
                    Clear();
                    providerName = value;
                    RecreateChildControls();
                }
            }
        }

        /// <summary>
        /// Every assignment rebuilds the children at once, even when the value is unchanged.
        /// Handlers rely on this: after setting it they write messages into the freshly created
        /// container.
        /// </summary>
        public Display DisplayMode
        {
            get { return mode; }
            set
            {
                mode = value;
                RecreateChildControls();
            }
        }

        /// <summary>
        /// Unlike DisplayMode, setting this does not rebuild anything; the new id takes effect on
        /// the next child-control creation.
        /// </summary>
        public Guid SelectedForumId
        {
            get { return selectedForumId; }
            set { selectedForumId = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Builds a breadcrumb heading from the module title and the current context. It uses
        /// manager, which CreateChildControls assigns, so the children must already be built
        /// whenever a forum is selected.
        /// </summary>
        public override string Title
        {
            get
            {
                IForum selectedForum = null;
                // An empty id skips the lookup, so the second switch supplies a mode-only heading.
                if (selectedForumId != Guid.Empty)
                {
                    selectedForum = this.manager.GetForum(this.selectedForumId);
                }

                if (selectedForum != null)
                {
                    // With a forum known, the forum name is part of the path. For example,
                    // ViewForum on a forum named News gives ModuleTitle + " > News".
                    switch (mode)
                    {
                        case Display.ViewForum:
                        case Display.EditForum:
                            return Resources.Messages.ModuleTitle + " > " + selectedForum.Name;
                        case Display.ViewThread:
                            // The thread comes from selectedThreadId and its title is appended
                            // after the forum name.
                            IPost thread = this.manager.GetPost(this.selectedThreadId);
                            return Resources.Messages.ModuleTitle + " > " +selectedForum.Name + " > " + thread.Title;
                        case Display.ForumSettings:
                            return Messages.ModuleTitle + " > " + Messages.ForumSettingsTitle;
                        case Display.EditPost:
                            return Messages.ModuleTitle + " > " + Messages.EditPost;
                        case Display.EditThread:
                            return Messages.ModuleTitle + " > " + Messages.EditThread;
                        // NewForum, AllForums, AllCategories and Permissions reach this branch
                        // when a forum id is still set; they get the plain heading.
                        default:
                            return "Forums";
                    }
                }

                // No forum selected. Here EditThread can only mean creating a thread, so the
                // heading reads CreateThread rather than EditThread.
                switch (mode)
                {
                    case Display.AllForums:
                        return Messages.ModuleTitle + " > " + Messages.AllForums;
                    case Display.EditThread:
                        return Messages.ModuleTitle + " > " + Messages.CreateThread;
                    case Display.NewForum:
                        return Messages.ModuleTitle + " > " + Messages.NewForum;
                    case Display.Permissions:
                        return Messages.ModuleTitle + " > " + Messages.Permissions;
                    case Display.ViewForum:
                        return Resources.Messages.ModuleTitle + " > " + Resources.Messages.ViewForum;
                    case Display.AllCategories:
                        return Resources.Messages.ModuleTitle + " > " + Resources.Messages.Categories;
                }
                // Any mode not listed above (for example ForumSettings or EditPost without a
                // forum) ends here.
                return "Forums";
            }
        }

        #endregion

        /// <summary>
        /// Returns the panel to the forum list and forgets the selected forum and post.
        /// selectedParentId and selectedThreadId are left as they are. Clearing
        /// ChildControlsCreated makes the next EnsureChildControls build the list again; nothing is
        /// rebuilt immediately.
        /// </summary>
        private void Clear()
        {
            //reset current view
            mode = Display.AllForums;
            tmpAll = null;
            cntAll = null;
            selectedForumId = Guid.Empty;
            selectedPostId = Guid.Empty;

            //force child creation
            base.ChildControlsCreated = false;
        }

        #region ControlPanel members

        /// <summary>
        /// The panel writes no wrapper element of its own, so its children render directly into the
        /// surrounding markup.
        /// </summary>
        public override void RenderBeginTag( HtmlTextWriter writer )
        {
            //do nothing besides swallowing the tag
        }

        public override void RenderEndTag( HtmlTextWriter writer )
        {
            //do nothing besides swallowing the tag
        }

        #endregion

        /// <summary>
        /// Adds CssClass as the class attribute when one is set, after the base attributes.
        /// </summary>
        protected override void AddAttributesToRender( System.Web.UI.HtmlTextWriter writer )
        {
            base.AddAttributesToRender( writer );
            if ( !string.IsNullOrEmpty( CssClass ) )
            {
                writer.AddAttribute( HtmlTextWriterAttribute.Class, CssClass );
            }
        }

        /// <summary>
        /// Control state is used instead of view state, so the view and selected ids survive even
        /// where view state is turned off.
        /// </summary>
        protected override void OnInit( EventArgs e )
        {
            base.OnInit( e );

            if ( Page != null )
            {
                // Without this registration, ASP.NET never calls SaveControlState or
                // LoadControlState for this control.
                Page.RegisterRequiresControlState( this );
            }
        }

        /// <summary>
        /// Packs the base state and the persisted fields into a positional array. Templates,
        /// containers, message and msgMode are not included, so they live for one request only.
        /// </summary>
        protected override object SaveControlState()
        {
            //WARNING!!! 
            //when you add something here you must modify LoadControlState below

            return new object[]
				{
					base.SaveControlState(),
					providerName,
					selectedForumId,
					selectedPostId,
					selectedParentId,
					selectedThreadId,
					mode
				};
        }

        /// <summary>
        /// Unpacks by position in the same order SaveControlState writes; for example cs[6] is the
        /// mode. A mismatch between the two methods would throw on the cast.
        /// </summary>
        protected override void LoadControlState( object savedState )
        {
            // Null means nothing was saved, so the field defaults remain in effect.
            if ( savedState != null )
            {
                object[] cs = (object[])savedState;
                base.LoadControlState( cs[ 0 ] );
                providerName = (string)cs[ 1 ];
                selectedForumId = (Guid)cs[ 2 ];
                selectedPostId = (Guid)cs[ 3 ];
                selectedParentId = (Guid)cs[ 4 ];
                selectedThreadId = (Guid)cs[ 5 ];
                mode = (Display)cs[ 6 ];
            }
        }

        /// <summary>
        /// Runs each time the children are (re)built: on first demand, and again after DisplayMode,
        /// ProviderName or a handler clears ChildControlsCreated. It first settles the provider and
        /// manager, then applies query-string navigation on a first load, and finally dispatches to
        /// one builder for the current mode.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Each build starts from an empty tree, so controls from the previous view never
            // linger alongside the new one.
            Controls.Clear();
            // The provider query parameter is honoured only on the initial GET; on postbacks the
            // value restored from control state wins.
            if ( !Page.IsPostBack && !string.IsNullOrEmpty( Page.Request.QueryString[ "provider" ] ) )
            {
                providerName = Page.Request.QueryString[ "provider" ];
            }

            // An empty provider falls back to the default provider.
            if ( string.IsNullOrEmpty( providerName ) )
                providerName = ForumManager.DefaultProviderName;

            // Reuses the manager across rebuilds in the same request unless the provider has
            // changed.
            if ( manager == null || manager.Provider.Name != providerName )
            {
                manager = new ForumManager( providerName );
            }

            // The module-wide view permission object is read before dispatch; the Permissions view
            // checks ChangePermissions on it.
            var globalPermission = manager.GetPermission(CrudRights.View);

            // Query-string navigation applies only to the first, non-postback request, so later
            // clicks are not overridden by the URL.
            if ( Page != null && !Page.IsPostBack )
            {
                if ( !string.IsNullOrEmpty( Page.Request.QueryString[ "addNew" ] ) )
                {
                    // addNew=true opens the new-forum form only for users with Create permission.
                    // Anyone else stays on the list and sees the NoCreatePermissions error.
                    if ( Page.Request.QueryString[ "addNew" ] == "true")
                    {
                        if ( manager.GetPermission( CrudRights.Create ).CheckDemand())
                        {
                            //Here we don't have Forum selected that's why display should be NewForum
                            mode = Display.NewForum;
                        }
                        else
                        {
                            message = Messages.NoCreatePermissions;
                            msgMode = MessageMode.Error;
                        }
                    }
                }
                else
                {
                    // An id parameter opens that forum's threads. Malformed or missing values
                    // parse to Guid.Empty and are ignored.
                    Guid id = ParseGuid( Page.Request.QueryString[ "id" ] );
                    if ( id != Guid.Empty )
                    {
                        mode = Display.ViewForum;
                        selectedForumId = id;
                    }

                    // A tid parameter is checked after id and wins over it. For example,
                    // ?id=A&tid=T opens thread T, and the forum id is replaced by the forum that T
                    // belongs to.
                    Guid tid = ParseGuid( Page.Request.QueryString[ "tid" ] );
                    if ( tid != Guid.Empty )
                    {
                        mode = Display.ViewThread;
                        selectedThreadId = tid;
                        selectedForumId = manager.GetPost( tid ).ForumID.ID;
                    }

                }
            }

            // Picks the builder for the mode. Pairs of modes share a builder, and their
            // differences are handled inside it.
            switch ( mode )
            {
                // An unlisted value leaves the panel empty.
                default:
                    break;
                case Display.AllForums:
                case Display.NewForum:
                    CreateAllForums();
                    break;
                case Display.AllCategories:
                    CreateAllCategories();
                    break;
                case Display.EditThread:
                case Display.EditPost:
                    CreateEditPostView();
                    break;
                case Display.ViewForum:
                // EditForum is built exactly like ViewForum.
                case Display.EditForum:
                    CreateForumView();
                    break;
                case Display.ViewThread:
                    CreateThreadView();
                    break;
                case Display.ForumSettings:
                    CreateForumSettings();
                    break;
                case Display.Permissions:
                    // Only users with ChangePermissions on the module get an editable permission
                    // set; everyone else sees it read-only.
                    CreatePermissionsView( globalPermission.CheckDemand( CrudRights.ChangePermissions ) );
                    break;
            }
        }

        /// <summary>
        /// Converts query-string text to a Guid without throwing. Null, empty or malformed input
        /// gives Guid.Empty, which callers treat as absent. For example, "abc" raises
        /// FormatException inside and comes back as Guid.Empty.
        /// </summary>
        private static Guid ParseGuid( string value )
        {
            Guid result = Guid.Empty;
            if ( !string.IsNullOrEmpty( value ) )
            {
                try
                {
                    result = new Guid( value );
                }
                catch ( FormatException ) { }
                catch ( OverflowException ) { }
            }
            return result;
        }

        /// <summary>
        /// Runs after all command handlers, so message text set by a handler in this request can
        /// still be applied here.
        /// </summary>
        protected override void OnPreRender( EventArgs e )
        {
            // In the forum-list modes, message and its mode are pushed into the list container.
            // Only the other modes pass through base.OnPreRender.
            if ( mode == Display.AllForums || mode == Display.NewForum || mode == Display.ForumSettings )
            {
                if ( cntAll != null && cntAll.Message != null )
                {
                    cntAll.Message.Message = message;
                    cntAll.Message.Mode = msgMode;
                }
            }
            else
            {
                base.OnPreRender( e );
            }

            if ( Page != null )
            {
                // Loads the module's client script, which the create-forum links and the editor
                // startup call depend on.
                Page.ClientScript.RegisterClientScriptResource( typeof( ControlPanel ), "Telerik.Forums.Resources.Forums.js" );
                if ( editor != null )
                {
                    // When the list view built a forum editor, the client script is told the panel
                    // and editor client IDs so the editor can be shown from the create-forum link.
                    Page.ClientScript.RegisterStartupScript( GetType(), "create",
                        string.Format( "Forums.Create('{0}', '{1}');", ClientID, editor.ClientID ), true );
                    // Forces the editor element to display as a block in the rendered style.
                    editor.Style[ "display" ] = "block";
                }
                if ( postEditor != null )
                {
                    postEditor.Style[ "display" ] = "block";
                }
            }
        }

        /// <summary>
        /// Shows or hides the FAQ column from one global personalization setting. When the column
        /// is hidden, the work area is marked so its styling can widen. A template without a FAQ
        /// section is left untouched.
        /// </summary>
        private void SetFaqVisibility(FaqContainer faqContainer)
        {
            if (faqContainer.FaqSection != null)
            {
                // The setting is read globally rather than per user, and defaults to true, so the
                // FAQ shows unless it has been switched off.
                var showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                faqContainer.FaqSection.Visible = showFaq;
                if (!showFaq && faqContainer.WorkAreaSection != null)
                {
                    string workAreaCssClass = faqContainer.WorkAreaSection.Attributes["class"];
                    if (string.IsNullOrEmpty(workAreaCssClass))
                        workAreaCssClass = string.Empty;

                    // The class is appended once only. For example, "main" becomes "main
                    // noInfoColumn", an empty class becomes " noInfoColumn", and a rebuild does
                    // not add it twice.
                    if (!workAreaCssClass.Contains("noInfoColumn"))
                        workAreaCssClass += " noInfoColumn";

                    faqContainer.WorkAreaSection.Attributes["class"] = workAreaCssClass;
                }
            }
        }

        #region create child controls methods

        /// <summary>
        /// Builds the category list with a create-category form. It relies on the provider's
        /// template for the named controls, because the default template instantiates nothing.
        /// </summary>
        private void CreateAllCategories()
        {
            Controls.Clear();
            this.cntCategories = new AllCategoriesContainer( this );

            // Reuses the template already loaded by this instance, so the provider lookup happens
            // once.
            if ( tmpCategories == null )
            {
                tmpCategories = ControlUtils.GetTemplate<DefaultAllCategoriesTemplate>( this.manager.Provider.CtrlPnlAllCategoriesTemplate );
            }
            tmpCategories.InstantiateIn( this.cntCategories );

            Controls.Add( this.cntCategories );

            cntCategories.CreateCategoryButton.CommandName = "CreateCategory";
            // Create goes through Button_Command under the name CreateCategory.
            cntCategories.CreateCategoryButton.Command += new CommandEventHandler( Button_Command );

            // Without Create permission the button still renders but is disabled.
            if ( !manager.GetPermission( CrudRights.Create ).CheckDemand() )
                ( (WebControl)cntCategories.CreateCategoryButton ).Enabled = false;

            // The data source returns the panel's own manager through ObjectCreating, so
            // GetCategories runs against the current provider rather than a default-constructed
            // ForumManager.
            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "ContentDataSource";
            dataSource.TypeName = typeof( ForumManager ).FullName;

            dataSource.SelectMethod = "GetCategories";
            dataSource.SelectCountMethod = "SelectCount";
            dataSource.SortParameterName = "sortExpr";

            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler( dataSource_ObjectCreating );
            cntCategories.Controls.Add( dataSource );

            // Selects once up front to learn the row count; that count drives the grid's
            // visibility, the empty window and the title.
            IList categories = (IList)dataSource.Select();
            cntCategories.AllCategories.Visible = !( categories.Count == 0 );

            cntCategories.AllCategories.DataSourceID = dataSource.ID;
            cntCategories.AllCategories.RowCreated += new GridViewRowEventHandler( AllCategories_RowCreated );
            cntCategories.AllCategories.RowDataBound += new GridViewRowEventHandler( AllCategories_RowDataBound );
            cntCategories.AllCategories.RowCommand += new GridViewCommandEventHandler( AllCategories_RowCommand );

            // Columns 2 and 3 hold the rename and delete actions in the category grid; they
            // disappear without Modify or Delete permission.
            if ( !manager.GetPermission( CrudRights.Modify ).CheckDemand() )
                cntCategories.AllCategories.Columns[ 2 ].Visible = false;
            if ( !manager.GetPermission( CrudRights.Delete ).CheckDemand() )
                cntCategories.AllCategories.Columns[ 3 ].Visible = false;

            if ( !string.IsNullOrEmpty( message ) && cntCategories.Message != null )
            {
                cntCategories.Message.Message = message;
            }

            // The empty-state window appears only when there are no categories at all.
            cntCategories.EmptyWindow.Visible = ( categories.Count == 0 && mode == Display.AllCategories );

            if (categories.Count == 0 && mode == Display.AllCategories)
                cntCategories.Title.Text = string.Empty;

            SetFaqVisibility(this.cntCategories);
        }

        /// <summary>
        /// Builds the forum list: a hidden forum editor, the create buttons, one inner grid per
        /// category through a repeater, and a grid of forums without a category. Permission checks
        /// hide or disable actions, and the empty window decides between the welcome screen and the
        /// list.
        /// </summary>
        private void CreateAllForums()
        {
            Controls.Clear();

            //editors are reloaded on every page
            editor = new ForumEditor();
            editor.ID = "forumEditor";
            editor.ProviderName = providerName;
            editor.Saved += new EventHandler<ForumEditorEventArgs>( editor_Saved );
            editor.Canceled += new EventHandler<EventArgs>( editor_Canceled );
            // The editor is added before the list container and gets a fixed ID, so its posted
            // values and Saved or Canceled events map back to it on the postback.
            Controls.Add( editor );

            this.cntAll = new AllForumsContainer( this );

            //add the default template
            if ( tmpAll == null )
            {
                // The list template is cached in tmpAll; Clear resets it, so a provider change
                // loads the new provider's template.
                tmpAll = ControlUtils.GetTemplate<DefaultAllForumsTemplate>( manager.Provider.CtrlPnlAllForumsTemplate );
            }
            tmpAll.InstantiateIn( cntAll );

            Controls.Add( cntAll );

            //setup new forum button
            if ( manager.GetPermission( CrudRights.Create ).CheckDemand() )
            {
                // The create buttons open the editor on the client and return false, so no
                // postback happens. Only LinkButton, Button and ImageButton can carry the
                // attribute; any other control type in the template throws.
                if ( cntAll.CreateNewButton is LinkButton )
                {
                    ( (LinkButton)cntAll.CreateNewButton ).Attributes.Add( "onclick",
                        string.Format( "OnCreateNewForum('{0}');return false;", ( (Control)cntAll.CreateNewButton ).ClientID ) );
                }
                else
                    if ( cntAll.CreateNewButton is Button )
                    {
                        ( (Button)cntAll.CreateNewButton ).Attributes.Add( "onclick",
                            string.Format( "OnCreateNewForum('{0}');return false;", ( (Control)cntAll.CreateNewButton ).ClientID ) );
                    }
                    else
                        if ( cntAll.CreateNewButton is ImageButton )
                        {
                            ( (ImageButton)cntAll.CreateNewButton ).Attributes.Add( "onclick",
                                string.Format( "OnCreateNewForum('{0}');return false;", ( (Control)cntAll.CreateNewButton ).ClientID ) );
                        }
                        else
                            throw new Exception( Messages.Exception_InorrectCreateNewButtonType );

                if ( cntAll.CreateNewEmptyButton is LinkButton )
                {
                    ( (LinkButton)cntAll.CreateNewEmptyButton ).Attributes.Add( "onclick",
                        string.Format( "OnCreateNewForum('{0}');return false;", ( (Control)cntAll.CreateNewButton ).ClientID ) );
                }
                else
                    if ( cntAll.CreateNewEmptyButton is Button )
                    {
                        ( (Button)cntAll.CreateNewEmptyButton ).Attributes.Add( "onclick",
                            string.Format( "OnCreateNewForum('{0}');return false;", ( (Control)cntAll.CreateNewButton ).ClientID ) );
                    }
                    else
                        if ( cntAll.CreateNewEmptyButton is ImageButton )
                        {
                            ( (ImageButton)cntAll.CreateNewEmptyButton ).Attributes.Add( "onclick",
                                string.Format( "OnCreateNewForum('{0}');return false;", ( (Control)cntAll.CreateNewButton ).ClientID ) );
                        }
                        else
                            throw new Exception( Messages.Exception_IcorrectCreateNewEmptyButtonType );
            }
            else
            {
                ( (Control)cntAll.CreateNewButton ).Visible = false;
                // Without Create permission the main button is hidden. The empty-state button, if
                // the template has one, stays visible but disabled and shows the
                // NoCreatePermissions text.
                if ( cntAll.CreateNewEmptyButton != null )
                {
                    ( (WebControl)cntAll.CreateNewEmptyButton ).Enabled = false;
                    cntAll.CreateNewEmptyButton.Text = Messages.NoCreatePermissions;
                }
            }
            //Categories grid.
            IList categories = this.manager.GetCategories();

            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "ContentDataSource";
            dataSource.TypeName = typeof( ForumManager ).FullName;
            dataSource.SelectMethod = "GetCategories";
            dataSource.SelectCountMethod = "SelectCount";

            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler( dataSource_ObjectCreating );
            cntAll.Controls.Add( dataSource );

            // The repeater is bound directly to the list from GetCategories. Each item fills its
            // inner forum grid in CategoryRepeater_ItemDataBound.
            cntAll.CategoryRepeater.DataSource = categories;
            cntAll.CategoryRepeater.ItemDataBound += new RepeaterItemEventHandler( CategoryRepeater_ItemDataBound );
            cntAll.CategoryRepeater.ItemCreated += new RepeaterItemEventHandler( CategoryRepeater_ItemCreated );

            cntAll.CategoryRepeater.DataBind();

            IList items = manager.GetForumsUncategorized( false );
            // With no uncategorized forums the header text is blanked so an empty section shows no
            // caption.
            if ( items.Count == 0 )
            {
                cntAll.UncategorizedHeader.Text = string.Empty;
            }
            cntAll.Uncategorized.DataSource = items;
            cntAll.Uncategorized.RowCreated += new GridViewRowEventHandler( ForumsGrid_RowCreated );
            cntAll.Uncategorized.RowDataBound += new GridViewRowEventHandler( ForumsGrid_RowDataBound );
            cntAll.Uncategorized.RowCommand += new GridViewCommandEventHandler( ForumsGrid_RowCommand );
            cntAll.Uncategorized.DataBind();

            if ( !string.IsNullOrEmpty( message ) && cntAll.Message != null )
            {
                cntAll.Message.Message = message;
            }

            // The empty window needs both this list and the uncategorized list to be empty. For
            // example, with 0 forums it shows in AllForums mode but stays hidden in NewForum mode
            // so the editor is reachable.
            IList listItems = manager.GetForums( false );

            cntAll.EmptyWindow.Visible = ( listItems.Count == 0 && items.Count == 0 && mode != Display.NewForum );

            // In the uncategorized grid, column 0 is settings and column 1 is delete; they are
            // hidden without Modify or Delete permission.
            if ( !manager.GetPermission( CrudRights.Modify ).CheckDemand() )
                cntAll.Uncategorized.Columns[ 0 ].Visible = false;
            if ( !manager.GetPermission( CrudRights.Delete ).CheckDemand() )
                cntAll.Uncategorized.Columns[ 1 ].Visible = false;

            SetFaqVisibility(this.cntAll);
        }

        /// <summary>
        /// Shows the threads of selectedForumId, which must name an existing forum because its
        /// status is read below. Buttons are gated by permission and by the forum's lock state, and
        /// the thread grid is fed through an ObjectDataSource.
        /// </summary>
        private void CreateForumView()
        {
            Controls.Clear();

            this.cntFrm = new ForumContainer( this );

            //add the default template
            if ( tmpFrm == null )
            {
                tmpFrm = ControlUtils.GetTemplate<DefaultAllForumsTemplate>( manager.Provider.CtrlPnlForumThreadsTemplate );
            }
            tmpFrm.InstantiateIn( this.cntFrm );

            Controls.Add( this.cntFrm );

            // With Create permission, both new-thread buttons post back as NewThread; without it,
            // the main button is hidden and the empty-state button is disabled with an explanatory
            // text.
            if ( manager.GetPermission( CrudRights.Create ).CheckDemand() )
            {
                cntFrm.NewThreadButton.CommandName = "NewThread";
                cntFrm.NewThreadButton.Command += new CommandEventHandler( Button_Command );

                cntFrm.CreateNewEmptyButton.CommandName = "NewThread";
                cntFrm.CreateNewEmptyButton.Command += new CommandEventHandler( Button_Command );
            }
            else
            {
                ( (Control)cntFrm.NewThreadButton ).Visible = false;
                if ( cntFrm.CreateNewEmptyButton != null )
                {
                    ( (WebControl)( cntFrm.CreateNewEmptyButton ) ).Enabled = false;
                    cntFrm.CreateNewEmptyButton.Text = Messages.NoCreateThreadPermissions;
                }
            }

            // Settings are reachable only with Modify permission; otherwise the button, when
            // present, is hidden.
            if ( manager.GetPermission( CrudRights.Modify ).CheckDemand() )
            {
                cntFrm.ChangeSettingsButton.CommandName = "ForumSettings";
                cntFrm.ChangeSettingsButton.Command += new CommandEventHandler( Button_Command );
            }
            else if ( cntFrm.ChangeSettingsButton != null )
                ( (WebControl)cntFrm.ChangeSettingsButton ).Visible = false;

            // A locked forum accepts no new threads, so the button is disabled and gets an extra
            // "disabled" class for styling.
            var forum = manager.GetForum(selectedForumId);
            ( (WebControl)cntFrm.NewThreadButton ).Enabled = forum.Status != ForumStatus.Locked;
            if (forum.Status == ForumStatus.Locked)
                ( (WebControl)cntFrm.NewThreadButton ).CssClass += " disabled";

            ( (WebControl)cntFrm.CreateNewEmptyButton ).Enabled &= forum.Status != ForumStatus.Locked;

            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "ContentDataSource";
            dataSource.TypeName = typeof( ForumManager ).FullName;

            // GetForumThreads is called with the forum id and excludeHidden=false, so hidden
            // threads are listed for admins. The parameters are added as strings and converted in
            // dataSource_Selecting.
            dataSource.SelectMethod = "GetForumThreads";
            dataSource.SelectParameters.Add( "parentForumID", selectedForumId.ToString() );
            dataSource.SelectParameters.Add( "excludeHidden", false.ToString() );

            dataSource.SelectCountMethod = "SelectCount";

            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler( dataSource_ObjectCreating );
            dataSource.Selecting += new ObjectDataSourceSelectingEventHandler( dataSource_Selecting );
            cntFrm.Controls.Add( dataSource );

            cntFrm.AllThreads.DataSourceID = dataSource.ID;
            cntFrm.AllThreads.RowCommand += new GridViewCommandEventHandler( AllThreads2_RowCommand );
            cntFrm.AllThreads.RowDataBound += new GridViewRowEventHandler( AllThreads2_RowDataBound );
            cntFrm.AllThreads.RowCreated += new GridViewRowEventHandler( AllThreads2_RowCreated );

            if ( !string.IsNullOrEmpty( message ) && cntFrm.Message != null )
            {
                cntFrm.Message.Message = message;
            }

            // Column 0 of the thread grid is the delete action.
            if ( !manager.GetPermission( CrudRights.Delete ).CheckDemand() )
                cntFrm.AllThreads.Columns[ 0 ].Visible = false;

            // A direct Select gives the row count that decides whether the empty window shows.
            IList items = (IList)dataSource.Select();
            cntFrm.EmptyWindow.Visible = ( items.Count == 0 );
        }

        /// <summary>
        /// Builds the thread view: the opening post, its status selector, the action buttons and
        /// the repeater of replies. Each action is gated by permission, ownership and the lock
        /// state of both the thread and its forum. The thread named by selectedThreadId must exist.
        /// </summary>
        private void CreateThreadView()
        {
            Controls.Clear();

            this.cntThread = new ThreadContainer( this );

            if ( tmpThread == null )
            {
                tmpThread = ControlUtils.GetTemplate<DefaultThreadTemplate>( manager.Provider.CtrlPnlThreadPostsTemplate );
            }
            tmpThread.InstantiateIn( this.cntThread );

            Controls.Add( this.cntThread );

            IPost thread = manager.GetPost( this.selectedThreadId );

            // The title is HTML-encoded before display, whereas the content below is shown with
            // its links resolved.
            cntThread.ThreadTitle.Text = HttpUtility.HtmlEncode(thread.Title);

            cntThread.BackToAllThreads.CommandName = "BackToAllThreads";
            cntThread.BackToAllThreads.Command += new CommandEventHandler( Button_Command );

            // The dropdown values are fixed strings that ThreadStatus_SelectedIndexChanged maps
            // back to PostStatus values; both places must use the same spellings.
            string[] availableThreadStatus = { "Visible", "Hidden", "Locked" };
            cntThread.ThreadStatus.DataSource = availableThreadStatus;

            // A status outside the three thread states leaves no value preselected.
            switch ( thread.Status )
            {
                case PostStatus.ThreadVisible:
                    cntThread.ThreadStatus.SelectedValue = "Visible"; break;
                case PostStatus.ThreadHidden:
                    cntThread.ThreadStatus.SelectedValue = "Hidden"; break;
                case PostStatus.ThreadLocked:
                    cntThread.ThreadStatus.SelectedValue = "Locked"; break;
            }

            cntThread.ThreadStatus.DataBind();
            cntThread.ThreadStatus.SelectedIndexChanged += new EventHandler( ThreadStatus_SelectedIndexChanged );
            // The status can be changed only with Modify permission and while the forum is not
            // locked; a locked thread can still be unlocked here.
            cntThread.ThreadStatus.Enabled = this.manager.GetPermission( CrudRights.Modify ).CheckDemand() && thread.ForumID.Status != ForumStatus.Locked;

            cntThread.PostReplyButton1.CommandName = "ReplyToThread";
            cntThread.PostReplyButton2.CommandName = "ReplyToThread";

            // Reply buttons carry the thread id, which Button_Command uses as the parent of the
            // new post.
            cntThread.PostReplyButton1.CommandArgument = thread.ID.ToString();
            cntThread.PostReplyButton2.CommandArgument = thread.ID.ToString();

            cntThread.PostReplyButton1.Command += new CommandEventHandler( Button_Command );
            cntThread.PostReplyButton2.Command += new CommandEventHandler( Button_Command );

            ( (WebControl)cntThread.PostReplyButton1 ).Visible = manager.GetPermission( CrudRights.Create ).CheckDemand();
            ( (WebControl)cntThread.PostReplyButton2 ).Visible = manager.GetPermission( CrudRights.Create ).CheckDemand();

            ( (WebControl)cntThread.PostReplyButton1 ).Enabled = thread.ForumID.Status != ForumStatus.Locked && thread.Status != PostStatus.ThreadLocked;
            ( (WebControl)cntThread.PostReplyButton2 ).Enabled = thread.ForumID.Status != ForumStatus.Locked && thread.Status != PostStatus.ThreadLocked;
            // Replies are blocked when either the forum or the thread is locked; the "disabled"
            // class lets the buttons look inactive.
            if (thread.ForumID.Status == ForumStatus.Locked || thread.Status == PostStatus.ThreadLocked)
            {
                ( (WebControl)cntThread.PostReplyButton1 ).CssClass += " disabled";
                ( (WebControl)cntThread.PostReplyButton2 ).CssClass += " disabled";
            }
            cntThread.DeleteThreadButton.CommandName = "DeletePost";
            cntThread.DeleteThreadButton.Command += new CommandEventHandler( Button_Command );
            cntThread.DeleteThreadButton.CommandArgument = thread.ID.ToString();
            // The confirmation prompt is added only while deletion is allowed, so disabled buttons
            // do not prompt.
            if ( thread.Status != PostStatus.ThreadLocked && thread.ForumID.Status != ForumStatus.Locked )
            {
                ( (LinkButton)cntThread.DeleteThreadButton ).Attributes[ "onclick" ] = "return confirm('" + Messages.AreYouSurePosts + "');";
            }
            ( (WebControl)cntThread.DeleteThreadButton ).Visible = this.manager.GetPermission( CrudRights.Delete ).CheckDemand() ||
                thread.Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty( thread.Owner );
            ( (WebControl)cntThread.DeleteThreadButton ).Enabled = thread.ForumID.Status != ForumStatus.Locked && thread.Status != PostStatus.ThreadLocked;

            // Stored content keeps links in an unresolved form; ResolveLinks turns them into page
            // URLs for display.
            cntThread.ThreadContent.Text = LinkParser.ResolveLinks(thread.Content, ContentManager.ResolveItemUrl);
            cntThread.ThreadDate.Text = thread.DateCreated.ToString();

            cntThread.EditThreadButton.CommandName = "EditThread";
            cntThread.EditThreadButton.CommandArgument = thread.ID.ToString();
            cntThread.EditThreadButton.Command += new CommandEventHandler( Button_Command );
            ( (WebControl)cntThread.EditThreadButton ).Visible = manager.GetPermission( CrudRights.Modify ).CheckDemand() ||
                thread.Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty( thread.Owner );
            ( (WebControl)cntThread.EditThreadButton ).Enabled = thread.ForumID.Status != ForumStatus.Locked && thread.Status != PostStatus.ThreadLocked;

            cntThread.ReplyToThreadButton.CommandName = "ReplyToThread";
            cntThread.ReplyToThreadButton.CommandArgument = thread.ID.ToString();
            cntThread.ReplyToThreadButton.Command += new CommandEventHandler( Button_Command );
            ( (WebControl)cntThread.ReplyToThreadButton ).Visible = manager.GetPermission( CrudRights.Create ).CheckDemand();
            ( (WebControl)cntThread.ReplyToThreadButton ).Enabled = thread.ForumID.Status != ForumStatus.Locked && thread.Status != PostStatus.ThreadLocked;

            cntThread.UserProfile.Mode = Telerik.Security.WebControls.ManageProfile.Modes.Normal;

            // The author's IP is shown only to users in the Administrators role.
            cntThread.AuthorIP.Text = thread.AuthorIP;
            ( (WebControl)cntThread.AuthorIP ).Visible = Roles.IsUserInRole("Administrators");

            // An empty owner marks an anonymous post: the profile, post count and role are hidden
            // and the anonymous name is shown.
            if ( string.IsNullOrEmpty( thread.Owner ) )
            {
                cntThread.UserProfile.Visible = false;
                cntThread.AuthorPostCount.Text = string.Empty;
                cntThread.AuthorRole.Text = string.Empty;
                ( (WebControl)cntThread.AnonymousName ).Visible = true;
            }
            else
            {
                cntThread.UserProfile.Username = thread.Owner;
                ( (WebControl)cntThread.AnonymousName ).Visible = false;

                // The post count is the number of posts GetPostsByAuthor returns for that owner,
                // and the role text is filled only for administrators.
                IList authorPosts = manager.GetPostsByAuthor( thread.Owner );

                cntThread.AuthorPostCount.Text = authorPosts.Count.ToString();
                cntThread.AuthorRole.Text = Roles.IsUserInRole( thread.Owner, "Administrators" ) ? "Administrator" : string.Empty;
            }

            //create and activate a data source control for the thread
            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "ContentDataSource";
            dataSource.TypeName = typeof( ForumManager ).FullName;
            // GetPosts is called with descending=false and visibleOnly=false, so replies appear
            // oldest first and hidden ones are included for moderation.
            dataSource.SelectMethod = "GetPosts";
            dataSource.SelectParameters.Add( "parentID", this.selectedThreadId.ToString() );
            dataSource.SelectParameters.Add( "descending", TypeCode.Boolean, false.ToString() );
            dataSource.SelectParameters.Add( "visibleOnly", TypeCode.Boolean, false.ToString() );
            dataSource.SelectCountMethod = "SelectCount";
            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler( dataSource_ObjectCreating );
            dataSource.Selecting += new ObjectDataSourceSelectingEventHandler( dataSource_Selecting );
            cntThread.Controls.Add( dataSource );

            IList posts = (IList)dataSource.Select();
            // The repeater is hidden when the thread has no replies.
            cntThread.AllPosts.Visible = !( posts.Count == 0 );
            cntThread.AllPosts.DataSource = posts;
            cntThread.AllPosts.ItemCreated += new RepeaterItemEventHandler( AllPosts_ItemCreated );
            cntThread.AllPosts.ItemDataBound += new RepeaterItemEventHandler( AllPosts_ItemDataBound );
            // RepeaterCommandEventArgs derives from CommandEventArgs, so reply, edit, delete and
            // status commands from every post row share Button_Command.
            cntThread.AllPosts.ItemCommand += new RepeaterCommandEventHandler(Button_Command);
            cntThread.AllPosts.DataBind();

            if ( !string.IsNullOrEmpty( message ) && cntThread.Message != null )
            {
                cntThread.Message.Message = message;
            }
        }

        /// <summary>
        /// Maps the chosen dropdown text back to a thread status, saves it, and rebuilds the thread
        /// view so the buttons reflect the new lock state. An unknown value leaves the status
        /// unchanged but still saves.
        /// </summary>
        private void ThreadStatus_SelectedIndexChanged( object sender, EventArgs e )
        {
            IPost thread = this.manager.GetPost( this.selectedThreadId );

            switch ( cntThread.ThreadStatus.SelectedValue )
            {
                case "Visible":
                    thread.Status = PostStatus.ThreadVisible;
                    break;
                case "Hidden":
                    thread.Status = PostStatus.ThreadHidden;
                    break;
                case "Locked":
                    thread.Status = PostStatus.ThreadLocked;
                    break;
            }

            manager.SavePost( thread );
            this.DisplayMode = Display.ViewThread;
        }

        /// <summary>
        /// Runs for every item, including after a postback, so the profile mode is set on each data
        /// row before it renders. Header and footer rows have no profile control and are skipped.
        /// </summary>
        private void AllPosts_ItemCreated( object sender, RepeaterItemEventArgs e )
        {
            if ( e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem )
            {
                ManageProfile profile = (ManageProfile)e.Item.FindControl( "userProfile" );
                profile.Mode = ManageProfile.Modes.Normal;
            }
        }

        /// <summary>
        /// Forum settings reuse the forum editor, bound to selectedForumId and not wrapped in any
        /// template, so no FAQ or message container exists in this view.
        /// </summary>
        private void CreateForumSettings()
        {
            Controls.Clear();

            ForumEditor ed = new ForumEditor();
            ed.ProviderName = ProviderName;
            ed.ForumId = selectedForumId;
            ed.Saved += new EventHandler<ForumEditorEventArgs>( forumEditor_Saved );
            ed.Canceled += new EventHandler<EventArgs>( forumEditor_Canceled );
            Controls.Add( ed );
        }

        /// <summary>
        /// Assigns the mode field directly and clears ChildControlsCreated, so the forum view is
        /// built on the next EnsureChildControls instead of immediately.
        /// </summary>
        private void forumEditor_Canceled( object sender, EventArgs e )
        {
            mode = Display.ViewForum;
            base.ChildControlsCreated = false;
        }

        /// <summary>
        /// The editor reports the saved forum's id, which becomes the selection before the forum
        /// view is rebuilt and listeners hear ModeChanged.
        /// </summary>
        private void forumEditor_Saved( object sender, ForumEditorEventArgs e )
        {
            selectedForumId = e.ForumId;
            mode = Display.ViewForum;
            OnModeChanged( EventArgs.Empty );
            base.ChildControlsCreated = false;
        }

        /// <summary>
        /// Configures one reply row: its action buttons carry the post id and follow the same
        /// permission, ownership and lock rules as the thread's own buttons. The moderation toggle
        /// and the author block are filled in the same pass.
        /// </summary>
        private void AllPosts_ItemDataBound( object sender, RepeaterItemEventArgs e )
        {
            RepeaterItem item = e.Item;

            bool isAnchored = postAnchor == ( (IPost)e.Item.DataItem ).ID.ToString();

            IButtonControl deletePost = (IButtonControl)item.FindControl( "btnDelete" );
            deletePost.CommandArgument = ( (IPost)e.Item.DataItem ).ID.ToString();
            // Reply deletion is confirmed only while neither the thread nor the forum is locked.
            if ( ( (IPost)e.Item.DataItem ).Thread.Status != PostStatus.ThreadLocked && ( (IPost)e.Item.DataItem ).ForumID.Status != ForumStatus.Locked )
            {
                ( (WebControl)deletePost ).Attributes[ "onclick" ] = "return confirm('" + Messages.AreYouSurePosts + "');";
            }
            ( (WebControl)deletePost ).Enabled =
                ( (IPost)e.Item.DataItem ).ForumID.Status != ForumStatus.Locked &&
                ( (IPost)e.Item.DataItem ).Thread.Status != PostStatus.ThreadLocked;

            ( (WebControl)deletePost ).Visible = this.manager.GetPermission( CrudRights.Delete ).CheckDemand() ||
                ( (IPost)item.DataItem ).Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty( ( (IPost)item.DataItem ).Owner );

            IButtonControl editPost = (IButtonControl)item.FindControl( "btnEdit" );
            editPost.CommandArgument = ( (IPost)e.Item.DataItem ).ID.ToString();
            ( (WebControl)editPost ).Enabled =
                ( (IPost)e.Item.DataItem ).ForumID.Status != ForumStatus.Locked &&
                ( (IPost)e.Item.DataItem ).Thread.Status != PostStatus.ThreadLocked;
            ( (WebControl)editPost ).Visible = this.manager.GetPermission( CrudRights.Modify ).CheckDemand() ||
                ( (IPost)item.DataItem ).Owner == SecurityManager.GetCurrentUserName() && !string.IsNullOrEmpty( ( (IPost)item.DataItem ).Owner );

            IButtonControl replyPost = (IButtonControl)item.FindControl( "btnReply" );
            replyPost.CommandArgument = ( (IPost)e.Item.DataItem ).ID.ToString();
            ( (WebControl)replyPost ).Enabled =
                ( (IPost)e.Item.DataItem ).ForumID.Status != ForumStatus.Locked &&
                ( (IPost)e.Item.DataItem ).Thread.Status != PostStatus.ThreadLocked;
            ( (WebControl)replyPost ).Visible = this.manager.GetPermission( CrudRights.Create ).CheckDemand();

            ITextControl postDate = (ITextControl)item.FindControl( "postDate" );
            postDate.Text = ( (IPost)e.Item.DataItem ).DateCreated.ToString();

            ITextControl postContent = (ITextControl)item.FindControl( "Content" );
            postContent.Text = LinkParser.ResolveLinks(((IPost)e.Item.DataItem).Content, ContentManager.ResolveItemUrl);

            ITextControl statusMessage = (ITextControl)item.FindControl( "statusMessage" );
            // The moderation line appears only in forums that moderate posts, and only for users
            // with Modify permission.
            if ( ( (IPost)e.Item.DataItem ).ForumID.ModeratePosts && this.manager.GetPermission( CrudRights.Modify ).CheckDemand() )
            {
                ( (WebControl)statusMessage ).Visible = true;
                ITextControl statusLabel = (ITextControl)item.FindControl( "lblStatus" );
                IButtonControl statusButton = (IButtonControl)item.FindControl( "btnStatus" );
                ( statusButton ).CommandName = "ChangeModStatus";
                ( statusButton ).CommandArgument = ( (IPost)e.Item.DataItem ).ID.ToString();
                ( (WebControl)statusButton ).Enabled = this.manager.GetPermission( CrudRights.Modify ).CheckDemand() &&
                    ( (IPost)e.Item.DataItem ).ForumID.Status != ForumStatus.Locked &&
                    ( (IPost)e.Item.DataItem ).Thread.Status != PostStatus.ThreadLocked;

                // The button text names the opposite state: a visible post offers the hidden
                // action and vice versa, matching the toggle in ChangeModStatus.
                switch ( ( (IPost)e.Item.DataItem ).Status )
                {
                    case PostStatus.PostVisible:
                        statusLabel.Text = Messages.PostStatus_Visible;
                        statusButton.Text = Messages.PostStatusButton_Hidden;
                        break;
                    case PostStatus.PostHidden:
                        statusLabel.Text = Messages.PostStatus_Hidden;
                        statusButton.Text = Messages.PostStatusButton_Visible;
                        break;
                }
            }
            else
                ( (WebControl)statusMessage ).Visible = false;

            IPost post = (IPost)e.Item.DataItem;
            ManageProfile profile = (ManageProfile)item.FindControl( "userProfile" );
            ITextControl anonUsername = (ITextControl)e.Item.FindControl( "anonymousName" );
            ITextControl authorRole = (ITextControl)item.FindControl( "authorRole2" );
            ITextControl authorPostCount = (ITextControl)item.FindControl( "authorPostCount2" );
            ITextControl authorIP = (ITextControl)item.FindControl("authorIP");
            authorIP.Text = post.AuthorIP;
            ( (WebControl)authorIP ).Visible = Roles.IsUserInRole("Administrators");

            // Same anonymous-versus-owner split as the thread header, using the row's own
            // controls.
            if ( string.IsNullOrEmpty( post.Owner ) )
            {
                profile.Visible = false;
                authorPostCount.Text = string.Empty;
                authorRole.Text = string.Empty;
                ( (WebControl)anonUsername ).Visible = true;
            }
            else
            {
                profile.Username = post.Owner;
                ( (WebControl)anonUsername ).Visible = false;

                IList posts = manager.GetPostsByAuthor( post.Owner );

                authorPostCount.Text = posts.Count.ToString();
                authorRole.Text = Roles.IsUserInRole( post.Owner, "Administrators" ) ? "Administrator" : string.Empty;
            }
        }

        /// <summary>
        /// Builds the editor for the current mode, choosing one of four provider templates by mode
        /// and by whether selectedPostId names an existing item. For example, EditPost with an
        /// empty selectedPostId loads the create-post template. The template is reloaded on every
        /// build rather than cached.
        /// </summary>
        private void CreateEditPostView()
        {
            //Create the edit post view
            Controls.Clear();

            cntEditPost = new EditPostContainer( this );

            //add the default template
            if ( mode == Display.EditThread )
            {
                if ( selectedPostId != Guid.Empty )
                {
                    tmpEditPost = ControlUtils.GetTemplate<DefaultEditThreadTemplate>( manager.Provider.CtrlPnlEditThreadTemplate );
                }
                else
                {
                    tmpEditPost = ControlUtils.GetTemplate<DefaultCreateThreadTemplate>( manager.Provider.CtrlPnlCreateThreadTemplate );
                }
            }
            else if ( mode == Display.EditPost )
            {
                if ( selectedPostId != Guid.Empty )
                {
                    tmpEditPost = ControlUtils.GetTemplate<DefaultEditPostTemplate>( manager.Provider.CtrlPnlEditPostTemplate );
                }
                else
                {
                    tmpEditPost = ControlUtils.GetTemplate<DefaultCreatePostTemplate>( manager.Provider.CtrlPnlCreatePostTemplate );
                }
            }

            tmpEditPost.InstantiateIn( cntEditPost );

            // Every cancel control posts back as CancelEditPost, which returns to the thread or
            // the forum depending on the mode.
            cntEditPost.CancelButton1.Command += new CommandEventHandler( Button_Command );
            cntEditPost.CancelButton1.CommandName = "CancelEditPost";
            cntEditPost.CancelAndGoBack.Command += new CommandEventHandler( Button_Command );
            cntEditPost.CancelAndGoBack.CommandName = "CancelEditPost";
            if ( mode == Display.EditThread )
            {
                // Editing an existing thread preloads its content and title and also wires the
                // second save and cancel pair. When creating, only the first pair is used.
                if ( selectedPostId != Guid.Empty )
                {
                    // The final true argument is passed here and in the other editor loads but not
                    // when displaying content.
                    cntEditPost.Editor.Content = LinkParser.ResolveLinks(this.manager.GetPost(selectedPostId).Content, ContentManager.ResolveItemUrl, (ResolveUrl)null, true);
                    cntEditPost.ThreadTitle.Text = this.manager.GetPost( this.selectedPostId ).Title;
                    cntEditPost.SaveButton2.Command += new CommandEventHandler( Button_Command );
                    cntEditPost.SaveButton2.CommandName = "CreateThread";
                    cntEditPost.CancelButton2.CommandName = "CancelEditPost";
                    cntEditPost.CancelButton2.Command += new CommandEventHandler( Button_Command );
                }
                cntEditPost.SaveButton1.CommandName = "CreateThread";
            }
            else if ( mode == Display.EditPost )
            {
                // A reply quotes its parent post, when the template has a quote editor. The quoted
                // text is wrapped in a quote div that starts with "<author> said:" and ends with
                // the closing blockquote and div, and an empty owner is shown as Anonymous.
                if ( cntEditPost.Quote != null )
                {
                    IPost quotedPost = manager.GetPost( selectedParentId );
                    cntEditPost.Quote.Content = LinkParser.ResolveLinks(quotedPost.Content, ContentManager.ResolveItemUrl, (ResolveUrl)null, true);
                    string author = string.IsNullOrEmpty( quotedPost.Owner ) ? "Anonymous" : quotedPost.Owner;
                    cntEditPost.QuoteAuthor.Text = string.Format( Messages.QuoteAuthor, author );
                    string quoteAdd = "<div class=\"quote\"><p>" + author + " " + Messages.Said + ":</p><blockquote>";

                    cntEditPost.Quote.Content = cntEditPost.Quote.Content.Insert(0, quoteAdd);
                    cntEditPost.Quote.Content = cntEditPost.Quote.Content.Insert(cntEditPost.Quote.Content.Length, "</blockquote></div>");
                }
                // When editing a reply, any earlier quote is cut out of the saved content so the
                // main editor holds only the user's own text, and the quote moves back into the
                // quote editor.
                if ( selectedPostId != Guid.Empty )
                {
                    string content = LinkParser.ResolveLinks(this.manager.GetPost(selectedPostId).Content, ContentManager.ResolveItemUrl, (ResolveUrl)null, true);
                    string oldQuote = string.Empty;

                    int quoteStartIndex = content.IndexOf( "<div class=\"quote\">" );
                    // The span runs from the first quote div to the last closing blockquote plus
                    // the 19 characters of "</blockquote></div>". For example, for content made of
                    // a quote followed by "Thanks", the editor gets "Thanks" and the quote editor
                    // gets the whole div.
                    int quoteEndIndex = content.LastIndexOf( "</blockquote>" ) + "</blockquote></div>".Length;

                    if ( quoteStartIndex > -1 && quoteEndIndex > -1 )
                    {
                        oldQuote = content.Substring( quoteStartIndex, ( quoteEndIndex - quoteStartIndex ) );

                        quoteStartIndex = content.IndexOf( "<div class=\"quote\">" );
                        quoteEndIndex = content.LastIndexOf( "</blockquote>" ) + "</blockquote></div>".Length;

                        content = content.Remove( quoteStartIndex, quoteEndIndex - quoteStartIndex );
                    }
                    cntEditPost.Editor.Content = content;
                    if ( cntEditPost.Quote != null )
                    {
                        cntEditPost.Quote.Content = oldQuote;
                    }

                    cntEditPost.SaveButton2.Command += new CommandEventHandler( Button_Command );
                    cntEditPost.SaveButton2.CommandName = "CreatePost";
                    cntEditPost.CancelButton2.CommandName = "CancelEditPost";
                    cntEditPost.CancelButton2.Command += new CommandEventHandler( Button_Command );
                }

                cntEditPost.SaveButton1.CommandName = "CreatePost";
            }

            // The first save button is wired in every mode, so both create and edit forms post
            // back through Button_Command.
            cntEditPost.SaveButton1.Command += new CommandEventHandler( Button_Command );
            SetFaqVisibility(this.cntEditPost);

            Controls.Add( cntEditPost );
        }

        /// <summary>
        /// Saves the editor's content as a new or existing thread or reply. Afterwards
        /// selectedThreadId points at the thread that now holds the item, so the following
        /// ViewThread shows it.
        /// </summary>
        private void CreateThreadOrPost( bool isThread )
        {
            IForum selectedForum = manager.GetForum( selectedForumId );

            //creating a new thread
            IPost post;
            // An empty selectedPostId means create: date, forum, current user and client IP are
            // set only for new items, so edits keep their original author and time.
            if ( selectedPostId == Guid.Empty )
            {
                post = manager.CreatePost();
                post.DateCreated = DateTime.Now;
                post.ForumID = selectedForum;
                post.Owner = SecurityManager.GetCurrentUserName();
                post.AuthorIP = Page.Request.UserHostAddress;
            }
            else //editing
            {
                post = manager.GetPost( selectedPostId );
            }

            if ( isThread )
            {
                // Threads are top-level: they have no parent or thread. A new thread starts
                // visible, and an edited one keeps its status.
                post.Content = LinkParser.UnresolveLinks(cntEditPost.Editor.Content);
                post.Parent = null;
                post.Thread = null;
                post.Title = cntEditPost.ThreadTitle.Text;
                post.Status = selectedPostId == Guid.Empty ? PostStatus.ThreadVisible : post.Status;
            }
            else
            {
                //our editor can't handle quote so we keep them here
                string oldQuote = ( cntEditPost.Quote != null ) ? cntEditPost.Quote.Content : string.Empty;

                // The quote editor's text is put back in front of the user's text. The two were
                // split in CreateEditPostView, so saving joins them again before links are
                // unresolved for storage.
                post.Content = LinkParser.UnresolveLinks( oldQuote + cntEditPost.Editor.Content);
                post.Parent = manager.GetPost( selectedParentId );
                post.Thread = manager.GetPost( selectedThreadId );
                post.Title = null;
                // The reply's status comes from the forum's moderation setting on every save, for
                // new and edited replies alike: hidden when moderated, visible otherwise.
                post.Status = selectedForum.ModeratePosts ? PostStatus.PostHidden : PostStatus.PostVisible;
            }

            manager.SavePost( post );

            // A reply yields its thread's id and a thread yields its own id. For example, saving a
            // new thread with id X sets selectedThreadId to X.
            selectedThreadId = post.Thread != null ? post.Thread.ID : post.ID;
        }

        /// <summary>
        /// Shows the module's permission set in the provider template or a default. allowUpdate
        /// decides whether it can be edited.
        /// </summary>
        private void CreatePermissionsView( bool allowUpdate )
        {
            Controls.Clear();

            if ( tmpPermissions == null )
            {
                tmpPermissions = ControlUtils.GetTemplate<DefaultPermissionsTemplate>( manager.Provider.CtrlPnlPermissionsTemplate );
            }
            cntPermissions = new PermissionsContainer( this );
            tmpPermissions.InstantiateIn( cntPermissions );

            // The handler is attached before the control is added to the tree, so an update posted
            // back in this request still raises it.
            cntPermissions.PermissionSet.Updating += new CancelEventHandler( PermissionSet_Updating );

            Controls.Add( cntPermissions );

            cntPermissions.PermissionSet.Item = manager.Permissions;
            cntPermissions.PermissionSet.Enabled = allowUpdate;

            if ( !string.IsNullOrEmpty( message ) && cntPermissions.Message != null )
            {
                cntPermissions.Message.Message = message;
            }

            SetFaqVisibility(this.cntPermissions);
        }

        /// <summary>
        /// Records a confirmation both in the field and on the visible message control, so it
        /// survives a later rebuild in the same request.
        /// </summary>
        private void PermissionSet_Updating( object sender, CancelEventArgs e )
        {
            this.message = Resources.Messages.PermissionsChanged_Message;
            this.cntPermissions.Message.Message = this.message;
        }

        #endregion

        #region events

        /// <summary>
        /// Central handler for most buttons and for the post repeater. Each case updates the
        /// selected ids, then assigns DisplayMode, which rebuilds the children. Messages are set
        /// after that assignment so they land on the freshly built container. Arguments are parsed
        /// with new Guid, which throws FormatException on malformed text.
        /// </summary>
        private void Button_Command( object sender, CommandEventArgs e )
        {
            switch ( e.CommandName )
            {
                case "CreateCategory":
                    var category = manager.CreateCategory( cntCategories.CategoryName.Text );
                    // Comparison is case-insensitive through ToLower, so "Uncategorized" is
                    // refused as well, keeping the name the list view uses for forums without a
                    // category.
                    if ( category.Name.ToLower() != "uncategorized")
                    {
                        try
                        {
                            // A DbException from the save is reported as a duplicate name and
                            // keeps the current view.
                            manager.SaveCategory( category );
                            DisplayMode = Display.AllCategories;
                            cntCategories.Message.Message = Messages.CreateCategorySuccess;
                            cntCategories.Message.Mode = MessageMode.Success;
                        }
                        catch ( System.Data.Common.DbException )
                        {
                            cntCategories.Message.Message = Messages.DuplicateCategory;
                            cntCategories.Message.Mode = MessageMode.Error;
                        }
                    }
                    else
                    {
                        cntCategories.Message.Message = Messages.CategoryUncategorized;
                        cntCategories.Message.Mode = MessageMode.Error;
                    }
                    break;

                case "NewForum":
                    // Clear is called before DisplayMode, so the list is built fresh with no forum
                    // or post selected.
                    Clear();
                    DisplayMode = Display.NewForum;
                    break;

                case "Back":
                    Clear();
                    DisplayMode = Display.AllForums;
                    break;

                case "BackToAllThreads":
                    DisplayMode = Display.ViewForum;
                    break;

                case "NewThread":
                    // Both ids are emptied so the editor builds the create-thread form, and Cancel
                    // later knows to return to the forum.
                    selectedPostId = Guid.Empty;
                    selectedThreadId = Guid.Empty;
                    DisplayMode = Display.EditThread;
                    break;

                case "CreateThread":
                    // Saving sets selectedThreadId, so the thread view opens on the item just
                    // written.
                    CreateThreadOrPost( true );
                    DisplayMode = Display.ViewThread;
                    cntThread.Message.Message = Messages.ThreadSaved_Message;
                    cntThread.Message.Mode = MessageMode.Success;
                    break;

                case "CreatePost":
                    CreateThreadOrPost( false );
                    // The parent is cleared once the reply is saved, so a later editor does not
                    // quote it again.
                    selectedParentId = Guid.Empty;
                    DisplayMode = Display.ViewThread;

                    // Moderated forums hold new replies hidden, so the message says the post
                    // awaits moderation instead of confirming it.
                    IForum selectedForum = manager.GetForum(selectedForumId);
                    cntThread.Message.Message = selectedForum.ModeratePosts ? Messages.PostSentForModeration : 
                        Messages.PostSaved_Message;
                    cntThread.Message.Mode = MessageMode.Success;
                    break;

                case "ReplyToThread":
                    // Replying to the thread uses the thread itself as parent; selectedThreadId
                    // already names it.
                    selectedParentId = new Guid( e.CommandArgument.ToString() );
                    selectedPostId = Guid.Empty;
                    DisplayMode = Display.EditPost;
                    break;

                case "ReplyToPost":
                    // Replying to a post makes it the parent and takes the thread from the post,
                    // so the reply lands in the right thread.
                    selectedParentId = new Guid( e.CommandArgument.ToString() );
                    selectedPostId = Guid.Empty;
                    IPost post = this.manager.GetPost( new Guid( e.CommandArgument.ToString() ) );
                    selectedThreadId = post.Thread.ID;
                    DisplayMode = Display.EditPost;
                    break;

                case "DeletePost":
                    IPost threadToDelete = this.manager.GetPost( new Guid( e.CommandArgument.ToString() ) );
                    // An item without a parent is a thread; deleting it leaves nothing to show, so
                    // the view falls back to the forum list with the thread's title in the
                    // message.
                    bool isThreadDeleted = ( threadToDelete.Parent == null );
                    this.manager.DeletePost( threadToDelete.ID );

                    // The post list is rebound right after the delete so the removed reply is no
                    // longer shown.
                    cntThread.AllPosts.DataSource = manager.GetPosts( selectedThreadId, false, false );
                    cntThread.AllPosts.DataBind();

                    if ( isThreadDeleted )
                    {
                        DisplayMode = Display.ViewForum;
                        cntFrm.Message.Message = string.Format(Messages.ThreadDeleted_Message, threadToDelete.Title); 
                    }
                    else
                    {
                        cntThread.Message.Message = Messages.PostDeleted_Message;
                    }
                    break;

                case "EditPost":
                    // Editing a reply keeps its parent as selectedParentId, so the quote editor
                    // and the saved Parent stay the same.
                    selectedParentId = this.manager.GetPost( new Guid( e.CommandArgument.ToString() ) ).Parent.ID;
                    selectedPostId = new Guid( e.CommandArgument.ToString() );
                    DisplayMode = Display.EditPost;
                    break;

                case "EditThread":
                    selectedPostId = new Guid( e.CommandArgument.ToString() );
                    DisplayMode = Display.EditThread;
                    break;

                case "CancelEditPost":
                    // && binds tighter than ||: EditPost always returns to the thread, and
                    // EditThread returns to the thread only when one is selected. For example,
                    // cancelling a new thread with selectedThreadId empty goes back to the forum.
                    if ( mode == Display.EditPost || mode == Display.EditThread && this.selectedThreadId != Guid.Empty )
                        DisplayMode = Display.ViewThread;
                    else if ( mode == Display.EditThread && this.selectedThreadId == Guid.Empty )
                        DisplayMode = Display.ViewForum;
                    break;

                case "ChangeModStatus":
                    IPost changePost = this.manager.GetPost( new Guid( e.CommandArgument.ToString() ) );
                    // Toggles between visible and hidden; any other status is saved unchanged.
                    switch ( changePost.Status )
                    {
                        case PostStatus.PostVisible:
                            changePost.Status = PostStatus.PostHidden; break;
                        case PostStatus.PostHidden:
                            changePost.Status = PostStatus.PostVisible; break;
                    }
                    manager.SavePost( changePost );
                    DisplayMode = Display.ViewThread;
                    break;

                case "ForumSettings":
                    DisplayMode = Display.ForumSettings;
                    break;
            }
        }

        /// <summary>
        /// Hands every data source the panel's own manager, so selects use the current provider and
        /// no second manager is constructed.
        /// </summary>
        private void dataSource_ObjectCreating( object sender, ObjectDataSourceEventArgs e )
        {
            e.ObjectInstance = this.manager;
        }

        private void dataSource_Selecting( object sender, ObjectDataSourceSelectingEventArgs e )
        {
            //the ID parameters are added as strings, which Mono's data source does not turn into Guids
            foreach ( string name in new string[] { "parentForumID", "parentID" } )
            {
                if ( e.InputParameters[ name ] is string )
                    e.InputParameters[ name ] = new Guid( (string)e.InputParameters[ name ] );
            }
        }

        /// <summary>
        /// Raises ModeChanged using the handlers stored under EventModeChangedKey; with no
        /// subscribers, nothing happens.
        /// </summary>
        private void OnModeChanged( EventArgs e )
        {
            EventHandler<EventArgs> eh = ( EventHandler<EventArgs> )Events[ ControlPanel.EventModeChangedKey ];
            if ( eh != null )
            {
                eh( this, e );
            }
        }

        /// <summary>
        /// A saved forum becomes the selection, and the success message is carried in fields until
        /// OnPreRender writes it into the rebuilt list.
        /// </summary>
        private void editor_Saved( object sender, ForumEditorEventArgs e )
        {
            selectedForumId = e.ForumId;
            message = Messages.ForumSaved;
            msgMode = MessageMode.Success ;
            OnModeChanged( EventArgs.Empty );
            DisplayMode = Display.AllForums;
        }

        /// <summary>
        /// Clear resets the mode and selection and forces the list to be rebuilt on the next build.
        /// </summary>
        private void editor_Canceled( object sender, EventArgs e )
        {
            mode = Display.AllForums;
            Clear();
        }

        /// <summary>
        /// Runs for rows recreated from view state on postbacks too, so the confirmation prompt and
        /// profile mode are present before any row command fires.
        /// </summary>
        private void ForumsGrid_RowCreated( object sender, GridViewRowEventArgs e )
        {
            if ( e.Row.RowType == DataControlRowType.DataRow )
            {
                LinkButton delete = ( LinkButton )e.Row.FindControl( "btnDeleteForum" );
                ( delete ).Attributes[ "onclick" ] = "return confirm('" + Messages.AreYouSurePosts + "');";

                ManageProfile profile = ( ManageProfile )e.Row.FindControl( "lastPostAuthor" );
                profile.Mode = ManageProfile.Modes.Normal;
            }
        }

        /// <summary>
        /// Row commands from the uncategorized grid and from every category's inner grid. Opening
        /// or changing a forum selects it, switches the view and notifies listeners.
        /// </summary>
        private void ForumsGrid_RowCommand( object sender, GridViewCommandEventArgs e )
        {
            switch ( e.CommandName )
            {
                case "OpenForum":
                    selectedForumId = new Guid( e.CommandArgument.ToString() );
                    DisplayMode = Display.ViewForum;
                    //we must make all child controls to be reloaded
                    //well may not the best idea, but we do it now
                    base.ChildControlsCreated = false;
                    OnModeChanged( EventArgs.Empty );
                    break;
                case "DeleteForum":
                    manager.DeleteForum( new Guid( e.CommandArgument.ToString() ) );
                    // After a delete, the current view is rebuilt on the next build so the forum
                    // disappears from the list.
                    base.ChildControlsCreated = false;
                    break;
                case "Settings":
                    selectedForumId = new Guid( e.CommandArgument.ToString() );
                    DisplayMode = Display.ForumSettings;
                    base.ChildControlsCreated = false;
                    OnModeChanged( EventArgs.Empty );
                    break;
                case "OpenThread":
                    // The thread's forum is taken from the post, so the breadcrumb and Back
                    // navigation point at the right forum.
                    IPost post = manager.GetPost(new Guid(e.CommandArgument.ToString())); 
                    selectedThreadId = post.ID;
                    selectedForumId = post.ForumID.ID;
                    this.DisplayMode = Display.ViewThread;
                    base.ChildControlsCreated = false;
                    OnModeChanged(EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Binds one forum row: every action carries the forum id, the status cell gets a CSS
        /// class, and the last-post column is filled from the forum's posts.
        /// </summary>
        private void ForumsGrid_RowDataBound( object sender, GridViewRowEventArgs e )
        {
            GridViewRow row = e.Row;
            if ( row.RowType == DataControlRowType.DataRow )
            {
                LinkButton openForum = ( LinkButton )row.FindControl( "btnOpenForum" );
                openForum.CommandArgument = ( (IForum)row.DataItem ).ID.ToString();

                LinkButton forumSettings = ( LinkButton )row.FindControl( "btnForumSettings" );
                forumSettings.CommandArgument = ( (IForum)row.DataItem ).ID.ToString();

                LinkButton deleteForum = ( LinkButton )row.FindControl( "btnDeleteForum" );
                deleteForum.CommandArgument = ( (IForum)row.DataItem ).ID.ToString();

                // Only the first entry of GetForumPosts is used, as the row's last post.
                IList posts = manager.GetForumPosts( ( (IForum)row.DataItem ).ID );

                // Cell 2 is styled by forum status, with one class per state.
                switch ( ( (IForum)row.DataItem ).Status )
                {
                    case ForumStatus.Hidden:
                        row.Cells[ 2 ].CssClass = "hidden";
                        break;
                    case ForumStatus.Locked:
                        row.Cells[ 2 ].CssClass = "locked";
                        break;
                    case ForumStatus.Visible:
                        row.Cells[ 2 ].CssClass = "visible";
                        break;
                }

                ITextControl lastPostDate = ( ITextControl )row.FindControl( "lastPostDate" );
                ManageProfile lastPostAuthor = ( ManageProfile )row.FindControl( "lastPostAuthor" );
                Label noPosts = ( Label )row.FindControl( "noPosts" );
                ITextControl by = ( ITextControl )row.FindControl( "byText" );
                IButtonControl goToPost = ( IButtonControl )row.FindControl( "goToPost" );
                goToPost.CommandName = "OpenThread";

                if ( posts.Count > 0 )
                {
                    noPosts.Visible = false;
                    lastPostDate.Text = ( (IPost)posts[ 0 ] ).DateCreated.ToString();
                    lastPostAuthor.Username = ( (IPost)posts[ 0 ] ).Owner;
                    // A post without a Thread is itself a thread, so its own id is used; otherwise
                    // the link opens the containing thread.
                    goToPost.CommandArgument = ( (IPost)posts[ 0 ] ).Thread == null ? 
                        ( (IPost)posts[ 0 ] ).ID.ToString() : ( ( (IPost)posts[ 0 ] ).Thread.ID.ToString() );
                }
                else
                {
                    ( (WebControl)by ).Visible = false;
                    noPosts.Visible = true;
                    lastPostAuthor.Visible = false;
                }
            }
        }

        /// <summary>
        /// Attaches grid handlers for each category's inner grid as the item is created, which also
        /// happens on postbacks, so row commands keep reaching ForumsGrid_RowCommand.
        /// </summary>
        private void CategoryRepeater_ItemCreated( object sender, RepeaterItemEventArgs e )
        {
            RepeaterItem item = e.Item;
            if ( item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem )
            {
                GridView forums = ( GridView )item.FindControl( "inner" );
                forums.RowCreated += new GridViewRowEventHandler( ForumsGrid_RowCreated );
                forums.RowCommand += new GridViewCommandEventHandler( ForumsGrid_RowCommand );
                forums.RowDataBound += new GridViewRowEventHandler( ForumsGrid_RowDataBound );
            }
        }

        /// <summary>
        /// Fills one category's inner grid with its forums, passing false as the manager's second
        /// argument. A category without forums hides its whole repeater item.
        /// </summary>
        private void CategoryRepeater_ItemDataBound( object sender, RepeaterItemEventArgs e )
        {
            RepeaterItem item = e.Item;
            if ( item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem )
            {
                GridView forums = ( GridView )item.FindControl( "inner" );

                IList nestedList = manager.GetForums( ( (ICategory)item.DataItem ).ID, false );
                if ( nestedList.Count <= 0 ) item.Visible = false;
                forums.DataSource = nestedList;
                forums.DataBind();

                // The inner grids follow the same column rule as the uncategorized grid: column 0
                // needs Modify, column 1 needs Delete.
                if ( !manager.GetPermission( CrudRights.Modify ).CheckDemand() )
                    forums.Columns[ 0 ].Visible = false;
                if ( !manager.GetPermission( CrudRights.Delete ).CheckDemand() )
                    forums.Columns[ 1 ].Visible = false;
            }
        }

        /// <summary>
        /// Adds the delete confirmation on every created row, including rows restored on postback.
        /// A template without the delete button is skipped.
        /// </summary>
        private void AllCategories_RowCreated( object sender, GridViewRowEventArgs e )
        {
            if ( e.Row.RowType == DataControlRowType.DataRow )
            {
                LinkButton delete = e.Row.FindControl( "btnDeleteCategory" ) as LinkButton;
                if ( delete != null )
                {
                    delete.Attributes[ "onclick" ] = "return confirm('" + Messages.AreYouSureCategories + "');";
                }
            }
        }

        /// <summary>
        /// Binds one category row: delete carries the id, and the rename popup and its text box are
        /// set up per row.
        /// </summary>
        private void AllCategories_RowDataBound( object sender, GridViewRowEventArgs e )
        {
            GridViewRow row = e.Row;
            if ( row.RowType == DataControlRowType.DataRow )
            {
                LinkButton deleteCategory = ( LinkButton )row.FindControl( "btnDeleteCategory" );
                deleteCategory.CommandArgument = ( (ICategory)row.DataItem ).ID.ToString();

                LinkButton renameButton = ( LinkButton )e.Row.FindControl( "renameButton" );
                ICategory rawCat = (ICategory)e.Row.DataItem;
                // The popup id is built from the category name, JavaScript-encoded so quotes in
                // the name cannot break the script.
                renameButton.Attributes[ "onclick" ] = "ToggleDiv('renamePopup" + HttpUtility.JavaScriptStringEncode( rawCat.Name ) + "'); return false;";

                IEditableTextControl txtCategoryName = ( IEditableTextControl )e.Row.FindControl( "tbCategoryName" );
                txtCategoryName.Text = rawCat.Name;

                LinkButton submitRename = ( LinkButton )e.Row.FindControl( "btnSubmitRename" );
                submitRename.CommandName = "RenameCategory";
                // The rename argument packs id and row as "<id>:<rowIndex>", for example "<id>:2",
                // so the handler can find the text box in that row.
                submitRename.CommandArgument = (( (ICategory)e.Row.DataItem ).ID.ToString() + ':' + e.Row.RowIndex.ToString());
                // Each row gets its own validation group named after the category, so the
                // required-field check on one row never blocks another row's rename.
                submitRename.ValidationGroup = rawCat.Name;

                RequiredFieldValidator rfvRename = (RequiredFieldValidator)e.Row.FindControl( "rfvRename" );
                rfvRename.ValidationGroup = rawCat.Name;
            }
        }

        /// <summary>
        /// Handles delete and rename from the category grid.
        /// </summary>
        private void AllCategories_RowCommand( object sender, GridViewCommandEventArgs e )
        {
            switch ( e.CommandName )
            {
                case "DeleteCategory":
                    manager.DeleteCategory( new Guid( e.CommandArgument.ToString() ) );
                    base.ChildControlsCreated = false;
                    break;
                case "RenameCategory":
                    string argument = e.CommandArgument.ToString();
                    // Splits at the first colon: the id is on the left and the row index on the
                    // right. Guid text contains no colon, so the split point is unambiguous.
                    int split = argument.IndexOf( ':' );
                    Guid id = new Guid( argument.Substring( 0, split ) );
                    int rowIndex = int.Parse( argument.Substring( split + 1, argument.Length - split - 1 ) );

                    IEditableTextControl nameControl = (IEditableTextControl)
                        cntCategories.AllCategories.Rows[ rowIndex ].FindControl( "tbCategoryName" );
                    string name = nameControl.Text;

                    // Renaming to any casing of "uncategorized" is refused, matching the rule in
                    // CreateCategory.
                    if ( name.ToLower() != "uncategorized")
                    {
                        ICategory temp = manager.GetCategory( id );
                        string currCatName = temp.Name;

                        temp.Name = name;

                        try
                        {
                            // Saving first rebuilds the categories view; a DbException on a
                            // duplicate name keeps the old view and shows an error instead.
                            manager.SaveCategory( temp );
                            DisplayMode = Display.AllCategories;
                            cntCategories.Message.Message = Messages.RenameSuccess;
                            cntCategories.Message.Mode = MessageMode.Success;
                        }
                        catch ( System.Data.Common.DbException )
                        {
                            cntCategories.Message.Message = Messages.DuplicateCategory;
                            cntCategories.Message.Mode = MessageMode.Error;
                        }
                        finally
                        {
                            // The text box in the row found above gets the old name back whether
                            // the save succeeded or failed.
                            nameControl.Text = currCatName;
                        }
                    }

                    else
                    {
                        cntCategories.Message.Message = Messages.CategoryUncategorized;
                        cntCategories.Message.Mode = MessageMode.Error;
                    }
                    break;
            }
        }

        /// <summary>
        /// On each created row, including postback rows, sets the profile mode and disables delete
        /// when the selected forum is locked. Each row looks the forum up again.
        /// </summary>
        private void AllThreads2_RowCreated( object sender, GridViewRowEventArgs e )
        {
            if ( e.Row.RowType == DataControlRowType.DataRow )
            {
                IButtonControl delete = ( LinkButton )e.Row.FindControl( "btnDeleteThread" );


                ManageProfile profile = ( ManageProfile )e.Row.FindControl( "lastPostAuthor" );
                profile.Mode = ManageProfile.Modes.Normal;

                //Disable the delete button if the thread is for a locked forum
                ( (WebControl)delete ).Enabled = manager.GetForum( this.selectedForumId ).Status != ForumStatus.Locked;
            }
        }

        /// <summary>
        /// Binds one thread row: delete and select carry the thread id, the status text and cell
        /// class follow the thread's state, and the last-post column is filled.
        /// </summary>
        private void AllThreads2_RowDataBound( object sender, GridViewRowEventArgs e )
        {
            GridViewRow row = e.Row;

            if ( row.RowType == DataControlRowType.DataRow )
            {
                LinkButton delete = ( LinkButton )row.FindControl( "btnDeleteThread" );
                delete.CommandArgument = ( (IPost)row.DataItem ).ID.ToString();
                // In a locked forum no confirmation is added; instead the action cell gets a class
                // marking delete as unavailable.
                if ( ( (IPost)row.DataItem ).ForumID.Status != ForumStatus.Locked )
                {
                    ( delete ).Attributes[ "onclick" ] = "return confirm('" + Messages.AreYouSurePosts + "');";
                }
                else
                {
                    ( ( DataControlFieldCell )( delete ).Parent ).CssClass = "gridActions deleteDis";
                }

                LinkButton selectThread = ( LinkButton )row.FindControl( "btnSelectThread" );
                selectThread.CommandArgument = ( (IPost)row.DataItem ).ID.ToString();
                // The title is HTML-encoded before it becomes link text.
                selectThread.Text = HttpUtility.HtmlEncode( ( (IPost)row.DataItem ).Title );

                ITextControl threadStatus = ( ITextControl )row.FindControl( "threadStatus" );

                // Cell 1 gets a class for the thread's state, and the status text shows the
                // matching message.
                switch ( ( (IPost)row.DataItem ).Status )
                {
                    case PostStatus.ThreadVisible:
                        threadStatus.Text = Messages.PostStatus_Visible;
                        row.Cells[ 1 ].CssClass = "visible";
                        break;
                    case PostStatus.ThreadLocked:
                        threadStatus.Text = Messages.PostStatus_Locked;
                        row.Cells[ 1 ].CssClass = "locked";
                        break;
                    case PostStatus.ThreadHidden:
                        threadStatus.Text = Messages.PostStatus_Hidden;
                        row.Cells[ 1 ].CssClass = "hidden";
                        break;
                }

                ITextControl threadDate = ( ITextControl )row.FindControl( "dateCreated" );
                threadDate.Text = ( (IPost)row.DataItem ).DateCreated.ToString();

                ITextControl lastPostDate = ( ITextControl )row.FindControl( "lastPostDate" );
                ManageProfile lastPostAuthor = ( ManageProfile )row.FindControl( "lastPostAuthor" );
                // GetPosts is called with descending=true, so the first entry is the newest reply.
                IList posts = manager.GetPosts( ( (IPost)row.DataItem ).ID, true, false );

                IButtonControl goToPost = ( IButtonControl )row.FindControl( "goToPost" );
                goToPost.CommandName = "OpenThread";

                // A thread without replies shows its own date and owner, and its link opens the
                // thread itself.
                if ( posts.Count > 0 )
                {
                    lastPostDate.Text = ( (IPost)posts[ 0 ] ).DateCreated.ToString();
                    lastPostAuthor.Username = ( (IPost)posts[ 0 ] ).Owner;
                    goToPost.CommandArgument = ( (IPost)posts[ 0 ] ).Thread.ID.ToString();
                }
                else
                {
                    lastPostDate.Text = ( (IPost)row.DataItem ).DateCreated.ToString();
                    lastPostAuthor.Username = ( (IPost)row.DataItem ).Owner;
                    goToPost.CommandArgument = ( (IPost)row.DataItem ).ID.ToString();
                }
            }
        }

        /// <summary>
        /// Row commands from the thread grid: open a thread, delete a thread, or jump to a post.
        /// </summary>
        private void AllThreads2_RowCommand( object sender, GridViewCommandEventArgs e )
        {
            switch ( e.CommandName )
            {
                case "OpenThread":
                    IPost thread = manager.GetPost( new Guid( e.CommandArgument.ToString() ) );
                    selectedThreadId = thread.ID;
                    selectedForumId = thread.ForumID.ID;
                    this.DisplayMode = Display.ViewThread;
                    base.ChildControlsCreated = false;
                    OnModeChanged( EventArgs.Empty );
                    break;
                case "DeleteThread":
                    IPost post = this.manager.GetPost( new Guid( e.CommandArgument.ToString() ) );

                    // The grid is rebound straight after the delete before the forum view is
                    // rebuilt, and the deleted thread's title goes into the message.
                    this.manager.DeletePost( post.ID );
                    this.cntFrm.AllThreads.DataBind();
                    this.DisplayMode = Display.ViewForum;

                    this.cntFrm.Message.Message = string.Format(Messages.ThreadDeleted_Message, post.Title );
                    break;
                case "GoToPost":
                    IPost found = this.manager.GetPost( new Guid( e.CommandArgument.ToString() ) );
                    // A post without a Thread is a thread itself, so its own id selects it; the id
                    // is also kept as postAnchor.
                    selectedThreadId = found.Thread == null ? new Guid( e.CommandArgument.ToString() ) : found.Thread.ID;
                    DisplayMode = Display.ViewThread;
                    postAnchor = e.CommandArgument.ToString();
                    break;
            }
        }

        #endregion

        #region templates

        /// <summary>
        /// Instantiates nothing, so a provider template must supply every control that
        /// AllCategoriesContainer looks up.
        /// </summary>
        private class DefaultAllCategoriesTemplate : ITemplate
        {

            public void InstantiateIn( Control container )
            {

            }
        }

        /// <summary>
        /// Default list layout: a list whose first item holds the heading and a link button with
        /// the ID createNewButton, which AllForumsContainer looks up by that ID.
        /// </summary>
        private class DefaultAllForumsTemplate : ITemplate
        {

            public void InstantiateIn( Control container )
            {
                HtmlGenericControl ul = new HtmlGenericControl( "ul" );
                HtmlGenericControl li = new HtmlGenericControl( "li" );
                ul.Controls.Add( li );
                HtmlGenericControl header = new HtmlGenericControl( "h1" );
                header.InnerText = Messages.ModuleTitle + " > " + Messages.AllForums;
                li.Controls.Add( header );
                LinkButton newForum = new LinkButton();
                newForum.ID = "createNewButton";
                newForum.Text = Messages.NewForum;
                li.Controls.Add( newForum );

                li = new HtmlGenericControl( "li" );
                ul.Controls.Add( li );

                RadGrid allForums = new RadGrid();
                allForums.ID = "allForums";
                allForums.AutoGenerateColumns = false;

                BoundField field = new BoundField();
                field.DataField = "Name";
                allForums.MasterTableView.Columns.Add( field );

                field = new BoundField();
                field.DataField = "Description";
                allForums.MasterTableView.Columns.Add( field );

                container.Controls.Add( ul );
            }
        }

        /// <summary>
        /// Supplies only an editor control with the ID postEditor, the name
        /// EditPostContainer.Editor looks up.
        /// </summary>
        private class DefaultEditPostTemplate : ITemplate
        {

            public void InstantiateIn( Control container )
            {
                PostEditor ed = new PostEditor();
                ed.ID = "postEditor";
                container.Controls.Add(ed);
            }
        }

        /// <summary>
        /// Instantiates nothing, so the provider's create-post template must supply the editor
        /// controls.
        /// </summary>
        private class DefaultCreatePostTemplate : ITemplate
        {

            public void InstantiateIn( Control container )
            {

            }
        }

        /// <summary>
        /// Instantiates nothing, so the provider's create-thread template must supply the editor
        /// controls.
        /// </summary>
        private class DefaultCreateThreadTemplate : ITemplate
        {

            public void InstantiateIn( Control container )
            {

            }
        }

        /// <summary>
        /// Instantiates nothing, so the provider's edit-thread template must supply the editor
        /// controls.
        /// </summary>
        private class DefaultEditThreadTemplate : ITemplate
        {

            public void InstantiateIn( Control container )
            {

            }
        }

        /// <summary>
        /// Instantiates nothing, so the provider's thread template must supply the thread view
        /// controls.
        /// </summary>
        private class DefaultThreadTemplate : ITemplate
        {

            public void InstantiateIn( Control container )
            {

            }
        }

        /// <summary>
        /// Adds a bare permission set to the container.
        /// </summary>
        private class DefaultPermissionsTemplate : ITemplate
        {

            public void InstantiateIn( Control container )
            {
                PermissionSet ps = new PermissionSet();
                container.Controls.Add( ps );
            }
        }

        #endregion

        #region storage templates

        /// <summary>
        /// Base for containers whose templates can show a FAQ column next to a work area. It is
        /// used by SetFaqVisibility.
        /// </summary>
        private class FaqContainer : GenericContainer<ControlPanel>
        {
            private HtmlGenericControl faqSection;
            private HtmlGenericControl workAreaSection;
            
            public FaqContainer(ControlPanel owner) : base(owner) {}

            /// <summary>
            /// Looks up divFaq optionally. A missing section stays null, so the lookup repeats on
            /// each access and SetFaqVisibility does nothing.
            /// </summary>
            public HtmlGenericControl FaqSection
            {
                get
                {
                    if (faqSection == null)
                        faqSection = FindOptionalControl<HtmlGenericControl>("divFaq"); 
                    return faqSection;
                }
            }

          /// <summary>
          /// Looks up divWorkArea optionally. SetFaqVisibility needs it only when it hides the FAQ
          /// column.
          /// </summary>
          public HtmlGenericControl WorkAreaSection
            {
                get
                {
                    if (workAreaSection == null)
                        workAreaSection = FindOptionalControl<HtmlGenericControl>("divWorkArea"); 
                    return workAreaSection;
                }
            }          
        }

        /// <summary>
        /// Typed access to the forum-list template. Required controls are looked up once and
        /// cached; optional ones are loaded together through LoadOptionalControls, so callers must
        /// null-check them.
        /// </summary>
        private class AllForumsContainer : FaqContainer
        {
            private bool optionalLoaded = false;

            private Telerik.Cms.Web.UI.MessageControl msgCtrl;
            private PlaceHolder emptyWindow;
            private IButtonControl createNewButton;
            private IButtonControl createNewEmpty;
            private Repeater categoryRepeater;
            private GridView uncategorized;
            private ITextControl uncategorizedHeader;

            public AllForumsContainer( ControlPanel owner ) : base( owner ) { }

            /// <summary>
            /// Required lookup, cast to IButtonControl; CreateAllForums then checks the concrete
            /// button type.
            /// </summary>
            public IButtonControl CreateNewButton
            {
                get
                {
                    if ( createNewButton == null )
                    {
                        createNewButton = (IButtonControl)FindRequiredControl<Control>( "createNewButton" );
                    }
                    return createNewButton;

                }
            }

            public Telerik.Cms.Web.UI.MessageControl Message
            {
                get
                {
                    LoadOptionalControls();
                    return msgCtrl;
                }
            }

            public PlaceHolder EmptyWindow
            {
                get
                {
                    LoadOptionalControls();
                    return emptyWindow;
                }
            }

            public IButtonControl CreateNewEmptyButton
            {
                get
                {
                    LoadOptionalControls();
                    return createNewEmpty;
                }
            }

            public Repeater CategoryRepeater
            {
                get
                {
                    if ( categoryRepeater == null )
                    {
                        // The category repeater must carry the ID "test" in the template.
                        categoryRepeater = FindRequiredControl<Repeater>( "test" );
                    }
                    return categoryRepeater;
                }
            }

            public GridView Uncategorized
            {
                get
                {
                    if ( uncategorized == null )
                    {
                        uncategorized = FindRequiredControl<GridView>( "Uncategorized" );
                    }
                    return uncategorized;
                }
            }

            public ITextControl UncategorizedHeader
            {
                get
                {
                    if ( uncategorizedHeader == null )
                    {
                        uncategorizedHeader = ( ITextControl )FindRequiredControl<Control>( "uncategorizedHeader" );
                    }
                    return uncategorizedHeader;
                }
            }

            /// <summary>
            /// Loads the optional controls in one pass and sets the flag, so controls the template
            /// lacks stay null without being searched for again.
            /// </summary>
            private void LoadOptionalControls()
            {
                if ( !optionalLoaded )
                {
                    createNewEmpty = ( IButtonControl )FindControl( typeof( IButtonControl ), "createNewEmpty", false );

                    msgCtrl = FindOptionalControl<Telerik.Cms.Web.UI.MessageControl>( "messageControl" );
                    emptyWindow = FindOptionalControl<PlaceHolder>( "emptyWindow" );
                    optionalLoaded = true;
                }
            }
        }

        /// <summary>
        /// Typed access to the categories template. Only the message control is optional; the grid,
        /// name box, create button, empty window and title are all required.
        /// </summary>
        private class AllCategoriesContainer : FaqContainer
        {
            private bool optionalLoaded = false;

            private Telerik.Cms.Web.UI.MessageControl msgCtrl;
            private GridView allCategories;
            private IEditableTextControl categoryName;
            private IButtonControl createCategory;
            private PlaceHolder emptyWindow;
            private ITextControl title;

            public AllCategoriesContainer( ControlPanel owner )
                : base( owner )
            { }

            public GridView AllCategories
            {
                get
                {
                    if ( allCategories == null )
                    {
                        allCategories = FindRequiredControl<GridView>( "allCategories" );
                    }
                    return allCategories;
                }
            }

            public Telerik.Cms.Web.UI.MessageControl Message
            {
                get
                {
                    LoadOptionalControls();
                    return msgCtrl;
                }
            }

            public IEditableTextControl CategoryName
            {
                get
                {
                    if ( categoryName == null )
                    {
                        categoryName = ( IEditableTextControl )FindRequiredControl<Control>( "categoryName" );
                    }
                    return categoryName;
                }
            }

            public IButtonControl CreateCategoryButton
            {
                get
                {
                    if ( createCategory == null )
                    {
                        createCategory = ( IButtonControl )FindRequiredControl<Control>( "btnCreateCategory" );
                    }
                    return createCategory;
                }
            }

            public PlaceHolder EmptyWindow
            {
                get
                {
                    if ( emptyWindow == null )
                    {
                        emptyWindow = ( PlaceHolder )FindRequiredControl<Control>( "emptyWindow" );
                    }
                    return emptyWindow;
                }
            }

            public ITextControl Title
            {
                get
                {
                    if ( title == null )
                    {
                        title = ( ITextControl )FindRequiredControl<Control>( "title" );
                    }
                    return title;
                }
            }

            private void LoadOptionalControls()
            {
                if ( !optionalLoaded )
                {
                    msgCtrl = FindOptionalControl<Telerik.Cms.Web.UI.MessageControl>( "messageControl" );
                    optionalLoaded = true;
                }
            }
        }

        /// <summary>
        /// Typed access to the forum thread-view template: the new-thread, empty-state and settings
        /// buttons, the thread grid, the empty window and an optional message control.
        /// </summary>
        private class ForumContainer : GenericContainer<ControlPanel>
        {
            private bool optionalLoaded = false;

            private Telerik.Cms.Web.UI.MessageControl msgCtrl;
            private PlaceHolder emptyWindow;
            private IButtonControl createNewEmpty;
            private IButtonControl newThreadButton;
            private GridView allThreads;
            private IButtonControl changeSettingsButton;

            public ForumContainer( ControlPanel owner ) : base( owner ) { }

            public IButtonControl NewThreadButton
            {
                get
                {
                    if ( newThreadButton == null )
                    {
                        newThreadButton = ( IButtonControl )FindRequiredControl<Control>( "newThreadButton" );
                    }
                    return newThreadButton;
                }
            }

            public GridView AllThreads
            {
                get
                {
                    if ( allThreads == null )
                    {
                        allThreads = FindRequiredControl<GridView>( "allThreads2" );
                    }
                    return allThreads;
                }
            }

            public Telerik.Cms.Web.UI.MessageControl Message
            {
                get
                {
                    LoadOptionalControls();
                    return msgCtrl;
                }
            }

            public PlaceHolder EmptyWindow
            {
                get
                {
                    if ( emptyWindow == null )
                    {
                        emptyWindow = ( PlaceHolder )FindRequiredControl<Control>( "emptyWindow" );
                    }
                    return emptyWindow;
                }
            }

            public IButtonControl CreateNewEmptyButton
            {
                get
                {
                    if ( createNewEmpty == null )
                    {
                        createNewEmpty = ( IButtonControl )FindRequiredControl<Control>( "createNewEmpty" );
                    }
                    return createNewEmpty;
                }
            }

            public IButtonControl ChangeSettingsButton
            {
                get
                {
                    if ( changeSettingsButton == null )
                    {
                        changeSettingsButton = ( IButtonControl )FindRequiredControl<Control>( "changeSettings" );
                    }
                    return changeSettingsButton;
                }
            }

            private void LoadOptionalControls()
            {
                if ( !optionalLoaded )
                {
                    msgCtrl = FindOptionalControl<Telerik.Cms.Web.UI.MessageControl>( "messageControl" );
                    optionalLoaded = false;
                }
            }
        }

        /// <summary>
        /// Typed access to the thread template. Each named part, from the posts repeater to the
        /// status dropdown, is looked up once and cached, and the message control is optional.
        /// </summary>
        private class ThreadContainer : GenericContainer<ControlPanel>
        {
            private bool optionalLoaded = false;

            private Repeater allPosts;
            private Telerik.Cms.Web.UI.MessageControl msgCtrl;
            private IButtonControl backToAllThreads;
            private ITextControl threadTitle;
            private ITextControl threadContent;
            private ITextControl threadDate;
            private IButtonControl editThread;
            private IButtonControl replyToThread;
            private IButtonControl deleteThreadButton;
            private ListControl ddlThreadStatus;
            private ITextControl authorRole;
            private ITextControl authorPostCount;
            private IButtonControl postReplyButton1;
            private IButtonControl postReplyButton2;
            private ManageProfile userProfile;
            private ITextControl anonymousName;
            private ITextControl authorIP;

            public ThreadContainer( ControlPanel owner )
                : base( owner )
            { }

            public Repeater AllPosts
            {
                get
                {
                    if ( allPosts == null )
                    {
                        allPosts = FindRequiredControl<Repeater>( "allPosts" );
                    }
                    return allPosts;
                }
            }

            public Telerik.Cms.Web.UI.MessageControl Message
            {
                get
                {
                    LoadOptionalControls();
                    return msgCtrl;
                }
            }

            public IButtonControl BackToAllThreads
            {
                get
                {
                    if ( backToAllThreads == null )
                    {
                        backToAllThreads = ( IButtonControl )FindRequiredControl<Control>( "btnToAllThreads" );
                    }
                    return backToAllThreads;
                }
            }

            public ITextControl ThreadTitle
            {
                get
                {
                    if ( threadTitle == null )
                    {
                        threadTitle = ( ITextControl )FindRequiredControl<Control>( "threadTitle" );
                    }
                    return threadTitle;
                }
            }

            public IButtonControl PostReplyButton1
            {
                get
                {
                    if ( postReplyButton1 == null )
                    {
                        postReplyButton1 = ( IButtonControl )FindRequiredControl<Control>( "postReplyButton1" );
                    }
                    return postReplyButton1;
                }
            }

            public IButtonControl PostReplyButton2
            {
                get
                {
                    if ( postReplyButton2 == null )
                    {
                        postReplyButton2 = ( IButtonControl )FindRequiredControl<Control>( "postReplyButton2" );
                    }
                    return postReplyButton2;
                }
            }

            public ITextControl ThreadContent
            {
                get
                {
                    if ( threadContent == null )
                    {
                        threadContent = ( ITextControl )FindRequiredControl<Control>( "threadContent" );
                    }
                    return threadContent;
                }
            }

            public IButtonControl EditThreadButton
            {
                get
                {
                    if ( editThread == null )
                    {
                        editThread = ( IButtonControl )FindRequiredControl<Control>( "editThread" );
                    }
                    return editThread;
                }
            }

            public IButtonControl ReplyToThreadButton
            {
                get
                {
                    if ( replyToThread == null )
                    {
                        replyToThread = ( IButtonControl )FindRequiredControl<Control>( "replyToThread" );
                    }
                    return replyToThread;
                }
            }

            public IButtonControl DeleteThreadButton
            {
                get
                {
                    if ( deleteThreadButton == null )
                    {
                        deleteThreadButton = ( IButtonControl )FindRequiredControl<Control>( "deleteThreadButton" );
                    }
                    return deleteThreadButton;
                }
            }

            public ITextControl ThreadDate
            {
                get
                {
                    if ( threadDate == null )
                    {
                        threadDate = ( ITextControl )FindRequiredControl<Control>( "threadDate" );
                    }
                    return threadDate;
                }
            }

            public ITextControl AuthorRole
            {
                get
                {
                    if ( authorRole == null )
                    {
                        authorRole = ( ITextControl )FindRequiredControl<Control>( "authorRole" );
                    }
                    return authorRole;
                }
            }

            public ITextControl AuthorPostCount
            {
                get
                {
                    if ( authorPostCount == null )
                    {
                        authorPostCount = ( ITextControl )FindRequiredControl<Control>( "authorPostCount" );
                    }
                    return authorPostCount;
                }
            }

            public ManageProfile UserProfile
            {
                get
                {
                    if ( userProfile == null )
                    {
                        userProfile = FindRequiredControl<ManageProfile>( "userProfile" );
                    }
                    return userProfile;
                }
            }

            public ITextControl AnonymousName
            {
                get
                {
                    if ( anonymousName == null )
                    {
                        anonymousName = ( ITextControl )FindRequiredControl<Control>( "anonymousName" );
                    }
                    return anonymousName;
                }
            }

            public ITextControl AuthorIP
            {
                get
                {
                    if ( authorIP == null )
                    {
                        authorIP = ( ITextControl )FindRequiredControl<Control>( "authorIP" );
                    }
                    return authorIP;
                }
            }

            public ListControl ThreadStatus
            {
                get
                {
                    if ( ddlThreadStatus == null )
                    {
                        // The status selector is any ListControl, so the template may use a
                        // dropdown or another list type.
                        ddlThreadStatus = ( ListControl )FindRequiredControl<Control>( "ddlThreadStatus" );
                    }
                    return ddlThreadStatus;
                }
            }

            private void LoadOptionalControls()
            {
                if ( !optionalLoaded )
                {
                    msgCtrl = FindOptionalControl<Telerik.Cms.Web.UI.MessageControl>( "messageControl" );
                    optionalLoaded = false;
                }
            }
        }

        /// <summary>
        /// Typed access to the editor templates. Save, cancel and editor controls are required. The
        /// thread title, quote editor and quote author are optional because create, edit, thread
        /// and post templates differ.
        /// </summary>
        private class EditPostContainer : FaqContainer
        {
            private bool optionalLoaded = false;

            private IButtonControl saveButton1;
            private IButtonControl cancelButton1;

            private IButtonControl saveButton2;
            private IButtonControl cancelButton2;

            private RadEditor editor;
            private IEditableTextControl threadTitle;
            private ITextControl quoteAuthor;
            private RadEditor quote;
            private IButtonControl cancelAndGoBack;

            public EditPostContainer( ControlPanel owner )
                : base( owner )
            { }

            public IButtonControl SaveButton1
            {
                get
                {
                    if ( saveButton1 == null )
                    {
                        saveButton1 = ( IButtonControl )FindRequiredControl<Control>( "saveButton1" );
                    }
                    return saveButton1;
                }
            }

            public IButtonControl SaveButton2
            {
                get
                {
                    if ( saveButton2 == null )
                    {
                        saveButton2 = ( IButtonControl )FindRequiredControl<Control>( "saveButton2" );
                    }
                    return saveButton2;
                }
            }

            public IButtonControl CancelButton1
            {
                get
                {
                    if ( cancelButton1 == null )
                    {
                        cancelButton1 = ( IButtonControl )FindRequiredControl<Control>( "cancelButton1" );
                    }
                    return cancelButton1;
                }
            }

            public IButtonControl CancelButton2
            {
                get
                {
                    if ( cancelButton2 == null )
                    {
                        cancelButton2 = ( IButtonControl )FindRequiredControl<Control>( "cancelButton2" );
                    }
                    return cancelButton2;
                }
            }

            public RadEditor Editor
            {
                get
                {
                    if ( editor == null )
                    {
                        // The editor must be a RadEditor with the ID postEditor, since its Content
                        // is read and written directly.
                        editor = ( RadEditor )FindRequiredControl<Control>( "postEditor" );
                    }
                    return editor;
                }
            }

            public IEditableTextControl ThreadTitle
            {
                get
                {
                    LoadOptionalControls();
                    return threadTitle;
                }
            }

            public RadEditor Quote
            {
                get
                {
                    LoadOptionalControls();
                    return quote;
                }
            }

            public ITextControl QuoteAuthor
            {
                get
                {
                    LoadOptionalControls();
                    return quoteAuthor;
                }
            }

            public IButtonControl CancelAndGoBack
            {
                get
                {
                    if ( cancelAndGoBack == null )
                    {
                        cancelAndGoBack = ( IButtonControl )FindRequiredControl<Control>( "btnCancelAndGoBack" );
                    }
                    return cancelAndGoBack;
                }
            }

            /// <summary>
            /// Loads all three optional controls in one pass. A create-post template may lack a
            /// thread title, and a thread template may lack a quote.
            /// </summary>
            private void LoadOptionalControls()
            {
                if ( !optionalLoaded )
                {
                    threadTitle = ( IEditableTextControl )FindControl( typeof( IEditableTextControl ), "tbThreadTitle", false );
                    quote = ( RadEditor )FindControl( typeof( RadEditor ), "tbQuote", false );
                    quoteAuthor = ( ITextControl )FindControl( typeof( ITextControl ), "quoteAuthor", false );
                    optionalLoaded = true;
                }
            }
        }

        /// <summary>
        /// Typed access to the permissions template: the permission set and a message control, both
        /// required.
        /// </summary>
        private class PermissionsContainer : FaqContainer
        {
            private Telerik.Cms.Web.UI.MessageControl msgCtrl;
            private PermissionSet permissionSet;

            public PermissionsContainer( ControlPanel owner )
                : base( owner )
            { }

            public PermissionSet PermissionSet
            {
                get
                {
                    if ( permissionSet == null )
                    {
                        permissionSet = FindRequiredControl<PermissionSet>( "PermissionSet1" );
                    }
                    return permissionSet;
                }
            }

            public Telerik.Cms.Web.UI.MessageControl Message
            {
                get
                {
                    if ( msgCtrl == null )
                    {
                        // This container's message control uses the ID "message", unlike the other
                        // containers, which use messageControl.
                        msgCtrl = FindRequiredControl<Telerik.Cms.Web.UI.MessageControl>( "message" );
                    }
                    return msgCtrl;
                }
            }
        }

        #endregion
    }
}
