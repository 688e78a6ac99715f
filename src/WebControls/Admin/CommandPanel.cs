/*
 * Builds the forums administration command menu shown beside a control panel, and turns clicks in
 * it into display-mode changes on that panel. The menu comes from a template instantiated into a
 * container, whose typed properties find controls by ID, so any template must supply the IDs the
 * container looks up. There are two modes: a board-level menu with a provider drop-down, and a
 * menu for one selected forum. The chosen provider and mode are kept in control state. Mode
 * changes, button commands and provider selection all reset the child controls, so the next build
 * reflects the new state.
 */
namespace Telerik.Forums.WebControls.Admin
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Telerik.Cms;
	using Telerik.Cms.Web.UI;
	using Telerik.Forums.Resources;
	using Telerik.Personalization;
	using Telerik.Security.Permissions;
	using Telerik.Security;
	using Telerik.Forums.Security;
	using Telerik.Rss;
	using DateTimeHelper = Telerik.Cms.DateTimeHelper;
	using ControlUtils = Telerik.Framework.Web.ControlUtils;
	using PanelDisplay = Telerik.Forums.WebControls.Admin.ControlPanel.Display;

	/// <summary>
	/// Holds the resolved provider and a forum manager for it. CreateChildControls reads and writes
	/// the owning ControlPanel's provider, display mode and selected forum, so that panel must be
	/// available when the children are built.
	/// </summary>
	public class CommandPanel : Telerik.Web.CommandPanelBase	
    {
		#region fields

		string panelId;
        string providerName;
		/// <summary>
		/// Reused across rebuilds while its provider's name matches providerName, and replaced in
		/// CreateChildControls otherwise.
		/// </summary>
		ForumManager manager;

		CommandPanelContainer ctnCommandPanel;		
		/// <summary>
		/// Cached template, cleared by Clear so that a provider change picks up that provider's
		/// template on the next build.
		/// </summary>
		ITemplate tmpCommandPanel;
		
		/// <summary>
		/// Selects which menu is built. It starts at Forums, the enum's first value, changes
		/// through ModeChanged or the AllForums command, and is kept in control state.
		/// </summary>
		Modes displayMode;

        #endregion

        #region ctor

        public CommandPanel(ControlPanel controlPanel)
            : base(controlPanel)
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the forum provider to use.
        /// </summary>
        public string ProviderName
        {
            get
            {
                return providerName;
            }
            set
            {
                // Only a real change clears the cached template and container, so assigning the
                // same name again does not force a rebuild.
                if (providerName != value)
                {
                    Clear();
                    providerName = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This and RenderEndTag write nothing, so the panel renders only its children, with no
        /// wrapping element of its own.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			// Without this registration, LoadControlState and SaveControlState are not called, and
			// providerName and displayMode would not survive postbacks when view state is
			// disabled.
			if(Page != null)
				Page.RegisterRequiresControlState(this);
		}

        protected override void LoadControlState(object savedState)
        {
			if (savedState != null)
			{
				// The array layout must match SaveControlState: index 0 holds the provider name
				// and index 1 the mode.
				object[] state = (object[])savedState;
				providerName = (string)state[0];
				displayMode = (Modes)state[1];
			}
		}

		protected override object SaveControlState()
		{
			return new object[] {providerName, displayMode};
		}

		protected override void CreateChildControls()
		{
            Controls.Clear();

            // The provider is chosen in this order: the query string on a first request, then the
            // personalized default for the Forums module, then the first visible provider the user
            // may view, then the manager's default. For example, with provider=Support in the
            // query on a GET, the later steps are skipped because providerName is no longer empty.
            if (!Page.IsPostBack && !string.IsNullOrEmpty(Page.Request.QueryString["provider"]))
                providerName = Page.Request.QueryString["provider"];

            if (string.IsNullOrEmpty(providerName))
                providerName = PersonalizationManager.DefaultInstance.GetModuleValue<string>("defaultProvider", "Forums");           

            // Stays null when there is only one provider, so no names are added to the drop-down
            // below.
            string[] providerNames = null;
            if (ForumManager.Providers.Count > 1)
            {
                int i = 0;
                // Sized to all providers but filled only with visible ones, so hidden providers
                // leave null slots at the end. For example, three providers with one hidden give
                // two names and one null, which the fill loop skips.
                providerNames = new string[ForumManager.Providers.Count];
                foreach (ForumProvider provider in ForumManager.Providers.Values)
                {
                    if (provider.Visible)
                    {
                        // Reached only when the personalization lookup returned nothing. The first
                        // visible provider the user can view is taken and pushed to the
                        // ControlPanel, which is refreshed if its provider differed.
                        if (string.IsNullOrEmpty(providerName) && ViewPermissionGranted(provider.Name))
                        {
                            providerName = provider.Name;

                            if (((ControlPanel)ControlPanel).ProviderName != providerName)
                            {
                                ((ControlPanel)ControlPanel).ProviderName = providerName;
                                ControlPanel.Refresh();
                            }
                        }

                        providerNames[i++] = provider.Name;
                    }
                }
            }

            if (string.IsNullOrEmpty(providerName))
                providerName = ForumManager.DefaultProviderName;

            // A new ForumManager is built only when there is none yet or the cached one serves a
            // different provider.
            if (manager == null || manager.Provider.Name != providerName)
                manager = new ForumManager(providerName);

            ControlPanel cp = (ControlPanel)ControlPanel;
            // Keeps the ControlPanel's provider in step with the provider this panel resolved.
            cp.ProviderName = providerName;
            ctnCommandPanel = new CommandPanelContainer(this);

            // The template comes from the provider's CommandPanelTemplate setting, with
            // DefaultCommandPanelTemplate as the type argument, and is cached until Clear runs.
            if (tmpCommandPanel == null)
                tmpCommandPanel = ControlUtils.GetTemplate<DefaultCommandPanelTemplate>(manager.Provider.CommandPanelTemplate);

            // Once the template is instantiated, the container's properties can find its controls
            // by ID.
            tmpCommandPanel.InstantiateIn(ctnCommandPanel);

            ListControl ddlProviders;



            // Forums mode hides the single-forum commands and wires the board-level ones; the else
            // branch does the reverse.
            if (displayMode == Modes.Forums)
            {
                ctnCommandPanel.PostsCommands.Visible = false;

                ddlProviders = ctnCommandPanel.ProvidersList;

                if (providerNames != null)
                {
                    // Is this a multi-provider situation?
                    foreach (string name in providerNames)
                    {
                        if (!string.IsNullOrEmpty(name))
                        {
                            // Underscores are shown as spaces while the item value keeps the raw
                            // name, so Help_Desk displays as Help Desk but posts back Help_Desk.
                            ListItem li = new ListItem(name.Replace('_', ' '), name);
                            if (name == providerName)
                                li.Selected = true;

                            // Providers the user cannot view are left out of the list, even the
                            // one currently selected.
                            if (ViewPermissionGranted(name))
                                ddlProviders.Items.Add(li);
                        }
                    }

                    // Hooked on every build. In the built-in template the list posts back on
                    // change, and this handler then switches the provider.
                    ddlProviders.SelectedIndexChanged += new EventHandler(Providers_SelectedIndexChanged);
                }

                // A list with zero or one entry offers no choice, so it is hidden, along with its
                // wrapper panel when the template has one.
                ddlProviders.Visible = ddlProviders.Items.Count > 1;

                if (ctnCommandPanel.ProvidersPanel != null)
                {
                    ctnCommandPanel.ProvidersPanel.Visible = ddlProviders.Visible;
                }

                // These CommandName values must match the cases handled in Button_Command.
                ctnCommandPanel.AllForumsButton.CommandName = "AllForums";
                ctnCommandPanel.AllForumsButton.Command += new CommandEventHandler(Button_Command);

                ctnCommandPanel.AllCategoriesButton.CommandName = "AllCategories";
                ctnCommandPanel.AllCategoriesButton.Command += new CommandEventHandler(Button_Command);

                // The button for the ControlPanel's current view gets the sel CSS class; only a
                // LinkButton receives it here.
                if (ctnCommandPanel.AllForumsButton is LinkButton && displayMode == Modes.Forums
                    && cp.DisplayMode == PanelDisplay.AllForums)
                {
                    ((LinkButton)ctnCommandPanel.AllForumsButton).CssClass = "sel";
                }

                if (ctnCommandPanel.AllCategoriesButton is LinkButton && displayMode == Modes.Forums
                    && cp.DisplayMode == PanelDisplay.AllCategories)
                {
                    ((LinkButton)ctnCommandPanel.AllCategoriesButton).CssClass = "sel";
                }

                if (ctnCommandPanel.PermissionsButton is LinkButton && displayMode == Modes.Forums
                    && cp.DisplayMode == PanelDisplay.Permissions)
                {
                    ((LinkButton)ctnCommandPanel.PermissionsButton).CssClass = "sel";
                }

                ctnCommandPanel.PermissionsButton.CommandName = "ShowPermissions";
                ctnCommandPanel.PermissionsButton.Command += new CommandEventHandler(Button_Command);
			}
			else
			{
				// A separate manager for the current provider serves the permission checks in this
				// branch.
				ForumManager m = new ForumManager(providerName);
				IForum forum = m.GetForum(cp.SelectedForumId);

                ctnCommandPanel.ForumsCommands.Visible = false;

                ctnCommandPanel.AllThreadsButton.CommandName = "AllThreads";
                ctnCommandPanel.AllThreadsButton.Command += new CommandEventHandler(Button_Command);

                // The new-posts item is hidden whenever the container finds it.
                if (ctnCommandPanel.NewPostsLi != null)
                    ctnCommandPanel.NewPostsLi.Visible = false;

				// Forum settings need View plus either Create or Modify. A user with View and
				// Modify sees the button; one with only View does not, and the button is hidden.
				if (m.GetPermission(CrudRights.View).CheckDemand()
					&& (m.GetPermission(CrudRights.Create).CheckDemand() || m.GetPermission(CrudRights.Modify).CheckDemand()))
				{
                    ctnCommandPanel.ForumSettingsButton.CommandName = "ForumSettings";
                    ctnCommandPanel.ForumSettingsButton.Command += new CommandEventHandler(Button_Command);

                    if (ctnCommandPanel.ForumSettingsButton is LinkButton && cp.DisplayMode == PanelDisplay.ForumSettings)
					{
                        ((LinkButton)ctnCommandPanel.ForumSettingsButton).CssClass = "sel";
					}
				}
				else
				{
                    (ctnCommandPanel.ForumSettingsButton as Control).Visible = false;
				}

                // Going back to all forums reuses the AllForums command, which also clears the
                // selected forum and returns to Forums mode.
                ctnCommandPanel.ToAllForumsButton.CommandName = "AllForums";
                ctnCommandPanel.ToAllForumsButton.Command += new CommandEventHandler(Button_Command);
			}

			Controls.Add(ctnCommandPanel);

            Controls.Add(ctnCommandPanel);
        }

        /// <summary>
        /// Creates a ForumManager for the named provider on each call and checks the current user
        /// against its global View permission. It runs once or twice per visible provider during a
        /// multi-provider build.
        /// </summary>
        private bool ViewPermissionGranted(string provider)
        {
            ForumManager m = new ForumManager(provider);
            GlobalPermission perm = m.GetPermission(CrudRights.View);
            return perm.CheckDemand();
        }

        protected override void OnLoad(EventArgs e)
		{
			// After the base load, the panel listens for the ControlPanel's mode changes so it can
			// switch menus.
			base.OnLoad (e);
			
			((ControlPanel)ControlPanel).ModeChanged += new EventHandler<EventArgs>(ctrlPnl_ModeChanged);
		}

		/// <summary>
		/// Hands an ObjectDataSource the cached manager as its object instance, instead of letting
		/// the data source create one.
		/// </summary>
		private void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
		{
			e.ObjectInstance = manager;
		}

		/// <summary>
		/// Makes the next EnsureChildControls rebuild from a freshly resolved template and a new
		/// container.
		/// </summary>
		private void Clear()
		{
			tmpCommandPanel = null;
            ctnCommandPanel = null;
			ChildControlsCreated = false;
		}

        #region event handlers

		/// <summary>
		/// Maps the ControlPanel's display to a menu mode. Displays not listed leave displayMode as
		/// it was; for example, Permissions keeps the current menu.
		/// </summary>
		private void ctrlPnl_ModeChanged(object sender, EventArgs e)
        {
            ControlPanel cp = (ControlPanel)ControlPanel;
            switch (cp.DisplayMode)
            {
                case PanelDisplay.AllForums:
                    displayMode = Modes.Forums;
                    break;

                case PanelDisplay.ViewForum:
                case PanelDisplay.ForumSettings:
                    displayMode = Modes.Posts;
                    break;
            }

            // Only marks the children stale; they are rebuilt on the next EnsureChildControls.
            ChildControlsCreated = false;
        }

        private void Providers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting the property, rather than the field, clears the cached template when the
            // provider changes, so the rebuild below uses the new provider's template.
            this.ProviderName = ((ListControl)sender).SelectedValue;
            ((ControlPanel)this.ControlPanel).ProviderName = this.providerName;

            // Rebuilds immediately so the new provider's menu appears in this response.
            this.RecreateChildControls();
        }

        /// <summary>
        /// Translates a menu command into a ControlPanel display. A command name with no matching
        /// case changes nothing, but the rebuild still happens.
        /// </summary>
        private void Button_Command(object s, CommandEventArgs e)
        {
            ControlPanel cp = (ControlPanel)this.ControlPanel;
            switch (e.CommandName)
            {
                case "ShowAllForums":
                    cp.DisplayMode = PanelDisplay.AllForums;
                    break;

                case "ShowPermissions":
                    cp.DisplayMode = PanelDisplay.Permissions;
                    break;

                case "AllForums":
                    cp.DisplayMode = PanelDisplay.AllForums;
                    // Leaving a single forum: clearing the forum ID and switching to Forums mode
                    // make the rebuild show the board-level menu.
                    cp.SelectedForumId = Guid.Empty;
                    displayMode = Modes.Forums;
                    break;

                case "AllCategories":
                    cp.DisplayMode = PanelDisplay.AllCategories;
                    break;

                case "ForumSettings":
                    cp.DisplayMode = PanelDisplay.ForumSettings;
                    break;

                case "AllThreads":
                    cp.DisplayMode = PanelDisplay.ViewForum;
                    break;
            }

            // Rebuilds now, after the display change, so the sel highlighting reflects the new
            // view in this response.
            ChildControlsCreated = false;
            EnsureChildControls();
        }

        #endregion

        #region Sub Classes

        /// <summary>
        /// Built-in menu used when the provider names no template: a title, the provider drop-down,
        /// and a definition list of the all-boards, categories and permissions commands with their
        /// descriptions; then a list of a board's commands.
        /// </summary>
        class DefaultCommandPanelTemplate : ITemplate
        {
            /// <summary>
            /// The control IDs set here must match those CommandPanelContainer searches for. The
            /// heading sits outside both placeholders, so it stays visible in either mode.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                //----------
                // TITLE
                //----------
                HtmlGenericControl heading = new HtmlGenericControl("h2");
                heading.InnerText = Messages.CommandPanelTitle;
                container.Controls.Add(heading);

                // The forums commands; the forum commands are in postsCommands below.
                PlaceHolder forumsCommands = new PlaceHolder();
                // Hidden by CommandPanel in Posts mode.
                forumsCommands.ID = "forumsCommands";
                container.Controls.Add(forumsCommands);

                HtmlGenericControl div = new HtmlGenericControl("div");
                forumsCommands.Controls.Add(div);

                DropDownList providers = new DropDownList();
                providers.ID = "providersList";
                // Posts back on change so that Providers_SelectedIndexChanged can switch the
                // provider.
                providers.AutoPostBack = true;
                div.Controls.Add(providers);
                //---------------
                // FORUM SELECT MENU
				//---------------
                HtmlGenericControl menu = new HtmlGenericControl("dl");
                menu.ID = "expMenu";

                HtmlGenericControl dt = new HtmlGenericControl("dt");
				dt.ID = "all";

                LinkButton allForumsButton = new LinkButton();
                allForumsButton.ID = "allForumsButton";
                allForumsButton.Text = Messages.AllForumsCommand;
				// With CausesValidation off, these buttons post back without validators on the
				// page blocking them.
				allForumsButton.CausesValidation = false;
				dt.Controls.Add(allForumsButton);
                menu.Controls.Add(dt);

                HtmlGenericControl dd = new HtmlGenericControl("dd");
                dd.InnerText = Messages.AllForumsCommandDescription;
                menu.Controls.Add(dd);

                HtmlGenericControl dtCategories = new HtmlGenericControl("dt");
                LinkButton allCategoriesButton = new LinkButton();
                allCategoriesButton.ID = "allCategoriesButton";
                allCategoriesButton.Text = Messages.Categories;
                allCategoriesButton.CausesValidation = false;
                dtCategories.Controls.Add(allCategoriesButton);
                menu.Controls.Add(dtCategories);

                HtmlGenericControl ddPlaceHolder = new HtmlGenericControl("dd");
                HtmlGenericControl ul = new HtmlGenericControl("ul");                

                // Each repeated forum gets a link from ItemTemplate; the repeater stays empty
                // unless data is bound to it.
                Repeater forums = new Repeater();
                forums.ID = "forums";
                forums.ItemTemplate = new ItemTemplate();
                ul.Controls.Add(forums);

                ddPlaceHolder.Controls.Add(ul);
                menu.Controls.Add(ddPlaceHolder);

              
                // Groups the permissions term and its description under the ID permissionsCommand,
                // which the container's PermissionsCommand property looks up.
                PlaceHolder forumsPermissions = new PlaceHolder();
                forumsPermissions.ID = "permissionsCommand";

                HtmlGenericControl globalPermission = new HtmlGenericControl("dt");
                globalPermission.ID = "globalPerm";

                LinkButton button = new LinkButton();
                button.ID = "permissionsButton";
                button.Text = Messages.PermissionsCommand;
                
                globalPermission.Controls.Add(button);
                forumsPermissions.Controls.Add(globalPermission);

                HtmlGenericControl ddForum = new HtmlGenericControl("dd");
                ddForum.InnerText = Messages.PermissionsCommandDescription;
                forumsPermissions.Controls.Add(ddForum);

                menu.Controls.Add(forumsPermissions);

                forumsCommands.Controls.Add(menu);

                //---------------
                // FORUM COMMANDS (each item's ID ends in "Li"; the panel hides newPostsLi)
                //---------------
                PlaceHolder postsCommands = new PlaceHolder();
                // Hidden by CommandPanel in Forums mode.
                postsCommands.ID = "postsCommands";
                HtmlGenericControl postsMenu = new HtmlGenericControl("ul");
                // Pairs of button ID and caption, read two entries at a time: four pairs give four
                // list items.
                string[] commands = { "allThreadsButton", Messages.ViewForum, "newPostsButton", Messages.Posts,
                    "forumSettingsButton", Messages.ForumSettingsTitle, "toAllForumsButton", Messages.BackToAllForums };
                for (int i = 0; i < commands.Length; i += 2)
                {
                    HtmlGenericControl li = new HtmlGenericControl("li");
                    // Item IDs are derived from button IDs; for example, newPostsButton becomes
                    // newPostsLi, the ID that the container's NewPostsLi property finds and
                    // CommandPanel hides.
                    li.ID = commands[i].Replace("Button", "Li");
                    LinkButton command = new LinkButton();
                    command.ID = commands[i];
                    command.Text = commands[i + 1];
                    command.CausesValidation = false;
                    li.Controls.Add(command);
                    postsMenu.Controls.Add(li);
                }
                postsCommands.Controls.Add(postsMenu);
                container.Controls.Add(postsCommands);
            }
        }

        /// <summary>
        /// Repeater item template: one list item holding a link whose text is set when the item is
        /// data-bound.
        /// </summary>
        class ItemTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                HtmlGenericControl li = new HtmlGenericControl("li");
                
                LinkButton btnForumName = new LinkButton();
                btnForumName.ID = "forumNameButton";
                btnForumName.DataBinding += lnkForumName_DataBinding;

                li.Controls.Add(btnForumName);

                container.Controls.Add(li);
            }

            private void lnkForumName_DataBinding(object sender, EventArgs e)
            {
                // The link's naming container is the RepeaterItem, whose DataItem must expose a
                // Name; an item named General shows the text General.
                IButtonControl lnkForumName = (IButtonControl)sender;
                RepeaterItem container = (RepeaterItem)((Control)lnkForumName).NamingContainer;
                lnkForumName.Text = DataBinder.Eval(container.DataItem, "Name").ToString();
            }
        }

        /// <summary>
        /// Gives typed access to the instantiated template's controls. Each property looks up its
        /// control on first use and caches it, so a lookup that finds nothing is repeated on the
        /// next access.
        /// </summary>
        class CommandPanelContainer : GenericContainer<CommandPanel>
        {
            /// <summary>
            /// Set once LoadOptionalControls has run, so its three lookups happen only once per
            /// container.
            /// </summary>
            bool optionalControls;

            Control providersPanel;
            ListControl providersList;

            IButtonControl allForumsButton;
            IButtonControl allCategoriesButton;
            IButtonControl categoriesButton;

            IButtonControl permissionsButton;
            ITextControl permissionsDescription;

            IButtonControl allThreadsButton;
            IButtonControl awaitingModerationButton;

            IButtonControl toAllForumsButton;

            PlaceHolder forumsCommands;
            PlaceHolder postsCommands;

            IButtonControl forumSettingsButton;

            Control newPostsLi;

            Control permissionsCommand;

            public CommandPanelContainer(CommandPanel owner)
                : base(owner)
            {

            }

            public Control ProvidersPanel
            {
                get
                {
                    if (this.providersPanel == null)
                    {
                        providersPanel = FindOptionalControl<Control>("providersPanel");
                    }

                    return providersPanel;
                }
            }

            public ListControl ProvidersList
            {
                get
                {
                    if (this.providersList == null)
                    {
                        providersList = FindRequiredControl<ListControl>("providersList");
                    }

                    return providersList;
                }
            }

            public IButtonControl PermissionsButton
            {
                get
                {
                    if (permissionsButton == null)
                    {
                        // Found as a Control and then cast with as, so a control with this ID that
                        // is not a button yields null.
                        permissionsButton = FindRequiredControl<Control>("permissionsButton") as IButtonControl;
                    }

                    return permissionsButton;
                }
            }

            public ITextControl PermissionsDescription
            {
                get
                {
                    if (permissionsDescription == null)
                    {
                        permissionsDescription = FindRequiredControl<Control>("permissionsDescription") as ITextControl;
                    }

                    return permissionsDescription;
                }
            }


            public IButtonControl AllForumsButton
            {
                get
                {
                    if (allForumsButton == null)
                    {
                        allForumsButton = (IButtonControl)FindControl(typeof(IButtonControl), "allForumsButton", true);
                    }

                    return allForumsButton;
                }
            }           

            public IButtonControl AllCategoriesButton
            {
                get
                {
                    if (allCategoriesButton == null)
                    {
                        allCategoriesButton = (IButtonControl)FindControl(typeof(IButtonControl), "allCategoriesButton", true);
                    }

                    return allCategoriesButton;
                }
            }     

            public Control PermissionsCommand
            {
                get
                {
                    if (this.permissionsCommand == null)
                    {
                        permissionsCommand = FindRequiredControl<Control>("permissionsCommand");
                    }

                    return permissionsCommand;
                }
            }

            public IButtonControl ToAllForumsButton
            {
                get
                {
                    if (this.toAllForumsButton == null)
                    {
                        toAllForumsButton = FindRequiredControl<Control>("toAllForumsButton") as IButtonControl;
                    }

                    return toAllForumsButton;
                }
            }
            
            public IButtonControl ForumSettingsButton
            {
                get
                {
                    if (forumSettingsButton == null)
                    {
                        forumSettingsButton = FindRequiredControl<Control>("forumSettingsButton") as IButtonControl;
                    }

                    return forumSettingsButton;
                }
            }

            public IButtonControl AllThreadsButton
            {
                get
                {
                    // Shares the single LoadOptionalControls pass with AwaitingModerationButton
                    // and ProvidersPanel.
                    LoadOptionalControls();

                    return allThreadsButton;
                }
            }

            public IButtonControl AwaitingModerationButton
            {
                get
                {
                    LoadOptionalControls();

                    return awaitingModerationButton;
                }
            }

            public PlaceHolder ForumsCommands
            {
                get
                {
                    if (this.forumsCommands == null)
                    {
                        forumsCommands = FindRequiredControl<PlaceHolder>("forumsCommands");
                    }

                    return forumsCommands;
                }
            }

            public PlaceHolder PostsCommands
            {
                get
                {
                    if (this.postsCommands == null)
                    {
                        postsCommands = FindRequiredControl<PlaceHolder>("postsCommands");
                    }

                    return postsCommands;
                }
            }

            public Control NewPostsLi
            {
                get
                {
                    if (newPostsLi == null)
                        newPostsLi = FindRequiredControl<Control>("newPostsLi");

                    return newPostsLi;
                }
            }

            private void LoadOptionalControls()
            {
                if (!optionalControls)
                {
                    allThreadsButton = (IButtonControl)FindControl(typeof(IButtonControl), "allThreadsButton", false);
                    // AwaitingModerationButton is bound to the control with the ID newPostsButton.
                    awaitingModerationButton = (IButtonControl)FindControl(typeof(IButtonControl), "newPostsButton", false);

                    // This also fills providersPanel, so ProvidersPanel skips its own lookup
                    // afterwards if a control was found.
                    providersPanel = FindOptionalControl<Control>("providersPanel");

                    optionalControls = true;
                }
            }
      
        }

        /// <summary>
        /// Forums is the board-level menu with the provider list; Posts is the menu for the forum
        /// selected on the ControlPanel.
        /// </summary>
        public enum Modes
        {
            Forums,
            Posts
        }
        #endregion
    }
    #endregion
}
