/*
 * Shows either a form to create a forum or a form to edit one existing forum. Which form appears
 * depends on whether ForumId is empty. CreateChildControls gets a ForumManager for the current
 * provider, puts the provider's template (or a built-in default) into a typed container, fills its
 * fields and wires its buttons to Button_Command. Button_Command uses the CommandName to choose
 * between CreateNewForum, ChangeSettings and the Canceled event, and each save ends by raising
 * Saved with the forum's ID. The manager and the loaded forum live in fields shared by the build
 * step and these handlers, so child controls must exist before a button's command runs.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Cms.Web.UI;
using Telerik.Forums.Resources;
using Telerik.Framework.Web;

namespace Telerik.Forums.WebControls
{
    /// <summary>
    /// A control used to create a forum or edit single forum settings
    /// </summary>
    [ToolboxData("<{0}:ForumEditor runat=\"server\"></{0}:ForumEditor>")]
    public class ForumEditor : CompositeControl
    {
        #region Variables & Properties
        /// <summary>
        /// Guid.Empty selects the create form. Any other value selects the settings form for that
        /// forum and also keeps the wrapping div visible when it is rendered.
        /// </summary>
        private Guid forumId;
        /// <summary>
        /// When this is null or empty, neither form adds any child controls. The wrapping tags are
        /// then skipped too, so the control renders nothing.
        /// </summary>
        private string providerName;

        /// <summary>
        /// The user's custom NewForum template
        /// </summary>
        private ITemplate newForumTemplate;

        /// <summary>
        /// The user's custom ForumSettings template
        /// </summary>
        private ITemplate forumSettingsTemplate;

        /// <summary>
        /// Set by CreateNewForumControls and read back by CreateNewForum when the create command
        /// fires on the same instance.
        /// </summary>
        private NewForumContainer newForumContainer;
        /// <summary>
        /// Set by CreateForumSettingsControls and read back by ChangeSettings when the save command
        /// fires.
        /// </summary>
        private ForumSettingsContainer settingsContainer;

        /// <summary>
        /// Kept across rebuilds as long as its provider name still matches ProviderName. It is also
        /// handed to the category ObjectDataSource as the instance to query.
        /// </summary>
        private ForumManager manager;
        /// <summary>
        /// Loaded only by CreateForumSettingsControls. CreateNewForum acts only while this is null
        /// and ChangeSettings only while it is set, so its state decides which save path can run.
        /// </summary>
        private IForum forum;

        [WebSysCategory("Data")]
        public string ProviderName
        {
            get
            {
                return providerName;
            }
            set
            {
                providerName = value;
                // Resetting ChildControlsCreated makes CreateChildControls run again on the next
                // access, so the manager and template are rebuilt for the new provider.
                ChildControlsCreated = false;
            }
        }

        [Browsable(false)]
        public virtual Guid ForumId
        {
            get
            {
                return forumId;
            }
            set
            {
                forumId = value;
                ChildControlsCreated = false; //forum settings should be reloaded
            }
        }
        #endregion

        /// <summary>
        /// The div is written only when a form was actually added. An empty ProviderName leaves
        /// Controls empty, so no stray empty element is rendered.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            if (Controls.Count > 0)
            {
                base.RenderBeginTag(writer);
            }
        }

        /// <summary>
        /// Uses the same test as RenderBeginTag, so begin and end tags are always written or
        /// skipped together.
        /// </summary>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            if (Controls.Count > 0)
            {
                base.RenderEndTag(writer);
            }
        }

        #region Markup and layout
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Writes the start HTML tag including the attributes that should be rendered in it.
        /// This method is called by the Render method.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The base implementation is not called, so only the id and, for the create form, the
            // display style are written. The id is the ClientID, which lets client script locate
            // the wrapper.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            // With no forum selected, the wrapper is rendered with display:none, so the create
            // form starts hidden in the browser.
            if (forumId == Guid.Empty)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
        }

        /// <summary>
        /// Creates the controls for a new forum, or for the settings of an existing forum
        /// </summary>
        protected override void CreateChildControls()
        {
            // Property setters reset ChildControlsCreated, so this can run more than once per
            // request. Clearing first stops a second form from being stacked on the first.
            Controls.Clear();

            //create a new Forum Manager used in handling all forum operations      
            if ((manager == null) || (manager.Provider.Name != this.ProviderName))
            {
                // A new manager is made only when none exists or the provider changed. For
                // example, switching ProviderName from "A" to "B" replaces it, while a rebuild
                // caused by a new ForumId keeps the existing one.
                manager = new ForumManager(this.ProviderName);
            }

            //create new forum fields
            if (ForumId == Guid.Empty)
            {
                CreateNewForumControls();
            }
            else //edit existing forum fields
            {
                CreateForumSettingsControls();
            }
        }

        private void CreateNewForumControls()
        {
            // Without a provider name nothing is built, and the control stays empty and
            // unrendered.
            if (!string.IsNullOrEmpty(ProviderName))
            {
                //the forum fields
                newForumContainer = new NewForumContainer(this);

                //Use the default template if no template is specified.
                if (newForumTemplate == null)
                {
                    // The provider's CtrlPnlNewForumTemplate setting is passed to GetTemplate,
                    // with DefaultNewForumTemplate as the type argument. A template already held
                    // in the field is reused on later builds.
                    newForumTemplate = ControlUtils.GetTemplate<DefaultNewForumTemplate>(manager.Provider.CtrlPnlNewForumTemplate);
                }

                // The template must supply every ID the container looks up: forumNameText,
                // forumDescriptionText, ddlForumCategory, ddlForumStatus, createForumButton and
                // cancelCreateForumButton.
                newForumTemplate.InstantiateIn(newForumContainer);

                //the source for the category drop down
                ObjectDataSource categories = new ObjectDataSource();
                // The data source is added beside the template's controls so the category
                // drop-down can find it through DataSourceID by this ID.
                categories.ID = "allCategories";
                categories.TypeName = "Telerik.Forums.ForumManager";
                // The data source would otherwise build a ForumManager from TypeName. The
                // ObjectCreating handler supplies the existing manager instead, so GetCategories
                // runs against the same provider.
                categories.SelectMethod = "GetCategories";
                categories.SelectCountMethod = "SelectCount";
                categories.ObjectCreating += new ObjectDataSourceObjectEventHandler(categories_ObjectCreating);
                newForumContainer.TemplateContainer.Controls.Add(categories);

                //the category drop down
                newForumContainer.Category.DataSourceID = categories.ID;
                // Each item shows the category Name and posts back its ID. CreateNewForum later
                // parses that ID into a Guid.
                newForumContainer.Category.DataTextField = "Name";
                newForumContainer.Category.DataValueField = "ID";

                //the status drop down
                newForumContainer.Status.DataSource = Enum.GetNames(typeof(ForumStatus));

                //databind
                newForumContainer.DataBind();

                //create the buttons that will perform functions
                newForumContainer.CreateButton.Command += new CommandEventHandler(Button_Command);
                // Button_Command uses this name to route the click to CreateNewForum.
                newForumContainer.CreateButton.CommandName = "CreateNewForum";

                // The cancel click is handled on the client: onclick calls OnCancelNewForum and
                // returns false, which stops the postback. The button is cast to each concrete
                // type because IButtonControl exposes no Attributes collection.
                if (newForumContainer.CancelButton is LinkButton)
                {
                    ((LinkButton)newForumContainer.CancelButton).Attributes.Add("onclick", "OnCancelNewForum();return false;");
                }
                else
                {
                    if (newForumContainer.CancelButton is Button)
                    {
                        ((Button)newForumContainer.CancelButton).Attributes.Add("onclick", "OnCancelNewForum();return false;");
                    }
                    else
                    {
                        if (newForumContainer.CancelButton is ImageButton)
                        {
                            ((ImageButton)newForumContainer.CancelButton).Attributes.Add("onclick", "OnCancelNewForum();return false;");
                        }
                        else
                        {
                            // A cancel control of any other IButtonControl type stops the build
                            // with an exception.
                            throw new Exception("cancelCreateForumButton must be of type 'LinkButton', 'Button' or 'ImageButton'");
                        }
                    }
                }

                newForumContainer.CancelButton.Command += new CommandEventHandler(Button_Command);
                // If a postback for this button does reach the server, Button_Command turns this
                // name into the Canceled event.
                newForumContainer.CancelButton.CommandName = "CancelCreateNewForum";

                Controls.Add(newForumContainer);
            }
        }

        void categories_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            // Runs each time the data source needs an instance. Assigning ObjectInstance makes the
            // data source use the editor's manager rather than construct one.
            e.ObjectInstance = manager;
        }

        private void CreateForumSettingsControls()
        {
            if (!string.IsNullOrEmpty(ProviderName))
            {
                //the forum fields
                settingsContainer = new ForumSettingsContainer(this);

                // Unlike the create form, the template is fetched again from the provider on every
                // build, replacing whatever the field held before.
                forumSettingsTemplate = ControlUtils.GetTemplate<DefaultForumSettingsTemplate>(manager.Provider.CtrlPnlForumSettingsTemplate);
                forumSettingsTemplate.InstantiateIn(settingsContainer);

                //the source for the category drop down
                ObjectDataSource categories = new ObjectDataSource();
                // This reuses the create form's ID "allCategories" without a clash, because
                // Controls.Clear leaves only one of the two forms per build.
                categories.ID = "allCategories";
                categories.TypeName = "Telerik.Forums.ForumManager";
                categories.SelectMethod = "GetCategories";
                categories.SelectCountMethod = "SelectCount";
                categories.ObjectCreating += new ObjectDataSourceObjectEventHandler(categories_ObjectCreating);
                // The container must hold this data source before DataBind so the Category list
                // can resolve it.
                settingsContainer.TemplateContainer.Controls.Add(categories);


                //get the forum to be edited
                forum = manager.GetForum(ForumId);
                //set the fields
                settingsContainer.Title.Text = forum.Name;
                settingsContainer.Description.Text = forum.Description;
                settingsContainer.Status.SelectedValue = forum.Status.ToString();
                // Items use the same Name and ID fields as the create form, so FindByValue below
                // can match on the category's ID string.
                settingsContainer.Category.DataSourceID = categories.ID;
                settingsContainer.Category.DataTextField = "Name";
                settingsContainer.Category.DataValueField = "ID";
                //status drop down
                settingsContainer.Status.DataSource = Enum.GetNames(typeof(ForumStatus));

                //databind
                settingsContainer.DataBind();

                //select the forum's category
                if (forum.Category != null)
                {
                    // Matching is by category ID; for a forum without a category a missing "None"
                    // item throws a null reference.
                    settingsContainer.Category.Items.FindByValue(forum.Category.ID.ToString()).Selected = true;
                }
                else
                {
                    settingsContainer.Category.Items.FindByText("None").Selected = true;
                }

                //check the appropriate value for the DenyAnonymous field
                if (forum.DenyAnonymous == true)
                {
                    // The template's denyAnonymous list must contain items with the values "Yes"
                    // and "No". ChangeSettings compares against the same strings when saving.
                    settingsContainer.DenyAnonymous.Items.FindByValue("Yes").Selected = true;
                }
                else
                {
                    settingsContainer.DenyAnonymous.Items.FindByValue("No").Selected = true;
                }

                //check the appropriate value for the ModeratePosts field
                if (forum.ModeratePosts == true)
                {
                    // The moderatePosts list follows the same "Yes"/"No" convention as
                    // denyAnonymous.
                    settingsContainer.Moderated.Items.FindByValue("Yes").Selected = true;
                }
                else
                {
                    settingsContainer.Moderated.Items.FindByValue("No").Selected = true;
                }

                //create the button that will update with the forum editor's data
                settingsContainer.SaveChangesButton.Command += new CommandEventHandler(Button_Command);
                // Button_Command treats "SaveSettings" and "ChangeSettings" the same way, so
                // either name saves the settings.
                settingsContainer.SaveChangesButton.CommandName = "SaveSettings";

                // The settings form joins the control tree only after its fields are filled and
                // its button is wired.
                Controls.Add(settingsContainer);
            }
        }

        private void CreateNewForum()
        {
            // forum stays null only when the create form was built this request. If ForumId is not
            // empty, the create command does nothing here.
            if (forum == null)
            {
                //get the new forum's category
                Guid cat = Guid.Empty;
                // The template's "None" item stands for no category and maps to Guid.Empty. Any
                // other value must parse as a Guid, otherwise the Guid constructor throws a
                // FormatException.
                if (newForumContainer.Category.SelectedValue != "None")
                {
                    cat = new Guid(newForumContainer.Category.SelectedValue);
                }

                // The two false arguments and ForumStatus.Visible are only starting values.
                // Description, date, both flags and status are assigned below, before the single
                // SaveForum call.
                forum = manager.CreateForum(cat, newForumContainer.Title.Text, false, false, ForumStatus.Visible);

                //set the forum properties
                forum.Description = newForumContainer.Description.Text;
                // DateTime.Today gives the current local date with the time set to midnight.
                forum.DateCreated = DateTime.Today;
                // The create form has no anonymous or moderation inputs. New forums therefore
                // start denying anonymous users and unmoderated, until those values are changed
                // through the settings form.
                forum.DenyAnonymous = true;
                forum.ModeratePosts = false;
                //set the forum status
                forum.Status = (ForumStatus)Enum.Parse(typeof(ForumStatus), newForumContainer.Status.SelectedValue);


                // Nothing is stored until this call, so an exception while filling the properties
                // above leaves nothing saved.
                manager.SaveForum(forum);

                // Raised only after SaveForum returns, and it carries the new forum's ID to
                // subscribers.
                OnSaved(new ForumEditorEventArgs(forum.ID));
            }

        }

        private void ChangeSettings()
        {
            // forum is set only while building the settings form. A save command that arrives
            // while the create form is built is therefore ignored.
            if (forum != null)
            {
                //get the new category for this forum
                Guid cat = Guid.Empty;

                // "None" maps to Guid.Empty, and that value is passed to GetCategory just like a
                // real ID.
                if (settingsContainer.Category.SelectedValue != "None")
                {
                    cat = new Guid(settingsContainer.Category.SelectedValue);
                }

                //get the forum to be edited
                forum = manager.GetForum(forumId);

                //forum properties
                forum.Category = manager.GetCategory(cat);
                // The form values are copied onto the freshly loaded forum object, not the one
                // loaded while the form was built.
                forum.Name = settingsContainer.Title.Text;
                forum.Description = settingsContainer.Description.Text;
                // These are exact string comparisons. Any value other than "Yes", including no
                // selection, stores false.
                forum.DenyAnonymous = (settingsContainer.DenyAnonymous.SelectedValue == "Yes") ? true : false;
                forum.ModeratePosts = (settingsContainer.Moderated.SelectedValue == "Yes") ? true : false;
                forum.Status = (ForumStatus)Enum.Parse(typeof(ForumStatus), settingsContainer.Status.SelectedValue);

                // All edited properties are persisted together in this one call.
                manager.SaveForum(forum);

                // Subscribers receive the edited forum's ID only after the save has completed.
                OnSaved(new ForumEditorEventArgs(forum.ID));
            }
        }

        private void Button_Command(Object sender, CommandEventArgs e)
        {
            // Any command name not listed below is ignored.
            switch (e.CommandName)
            {
                case "CreateNewForum":
                    CreateNewForum();
                    break;
                // Both names lead to the same save.
                case "ChangeSettings":
                case "SaveSettings":
                    ChangeSettings();
                    break;
                case "CancelCreateNewForum":
                    // EventArgs.Empty is passed because cancelling has no data to report.
                    OnCanceled(EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// The default template that will be loaded for the user if he doesn't configure a different template.
        /// </summary>
        private class DefaultNewForumTemplate : ITemplate
        {
            /// <summary>
            /// Builds a fieldset containing a heading, an ordered list of fields and a button
            /// paragraph. The IDs set here are the ones NewForumContainer looks up, so a custom
            /// template must reuse them.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                //fieldset
                HtmlGenericControl fieldSet = new HtmlGenericControl("fieldset");
                fieldSet.Attributes.Add("class", "set");

                //title
                HtmlGenericControl title = new HtmlGenericControl("h3");
                title.ID = "createForumTitle";
                // Visible text comes from the Messages resources, so it follows the resource
                // culture.
                title.InnerText = Messages.CreateForum;
                fieldSet.Controls.Add(title);


                //editing panel
                HtmlGenericControl edit = new HtmlGenericControl("ol");

                //forum title field
                HtmlGenericControl title1 = new HtmlGenericControl("li");
                TextBox forumTitle = new TextBox();
                forumTitle.ID = "forumNameText";

                Label titleLabel = new Label();
                // The trailing asterisk marks the title as required, but only in the label text.
                titleLabel.Text = Messages.ForumTitle + " *";
                // AssociatedControlID makes the Label render as a label element whose for
                // attribute points at the text box.
                titleLabel.AssociatedControlID = forumTitle.ID;

                // The title box is added before its label, while the description field below puts
                // the label first.
                title1.Controls.Add(forumTitle);
                title1.Controls.Add(titleLabel);
                edit.Controls.Add(title1);

                //description field
                HtmlGenericControl description = new HtmlGenericControl("li");
                TextBox forumDescription = new TextBox();
                forumDescription.ID = "forumDescriptionText";
                forumDescription.TextMode = TextBoxMode.MultiLine;

                Label descriptionLabel = new Label();
                descriptionLabel.Text = Messages.Description;
                descriptionLabel.AssociatedControlID = forumDescription.ID;

                description.Controls.Add(descriptionLabel);
                description.Controls.Add(forumDescription);
                edit.Controls.Add(description);

                //category ("None" for no category) and status fields
                HtmlGenericControl lists = new HtmlGenericControl("li");
                DropDownList forumCategory = new DropDownList();
                forumCategory.ID = "ddlForumCategory";
                // AppendDataBoundItems keeps this static "None" item when the categories are
                // bound, so it stays first in the list. Both save methods read its value as no
                // category.
                forumCategory.AppendDataBoundItems = true;
                forumCategory.Items.Add(new ListItem("None", "None"));
                lists.Controls.Add(forumCategory);
                DropDownList forumStatus = new DropDownList();
                forumStatus.ID = "ddlForumStatus";
                lists.Controls.Add(forumStatus);
                edit.Controls.Add(lists);

                fieldSet.Controls.Add(edit);

                //buttons panel
                HtmlGenericControl buttons = new HtmlGenericControl("p");

                //the create button
                buttons.Attributes.Add("class", "button_area bot");
                // A LinkButton passes the create-button lookup, which accepts any IButtonControl.
                LinkButton createButton = new LinkButton();
                createButton.ID = "createForumButton";
                createButton.Text = Messages.CreateThisForum;
                createButton.CssClass = "butt";
                buttons.Controls.Add(createButton);

                //"or" text
                HtmlGenericControl or = new HtmlGenericControl("span");
                or.InnerText = Messages.Or;
                buttons.Controls.Add(or);

                //the cancel button
                LinkButton cancelButton = new LinkButton();
                cancelButton.ID = "cancelCreateForumButton";
                cancelButton.Text = Messages.Cancel;
                cancelButton.CssClass = "cmscclcmd";
                // Being a LinkButton, it passes the cancel type check in CreateNewForumControls.
                buttons.Controls.Add(cancelButton);

                fieldSet.Controls.Add(buttons);

                container.Controls.Add(fieldSet);
            }
        }//end of default template

        /// <summary>
        /// The default template that will be loaded for the user if he doesn't configure a different template.
        /// </summary>
        private class DefaultForumSettingsTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }//end of default template

        /// <summary>
        /// Container that will hold the user's controls for creating new forums.
        /// </summary>
        private class NewForumContainer : GenericContainer<ForumEditor>
        {
            /// <summary>
            /// Each field caches the control found by ID the first time its property is read, so
            /// later reads skip the search.
            /// </summary>
            private IEditableTextControl forumTitle;
            private IEditableTextControl forumDescription;
            private ListControl forumCategory;
            private ListControl forumStatus;
            private IButtonControl createForumButton;
            private IButtonControl cancelCreateForumButton;

            public NewForumContainer(ForumEditor owner)
                : base(owner)
            {}

            public IEditableTextControl Title
            {
                get
                {
                    if (forumTitle == null)
                    {
                        // The result is found as Control and cast with as. A control with this ID
                        // that lacks IEditableTextControl therefore becomes null here, not an
                        // exception.
                        forumTitle = FindRequiredControl<Control>("forumNameText") as IEditableTextControl;
                    }

                    return forumTitle;
                }
            }

            public IButtonControl CreateButton
            {
                get
                {
                    if (createForumButton == null)
                    {
                        // The create form's Command handler is attached through this cached
                        // reference.
                        createForumButton = FindRequiredControl<Control>("createForumButton") as IButtonControl;
                    }

                    return createForumButton;
                }
            }

            public IButtonControl CancelButton
            {
                get
                {
                    if (cancelCreateForumButton == null)
                    {
                        cancelCreateForumButton = FindRequiredControl<Control>("cancelCreateForumButton") as IButtonControl;
                    }
                    return cancelCreateForumButton;
                }
            }

            public IEditableTextControl Description
            {
                get
                {
                    if (forumDescription == null)
                    {
                        forumDescription = FindRequiredControl<Control>("forumDescriptionText") as IEditableTextControl;
                    }
                    return forumDescription;
                }
            }

            public ListControl Category
            {
                get
                {
                    if (forumCategory == null)
                    {
                        // The cast is to DropDownList specifically, so any other ListControl type
                        // with this ID yields null.
                        forumCategory = FindRequiredControl<Control>("ddlForumCategory") as DropDownList;
                    }

                    return forumCategory;
                }
            }

            public ListControl Status
            {
                get
                {
                    if (forumStatus == null)
                    {
                        forumStatus = FindRequiredControl<Control>("ddlForumStatus") as DropDownList;
                    }

                    return forumStatus;
                } 
            }
        }

        /// <summary>
        /// Container that will hold the user's forum settings.
        /// </summary>
        private class ForumSettingsContainer : GenericContainer<ForumEditor>
        {
            /// <summary>
            /// Uses the same cache-on-first-read lookup as NewForumContainer, plus two radio lists
            /// for the yes/no settings and a save button.
            /// </summary>
            private IEditableTextControl forumTitle;
            private IEditableTextControl forumDescription;
            private ListControl forumCategory;
            private ListControl forumStatus;
            private RadioButtonList denyAnonymous;
            private RadioButtonList moderated;
            private IButtonControl saveChangesButton;

            public ForumSettingsContainer(ForumEditor owner)
                : base(owner)
            {}

            public IEditableTextControl Title
            {
                get
                {
                    if (forumTitle == null)
                    {
                        forumTitle = FindRequiredControl<Control>("forumNameText") as IEditableTextControl;
                    }

                    return forumTitle;
                }
            }

            public IEditableTextControl Description
            {
                get
                {
                    if (forumDescription == null)
                    {
                        forumDescription = FindRequiredControl<Control>("forumDescriptionText") as IEditableTextControl;
                    }
                    return forumDescription;
                }
            }

            public ListControl Category
            {
                get
                {
                    if (forumCategory == null)
                    {
                        forumCategory = FindRequiredControl<Control>("ddlForumCategory") as DropDownList;
                    }

                    return forumCategory;
                }
            }

            public ListControl Status
            {
                 get
                 {
                     if (forumStatus == null)
                     {
                         forumStatus = FindRequiredControl<Control>("ddlForumStatus") as DropDownList;
                     }

                     return forumStatus;
                 }
            }

            public RadioButtonList DenyAnonymous
            {
                get
                {
                    if (denyAnonymous == null)
                    {
                        // The template must provide RadioButtonLists with the IDs denyAnonymous
                        // and moderatePosts.
                        denyAnonymous = FindRequiredControl<Control>("denyAnonymous") as RadioButtonList;
                    }

                    return denyAnonymous;
                }
            }

            public RadioButtonList Moderated
            {
                get
                {
                    if (moderated == null)
                    {
                        moderated = FindRequiredControl<Control>("moderatePosts") as RadioButtonList;
                    }

                    return moderated;
                }
            }

            public IButtonControl SaveChangesButton
            {
                get
                {
                    if (saveChangesButton == null)
                    {
                        // The template must supply a control with the ID saveChangesButton that
                        // implements IButtonControl.
                        saveChangesButton = FindRequiredControl<Control>("saveChangesButton") as IButtonControl;
                    }

                    return saveChangesButton;
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// These events notify the parent when a forum is saved or the editing is canceled.
        /// </summary>
        private static readonly object EventSavedKey = new object();
        /// <summary>
        /// Each key object identifies one event in the control's shared Events list, so no delegate
        /// field is needed per event.
        /// </summary>
        private static readonly object EventCanceledKey = new object();


        [Category("Action")]
        public event EventHandler<ForumEditorEventArgs> Saved
        {
            add
            {
                // Handlers are combined under the key, so several subscribers all receive Saved.
                Events.AddHandler(EventSavedKey, value);
            }
            remove
            {
                Events.RemoveHandler(EventSavedKey, value);
            }
        }

        [Category("Action")]
        public event EventHandler<EventArgs> Canceled
        {
            add
            {
                Events.AddHandler(EventCanceledKey, value);
            }
            remove
            {
                Events.RemoveHandler(EventCanceledKey, value);
            }
        }

        protected void OnSaved(ForumEditorEventArgs e)
        {
            // The delegate is fetched by key. With no subscribers it is null and nothing runs.
            EventHandler<ForumEditorEventArgs> eventHandler = Events[EventSavedKey] as EventHandler<ForumEditorEventArgs>;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        protected void OnCanceled(EventArgs e)
        {
            // Works the same way as OnSaved, but uses the Canceled key.
            EventHandler<EventArgs> eventHandler = Events[EventCanceledKey] as EventHandler<EventArgs>;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }
        #endregion
    }

    /// <summary>
    /// The event args passed when a forum is saved.
    /// </summary>
    public class ForumEditorEventArgs : EventArgs
    {
        /// <summary>
        /// Assigned only in the constructor and exposed read-only, so the ID cannot change after
        /// the event is raised.
        /// </summary>
        private Guid forumId;

        public ForumEditorEventArgs(Guid forumId)
        {
            this.forumId = forumId;
        }

        public Guid ForumId
        {
            get
            {
                return forumId;
            }
        }
    }
}
