using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Security.Permissions;
using Telerik.Security.WebControls;
using Telerik.Web;
using Telerik.Web.UI;
using FW = Telerik.Framework.Web;

namespace Telerik.Forums.WebControls
{
	/// <summary>
	/// The SingleForum control renders the respective forum. All threads are shown in a GridView control.
	/// </summary>
	[ToolboxData("<{0}:SingleForum runat=\"server\"></{0}:SingleForum>")]
	public class SingleForum : CompositeControl, IEmptyControl, ISingleForum
	{

		#region Actual properties and participatory fields

		/// <summary>
		/// The ForumManager used to fetch and save data.
		/// </summary>
		protected ForumManager manager;

		/// <summary>
		/// The name of the provider used.
		/// </summary>
		protected string providerName;

		/// <summary>
		/// The list of bound threads.
		/// </summary>
		protected IList dataSource;

		/// <summary>
		/// The template used.
		/// </summary>
		protected ITemplate singleForumTemplate;

		/// <summary>
		/// The template container used.
		/// </summary>
		protected SingleForumContainer container;

		/// <summary>
		/// The selected <see cref="Forum"/> ID
		/// </summary>
		protected Guid selectedForumID = Guid.Empty;

		/// <summary>
		/// The page where all forums are listed.
		/// </summary>
		protected string allForumsPage;

		/// <summary>
		/// The page where a thread's posts are rendered.
		/// </summary>
		protected string singleThreadPage;

		/// <summary>
		/// The page where posts are edited.
		/// </summary>
		protected string editPostPage;

		/// <summary>
		/// Gets or sets the name of the provider.
		/// </summary>
		/// <value>The name of the provider.</value>
		[WebSysCategory("Data")]
		public string ProviderName
		{
			get { return this.providerName; }
			set { this.providerName = value; }
		}

		/// <summary>
		/// Fully qualified URL of the page where the landing forums are hosted.
		/// </summary>
		[WebSysDescription("Description_AllForumsPage")]
		[WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
		[Browsable(true)]
		public string AllForumsPage
		{
			get
			{
				return this.allForumsPage;
			}
			set
			{
				this.allForumsPage = value;
			}
		}

		/// <summary>
		/// Gets or sets the page where the <see cref="Thread"/>'s posts are rendered.
		/// </summary>
		[WebSysDescription("Description_SingleThreadPage")]
		[Browsable(true)]
		[WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
		public string SingleThreadPage
		{
			get
			{
				return this.singleThreadPage;
			}
			set
			{
				this.singleThreadPage = value;
			}
		}

		/// <summary>
		/// Gets or sets the edit post page.
		/// </summary>
		/// <value>The edit post page.</value>
		[WebSysDescription("Description_EditPostPage")]
		[WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
		[Browsable(true)]
		public string EditPostPage
		{
			get
			{
				return this.editPostPage;
			}
			set
			{
				this.editPostPage = value;
			}
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (this.Page != null)
			{
				// Registering for control state keeps selectedForumID across postbacks even when
				// view state is off.
				this.Page.RegisterRequiresControlState(this);
			}
		}

		/// <summary>
		/// When overridden in a derived class, this property is used to create an HtmlTextWriterTag value that corresponds to the control.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		/// <summary>
		/// When overridden by a derived class, restores control-state information from a previous page request that was saved by the <see cref="M:System.Web.UI.Control.SaveControlState"></see> method.
		/// </summary>
		/// <param name="savedState">An <see cref="T:System.Object"></see> that represents the control state to be restored.</param>
		protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				object[] state = (object[])savedState;
				// Element 0 holds the forum Guid. This layout must match SaveControlState.
				this.selectedForumID = (Guid)state[0];
			}
		}

		/// <summary>
		/// When overridden by a derived class, saves any server control state changes that have occurred since the time the page was posted back to the server.
		/// </summary>
		/// <returns>
		/// Returns the server control's current state. If there is no state associated with the control, this method returns null.
		/// </returns>
		protected override object SaveControlState()
		{
			return new object[1] { selectedForumID };
		}
		#endregion

		#region Creating child controls
		/// <summary>
		/// Override of CreateChildControls. Refer to ASP.NET documentation for more information about this method.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clearing first lets the control tree be rebuilt from scratch.
			this.Controls.Clear();
			try
			{
				if (string.IsNullOrEmpty(this.providerName))
				{
					// An empty provider name falls back to the default provider.
					this.providerName = ForumManager.DefaultProviderName;
				}
				this.manager = new ForumManager(providerName);
				this.container = new SingleForumContainer(this);

				// The query string is read only on the first request; postbacks take the ID from
				// control state. A malformed ID makes the Guid constructor throw, which lands in
				// the catch below.
				if (!Page.IsPostBack && HttpContext.Current.Request.QueryString["forum"] != null)
					this.selectedForumID = new Guid(HttpContext.Current.Request.QueryString["forum"]);

				if (this.singleForumTemplate == null)
				{
					this.singleForumTemplate = ControlUtils.GetTemplate<DefaultSingleForumTemplate>(this.manager.Provider.SingleForumTemplate);
				}

				// The template has to be instantiated before any container property is read,
				// because those properties look up controls among the container's children.
				this.singleForumTemplate.InstantiateIn(this.container);
				this.Controls.Add(this.container);

				// If no forum is returned, reading Name throws. The catch then clears every child,
				// so nothing is rendered.
				IForum forum = this.manager.GetForum(selectedForumID);
				this.container.ForumTitle.Text = forum.Name;
				this.dataSource = this.manager.GetForumThreads(selectedForumID, true);
				if (this.container.EmptyMessage != null)
					(this.container.EmptyMessage as WebControl).Visible = (this.dataSource.Count == 0);
				this.container.AllThreads.DataSource = this.dataSource;
				// Handlers are attached before DataBind so that binding raises them for each row.
				// The grid is rebound on every request, postbacks included.
				this.container.AllThreads.RowDataBound += new GridViewRowEventHandler(AllThreads_RowDataBound);
				this.container.AllThreads.RowCreated += new GridViewRowEventHandler(AllThreads_RowCreated);
				this.container.AllThreads.RowCommand += new GridViewCommandEventHandler(AllThreads_RowCommand);
				this.container.AllThreads.DataBind();

				//Hide thread options if the user is not administrator
				if (!Roles.IsUserInRole("Administrators"))
					container.AllThreads.Columns[0].Visible = false;

				// Both button pairs carry the forum ID as their argument and share Button_Command.
				this.container.BackToForumsButton1.CommandName = "BackToForums";
				this.container.BackToForumsButton2.CommandName = "BackToForums";
				this.container.BackToForumsButton1.CommandArgument = this.selectedForumID.ToString();
				this.container.BackToForumsButton2.CommandArgument = this.selectedForumID.ToString();
				this.container.BackToForumsButton1.Command += new CommandEventHandler(this.Button_Command);
				this.container.BackToForumsButton2.Command += new CommandEventHandler(this.Button_Command);

				this.container.NewThreadButton1.CommandName = "NewThread";
				this.container.NewThreadButton2.CommandName = "NewThread";
				this.container.NewThreadButton1.CommandArgument = this.selectedForumID.ToString();
				this.container.NewThreadButton2.CommandArgument = this.selectedForumID.ToString();
				this.container.NewThreadButton1.Command += new System.Web.UI.WebControls.CommandEventHandler(this.Button_Command);
				this.container.NewThreadButton2.Command += new System.Web.UI.WebControls.CommandEventHandler(this.Button_Command);

				(this.container.NewThreadButton1 as WebControl).Enabled = !(manager.GetForum(this.selectedForumID).Status == ForumStatus.Locked);
				(this.container.NewThreadButton2 as WebControl).Enabled = !(manager.GetForum(this.selectedForumID).Status == ForumStatus.Locked);

				// Checking user permissions
				if (HttpContext.Current.User.Identity.IsAuthenticated)
				{
					(this.container.NewThreadButton2 as WebControl).Visible = this.manager.GetPermission(CrudRights.Create).CheckDemand();
					(this.container.NewThreadButton1 as WebControl).Visible = this.manager.GetPermission(CrudRights.Create).CheckDemand();
				}
			}
			catch (Exception)
			{
				// Any failure leaves the control empty instead of partially built. IsEmpty then
				// reports true if binding had not happened.
				this.Controls.Clear();
			}
		}

		/// <summary>
		/// Handles both back and new-thread buttons by redirecting. Redirect ends the response.
		/// </summary>
		private void Button_Command(object sender, CommandEventArgs e)
		{
			// Action selection
			switch (e.CommandName)
			{
				case "BackToForums":
					HttpContext.Current.Response.Redirect(allForumsPage);
					break;
				case "NewThread":
					// For example, this produces "<editPostPage>?mode=editThread&forum=<guid>".
					HttpContext.Current.Response.Redirect(this.editPostPage + "?mode=editThread&forum=" + e.CommandArgument.ToString());
					break;
			}
		}

		private void AllThreads_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "OpenThread":
					// The argument is the thread ID set during row binding, as in
					// "<singleThreadPage>?mode=singleThread&thread=<id>".
					HttpContext.Current.Response.Redirect(singleThreadPage + "?mode=singleThread&thread=" + e.CommandArgument.ToString());
					break;
			}
		}

		/// <summary>
		/// RowCreated also runs when rows are rebuilt on postback, so view mode is set here rather
		/// than only in RowDataBound.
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
		/// Handles the RowDataBound event of the allThreads grid.
		/// </summary>
		protected virtual void AllThreads_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			GridViewRow dataRow = e.Row;
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				// Each data item is a thread post. Its replies are fetched, and the first one is
				// treated as the last post for the author, date and link columns.
				IList children = this.manager.GetPosts(((IPost)dataRow.DataItem).ID, true, false);
				ITextControl lastPostDate = (ITextControl)e.Row.FindControl("lastPostDate");
				ManageProfile lastPostAuthor = (ManageProfile)e.Row.FindControl("lastPostAuthor");
				LinkButton openThread = (LinkButton)dataRow.FindControl("goToPost");
				openThread.CommandName = "OpenThread";

				if (children.Count > 0)
				{
					lastPostAuthor.Username = ((IPost)children[0]).Owner;
					lastPostDate.Text = ((IPost)children[0]).DateCreated.ToString();
					openThread.CommandArgument = ((IPost)children[0]).Thread.ID.ToString();
				}
				else
				{
					// Without replies, the thread's own post supplies author, date and link.
					lastPostAuthor.Username = ((IPost)dataRow.DataItem).Owner;
					lastPostDate.Text = ((IPost)e.Row.DataItem).DateCreated.ToString();
					openThread.CommandArgument = ((IPost)dataRow.DataItem).ID.ToString();
				}

				ITextControl dateCreated = (ITextControl)dataRow.FindControl("dateCreated");
				dateCreated.Text = ((IPost)dataRow.DataItem).DateCreated.ToString();

				// The first control in cell 1 must be a LinkButton, or this cast throws.
				LinkButton threadUrl = (LinkButton)dataRow.Cells[1].Controls[0];

				ITextControl threadStatus = (ITextControl)dataRow.FindControl("threadStatus");
				// Statuses other than these three leave the status text and the cell-0 class
				// unchanged.
				switch (((IPost)dataRow.DataItem).Status)
				{
					case PostStatus.ThreadHidden:
						threadStatus.Text = Resources.Messages.PostStatus_Hidden;
						dataRow.Cells[0].CssClass = "hidden";
						break;
					case PostStatus.ThreadLocked:
						threadStatus.Text = Resources.Messages.PostStatus_Locked;
						dataRow.Cells[0].CssClass = "locked";
						break;
					case PostStatus.ThreadVisible:
						threadStatus.Text = Resources.Messages.PostStatus_Visible;
						dataRow.Cells[0].CssClass = "visible";
						break;
				}
				threadUrl.CommandArgument = ((IPost)e.Row.DataItem).ID.ToString();
				// Locked threads get the fLocked class; every other status gets none.
				threadUrl.CssClass = (((IPost)dataRow.DataItem).Status == PostStatus.ThreadLocked ? "fLocked" : string.Empty);
			}
		}

		#endregion

		#region IEmptyControl Members

		[Browsable(false)]
		public bool IsEmpty
		{
			get
			{
				bool isEmpty = false;

				// A null source means binding never happened, for example after a failure in
				// CreateChildControls.
				if (this.dataSource == null || this.dataSource.Count == 0)
					isEmpty = true;

				return isEmpty;
			}
		}

		public string SetEmptyControlDefaultMessage()
		{
			return Resources.Messages.SingleForumEdit_Instruction;
		}
		#endregion

		#region Template

		private class DefaultSingleForumTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
			}
		}
		#endregion

		#region Template container

		/// <summary>
		/// Template container for the SingleForum control
		/// </summary>
		protected class SingleForumContainer : GenericContainer<SingleForum>
		{
			#region Optional controls

			private bool optionalLoaded;
			private GridView allThreads;
			private MessageControl msgCtrl;
			private IButtonControl newThreadButton1;
			private IButtonControl newThreadButton2;
			private IButtonControl backToForumsButton1;
			private IButtonControl backToForumsButton2;
			private ITextControl forumTitle;
			private ITextControl emptyMessage;

			#endregion

			/// <summary>
			/// Initializes a new instance of the <see cref="SingleForumContainer"/> class.
			/// </summary>
			/// <param name="owner">The owner.</param>
			public SingleForumContainer(SingleForum owner)
				: base(owner)
			{
			}

			/// <summary>
			/// Gets the GridView allThreads.
			/// </summary>
			public GridView AllThreads
			{
				get
				{
					if (this.allThreads == null)
						this.allThreads = this.FindRequiredControl<GridView>("allThreads");

					return this.allThreads;
				}
			}

			/// <summary>
			/// Gets the first newThreadButton.
			/// </summary>
			public IButtonControl NewThreadButton1
			{
				get
				{
					if (this.newThreadButton1 == null)
						this.newThreadButton1 = (IButtonControl)this.FindRequiredControl<Control>("newThreadButton1");

					return this.newThreadButton1;
				}
			}

			/// <summary>
			/// Gets the second newThreadButton.
			/// </summary>
			public IButtonControl NewThreadButton2
			{
				get
				{
					if (this.newThreadButton2 == null)
						this.newThreadButton2 = (IButtonControl)this.FindRequiredControl<Control>("newThreadButton2");

					return this.newThreadButton2;
				}
			}

			/// <summary>
			/// Gets the first backToForumsButton.
			/// </summary>
			public IButtonControl BackToForumsButton1
			{
				get
				{
					if (this.backToForumsButton1 == null)
						this.backToForumsButton1 = (IButtonControl)this.FindRequiredControl<Control>("backToForumsButton1");

					return this.backToForumsButton1;
				}
			}

			/// <summary>
			/// Gets the second backToForumsButton.
			/// </summary>
			public IButtonControl BackToForumsButton2
			{
				get
				{
					if (this.backToForumsButton2 == null)
						this.backToForumsButton2 = (IButtonControl)this.FindRequiredControl<Control>("backToForumsButton2");

					return this.backToForumsButton2;
				}
			}

			/// <summary>
			/// Gets the forum title.
			/// </summary>
			public ITextControl ForumTitle
			{
				get
				{
					if (this.forumTitle == null)
						this.forumTitle = (ITextControl)this.FindRequiredControl<Control>("forumTitle");

					return this.forumTitle;
				}
			}

			/// <summary>
			/// Gets the text to be displayed when there are no threads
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
			/// Optional controls may be absent from the template, so these fields can stay null.
			/// </summary>
			private void LoadOptionalControls()
			{
				if (!this.optionalLoaded)
				{
					this.msgCtrl = this.FindOptionalControl<MessageControl>("messageControl");
					this.emptyMessage = (ITextControl)this.FindOptionalControl<Control>("emptyMessage");

					this.optionalLoaded = false;
				}
			}
		}
		#endregion
	}

	[Serializable]
	internal class SingleForumToolboxItem : Telerik.Web.ToolboxItem
	{
		public SingleForumToolboxItem()
			: base(typeof(SingleForum))
		{
			this.DisplayName = Resources.Messages.SingleForum_DisplayName;
			this.Description = Resources.Messages.SingleForum_Description;
		}
	}
}
