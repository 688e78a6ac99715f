namespace Telerik.Forums.WebControls
{
	using System;
	using System.ComponentModel;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Telerik.Cms.Engine;
	using Telerik.Cms.Web.UI;
	using Telerik.Framework.Web;
	using Telerik.Security.Permissions;
	using Telerik.Web.UI;

	/// <summary>
	/// Represents the ASP.NET server control, which contains the editor control for editing and creating forum threads and replies.
	/// </summary>
	public class EditPost : CompositeControl, IEmptyControl, IEditPost
	{
		#region Fields
		protected string providerName;
		protected ForumManager manager;

		protected string singleForumPage;
		protected string singleThreadPage;
		protected string loginPage;

		protected ITemplate editPostTemplate;

		#region helper fields
		/// <summary>
		/// field used to access all of the controls inside a newly created template
		/// </summary>
		protected EditPostContainer container;

		/// <summary>
		/// field used to store the currently edited thread ID
		/// </summary>
		protected Guid selectedThreadID;

		/// <summary>
		/// field used to store the currently edited forum ID
		/// </summary>
		protected Guid selectedForumID;

		/// <summary>
		/// field used to store the currently edited post ID
		/// </summary>
		protected Guid selectedPostID;

		/// <summary>
		/// field used to store the currently posted message (the ID of the post to which we are responding)
		/// </summary>
		protected Guid selectedParentID;

		/// <summary>
		/// field used to store the current mode of this control("editPost" or "editThread")
		/// </summary>
		protected string mode;
		#endregion helper fields

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets or sets ProviderName.
		/// </summary>
		/// <value>The name of the provider.</value>
		[Browsable(true)]
		[WebSysCategory("Data")]
		public string ProviderName
		{
			get { return this.providerName; }
			set { this.providerName = value; }
		}

		/// <summary>
		/// Gets or sets the url to the page on which the single forum control has been placed
		/// </summary>
		/// <value>The single forum page.</value>
		[Browsable(true)]
		[Telerik.Cms.Web.UI.WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
		[WebSysDescription("Description_SingleForumPage")]
		public string SingleForumPage
		{
			get { return this.singleForumPage; }
			set { this.singleForumPage = value; }
		}

		/// <summary>
		/// Gets or sets the url to the page on which the single thread control has been placed
		/// </summary>
		/// <value>The single thread page.</value>
		[Browsable(true)]
		[WebSysDescription("Description_SingleThreadPage")]
		[Telerik.Cms.Web.UI.WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
		public string SingleThreadPage
		{
			get { return this.singleThreadPage; }
			set { this.singleThreadPage = value; }
		}

		/// <summary>
		/// Gets or sets the url to the page on which the login control has been placed
		/// </summary>
		/// <value>The login page.</value>
		[Browsable(true)]
		[Telerik.Cms.Web.UI.WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
		[WebSysDescription("Description_LoginPage")]
		public string LoginPage
		{
			get { return this.loginPage; }
			set { this.loginPage = value; }
		}
		#endregion Properties

		#region Methods

		#region State Management

		/// <summary>
		/// Processes the saved state of the forum EditPost control.
		/// </summary>
		protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				// Each index must match the order written by SaveControlState; a new field has to
				// be appended at the same position in both methods.
				object[] rgState = (object[])savedState;
				//  data from this class
				base.LoadControlState(rgState[0]);
				this.singleForumPage = (string)rgState[1];
				this.singleThreadPage = (string)rgState[2];
				this.loginPage = (string)rgState[3];
				this.selectedForumID = (Guid)rgState[4];
				this.selectedParentID = (Guid)rgState[5];
				this.selectedPostID = (Guid)rgState[6];
				this.selectedThreadID = (Guid)rgState[7];
				this.mode = (string)rgState[8];
			}
		}

		/// <summary>
		/// Saves the state of the EditPost forum control.
		/// </summary>
		protected override object SaveControlState()
		{
			// The order of this array is the layout read back by LoadControlState, and base state
			// must stay at index 0.
			return new object[] {
									base.SaveControlState(), 									
									this.singleForumPage, 
									this.singleThreadPage, 
									this.loginPage,
									this.selectedForumID,
									this.selectedParentID,
									this.selectedPostID,
									this.selectedThreadID,
									this.mode
								};
		}

		#endregion State Management

		#region methods used to resolve return url
		protected string GetReturnUrl()
		{
			// Rebuilds the current path and query without any ReturnUrl key, so repeated login
			// redirects do not nest. For example, "/f.aspx?thread=1&ReturnUrl=x" becomes
			// "/f.aspx?thread=1". Only the values are URL-encoded, not the keys.
			StringBuilder sb = new StringBuilder(HttpContext.Current.Request.Url.AbsolutePath);
			bool first = true;
			foreach (string key in HttpContext.Current.Request.QueryString.AllKeys)
			{
				if (!String.Equals(key, "ReturnUrl", StringComparison.InvariantCultureIgnoreCase))
				{
					if (first)
					{
						sb.AppendFormat("?{0}={1}", key, HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString[key]));
						first = false;
					}
					else
					{
						sb.AppendFormat("&{0}={1}", key, HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString[key]));
					}
				}
			}
			return sb.ToString();
		}
		#endregion

		/// <summary>
		/// Called on the postback to create the controls for the editing post operation
		/// </summary>
		protected override void CreateChildControls()
		{
			try
			{
				#region select the current thread/parent thread ID and forum ID

				if (String.IsNullOrEmpty(this.providerName))
				{
					this.providerName = ForumManager.DefaultProviderName;
				}
				this.manager = new ForumManager(this.providerName);

				//	determine which of the data entities (ForumID, ThreadID, ParentPostID) is provided
				if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["forum"]))
				{
					//	create a new thread and save it in the currently selected forum
					this.selectedForumID = new Guid(HttpContext.Current.Request.QueryString["forum"]);
				}
				else if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["thread"]))
				{
					//	edit the selected thread
					this.selectedThreadID = new Guid(HttpContext.Current.Request.QueryString["thread"]);
					// A thread is edited through its root post, so the post ID equals the thread
					// ID.
					this.selectedPostID = this.selectedThreadID;
					this.selectedForumID = manager.GetPost(this.selectedThreadID).ForumID.ID;
				}
				else if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["parent"]))
				{
					//	create a new post as response to the selected post
					this.selectedParentID = new Guid(HttpContext.Current.Request.QueryString["parent"]);
					this.selectedForumID = manager.GetPost(this.selectedParentID).ForumID.ID;
					// A post with no Thread is a thread root (CreateThreadOrPost saves roots that
					// way), so the reply belongs to the parent's own thread.
					if (manager.GetPost(this.selectedParentID).Thread != null)
					{
						this.selectedThreadID = manager.GetPost(this.selectedParentID).Thread.ID;
					}
					else
					{
						// this is a thread
						this.selectedThreadID = this.selectedParentID;
					}
				}
				else if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["post"]))
				{
					//	edit the existing post
					this.selectedPostID = new Guid(HttpContext.Current.Request.QueryString["post"]);
					IPost post = manager.GetPost(this.selectedPostID);
					// This branch expects a reply that has both Parent and Thread set; a null here
					// throws and is handled by the catch below.
					this.selectedParentID = post.Parent.ID;
					this.selectedForumID = post.ForumID.ID;
					this.selectedThreadID = post.Thread.ID;
				}

				//	redirect to "Login" container if the user is not logged in and the forum is denied for anonymous
				bool denyAnonymous = this.manager.GetForum(this.selectedForumID).DenyAnonymous;
				bool isUserAuthenticated = HttpContext.Current.User.Identity.IsAuthenticated;
				if (!isUserAuthenticated && denyAnonymous)
				{
					// redirect to login page
					string redirectLocation = string.Empty;
					// With no login page configured, the user is sent back to the current page
					// with a ReturnUrl added.
					if (String.IsNullOrEmpty(this.loginPage))
					{
						redirectLocation = HttpContext.Current.Request.Url.AbsolutePath;
					}
					else
					{
						redirectLocation = this.loginPage;
					}
					// append ? or & on query string
					if (redirectLocation.IndexOf('?') != -1)
					{
						redirectLocation += "&";
					}
					else
					{
						redirectLocation += "?";
					}
					// append ReturnUrl to query the url
					redirectLocation += "ReturnUrl=" + HttpContext.Current.Server.UrlEncode(GetReturnUrl());
					this.Page.Response.Redirect(redirectLocation);
				}
				#endregion select the current thread/parent thread ID and forum ID

				this.mode = HttpContext.Current.Request.QueryString["mode"];

				//	create the new container
				this.container = new EditPostContainer(this);

				#region instantiate edit post template
				// If mode is neither value, no template is chosen, and InstantiateIn throws. The
				// catch then leaves the control empty.
				if (this.mode == "editPost")
				{
					this.editPostTemplate = ControlUtils.GetTemplate<DefaultEditPostTemplate>(this.manager.Provider.EditPostTemplate);
				}
				else if (this.mode == "editThread")
				{
					this.editPostTemplate = ControlUtils.GetTemplate<DefaultEditPostTemplate>(this.manager.Provider.EditThreadTemplate);
				}

				// The template must be instantiated before the container accessors below run,
				// because they look up controls by ID inside it.
				this.editPostTemplate.InstantiateIn(container);
				#endregion

				Controls.Add(this.container);

				#region assign button click event handlers
				if (this.mode == "editThread")
				{
					if (this.selectedThreadID != Guid.Empty)
					{
						// edit existing thread
						IPost threadToEdit = this.manager.GetPost(this.selectedThreadID);

						// permissions
						if (isUserAuthenticated)
						{
							// Without Modify permission, the user must be the owner. An empty
							// owner never counts as ownership.
							if (!this.manager.GetPermission(CrudRights.Modify).CheckDemand() && (threadToEdit.Owner != Telerik.Security.SecurityManager.GetCurrentUserName() || String.IsNullOrEmpty(threadToEdit.Owner)))
							{
								this.Page.Response.Redirect(this.loginPage);
							}
						}
						else if (denyAnonymous || !this.manager.GetPermission(CrudRights.Modify).CheckDemand())
						{
							this.Page.Response.Redirect(this.loginPage);
						}
						this.container.Editor.Content = threadToEdit.Content;

						this.container.ThreadTitle.Text = threadToEdit.Title;
					}
					else
					{
						// create new thread

						//	permissions
						if (isUserAuthenticated)
						{
							if (!this.manager.GetPermission(CrudRights.Create).CheckDemand())
							{
								this.Page.Response.Redirect(this.loginPage);
							}
						}
						else if (denyAnonymous)
						{
							this.Page.Response.Redirect(this.loginPage);
						}
						this.container.Editor.Content = string.Empty;
					}
					this.container.SaveButton.CommandName = "SaveThread";
				}
				else if (this.mode == "editPost")
				{
					IPost postToReply = this.manager.GetPost(this.selectedParentID);
					// The quote editor is optional; if the template lacks tbQuote, Quote is null
					// and this throws.
					container.Quote.Content = postToReply.Content;

					string author = (String.IsNullOrEmpty(postToReply.Owner)) ? Resources.Messages.Anonymous : postToReply.Owner;

					this.container.QuoteAuthor.Text = String.Format(Telerik.Forums.Resources.Messages.QuoteAuthor, author);

					// construct quote content
					string newQuote = "<div class=\"quote\"><p>" + author + " " + Telerik.Forums.Resources.Messages.Said + ":</p><blockquote>";
					// The parent's content is wrapped as "<div class="quote"><p>{author}
					// {Said}:</p><blockquote>" + content + "</blockquote></div>". The edit branch
					// searches for exactly this markup.
					this.container.Quote.Content = this.container.Quote.Content.Insert(0, newQuote);
					this.container.Quote.Content = this.container.Quote.Content.Insert(this.container.Quote.Content.Length, "</blockquote></div>");
					if (this.selectedPostID != Guid.Empty)
					{
						// edit existing post
						IPost postToEdit = this.manager.GetPost(this.selectedPostID);

						// permissions
						if (isUserAuthenticated)
						{
							if (!this.manager.GetPermission(CrudRights.Modify).CheckDemand() && (postToEdit.Owner != Telerik.Security.SecurityManager.GetCurrentUserName() || String.IsNullOrEmpty(postToEdit.Owner)))
							{
								this.Page.Response.Redirect(this.loginPage);
							}
						}
						else if (denyAnonymous || !this.manager.GetPermission(CrudRights.Modify).CheckDemand())
						{
							this.Page.Response.Redirect(this.loginPage);
						}

						string content = postToEdit.Content;
						string quote = string.Empty;
						// Everything from the first quote opening to the last closing tag is
						// treated as the quote, so several quotes come out as one block.
						int firstIndex = content.IndexOf("<div class=\"quote\">");
						int lastIndex = content.LastIndexOf("</blockquote></div>") + "</blockquote></div>".Length;
						// "</blockquote></div>" is 19 characters. When it is missing, LastIndexOf
						// gives -1 and lastIndex becomes 18. Subtracting 19 again gives -1, which
						// fails this test.
						if (firstIndex > -1 && lastIndex - "</blockquote></div>".Length > firstIndex)
						{
							quote = content.Substring(firstIndex, lastIndex - firstIndex);
							firstIndex = content.IndexOf("<div class=\"quote\">");
							lastIndex = content.LastIndexOf("</blockquote></div>") + "</blockquote></div>".Length;
							content = content.Remove(firstIndex, lastIndex - firstIndex);
							this.container.Editor.Content = content;
						}
						// When editing, the post's own stored quote replaces the parent's quote
						// built above; it is empty if none was found.
						this.container.Quote.Content = quote;
						this.container.Editor.Content = content;

					}
					else
					{
						//	create new post if user is authorized

						//	permissions
						if (isUserAuthenticated)
						{
							if (!this.manager.GetPermission(CrudRights.Create).CheckDemand())
							{
								this.Page.Response.Redirect(this.loginPage);
							}
						}
						else if (denyAnonymous)
						{
							this.Page.Response.Redirect(this.loginPage);
						}
						this.container.Editor.Content = string.Empty;
					}
					this.container.SaveButton.CommandName = "SavePost";
				}

				// Command handlers are attached every time the controls are built, so the postback
				// that raises the button event finds them.
				this.container.SaveButton.Command += new CommandEventHandler(this.Button_Command);
				this.container.CancelButton.CommandName = "CancelEditPost";
				this.container.CancelButton.Command += new CommandEventHandler(this.Button_Command);
				#endregion
			}
			catch (Exception)
			{
				Controls.Clear();
			}
		}

		/// <summary>
		/// Creates the thread or post.
		/// </summary>
		/// <param name="isThread">if set to <c>true</c> [is thread].</param>
		private void CreateThreadOrPost(bool isThread)
		{
			// Nothing is saved when no forum was resolved.
			if (this.selectedForumID != Guid.Empty)
			{
				IForum currentForum = this.manager.GetForum(this.selectedForumID);
				IPost newPost;
				if (this.selectedPostID == Guid.Empty)
				{
					newPost = this.manager.CreatePost();
					newPost.DateCreated = DateTime.Now;
					newPost.ForumID = currentForum;
					newPost.Owner = Telerik.Security.SecurityManager.GetCurrentUserName();
				}
				else
				{
					newPost = this.manager.GetPost(this.selectedPostID);
					// Permission is checked again at save time, because saving happens on a
					// postback apart from the checks made when the form was built.
					if (!this.CanModify(newPost, currentForum))
					{
						return;
					}
				}
				if (isThread)
				{
					newPost.Content = this.container.Editor.Content;
					// A thread root is stored with no Parent and no Thread. CreateChildControls
					// relies on this when it resolves a parent's thread.
					newPost.Parent = null;
					newPost.Thread = null;
					newPost.Title = this.container.ThreadTitle.Text;
					newPost.Status = PostStatus.ThreadVisible;
				}
				else
				{
					string content = this.container.Quote.Content;

					// A reply is stored as its quote markup followed by the user's text. Editing
					// splits the two apart again.
					newPost.Content = content + this.container.Editor.Content;
					newPost.Parent = this.manager.GetPost(this.selectedParentID);
					newPost.Thread = this.manager.GetPost(this.selectedThreadID);
					newPost.Title = null;
					// In moderated forums, replies are saved as PostModerated.
					newPost.Status = currentForum.ModeratePosts ? PostStatus.PostModerated : PostStatus.PostVisible;
				}

				this.manager.SavePost(newPost);

				// A new thread is its own thread, so its ID becomes the redirect target.
				if (newPost.Thread != null)
				{
					this.selectedThreadID = newPost.Thread.ID;
				}
				else
				{
					// new thread
					this.selectedThreadID = newPost.ID;
				}
			}
		}
		#endregion Methods

		#region Private Methods
		/// <summary>
		/// Determines whether the current user may modify the given post.
		/// </summary>
		private bool CanModify(IPost post, IForum forum)
		{
			if (HttpContext.Current.User.Identity.IsAuthenticated)
			{
				// Modify permission, or ownership by the current user, allows the change; an empty
				// owner never matches. Anonymous users need Modify permission.
				return this.manager.GetPermission(CrudRights.Modify).CheckDemand()
					|| (!String.IsNullOrEmpty(post.Owner) && post.Owner == Telerik.Security.SecurityManager.GetCurrentUserName());
			}
			return this.manager.GetPermission(CrudRights.Modify).CheckDemand();
		}

		/// <summary>
		/// Handles the command event when <see cref="Button"/> controls are clicked
		/// </summary>
		private void Button_Command(object sender, CommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "SavePost":
					CreateThreadOrPost(false);
					this.selectedParentID = Guid.Empty;
					// The redirect runs even when CreateThreadOrPost saved nothing.
					HttpContext.Current.Response.Redirect(this.singleThreadPage + "?mode=singleThread&thread=" + this.selectedThreadID.ToString());
					break;
				case "SaveThread":
					CreateThreadOrPost(true);
					HttpContext.Current.Response.Redirect(this.singleThreadPage + "?mode=singleThread&thread=" + this.selectedThreadID.ToString());
					break;
				case "CancelEditPost":
					// Cancelling a reply or an existing thread returns to the thread. Cancelling a
					// new thread returns to the forum.
					if ((this.mode == "editPost")
						|| (this.mode == "editThread" && this.selectedThreadID != Guid.Empty))
					{
						HttpContext.Current.Response.Redirect(this.singleThreadPage + "?mode=singleThread&thread=" + this.selectedThreadID);
					}
					else if (this.mode == "editThread" && this.selectedThreadID == Guid.Empty)
					{
						HttpContext.Current.Response.Redirect(this.singleForumPage + "?mode=singleForum&forum=" + this.selectedForumID);
					}
					break;
			}
		}
		#endregion Private Methods

		#region IEmptyControl members
		/// <summary>
		/// Gets a value indicating whether this control is empty.
		/// </summary>
		/// <returns>true if this control is empty; otherwise, false.</returns>
		[Browsable(false)]
		public bool IsEmpty
		{
			get
			{
				// Only the forum key counts, so URLs that carry thread, parent or post still
				// report the control as empty.
				return String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["forum"]) ? true : false;
			}
		}

		/// <summary>
		/// Set instructions in normal or edit mode.
		/// </summary>
		public string SetEmptyControlDefaultMessage()
		{
			return Telerik.Forums.Resources.Messages.EditPostEdit_Instruction;
		}
		#endregion

		#region needed to enable templating of the control
		/// <summary>
		/// ITemplate used to create the default control
		/// </summary>
		private class DefaultEditPostTemplate : ITemplate
		{
			/// <summary>
			/// method used to instantiate the class contents.
			/// </summary>
			/// <param name="container"></param>
			public void InstantiateIn(Control container)
			{
			}
		}
		#endregion

		#region Containers
		/// <summary>
		/// Looks up template controls by ID on first use and caches them. Controls found with
		/// FindControl may be null when the template omits them.
		/// </summary>
		protected class EditPostContainer : GenericContainer<EditPost>
		{
			private bool optionalLoaded;

			private IEditableTextControl threadTitle;
			private RadEditor quote;
			private RadEditor editor;
			private IButtonControl saveButton;
			private IButtonControl cancelButton;
			private ITextControl quoteAuthor;

			public EditPostContainer(EditPost owner) : base(owner)
			{
			}
			public RadEditor Editor
			{
				get
				{
					if (this.editor == null)
						this.editor = this.FindRequiredControl<RadEditor>("editor");

					return this.editor;
				}
			}
			public IButtonControl SaveButton
			{
				get
				{
					if(saveButton == null)
						this.saveButton = (IButtonControl)this.FindRequiredControl<Control>("saveButton");

					return this.saveButton;
				}
			}
			public IButtonControl CancelButton
			{
				get
				{
					if (this.cancelButton == null)
						this.cancelButton = (IButtonControl)this.FindRequiredControl<Control>("cancelButton");

					return this.cancelButton;
				}
			}
			public ITextControl ThreadTitle
			{
				get
				{
					this.LoadOptionalControls();
					return threadTitle;
				}
			}

			public RadEditor Quote
			{
				get
				{
					this.LoadOptionalControls();
					return this.quote;
				}
			}
			public ITextControl QuoteAuthor
			{
				get
				{
					if (this.quoteAuthor == null)
						this.quoteAuthor = (ITextControl)this.FindRequiredControl<Control>("quoteAuthor");

					return this.quoteAuthor;
				}
			}
			private void LoadOptionalControls()
			{
				// The flag caches null results too, so optional controls that are missing are
				// searched for only once.
				if (!this.optionalLoaded)
				{
					this.threadTitle = (IEditableTextControl)this.FindControl(typeof(IEditableTextControl), "tbThreadTitle", false);
					this.quote = (RadEditor)this.FindControl(typeof(RadEditor), "tbQuote", false);
					
					this.optionalLoaded = true;
				}
			}
		}
		#endregion
	}
}
