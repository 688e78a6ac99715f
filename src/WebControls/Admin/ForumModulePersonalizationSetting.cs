namespace Telerik.Forums.WebControls.Admin
{
    using System;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Framework.Web;
    using Telerik.Personalization;
    using Telerik.Security;
    using Telerik.Security.Permissions;
    using Telerik.Utilities;
    using Telerik.Forums.Resources;
    using Telerik.Cms.Web.UI;

    /// <summary>
    /// Represents the user interface for configuring the module settings of
    /// this module. Users with access to the Settings interface will see this control.
    /// This type supports the Telerik infrastructure and is not intended to be used
    /// in your code.
    /// </summary>
    /// <remarks>
    /// Inherits from <see cref="Telerik.Personalization.PersonalizationSettingPanel"/>.
    /// </remarks>
    public class ForumModulePersonalizationSetting : Telerik.Personalization.PersonalizationSettingPanel
    {
        internal string ModuleName
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }
        string _moduleName = String.Empty;

        #region PersonalizationMixer Members

        private ITemplate _layoutTemplate = null;

        /// <summary>
        /// Gets the layout template.
        /// </summary>
        /// <value>The layout template.</value>
        [
        Browsable(false),
        PersistenceMode(PersistenceMode.InnerProperty),
        DefaultValue(null),
        TemplateContainer(typeof(ForumModulePersonalizationSetting))
        ]
        public virtual ITemplate LayoutTemplate
        {
            get
            {
                if (_layoutTemplate == null)
                {
                    // With no markup template, the control falls back to the one at TemplatePath,
                    // loaded once and cached. DefaultTemplate is the type passed for that lookup.
                    _layoutTemplate = ControlUtils.GetTemplate<DefaultTemplate>(this.TemplatePath);
                }
                return _layoutTemplate;
            }
            set
            {
                _layoutTemplate = value;
            }
        }

        private ForumModulePersonalizationSettingContainer _container = null;
        #endregion PersonalizationMixer Members

        #region Control Overrides

        /// <summary>
        /// Gets the tag key.
        /// </summary>
        /// <value></value>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ForumModulePersonalizationSetting"/> class.
        /// </summary>
        public ForumModulePersonalizationSetting()
            : base()
        {
            this.SettingText = Resources.Messages.ForumSettingsTitle;
        }

        #endregion

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first keeps repeated calls from stacking duplicate containers.
            this.Controls.Clear();

            using (CodeBenchmark.Start())
            {
                _container = new ForumModulePersonalizationSettingContainer(this);
                // The template must supply ProviderDropDownList and SaveForumButton. The
                // container's lookups require both.
                LayoutTemplate.InstantiateIn(_container);
                this.Controls.Add(_container);

                // Provider loading and wiring the save handler are skipped when there is no page,
                // for example at design time.
                if (this.Page != null)
                {
                    // The list is rebuilt before the saved value is selected, so the selection
                    // applies to the fresh items.
                    LoadProviders(_container.ProviderDropDownList);

                    string defaultProvider = SettingManager.GetModuleValue<string>("defaultProvider", this.ModuleName);
                    // A saved provider that is no longer listed leaves the default selection
                    // unchanged.
                    if (!string.IsNullOrEmpty(defaultProvider))
                        SelectListByValue(_container.ProviderDropDownList, defaultProvider);


                    // The handler is attached on every child-control build so that postback click
                    // events reach it.
                    _container.SaveButton.Click += SaveClicked;
                }
            }
        }

        /// <summary>
        /// Stores the settings.
        /// </summary>
        private void SaveSettings()
        {
            using (CodeBenchmark.Start())
            {
                // Throws if the list has no items, since SelectedItem is then null.
                SettingManager.SaveModuleValue<string>("defaultProvider", this.ModuleName, _container.ProviderDropDownList.SelectedItem.Value);
            }
            this.RaiseSaveClicked(false, Messages.ForumSettingsSaved);
        }

        /// <summary>
        /// Handles the Click event of the save button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SaveClicked(object sender, EventArgs e)
        {
            this.SaveSettings();
        }

        /// <summary>
        /// Selects the list by value.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="value">The value.</param>
        private static void SelectListByValue(ListControl list, string value)
        {
            ListItem item = list.Items.FindByValue(value);
            if (item != null)
            {
                // Nothing changes when the value is absent.
                list.SelectedIndex = list.Items.IndexOf(item);
            }
        }

        /// <summary>
        /// Loads the providers.
        /// </summary>
        /// <param name="list">The list.</param>
        private static void LoadProviders(ListControl list)
        {
            list.Items.Clear();

            foreach (System.Collections.Generic.KeyValuePair<string, ForumProvider> kpairProvider in ForumManager.Providers)
            {
                // Hidden providers cannot be chosen as the default.
                if (kpairProvider.Value.Visible)
                    list.Items.Add(new ListItem(kpairProvider.Value.Name, kpairProvider.Value.Name));
            }
        }

        /// <summary>
        /// This type supports the Telerik infrastructure and is not intended to be used
        /// in your code.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            /// <summary>
            /// When implemented by a class, defines the System.Web.UI.Control object that child
            /// controls and templates belong to. These child controls are in turn defined within
            /// an inline template.
            /// </summary>
            /// <param name="container">The <see cref="T:System.Web.UI.Control"></see> object to populate with the contents of
            /// the template.</param>
            public void InstantiateIn(Control container)
            {
            }
        }

        /// <summary>
        /// This type supports the Telerik infrastructure and is not intended to be used
        /// in your code.
        /// </summary>
        private class ForumModulePersonalizationSettingContainer : GenericContainer<ForumModulePersonalizationSetting>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ForumModulePersonalizationSettingContainer"/> class.
            /// </summary>
            /// <param name="owner">The owner.</param>
            public ForumModulePersonalizationSettingContainer(ForumModulePersonalizationSetting owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Gets the provider drop down list.
            /// </summary>
            /// <value>The provider drop down list.</value>
            private ListControl _ddlProvider = null;
            public ListControl ProviderDropDownList
            {
                get
                {
                    if (_ddlProvider == null)
                    {
                        _ddlProvider = FindRequiredControl<ListControl>("ProviderDropDownList");
                    }
                    return _ddlProvider;
                }
            }

            /// <summary>
            /// Gets the save button.
            /// </summary>
            /// <value>The save button.</value>
            private IButtonControl _btnSave = null;
            public IButtonControl SaveButton
            {
                get
                {
                    if (_btnSave == null)
                    {
                        // The control must be a WebControl that also implements IButtonControl,
                        // otherwise the cast throws.
                        _btnSave = (IButtonControl)FindRequiredControl<WebControl>("SaveForumButton");
                    }
                    return _btnSave;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can become visible.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can become visible; otherwise, <c>false</c>.
        /// </value>
        public override bool CanBecomeVisible
        {
            get
            {
                //Checks whether user has access to the module.
                bool hasViewRights = false;
                Rights rights;

                // A root with no rights defined is skipped. View on any single root is enough.
                foreach (ISecured securedObject in new ForumsModule().SecurityRoots.Values)
                {
                    rights = securedObject.GetRights();
                    if (rights.Keys.Count > 0)
                    {
                        ApplicationPermission rootPerm = new ApplicationPermission(securedObject, CrudRights.View);
                        if (rootPerm.CheckDemand())
                        {
                            hasViewRights = true;
                            break;
                        }
                    }
                }

                if (hasViewRights)
                {
                    int iCountVisible = 0;
                    // The panel only appears when there is a real choice, that is, at least two
                    // visible providers. With a single provider, iCountVisible stays 0.
                    if (ForumManager.Providers.Count > 1)
                    {
                        foreach (System.Collections.Generic.KeyValuePair<string, ForumProvider> kpairProvider in ForumManager.Providers)
                        {
                            if (kpairProvider.Value.Visible)
                                iCountVisible += 1;

                            // Counting stops at two, because that is all the check needs.
                            if (iCountVisible > 1)
                                break;
                        }
                    }

                    return iCountVisible > 1;
                }

                return false;
            }
        }
    }
}
