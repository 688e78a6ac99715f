/*
 * Edits the settings of an RSS feed over forum posts: provider, post page URL, item count, which
 * forums to include, syndication type and summary length. InitSettings stores a saved dictionary.
 * CreateChildControls builds the form from a template and fills it from those settings, and
 * SaveSettings reads the form back into a new dictionary under the same keys. The post URL is
 * picked through a PropertyEditorDialog, whose change event writes back into the PostUrl property.
 * OnPreRender wires client script that shows the summary field and toggles the forum tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telerik.Framework.Rss;
using System.Reflection;
using System.ComponentModel;
using System.Web.UI;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Web.UI;
using Telerik.Forums.Resources;
using Telerik.Forums.Security;
using Telerik.Framework.Web;
using System.Collections;
using Telerik.Security.Permissions;
using Telerik.Forums.Configuration;
using Telerik.Rss;
using Telerik.Cms.Engine;


namespace Telerik.Forums.WebControls.Rss
{
    public class RssSettingsControl : CompositeControl, IRssSettingsControl
    {
        #region Properties

        /// <summary>
        /// Gets or sets the path of the control template.
        /// </summary>
        /// <value>The path of the control template.</value>
        public string ControlTemplatePath
        {
            get
            {
                // A path stored in view state wins; otherwise the built-in admin template path is
                // used.
                object obj = this.ViewState["ControlTemplatePath"];
                if (obj == null)
                {
                    return "~/Sitefinity/Admin/ControlTemplates/Forums/RssSettingsControl.ascx";
                }
                return (String)obj;
            }
            set
            {
                this.ViewState["ControlTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public PropertyDescriptorCollection Properties
        {
            get
            {
                // Descriptors are read once and cached. SetProperty and the URL command look up
                // properties by name in this collection.
                if (properties == null)
                {
                    properties = TypeDescriptor.GetProperties(this);
                }
                return properties;
            }
        }

        public string PostUrl
        {
            get
            {
                // Reads and writes go straight to the template's postUrl control, so child
                // controls must exist before this property is used.
                return container.PostUrl.Text;
            }
            set
            {
                container.PostUrl.Text = value;
            }
        }

        #endregion

        #region IRssSettingsControl Interface

        public void InitSettings(IDictionary<string, string> rssSettings)
        {
            // Only stores the dictionary. CreateChildControls reads it, so this must be called
            // before child controls are built for the saved values to appear.
            settings = rssSettings;
        }

        public IDictionary<string, string> SaveSettings()
        {
            // A new dictionary is built on each call, so keys passed to InitSettings that are not
            // written here are not kept.
            settings = new Dictionary<string, string>();
            settings["ForumsProvider"] = container.ProviderName.SelectedValue;
            settings["SingleThreadUrl"] = container.PostUrl.Text;
            settings["ItemCount"] = container.ItemsCount.Text;

            // forums selected
            if (container.AllForums.Checked)
            {
                settings["SelectedForums"] = string.Empty;
            }
            else if (container.ChooseForums.Checked)
            {
                // Only the forum nodes under each top-level node are read, each ID followed by a
                // semicolon. For example, checking forums a and b gives "a;b;".
                StringBuilder selectedForumIds = new StringBuilder();
                foreach (RadTreeNode category in container.SelectedForums.Nodes)
                {
                    // check subnodes
                    foreach (RadTreeNode forumNode in category.Nodes)
                    {
                        if (forumNode.Checked)
                        {
                            selectedForumIds.Append(forumNode.Value);
                            selectedForumIds.Append(";");
                        }
                    }
                }
                settings["SelectedForums"] = selectedForumIds.ToString();
            }
            else
            {
                // none selected
                settings["SelectedForums"] = string.Empty;
            }

            // When the chosen type is not Summary, the summary length box is reset to the default
            // before it is saved, so only Summary keeps a custom length.
            settings["SyndicationType"] = container.SyndicationType.SelectedValue;

            // if content type not summary 
            if (settings["SyndicationType"] != SyndicationType.Summary.ToString())
            {
                // set to default summary length!
                this.container.SummaryLength.Text = SummarySettings.Default.Count.ToString();
            }

            settings["SummaryLength"] = container.SummaryLength.Text;
            return settings;
        }

        #endregion

        #region Overridden methods
        public override void RenderBeginTag(HtmlTextWriter writer)
        { }
        public override void RenderEndTag(HtmlTextWriter writer)
        { }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The forum tree is filled from the saved provider, or the configured default.
            ForumManager manager = new ForumManager(this.settings != null && this.settings.ContainsKey("ForumsProvider") ? this.settings["ForumsProvider"] : null);

            //This is the container for the control
            container = new ControlContainer(this);

            // A template set earlier is kept; otherwise one is loaded from ControlTemplatePath,
            // with DefaultTemplate as the type argument.
            if (this.template == null)
            {
                this.template = ControlUtils.GetTemplate<DefaultTemplate>(this.ControlTemplatePath);
            }

            this.template.InstantiateIn(container);
            // The dialog is added to Controls before the container, and its PropertyChanged event
            // reaches SetProperty.
            editorDialog = new PropertyEditorDialog();
            editorDialog.TypeContainer = this;
            editorDialog.PropertyChanged += new PropertyValueChangedEventHandler(this.editorDialog_PropertyChanged);
            this.Controls.Add(editorDialog);

            // get all providers and check for Forums.View permission
            string[] providerNames = null;
            // Providers are listed only when more than one is configured. With a single provider,
            // the array stays null and the list stays empty.
            int providerCount = Configuration.ConfigHelper.Handler.Providers.Count;
            if (providerCount > 1)
            {
                int index = 0;
                // The array is sized for every provider but filled only with those the user may
                // view, so unfilled slots stay null. For example, three providers with one denied
                // leave the last slot null.
                providerNames = new string[providerCount];
                foreach (System.Configuration.ProviderSettings providerSettings in Configuration.ConfigHelper.Handler.Providers)
                {
                    // Each provider's security root is found by its name in
                    // ForumManager.SecurityRoots and checked for View rights; only a true result
                    // adds the name.
                    GlobalPermission permission = new GlobalPermission((GlobalPermissions)ForumManager.SecurityRoots[providerSettings.Name], CrudRights.View);
                    if (permission.CheckDemand())
                    {
                        providerNames[index++] = providerSettings.Name;
                    }
                }
            }
            
            // bind all providers
            var ctrl = this.container.ProviderName;
            // Null slots left by denied providers are skipped by the empty check. If the list ends
            // up with one item or none, the provider row is hidden.
            if (providerNames != null)
            {
                foreach (string providerName in providerNames)
                {
                    if (!String.IsNullOrEmpty(providerName))
                    {
                        // Underscores in the provider name are shown as spaces, while the item
                        // value keeps the real name.
                        ListItem listItem = new ListItem(providerName.Replace('_', ' '), providerName);
                        ctrl.Items.Add(listItem);
                    }
                }
            }
            // toggle visibility of the whole li-element
            this.container.ProviderNameLi.Visible = ctrl.Items.Count > 1;

            // bind SyndicationTypes
            container.SyndicationType.Items.Add(new ListItem(Messages.FullDD, SyndicationType.Full.ToString()));
            // Item values are the SyndicationType enum names, which SaveSettings and OnPreRender
            // compare against with ToString.
            container.SyndicationType.Items.Add(new ListItem(Messages.SummaryDD, SyndicationType.Summary.ToString()));
            container.SyndicationType.Items.Add(new ListItem(Messages.TitleOnlyDD, SyndicationType.TitleOnly.ToString()));
            
            // postUrl
            PropertyDescriptor descriptor = Properties.Find("PostUrl", false);
            // CommandName carries the editor type name that SelectPostUrl_Command hands to the
            // dialog, and CommandArgument carries the property name PostUrl.
            container.SelectPostUrl.CommandName = "Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms";
            container.SelectPostUrl.CommandArgument = descriptor.Name;
            container.SelectPostUrl.Command += this.SelectPostUrl_Command;

            // forums
            IList categories = manager.GetCategories();           
            // Each category becomes a top-level node whose value is its ID and whose children are
            // its forums. SaveSettings and the loading code below read only these children.
            foreach (ICategory category in categories)
            {
                RadTreeNode categoryNode = new RadTreeNode(category.Name, category.ID.ToString());
                IList forums = manager.GetForums(category.ID, false);
                foreach(IForum forum in forums)
                {
                    // Hidden forums are left out of category nodes, as they are out of the
                    // uncategorized node.
                    if (forum.Status != ForumStatus.Hidden)
                    {
                        categoryNode.Nodes.Add(new RadTreeNode(forum.Name, forum.ID.ToString()));
                    }
                }

                // Categories left with no visible forums are not added, so every category shown
                // has at least one forum to check.
                categoryNode.Expanded = true;
                // after all forums added
                if (categoryNode.Nodes.Count > 0)
                {
                    container.SelectedForums.Nodes.Add(categoryNode);
                }
            }

            // all uncategorized forums
            RadTreeNode uncategorizedNode = new RadTreeNode("Uncategorized");
            // The uncategorized node has no value and is added only when it has forums; its
            // children are read like any category's.
            IList uncategorized = manager.GetForumsUncategorized(true);
            foreach (IForum uncat in uncategorized)
            {
                uncategorizedNode.Nodes.Add(new RadTreeNode(uncat.Name, uncat.ID.ToString()));
            }

            uncategorizedNode.Expanded = true;
            if (uncategorizedNode.Nodes.Count > 0)
            {
                container.SelectedForums.Nodes.Add(uncategorizedNode);
            }

            //Initializing default values
            this.container.SummaryLength.Text = SummarySettings.Default.Count.ToString();
            //If we have saved settings load them to the control
            if (this.settings != null && this.settings.Count > 0)
            {
                // Loading starts from the defaults set above. A non-empty saved dictionary then
                // overwrites provider, type, URL and item count by key, while SummaryLength falls
                // back to the default when absent.
                this.container.ProviderName.SelectedValue = this.settings["ForumsProvider"];
                this.container.SyndicationType.SelectedValue = this.settings["SyndicationType"];
                
                if (settings.ContainsKey("SummaryLength"))
                {
                    this.container.SummaryLength.Text = this.settings["SummaryLength"];
                }
                else
                {
                    this.container.SummaryLength.Text = SummarySettings.Default.Count.ToString();
                }

                this.container.PostUrl.Text = this.settings["SingleThreadUrl"];
                this.container.ItemsCount.Text = this.settings["ItemCount"];

                // An empty value means all forums, so the All radio is checked. Otherwise the list
                // from SaveSettings is split on semicolons and each ID checks its matching forum
                // node. For example, "a;b;" splits into a, b and an empty entry, and the empty
                // entry matches no node.
                string checkedForums = this.settings["SelectedForums"];

                // if there are no forums populated -> all forums
                if (string.IsNullOrEmpty(checkedForums))
                {
                    this.container.AllForums.Checked = true;
                    this.container.ChooseForums.Checked = false;
                }
                else 
                {
                    this.container.AllForums.Checked = false;
                    this.container.ChooseForums.Checked = true;

                    string[] checkedNodes = checkedForums.Split(';');
                    foreach (string forumId in checkedNodes)
                    {
                        foreach (RadTreeNode category in container.SelectedForums.Nodes)
                        {
                            // check subnodes
                            foreach (RadTreeNode node in category.Nodes)
                            {
                                if (node.Value == forumId)
                                {
                                    node.Checked = true;
                                }
                            }
                        }
                    }
                }
            }

            Controls.Add(container);
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        private void SetProperty(object component, PropertyDescriptorCollection properties, string name, object value)
        {
            // The value is set through the descriptor, which calls the property setter, and
            // PostUrl is then also assigned directly; both paths end in the postUrl text box.
            PropertyDescriptor descriptor = properties.Find(name, false);
            descriptor.SetValue(component, value);
            switch (name)
            {
                case "PostUrl":
                    this.PostUrl = (String)value;
                    break;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the editorDialog control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Cms.Web.UI.PropertyValueChangedEventArgs"/> instance containing the event data.</param>
        private void editorDialog_PropertyChanged(object source, PropertyValueChangedEventArgs e)
        {
            // Runs when the dialog reports a change, passing the property name and new value on to
            // SetProperty.
            SetProperty(this, this.Properties, e.PropertyName, e.PropertyValue);
        }

        /// <summary>
        /// Handles the Command event of the SelectPostUrl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
        private void SelectPostUrl_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            // The argument is the property name set in CreateChildControls. Its current value is
            // converted to an invariant string and shown as the dialog's starting value, and the
            // command name tells the dialog which editor to use.
            object defValue = null;
            string arg = e.CommandArgument.ToString();
            PropertyDescriptor property = Properties.Find(arg, false);

            defValue = property.Converter.ConvertToInvariantString(property.GetValue(this));
            this.editorDialog.Show(arg, e.CommandName, defValue, this);
        }
        #endregion

        #region OnPreRender
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // according to checked value show or hide the li element with the summary field            
            if (this.container.SyndicationType.SelectedValue == Telerik.Rss.SyndicationType.Summary.ToString())
            {
                // The server sets the summary row's starting visibility from the selected type;
                // the onchange script below updates it in the browser.
                this.container.SummaryLi.Style.Add("display", "block");
            }
            else
            {
                this.container.SummaryLi.Style.Add("display", "none");
            }

            // register script
            Page.ClientScript.RegisterClientScriptResource(typeof(RssSettingsControl), "Telerik.Forums.Resources.Rss.js");

            // ShowLengthFieldForums comes from the embedded Rss.js registered above and receives
            // the summary row's client ID.
            this.container.SyndicationType.Attributes["onchange"] = "ShowLengthFieldForums(this, '" + this.container.SummaryLi.ClientID + "'); return false;";

            // Both radios call toggleTreeView with their own value and the tree's client ID.
            this.container.AllForums.Attributes["onclick"] = "toggleTreeView('" + this.container.SelectedForums.ClientID + "', this.value);";
            this.container.ChooseForums.Attributes["onclick"] = "toggleTreeView('" + this.container.SelectedForums.ClientID + "', this.value);";
            // The radio checked on the server decides the tree's starting state; its Value is
            // passed to setOnLoad in the script block.
            string toggleOption = container.AllForums.Checked ? container.AllForums.Value : container.ChooseForums.Value;
            Page.ClientScript.RegisterClientScriptBlock(typeof(System.Web.UI.Page), Guid.Empty.ToString(), "setOnLoad('" + this.container.SelectedForums.ClientID + "', '" + toggleOption + "');", true);
        }

        #endregion

        #region Internal classes

        /// <summary>
        /// The default template
        /// </summary>
        protected class DefaultTemplate : ITemplate
        {
            /// <summary>
            /// Instantiates the default template
            /// </summary>
            /// <param name="container">The container.</param>
            public void InstantiateIn(Control container)
            {
            }
        }

        /// <summary>
        /// Container for all controls of this control.
        /// </summary>
        protected class ControlContainer : GenericContainer<RssSettingsControl>
        {
            /// <summary>
            /// Each property below finds its control by a fixed ID on first access and caches it.
            /// The template at ControlTemplatePath must contain all of them, including
            /// selectedPostUrl, summaryLengthLi, forumProvider and providerNameLi.
            /// </summary>
            public ControlContainer(RssSettingsControl owner)
                : base(owner)
            {
            }

            public HtmlInputRadioButton AllForums
            {
                get
                {
                    if (allForums == null)
                    {
                        allForums = FindRequiredControl<HtmlInputRadioButton>("allForums");
                    }
                    return allForums;
                }
            }
            public HtmlInputRadioButton ChooseForums
            {
                get
                {
                    if (chooseForums == null)
                    {
                        chooseForums = FindRequiredControl<HtmlInputRadioButton>("chooseForums");
                    }
                    return chooseForums;
                }
            }

            public RadTreeView SelectedForums
            {
                get
                {
                    if (this.selectedForums == null)
                    {
                        this.selectedForums = FindRequiredControl<RadTreeView>("selectedForums");
                    }
                    return this.selectedForums;
                }
            }
            public IButtonControl SelectPostUrl
            {
                get
                {
                    if (this.selectPostUrl == null)
                    {
                        this.selectPostUrl = (IButtonControl)this.FindRequiredControl<Control>("selectedPostUrl");
                    }
                    return this.selectPostUrl;
                }
            }

            public IEditableTextControl PostUrl
            {
                get
                {
                    if (this.postUrl == null)
                    {
                        this.postUrl = (IEditableTextControl)this.FindRequiredControl<Control>("postUrl");
                    }
                    return this.postUrl;
                }
            }

            public IEditableTextControl ItemsCount
            {
                get
                {
                    if (this.itemsCount == null)
                    {
                        this.itemsCount = (IEditableTextControl)this.FindRequiredControl<Control>("itemsCount");
                    }
                    return this.itemsCount;
                }
            }

            public IEditableTextControl SummaryLength
            {
                get
                {
                    if (this.summaryLength == null)
                    {
                        this.summaryLength = (IEditableTextControl)this.FindRequiredControl<Control>("summaryLength");
                    }
                    return this.summaryLength;
                }
            }

            public ListControl SyndicationType
            {
                get
                {
                    if (this.syndicationType == null)
                    {
                        this.syndicationType = this.FindRequiredControl<ListControl>("syndicationType");
                    }
                    return this.syndicationType;
                }
            }

            public HtmlGenericControl SummaryLi
            {
                get
                {
                    if (this.summaryLi == null)
                    {
                        this.summaryLi = this.FindRequiredControl<HtmlGenericControl>("summaryLengthLi");
                    }
                    return this.summaryLi;
                }
            }

            public ListControl ProviderName
            {
                get
                {
                    if (this.providerName == null)
                    {
                        this.providerName = this.FindRequiredControl<ListControl>("forumProvider");
                    }
                    return this.providerName;
                }
            }

            public HtmlGenericControl ProviderNameLi
            {
                get
                {
                    if (this.providerLi == null)
                    {
                        this.providerLi = this.FindRequiredControl<HtmlGenericControl>("providerNameLi");
                    }
                    return this.providerLi;
                }
            }

            private ListControl providerName;
            private HtmlInputRadioButton allForums;
            private HtmlInputRadioButton chooseForums;
            private RadTreeView selectedForums;            
            private IButtonControl selectPostUrl;
            private IEditableTextControl postUrl;            
            private IEditableTextControl itemsCount;
            private IEditableTextControl summaryLength;
            private ListControl syndicationType;
            private HtmlGenericControl summaryLi;
            private HtmlGenericControl providerLi;
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Holds the dictionary from InitSettings until SaveSettings replaces it with the values
        /// read from the form.
        /// </summary>
        private IDictionary<string, string> settings;
        private ITemplate template;
        private ControlContainer container;
        private PropertyEditorDialog editorDialog;
        private PropertyDescriptorCollection properties;

        #endregion
    }
}
