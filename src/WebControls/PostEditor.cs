/*
 * Renders a form for writing a new forum post, a reply, or an edit of an existing post, and saves
 * it through a ForumManager for the chosen provider. The Id properties and ProviderName decide
 * what CreateChildControls builds. Each of their setters marks child controls as not created, so
 * the form is rebuilt on next use. The form comes from ItemTemplate or from a template loaded from
 * the provider's path, and EditContainer finds its parts by fixed IDs that DefaultTemplate also
 * uses. Button_Command handles the Save and Cancel commands and then raises Saved or Canceled.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Forums.Resources;
using Telerik.Framework.Web;
using Telerik.Security.Permissions;
using Telerik.Web.UI;

#endregion

namespace Telerik.Forums.WebControls
{
	[ToolboxData("<{0}:PostEditor runat=\"server\"></{0}:PostEditor>")]
	public class PostEditor : CompositeControl
	{
		#region Event keys

		/// <summary>
		/// These static key objects identify the Saved and Canceled handlers in each instance's
		/// Events list, so every control keeps its own subscribers under shared keys.
		/// </summary>
		private static object EventSavedKey = new object();
		private static object EventCanceledKey = new object();

		#endregion

		#region Properties			

		[WebSysCategory("Data")]
		public string ProviderName
		{
			get { return this.providerName; }
			set 
			{ 
				this.providerName = value;
				// Marking child controls as not created makes the next EnsureChildControls call
				// rebuild the form for the new provider.
				this.ChildControlsCreated = false;
			}
		}


		[Browsable(false)]
		public virtual Guid PostId
		{
			get { return this.postId; }
			set 
			{ 
				// The post Id decides whether the form loads an existing post, so a new value
				// forces a rebuild.
				this.postId = value;
				this.ChildControlsCreated = false;
			}
		}


		[Browsable(false)]
		public virtual Guid ParentId
		{
			get { return this.parentId; }
			set 
			{ 
				// The parent Id decides whether the title field is shown, so a new value forces a
				// rebuild.
				this.parentId = value;
				this.ChildControlsCreated = false;
			}
        }

        /// <summary>
        /// The Id for the Forum/Category where the current post is in.
        /// </summary>
        public virtual Guid ParentForumId
        {
            get
            {
                return this.parentForumId;
            }
            set
            {
                this.parentForumId = value;
                this.ChildControlsCreated = false;
            }
        }


        /// <summary>
        /// The template is bound two ways, with PostEditor as its container. When it is left null,
        /// CreateNewPostControls loads one from the provider's configured path.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
		[Browsable(false)]
		[DefaultValue(null)]
		[TemplateContainer(typeof(PostEditor), BindingDirection.TwoWay)]
		public ITemplate ItemTemplate
		{
			get { return this.template; } 
			set 
			{
				this.template = value;
			}
		}


		[WebSysCategory("Action")]
		public event EventHandler<EventArgs> Saved
		{
			add { this.Events.AddHandler(EventSavedKey, value); }
			remove { this.Events.RemoveHandler(EventSavedKey, value); }
		}


		[WebSysCategory("Action")]
		public event EventHandler<EventArgs> Canceled
		{
			add { this.Events.AddHandler(EventCanceledKey, value); }
			remove { this.Events.RemoveHandler(EventCanceledKey, value); }
		}
		#endregion

		#region Private members

		private Guid postId;
		private Guid parentId;
        private Guid parentForumId;
		private string providerName;

		private ForumManager manager;
        private EditContainer cntEdit;
		private ITemplate template;

		/// <summary>
		/// Holds the post loaded for editing. It stays null for a new post until Save creates one,
		/// and that null tells Button_Command whether to create a post.
		/// </summary>
		private IPost post = null;
		#endregion

		#region Overridden properties
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}
		#endregion		

		#region Overridden methods
		/// <summary>
		/// Both tag methods write nothing, so no outer div is emitted and only the child controls
		/// appear in the output.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{ }
		public override void RenderEndTag(HtmlTextWriter writer)
		{ }
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (!string.IsNullOrEmpty(CssClass))
				writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
		}
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Registering for control state makes the page call SaveControlState and
			// LoadControlState even when view state is turned off.
			if (this.Page != null)
				this.Page.RegisterRequiresControlState(this);
		}
		protected override object SaveControlState()
		{
			// The array order (provider name, post Id, parent Id) must match the indexes read back
			// in LoadControlState.
			return new object[] { this.providerName, this.postId, this.parentId };
		}
		protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				// On a first request there is no saved state, and the fields keep the values the
				// properties set.
				object[] state = (object[])savedState;
				this.providerName = (string)state[0];
				this.postId = (Guid)state[1];
				this.parentId = (Guid)state[2];
			}
		}

		protected override void CreateChildControls()
		{
            // always clear existing controls
            this.Controls.Clear();

            // The manager is reused across rebuilds unless its provider name differs from
            // ProviderName; in that case one is made for the new provider.
            if (this.manager == null || this.manager.Provider.Name != this.ProviderName)
			{
				this.manager = new ForumManager(this.ProviderName);
			}

            // a forum (and thus a category) should always be set 
            if (this.parentForumId == Guid.Empty)
            {
                // With no forum set, the editor has no child controls and renders nothing.
                return;
            }

            // a new post, or an existing one to edit
            if (this.postId == Guid.Empty)
            {
                this.CreateNewPostControls();
            }
            else
            {
                this.CreateEditPostControls();
            }
        }


        private void CreateEditPostControls()
        {
            // Editing uses the same form, because CreateNewPostControls itself loads the post when
            // postId is set.
            this.CreateNewPostControls();
        }


		private void CreateNewPostControls()
		{
			// A fresh container is made on each build, since Controls was just cleared. It is kept
			// in cntEdit so Button_Command can read the entered values.
			this.cntEdit = new EditContainer(this);

            if (string.IsNullOrEmpty(this.providerName))
            {
                providerName = ForumManager.DefaultProviderName;
            }

			if (this.template == null)
			{ 
				// The loaded template is stored in the field, so later rebuilds reuse it instead
				// of loading the path again.
				this.template = ControlUtils.GetTemplate<DefaultTemplate>(this.manager.Provider.CtrlPnlPostEditorTemplate); 
			}

			this.template.InstantiateIn(this.cntEdit);

			if (this.postId != Guid.Empty)
			{
				// The existing post is kept in this.post, so Save updates it instead of creating a
				// new one.
				this.post = this.manager.GetPost(this.postId);
				cntEdit.TitleBox.Text = this.post.Title;
				cntEdit.Content.Content = this.post.Content;
                cntEdit.SaveButtonLiteral.Text = Messages.SaveChanges;
				// Title is found through an optional lookup and may be missing from a custom
				// template, so it is set only when found.
				if (this.cntEdit.Title != null)
				{ 
					this.cntEdit.Title.Text = Messages.EditPost;
				}
			}
			else
			{
                cntEdit.SaveButtonLiteral.Text = Messages.AddPost;
				if (this.cntEdit.Title != null)
				{
					this.cntEdit.Title.Text = Messages.AddNewPost;
				}
			}

			// the title is not important when creating an answer post
			if (this.parentId != Guid.Empty)
			{
				((WebControl)this.cntEdit.TitleBox).Visible = false;
				((Control)this.cntEdit.TitleLabel).Visible = false;
			}

			// Both buttons route to Button_Command, which tells them apart by CommandName.
			// Handlers are attached on every rebuild because each rebuild creates new buttons.
			this.cntEdit.SaveButton.CommandName = "Save";
			this.cntEdit.SaveButton.Command += new CommandEventHandler(this.Button_Command);
			this.cntEdit.CancelButton.CommandName = "Cancel";
			this.cntEdit.CancelButton.Command += new CommandEventHandler(this.Button_Command);

			this.Controls.Add(this.cntEdit);
		}


		/// <summary>
		/// For Save, the Create permission is demanded first and page validation is checked next;
		/// an invalid page ends the command without saving or raising Saved. A new post is created
		/// under parentId, linked to the forum from parentForumId, and given the current user name
		/// and the request's host address. Title and content are then copied from the form for both
		/// new and edited posts before SavePost and Saved.
		/// </summary>
		private void Button_Command(object sender, CommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "Save":
                    this.manager.GetPermission(CrudRights.Create).Demand(); 
					if (!this.Page.IsValid)
						break;
					if (this.post == null)
					{
						this.post = this.manager.CreatePost(this.parentId);
						this.post.ForumID = this.manager.GetForum(this.parentForumId);
						this.post.Owner = Telerik.Security.SecurityManager.GetCurrentUserName();
						this.post.AuthorIP = this.Page.Request.UserHostAddress;
					}
					this.post.Title = this.cntEdit.TitleBox.Text;
					this.post.Content = this.cntEdit.Content.Content;
					this.manager.SavePost(this.post);

					this.OnSaved(EventArgs.Empty);
					break;

				case "Cancel":
					this.OnCanceled(EventArgs.Empty);
                    break;
			}
		}

		protected void OnSaved(EventArgs e)
		{
            // Handlers are looked up by key, so when nobody has subscribed the event is skipped.
            EventHandler<EventArgs> eventHandler = (EventHandler<EventArgs>)this.Events[EventSavedKey];
			if (eventHandler != null)
				eventHandler(this, e);
		}
		protected void OnCanceled(EventArgs e)
		{
            EventHandler<EventArgs> eventHandler = (EventHandler<EventArgs>)this.Events[EventCanceledKey];
			if (eventHandler != null)
				eventHandler(this, e);
		}
		#endregion

		#region Container

		/// <summary>
		/// Builds the default form. EditContainer looks up the IDs tbTitle, lblTitle, content,
		/// saveButton, saveButtonLiteral and cancelButton as required and title as optional, so a
		/// custom template needs the same IDs.
		/// </summary>
		private class DefaultTemplate : ITemplate
		{
			#region ITemplate Members

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl root = new HtmlGenericControl("flds");
                root.ID = "in";

                HtmlGenericControl h3 = new HtmlGenericControl("h3");
                var spCaption = new Label();
                spCaption.ID = "title";
                h3.Controls.Add(spCaption);
                root.Controls.Add(h3);

                HtmlGenericControl ul = new HtmlGenericControl("ul");

                HtmlGenericControl li = new HtmlGenericControl("li");
                ul.Controls.Add(li);

                var tbTitle = new TextBox();
                tbTitle.ID = "tbTitle";
                Label lblTitle = new Label();
                lblTitle.ID = "lblTitle";

                // Linking the label to the textbox makes it render as the label for that input.
                lblTitle.AssociatedControlID = tbTitle.ID;
                lblTitle.Controls.Add(new LiteralControl(Messages.ItemHeadline));
                li.Controls.Add(lblTitle);

                li.Controls.Add(tbTitle);
                RequiredFieldValidator val = new RequiredFieldValidator();
                val.ControlToValidate = tbTitle.ID;
                val.ErrorMessage = Messages.RequiredField;
                val.Text = Messages.RequiredField;
                // in the label, so it is hidden with it for a reply
                lblTitle.Controls.Add(val);

                li = new HtmlGenericControl("li");
                ul.Controls.Add(li);

                // The content editor has its own required validator, so a post needs body text
                // even when the title row is hidden for a reply.
                RadEditor richContent = new RadEditor();
                richContent.ID = "content";
                Label lblRte = new Label();
                lblRte.AssociatedControlID = richContent.ID;
                lblRte.Text = Messages.PostContent;
                li.Controls.Add(lblRte);

                li.Controls.Add(richContent);
                val = new RequiredFieldValidator();
                val.ControlToValidate = richContent.ID;
                val.ErrorMessage = Messages.RequiredField;
                val.Text = Messages.RequiredField;
                li.Controls.Add(val);

                li = new HtmlGenericControl("li");
                ul.Controls.Add(li);

                // The editor sets the save text in saveButtonLiteral.
                LinkButton saveButton = new LinkButton();
                saveButton.ID = "saveButton";
                Literal saveButtonLiteral = new Literal();
                saveButtonLiteral.ID = "saveButtonLiteral";
                saveButton.Controls.Add(saveButtonLiteral);
                li.Controls.Add(saveButton);

                Button button = new Button();
                button.ID = "cancelButton";
                // Cancel skips validation, so it can post back while required fields are still
                // empty.
                button.CausesValidation = false;
                button.Text = Messages.Cancel;
                li.Controls.Add(button);

                root.Controls.Add(ul);

                container.Controls.Add(root);
            }


			#endregion
		}

		#region EditContainer Class
		/// <summary>
		/// Finds the form's controls by ID on first access and caches each one, so later reads skip
		/// the search.
		/// </summary>
		private class EditContainer : GenericContainer<PostEditor>
		{
			public EditContainer(PostEditor owner)
				: base(owner)
			{ }
			#region Properties
			public IEditableTextControl TitleBox
			{
				get
				{
					if (this.titlebox == null)
					{ 
						this.titlebox = (IEditableTextControl)this.FindRequiredControl<Control>("tbTitle");
					}
					return this.titlebox;
				}
			}
			public RadEditor Content
			{
				get
				{
					if (this.content == null)
					{ 
						this.content = this.FindRequiredControl<RadEditor>("content"); 
					}
					return this.content;
				}
			}
			public IButtonControl SaveButton
			{
				get
				{
					if (this.saveButton == null)
					{ 
						this.saveButton = (IButtonControl)this.FindRequiredControl<Control>("saveButton"); 
					}
					return this.saveButton;
				}
			}
			public IButtonControl CancelButton
			{
				get
				{
					if (this.cancelButton == null)
					{ 
						this.cancelButton = (IButtonControl)this.FindRequiredControl<Control>("cancelButton"); 
					}
					return this.cancelButton;
				}
			}
			/// <summary>
			/// Title uses the optional lookup, which runs only once because of optionalLoaded. A
			/// missing control therefore leaves it null without repeating the search.
			/// </summary>
			public ITextControl Title
			{
				get
				{
					this.LoadOptionalControls();

					return this.title;
				}
			}
			public ITextControl SaveButtonLiteral
			{
				get
				{
					if (this.saveButtonLiteral== null)
					{
						this.saveButtonLiteral= (ITextControl)this.FindRequiredControl<Control>("saveButtonLiteral");
					}
					return this.saveButtonLiteral;
				}
			}
			public ITextControl TitleLabel
			{
				get
				{
					if (this.titleLabel == null)
					{
						this.titleLabel = (ITextControl)this.FindRequiredControl<Control>("lblTitle");
					}
					return this.titleLabel;
				}
			}
            #endregion

			#region Private methods
			private void LoadOptionalControls()
			{
				if (!this.optionalLoaded)
				{
					this.title = (ITextControl)this.FindOptionalControl<Control>("title");

					this.optionalLoaded = true;
				}
			}
			#endregion

			#region Private members
			private bool optionalLoaded = false;
			private IEditableTextControl titlebox;
			private ITextControl titleLabel;
			private RadEditor content;
			private IButtonControl saveButton;
			private IButtonControl cancelButton;
			private ITextControl title;
			private ITextControl saveButtonLiteral;
            #endregion
        }
		#endregion
		#endregion	
	}
}
