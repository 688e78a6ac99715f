/*
 * Connects the forums feature to the CMS: module name and texts, toolbox controls, control panel,
 * per-provider security roots, an RSS channel provider, and dashboard and recent-item entries.
 * Dashboard and recent-item data is gathered from the default provider, or from every visible
 * provider when at least two are visible. Each forum or post is copied into a small row object
 * tagged with its provider name, then sorted newest first and cut to the requested row count.
 * Nothing is loaded unless the current user passes a View check on some security root, and each
 * dashboard item queries again whenever its row count is saved.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Telerik.Cms.Web.UI;
using Telerik.Forums.Configuration;
using Telerik.Forums.WebControls;
using Telerik.Forums.WebControls.Admin;
using Telerik.Personalization;
using Telerik.Security.Permissions;
using Telerik.Web;
using Telerik.Utilities;
using Telerik.Cms.Engine;
using Telerik.Forums.Resources;
using Telerik.Forums.WebControls.Rss;
using Telerik.Rss;
using Telerik.Forums.Rss;
using System.Globalization;

namespace Telerik.Forums
{
    /// <summary>
    /// The module offers no creation of new instances (CanCreate is false) and takes its security
    /// roots from ForumManager, keyed by provider name.
    /// </summary>
    public class ForumsModule : SecuredModule, IRssProviderModule, IPersonalizedModule, IPersonalizedDashboard, IPersonalizationRecentItemProvider
    {
        #region Constants

        /// <summary>
        /// Returned by Name. Name in turn is the module key for personalization row settings and
        /// the module parameter of recent-item admin URLs.
        /// </summary>
        internal const string ModuleName = "Forums";

        /// <summary>
        /// Read-only row for the "last modified forums" dashboard item, filled per provider by
        /// FillRecentForums. Provider keeps the source provider name so rows from several providers
        /// can be told apart.
        /// </summary>
        private sealed class RecentForum
        {
            private readonly Guid _id;
            private readonly string _name;
            private readonly string _description;
            private readonly DateTime _dateCreated;
            private readonly string _provider;

            public Guid ID
            {
                get { return this._id; }
            }

            public string Name
            {
                get { return this._name; }
            }

            public string Description
            {
                get { return this._description; }
            }

            public DateTime DateCreated
            {
                get { return this._dateCreated; }
            }

            public string Provider
            {
                get { return this._provider; }
            }

            public RecentForum(Guid id, string name, string description, DateTime dateCreated, string provider)
            {
                this._id = id;
                this._name = name;
                this._description = description;
                this._dateCreated = dateCreated;
                this._provider = provider;
            }
        }

        /// <summary>
        /// Read-only row for new-post dashboard items and recent items, built only in the shared
        /// FillRecentPosts converter. ForumID and ID feed the id and tid parameters of the admin
        /// URL.
        /// </summary>
        private sealed class RecentPost
        {
            private readonly Guid _id;
            private readonly Guid _forumID;
            private readonly string _title;
            private readonly string _owner;
            private readonly DateTime _dateCreated;
            private readonly string _provider;

            public Guid ID
            {
                get { return this._id; }
            }

            public Guid ForumID
            {
                get { return this._forumID; }
            }

            public string Title
            {
                get { return this._title; }
            }

            public string Owner
            {
                get { return this._owner; }
            }

            public DateTime DateCreated
            {
                get { return this._dateCreated; }
            }

            public string Provider
            {
                get { return this._provider; }
            }

            public RecentPost(Guid id, Guid forumID, string title, string owner, DateTime dateCreated, string provider)
            {
                this._id = id;
                this._forumID = forumID;
                this._title = title;
                this._owner = owner;
                this._dateCreated = dateCreated;
                this._provider = provider;
            }
        }

        #endregion

        #region IWebModule Members

        public override string Name
        {
            get { return ModuleName; }
        }

        public override string Title
        {
            get { return Messages.ModuleTitle; }
        }

        public override string Description
        {
            get { return Messages.ModuleDescription; }
        }

        public override IList<IToolboxItem> Controls
        {
            get
            {
                // A new list with new toolbox items is built on every read, so callers may change
                // it without affecting later reads.
                return new List<IToolboxItem>(new ToolboxItem[] { new ForumsToolboxItem(), new ForumListToolboxItem(), new SingleForumToolboxItem(), new SingleThreadToolboxItem(), new EditPostToolboxItem() });
            }
        }

        public override Control CreateControlPanel(TemplateControl parent)
        {
            return new ControlPanel();
        }

        public override IControlPanelCommand[] CreateToolBoxControls(TemplateControl parent)
        {
            // The module adds no toolbox commands to the control panel.
            return new IControlPanelCommand[0];
        }

        #endregion

        #region Security Members

        public override Telerik.Security.Permissions.ISecured SecurityRoot
        {
            // Returns the root stored under the default provider name from forum configuration, so
            // that name must be a key in SecurityRoots.
            get { return this.SecurityRoots[ConfigHelper.Handler.DefaultProvider]; }
        }

        public override IDictionary<string, Telerik.Security.Permissions.ISecured> SecurityRoots
        {
            get { return ForumManager.SecurityRoots; }
        }

        public override bool CanCreate()
        {
            return false;
        }

        #endregion

        #region IRss

        public RssProviderInfo[] GetRssProviders()
        {
            // Control types are passed as "FullName, assembly full name" strings, which gives
            // assembly-qualified names that can be loaded by name; the channel has no extra
            // settings.
            return new RssProviderInfo[] { new RssProviderInfo(this.Name + " Channel", typeof(RssChannelProvider), typeof(RssSettingsControl).FullName + ", " + typeof(RssSettingsControl).Assembly.FullName, typeof(RssViewControl).FullName + ", " + typeof(RssViewControl).Assembly.FullName, new Dictionary<string, string>(), Messages.RssChannelProviderDescription) };
        }
        #endregion

        #region IPersonalizedModule Members

        public IDictionary<string, string> DashboardSettings
        {
            get
            {
                // The keys match the close-setting keys used in DashboardItems, so hiding or
                // showing a panel in settings is read back there as a global boolean. Without
                // permission the dictionary is empty.
                var settings = new Dictionary<string, string>();
                if (HasRecentItemPermission)
                {
                    settings.Add("showLastModifiedForums", Messages.ShowLastModifiedForums);
                    settings.Add("showNewForumPosts", Messages.ShowNewForumPosts);
                }
                return settings;
            }
        }

        public IList<IPersonalizedDashboardItem> DashboardItems
        {
            get
            {
                using (CodeBenchmark.Start())
                {
                    var dashboardItems = new List<IPersonalizedDashboardItem>();

                    if (HasRecentItemPermission)
                    {
                        // The user's stored global flag wins; when none is stored, the default
                        // comes from configured dashboard visibility for the same key.
                        if (PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showLastModifiedForums", Telerik.Personalization.Configuration.ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible("showLastModifiedForums")))
                        {
                            var dashboardItem = new PersonalizedDashboardItem();
                            dashboardItem.ModuleName = this.Name;
                            dashboardItem.Title = Messages.ShowLastModifiedForums;
                            dashboardItem.CloseSettingKey = "showLastModifiedForums";
                            dashboardItem.RowPerPageSettingKey = "modifiedForumRowPerPage";
                            dashboardItem.TemplatePath = ConfigHelper.Handler.DashboardModifiedForumTemplate;
                            dashboardItem.ProviderColumnIndex = 1;
                            dashboardItem.ShowProviderName = HasMultipleProvider;

                            // Same key as RowPerPageSettingKey above, stored per module; 5 rows
                            // when the user has saved nothing.
                            int rowPerPage = PersonalizationManager.DefaultInstance.GetModuleValue<int>("modifiedForumRowPerPage", this.Name, 5);
                            dashboardItem.DataSource = GetRecentForums(rowPerPage);
                            // On save, the item's data is rebuilt with the newly chosen row count
                            // rather than the count read when the item was created.
                            dashboardItem.Saved += delegate(object sender, PersonalizedDashboardItemSettingSaveEventArgs e) { (sender as PersonalizedDashboardItem).DataSource = GetRecentForums(e.RowPerPage); };

                            dashboardItems.Add(dashboardItem);
                        }

                        // Same pattern as the forums item, but with its own close and row keys and
                        // with post data.
                        if (PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showNewForumPosts", Telerik.Personalization.Configuration.ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible("showNewForumPosts")))
                        {
                            var dashboardItem = new PersonalizedDashboardItem();
                            dashboardItem.ModuleName = this.Name;
                            dashboardItem.Title = Messages.ShowNewForumPosts;
                            dashboardItem.CloseSettingKey = "showNewForumPosts";
                            dashboardItem.RowPerPageSettingKey = "newPostForumRowPerPage";
                            dashboardItem.TemplatePath = ConfigHelper.Handler.DashboardNewForumPostTemplate;
                            dashboardItem.ProviderColumnIndex = 1;
                            dashboardItem.ShowProviderName = HasMultipleProvider;

                            // Read under the key given as RowPerPageSettingKey for this item;
                            // defaults to 5.
                            int rowPerPage = PersonalizationManager.DefaultInstance.GetModuleValue<int>("newPostForumRowPerPage", this.Name, 5);                            
                            dashboardItem.DataSource = GetRecentPosts(rowPerPage);
                            dashboardItem.Saved += delegate(object sender, PersonalizedDashboardItemSettingSaveEventArgs e) { (sender as PersonalizedDashboardItem).DataSource = GetRecentPosts(e.RowPerPage); };

                            dashboardItems.Add(dashboardItem);
                        }
                    }
                    return dashboardItems;
                }
            }
        }

        public IPersonalizationSetting CreateSettingPanel()
        {
            var settingPanel = new ForumModulePersonalizationSetting();
            settingPanel.ModuleName = this.Name;
            settingPanel.SettingOrder = ConfigHelper.Handler.SettingOrder;
            settingPanel.TemplatePath = ConfigHelper.Handler.SettingTemplate;
            return settingPanel;
        }

        #endregion      

        #region IPersonalizationRecentItemProvider Members

        /// <summary>
        /// Lists posts written by userName, newest first and at most count of them (a negative
        /// count keeps all). Each post is turned into a recent item whose title gets the provider
        /// name in brackets only when several providers are visible, e.g. "Welcome (P2)".
        /// </summary>
        public IList<PersonalizationRecentItem> GetRecentItems(string userName, int count)
        {
            using (CodeBenchmark.Start())
            {
                var itemList = new List<PersonalizationRecentItem>();

                if (HasRecentItemPermission)
                {
                    var postList = ForumsModule.GetRecentPosts(count, userName);
                    // Read once before the conversion so the provider scan is not repeated for
                    // each post.
                    bool hasMultipleProvider = HasMultipleProvider;
                    // ConvertAll yields a new list that replaces the empty one, which is returned
                    // as-is when the permission check fails.
                    itemList = postList.ConvertAll<PersonalizationRecentItem>(delegate(RecentPost post)
                    {
                        var item = new PersonalizationRecentItem();
                        item.Type = "Forum Post";
                        if (hasMultipleProvider)
                        {
                            item.Title = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", post.Title, post.Provider);
                        }
                        else
                        {
                            item.Title = post.Title;
                        }
                        item.LastModified = post.DateCreated;
                        // The module admin page is opened on the post's forum (id), its thread
                        // (tid) and its provider.
                        item.Url = string.Format(CultureInfo.CurrentCulture, "~/Sitefinity/Admin/Modules.aspx?module={0}&id={1}&tid={2}&provider={3}", this.Name, post.ForumID, post.ID, post.Provider);
                        return item;
                    });
                }
                return itemList;
            }
        }

        public IList<PersonalizationRecentItem> GetRecentItems(int count)
        {
            // Uses the name of the user on the current HTTP request, so this overload needs an
            // active HttpContext.
            return GetRecentItems(HttpContext.Current.User.Identity.Name, count);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// True as soon as one security root both has at least one rights key and passes a View
        /// demand for the current user. Roots with no rights keys are skipped, and with no roots at
        /// all the result is false.
        /// </summary>
        private bool HasRecentItemPermission
        {
            get
            {
                foreach (var root in SecurityRoots.Values)
                {
                    Rights rights = root.GetRights();
                    if (rights.Keys.Count > 0)
                    {
                        var permission = new ApplicationPermission(root, CrudRights.View);
                        if (permission.CheckDemand())
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True only when at least two providers are visible. The loop stops at the second visible
        /// one. Example: three providers with one visible gives count 1 and false. A single
        /// provider skips the loop entirely.
        /// </summary>
        private static bool HasMultipleProvider
        {
            get
            {
                int count = 0;
                if (ForumManager.Providers.Count > 1)
                {
                    foreach (var provider in ForumManager.Providers)
                    {
                        if (provider.Value.Visible)
                        {
                            count++;
                            if (count > 1)
                                break;
                        }
                    }
                }
                return count > 1;
            }
        }

        /// <summary>
        /// Merges forums from all gathered providers, sorts them ascending by creation date and
        /// reverses the list, which gives newest first. Then it trims: 12 forums with rowPerPage 5
        /// give the 5 newest. 3 forums with rowPerPage 5 clamp to 3, so GetRange stays in bounds.
        /// rowPerPage 0 gives an empty list, and any negative value keeps all.
        /// </summary>
        private static List<RecentForum> GetRecentForums(int rowPerPage)
        {
            var recentForums = new List<RecentForum>();
            if (HasMultipleProvider)
            {
                foreach (var provider in ForumManager.Providers)
                {
                    if (provider.Value.Visible)
                        ForumsModule.FillRecentForums(provider.Key, recentForums);
                }
            }
            else
            {
                // Used when fewer than two providers are visible; the default provider is read
                // whether or not it is marked visible.
                ForumsModule.FillRecentForums(ForumManager.DefaultProviderName, recentForums);
            }
            // List.Sort is not stable, so forums with equal creation dates have no fixed order
            // after sorting and reversing.
            recentForums.Sort(delegate(RecentForum f1, RecentForum f2) { return f1.DateCreated.CompareTo(f2.DateCreated); });
            recentForums.Reverse();
            if (rowPerPage > -1)
            {
                if (recentForums.Count < rowPerPage)
                {
                    rowPerPage = recentForums.Count;
                }
                recentForums = recentForums.GetRange(0, rowPerPage);
            }
            return recentForums;
        }

        private static void FillRecentForums(string providerName, ICollection<RecentForum> recentForums)
        {
            // The full provider list is taken here. Cutting to rowPerPage happens only after all
            // providers are merged and sorted, so the newest rows across providers win.
            var forumManager = new ForumManager(providerName);
            var forumList = forumManager.GetRecentForums(0, -1);
            // A null or empty result adds nothing, so a provider without forums is simply left
            // out.
            if (forumList != null && forumList.Count > 0)
            {
                RecentForum recentForum;
                foreach (IForum forum in forumList)
                {
                    recentForum = new RecentForum(forum.ID, forum.Name, forum.Description, forum.DateCreated, providerName);
                    recentForums.Add(recentForum);
                }
            }
        }

        /// <summary>
        /// Dashboard source for new posts: posts from every author, merged across providers in the
        /// same way as forums.
        /// </summary>
        private static List<RecentPost> GetRecentPosts(int rowPerPage)
        {
            var recentPosts = new List<RecentPost>();
            if (HasMultipleProvider)
            {
                foreach (var provider in ForumManager.Providers)
                {
                    if (provider.Value.Visible)
                        FillRecentPosts(provider.Key, recentPosts);
                }
            }
            else
            {
                FillRecentPosts(ForumManager.DefaultProviderName, recentPosts);
            }
            return PreparePostList(rowPerPage, recentPosts);
        }

        private static void FillRecentPosts(string providerName, ICollection<RecentPost> recentPosts)
        {
            var forumManager = new ForumManager(providerName);
            // Delegates to the shared converter together with the provider name, so each row
            // records its source.
            var postList = forumManager.GetRecentPosts(0, -1);
            FillRecentPosts(recentPosts, postList, providerName);
        }

        /// <summary>
        /// Variant limited to one author, used for recent items. There the requested count acts as
        /// rowPerPage.
        /// </summary>
        private static List<RecentPost> GetRecentPosts(int rowPerPage, string postedBy)
        {
            List<RecentPost> recentPosts = new List<RecentPost>();
            if (HasMultipleProvider)
            {
                foreach (var provider in ForumManager.Providers)
                {
                    if (provider.Value.Visible)
                        FillRecentPosts(provider.Key, postedBy, recentPosts);
                }
            }
            else
            {
                FillRecentPosts(ForumManager.DefaultProviderName, postedBy, recentPosts);
            }
            return PreparePostList(rowPerPage, recentPosts);
        }

        private static void FillRecentPosts(string providerName, string postedBy, ICollection<RecentPost> recentPosts)
        {
            var forumManager = new ForumManager(providerName);
            // Only posts whose author matches postedBy are read from this provider.
            var postList = forumManager.GetPostsByAuthor(postedBy);
            FillRecentPosts(recentPosts, postList, providerName);
        }

        /// <summary>
        /// Shared by both post sources. Null or empty input leaves the target collection unchanged.
        /// </summary>
        private static void FillRecentPosts(ICollection<RecentPost> recentPosts, System.Collections.IList posts, string providerName)
        {
            if (posts != null && posts.Count > 0)
            {
                RecentPost recentPost;
                foreach (IPost post in posts)
                {
                    // Each post keeps the name of the provider it came from, so the dashboard and
                    // the recent-item URL can target the right data source. A reply is listed
                    // under its thread's ID, which the admin page opens.
                    recentPost = new RecentPost((post.Thread ?? post).ID, post.ForumID.ID, GetPostTitle(post), post.Owner, post.DateCreated, providerName);
                    recentPosts.Add(recentPost);
                }
            }
        }

        /// <summary>
        /// Sorts and reverses the given list in place (newest first), then trims it with the same
        /// rules as GetRecentForums. When trimming, a new sub-list is returned; otherwise the same
        /// list object is returned.
        /// </summary>
        private static List<RecentPost> PreparePostList(int rowPerPage, List<RecentPost> list)
        {
            list.Sort(delegate(RecentPost p1, RecentPost p2) { return p1.DateCreated.CompareTo(p2.DateCreated); });
            list.Reverse();
            if (rowPerPage > -1)
            {
                if (list.Count < rowPerPage)
                {
                    rowPerPage = list.Count;
                }
                return list.GetRange(0, rowPerPage);
            }

            return list;
        }

        /// <summary>
        /// Returns the post's own title, or else walks up Parent links to the nearest ancestor with
        /// a title and prefixes it with "Re: ". Example: an untitled reply to an untitled reply
        /// under "Welcome" yields "Re: Welcome". The result is null when no post in the chain has a
        /// title.
        /// </summary>
        private static string GetPostTitle(IPost post)
        {
            if (!string.IsNullOrEmpty(post.Title))
            {
                return post.Title;
            }
            else
            {
                IPost parentPost = post.Parent;
                while (parentPost != null)
                {
                    if (!string.IsNullOrEmpty(parentPost.Title))
                    {
                        // The prefix is added once, however many levels were walked.
                        return string.Format(CultureInfo.CurrentCulture, "{0}: {1}", "Re", parentPost.Title);
                    }
                    parentPost = parentPost.Parent;
                }
            }
            return null;
        }

        #endregion
    }
}
