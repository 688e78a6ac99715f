/*
 * Abstract storage provider for forums, posts, categories and named variables, built on the .NET
 * provider model so that configuration creates and initializes it by name. Initialize reads the
 * provider's configuration attributes once into private fields: visibility, the names of three
 * related providers, and a set of template paths, most with a built-in default path. Read-only
 * virtual properties expose those fields, and subclasses may override them. Every data operation
 * is abstract, so storage lives entirely in derived classes; ForumManager reaches them through its
 * Provider.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;

namespace Telerik.Forums
{
	public abstract class ForumProvider : ProviderBase
	{
		
		#region Local Storage
		
		#region ProfileProviderName
		/// <summary>
		/// The profile, membership and security provider names are copied straight from
		/// configuration with no default. Each is null when its attribute is absent.
		/// </summary>
		private string profileProviderName;
		public virtual string ProfileProviderName
		{
			get
			{
				return this.profileProviderName;
			}
		}
		#endregion //ProfileProviderName

		#region MembershipProviderName
		private string membershipProviderName;
		public virtual string MembershipProviderName
		{
			get
			{
				return this.membershipProviderName;
			}
		}
		#endregion //MembershipProviderName 

		#region SecurityProviderName
		private string securityProviderName;
		public virtual string SecurityProviderName
		{
			get
			{
				return this.securityProviderName;
			}
		}
		#endregion

		#region Visible
		/// <summary>
		/// Stays false unless a non-empty "visible" attribute parses to true.
		/// </summary>
		private bool visible;
		public virtual bool Visible
		{
			get
			{
				return this.visible;
			}
		}
		#endregion

		#region CtrlPnlAllForumsTemplate
		/// <summary>
		/// Like the other template fields below, this holds a control template path set only by
		/// Initialize, falling back to a built-in path when the attribute is absent.
		/// </summary>
		private string ctrlPnlAllForumsTemplate;
		public virtual string CtrlPnlAllForumsTemplate
		{
			get
			{
				return ctrlPnlAllForumsTemplate;
			}
		}
		#endregion

		#region CtrlPnlForumThreadsTemplate
		private string ctrlPnlForumThreadsTemplate;
		public virtual string CtrlPnlForumThreadsTemplate
		{
			get
			{
				return ctrlPnlForumThreadsTemplate;
			}
		}
		#endregion

		#region CtrlPnlThreadPostsTemplate
		private string ctrlPnlThreadPostsTemplate;

		public virtual string CtrlPnlThreadPostsTemplate
		{
			get
			{
				return ctrlPnlThreadPostsTemplate;
			}
		}
		#endregion

		#region CtrlPnlPermissionsTemplate
		private string ctrlPnlPermissionsTemplate;
		public virtual string CtrlPnlPermissionsTemplate
		{
			get
			{
				return ctrlPnlPermissionsTemplate;
			}
		}
		#endregion

		#region CtrlPnlForumEditorTemplate
		private string ctrlPnlForumEditorTemplate;
		public virtual string CtrlPnlForumEditorTemplate
		{
			get
			{
				return ctrlPnlForumEditorTemplate;
			}
		}
		#endregion

		#region CtrlPnlForumSettingsTemplate
		private string ctrlPnlForumSettingsTemplate;

		public virtual string CtrlPnlForumSettingsTemplate
		{
			get
			{
				return ctrlPnlForumSettingsTemplate;
			}
		}
		#endregion

		#region CtrlPnlPostEditorTemplate
		private string ctrlPnlPostEditorTemplate;

		public virtual string CtrlPnlPostEditorTemplate
		{
			get
			{
				return ctrlPnlPostEditorTemplate;
			}
		}
		#endregion

		#region CtrlPnlCreatePostTemplate
		private string ctrlPnlCreatePostTemplate;
		public virtual string CtrlPnlCreatePostTemplate
		{
			get
			{
				return ctrlPnlCreatePostTemplate;
			}
		}
		#endregion

		#region CtrlPnlEditPostTemplate
		private string ctrlPnlEditPostTemplate;
		public virtual string CtrlPnlEditPostTemplate
		{
			get
			{
				return ctrlPnlEditPostTemplate;
			}
		}
		#endregion

		#region CtrlPnlCreateThreadTemplate
		private string ctrlPnlCreateThreadTemplate;
		public virtual string CtrlPnlCreateThreadTemplate
		{
			get
			{
				return ctrlPnlCreateThreadTemplate;
			}
		}
		#endregion

		#region CtrlPnlEditThreadTemplate
		private string ctrlPnlEditThreadTemplate;
		public virtual string CtrlPnlEditThreadTemplate
		{
			get
			{
				return ctrlPnlEditThreadTemplate;
			}
		}
		#endregion

		#region CtrlPnlAllCategoriesTemplate
		private string ctrlPnlAllCategoriesTemplate;
		public virtual string CtrlPnlAllCategoriesTemplate
		{
			get
			{
				return ctrlPnlAllCategoriesTemplate;
			}
		}
		#endregion

		#region CtrlPnlNewForumTemplate
		private string ctrlPnlNewForumTemplate;
		public virtual string CtrlPnlNewForumTemplate
		{
			get
			{
				return ctrlPnlNewForumTemplate;
			}
		}
		#endregion
		
		#region CtrlPnlUserProfileTemplate
		private string ctrlPnlUserProfileTemplate;

		public virtual string CtrlPnlUserProfileTemplate
		{
			get
			{
				return ctrlPnlUserProfileTemplate;
			}
		}
		#endregion

		#region CommandPanelTemplate
		private string commandPanelTemplate;
		public virtual string CommandPanelTemplate
		{
			get
			{
				return commandPanelTemplate;
			}
		}
		#endregion

		#region SingleForumTemplate
		private string singleForumTemplate;
		public virtual string SingleForumTemplate
		{
			get
			{
				return singleForumTemplate;
			}
		}
		#endregion

		#region ThreadedForumTemplate
		/// <summary>
		/// Unlike the other template paths, this one has no default, so it is null when the
		/// attribute is absent.
		/// </summary>
		private string threadedForumTemplate;
		public virtual string ThreadedForumTemplate
		{
			get
			{
				return threadedForumTemplate;
			}
		}
		#endregion

		#region ForumListTemplate
		private string forumListTemplate;
		public virtual string ForumListTemplate
		{
			get
			{
				return forumListTemplate;
			}
		}
		#endregion

		#region SingleThreadTemplate
		private string singleThreadTemplate;
		public virtual string SingleThreadTemplate
		{
			get
			{
				return singleThreadTemplate;
			}
		}
		#endregion

		#region EditPostTemplate
		private string editPostTemplate;
		public virtual string EditPostTemplate
		{
			get
			{
				return editPostTemplate;
			}
		}
		#endregion

		#region EditThreadTemplate
		private string editThreadTemplate;
		public virtual string EditThreadTemplate
		{
			get
			{
				return editThreadTemplate;
			}
		}
		#endregion

		public abstract string Application { get; }
		#region Variables
		public abstract string GetVariable(string name);
		/// <summary>
		/// The overloads with a global flag let callers choose the variable's scope. The
		/// one-argument forms are what ForumManager calls.
		/// </summary>
		public abstract string GetVariable(string name, bool global);
		public abstract void SetVariable(string name, string value);
		public abstract void SetVariable(string name, string value, bool global);
		#endregion

		#region Forum Members
		public abstract IForum CreateForum();

		/// <summary>
		/// The caller chooses the status here. ForumManager's ICategory overload always passes
		/// ForumStatus.Visible.
		/// </summary>
		public abstract IForum CreateForum(ICategory category, string name, bool denyAnonymous, bool moderatePosts, ForumStatus status);

		public abstract IForum CreateForum(Guid categoryID, string name, bool denyAnonymous, bool moderatePosts, ForumStatus status);

		public abstract void SaveForum(IForum forum);

		public abstract void DeleteForum(IForum forum);

		public abstract void DeleteForum(Guid forumID);

		public abstract IForum GetForum(Guid forumID);

		public abstract IList GetForums(bool excludeHidden);

		public abstract IList GetForums(Guid[] ids, bool excludeHidden);

		public abstract IList GetForums(ICategory category, bool excludeHidden);

		public abstract IList GetForums(Guid categoryID, bool excludeHidden);

		public abstract IList GetForumsUncategorized(bool excludeHidden);
		/// <summary>
		/// The start and max parameters page the results. Their meaning (offset or page index,
		/// limits) is left to each implementation.
		/// </summary>
		public abstract IList GetRecentForums(int start, int max);

		#endregion	
			
		#region Post Members
		public abstract IPost CreatePost();

		public abstract IPost CreatePost(Guid parentID);

		public abstract IPost CreatePost(IPost parent);

		public abstract void SavePost(IPost post);

		public abstract void DeletePost(IPost post);

		public abstract void DeletePost(Guid postID);

		public abstract IPost GetPost(Guid postID);

		/// <summary>
		/// The descending parameter reverses the order of the children of parentID, and visibleOnly
		/// filters them. Both are applied by the implementation.
		/// </summary>
		public abstract IList GetPosts(Guid parentID, bool descending, bool visibleOnly);

		public abstract IList GetPostsByAuthor(string authorName);

		public abstract IList GetForumPosts(Guid parentForumID);

		public abstract IList GetPosts(IPost parent);

		public abstract IList GetForumPosts(IForum parentForum);
		public abstract IList GetRecentPosts(int start, int max);

		public abstract IList GetForumThreads(IForum parentForum, bool excludeHidden);
		public abstract IList GetForumThreads(Guid parentForumID, bool excludeHidden);

		#endregion
		#region Category Members
		public abstract ICategory CreateCategory();

		public abstract ICategory CreateCategory(string name);

		public abstract void SaveCategory(ICategory category);

		public abstract void DeleteCategory(ICategory category);

		public abstract void DeleteCategory(Guid categoryID);
		
		public abstract ICategory GetCategory(Guid categoryID);

		public abstract IList GetCategories();

		public abstract IList GetCategories(string sortExpr);
		
		/// <summary>
		/// Because of params, this may be called with no ids at all, which implementations must
		/// handle.
		/// </summary>
		public abstract IList GetCategoriesByIds(params Guid[] ids);
		#endregion
	
		#endregion
		#region Configuration
/// <summary>
/// Runs the ProviderBase initialization first. It records the name and throws if config is null, if
/// the name is empty, or on a second Initialize.
/// </summary>
public override void Initialize(string name, NameValueCollection config)
{
    base.Initialize(name, config);

    // bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace. A value
    // like "yes" or "1" throws FormatException, while a missing or empty attribute leaves visible
    // false.
    string vis = config["visible"];
    if (!string.IsNullOrEmpty(vis))
    {
        this.visible = bool.Parse(vis);
    }
    securityProviderName = config["securityProviderName"];
    profileProviderName = config["profileProviderName"];
    membershipProviderName = config["membershipProviderName"];
    // Each template uses its attribute when present and the built-in path otherwise. Order does
    // not matter, since no field depends on another.
    this.commandPanelTemplate = GetStringValue(config, "commandPanelTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/CommandPanelTemplate.ascx");
    this.ctrlPnlAllForumsTemplate = GetStringValue(config, "ctrlPnlAllForumsTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelAllForumsTemplate.ascx");
    this.ctrlPnlForumThreadsTemplate = GetStringValue(config, "ctrlPnlForumThreadsTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelAllThreadsTemplate.ascx");
    this.ctrlPnlThreadPostsTemplate = GetStringValue(config, "ctrlPnlThreadPostsTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelViewThreadTemplate.ascx");
    this.ctrlPnlPermissionsTemplate = GetStringValue(config, "ctrlPnlPermissionsTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelPermissionsTemplate.ascx");
    this.ctrlPnlForumEditorTemplate = GetStringValue(config, "ctrlPnlForumEditorTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ForumEditorTemplate.ascx");
    this.ctrlPnlForumSettingsTemplate = GetStringValue(config, "ctrlPnlForumSettingsTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ForumSettingsTemplate.ascx");
    this.ctrlPnlPostEditorTemplate = GetStringValue(config, "ctrlPnlPostEditorTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/PostEditorTemplate.ascx");
    this.ctrlPnlAllCategoriesTemplate = GetStringValue(config, "ctrlPnlAllCategoriesTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelCategoriesTemplate.ascx");
    this.ctrlPnlNewForumTemplate = GetStringValue(config, "ctrlPnlNewForumTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelNewForumTemplate.ascx");
    this.ctrlPnlCreatePostTemplate = GetStringValue(config, "ctrlPnlCreatePostTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelCreatePostTemplate.ascx");
    this.ctrlPnlEditPostTemplate = GetStringValue(config, "ctrlPnlEditPostTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelEditPostTemplate.ascx");
    this.ctrlPnlCreateThreadTemplate = GetStringValue(config, "ctrlPnlCreateThreadTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelCreateThreadTemplate.ascx");
    this.ctrlPnlEditThreadTemplate = GetStringValue(config, "ctrlPnlEditThreadTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelEditThreadTemplate.ascx");
    this.ctrlPnlUserProfileTemplate = GetStringValue(config, "ctrlPnlUserProfileTemplate", "~/Sitefinity/Admin/ControlTemplates/Forums/ControlPanelManageProfileView.ascx");
    this.singleForumTemplate = GetStringValue(config, "singleForumTemplate", "~/Sitefinity/ControlTemplates/Forums/SingleForum.ascx");
    // Read directly rather than through GetStringValue, so no fallback path applies.
    this.threadedForumTemplate = config["threadedForumTemplate"];
    this.forumListTemplate = GetStringValue(config, "forumListTemplate", "~/Sitefinity/ControlTemplates/Forums/ForumList.ascx");
    this.singleThreadTemplate = GetStringValue(config, "singleThreadTemplate", "~/Sitefinity/ControlTemplates/Forums/SingleThread.ascx");
    this.editPostTemplate = GetStringValue(config, "editPostTemplate", "~/Sitefinity/ControlTemplates/Forums/EditPost.ascx");
    this.editThreadTemplate = GetStringValue(config, "editThreadTemplate", "~/Sitefinity/ControlTemplates/Forums/EditThread.ascx");
}
        #endregion
        /// <summary>
        /// Returns the default only when the attribute is missing (null). A present but empty value
        /// passes through unchanged. For example, commandPanelTemplate="" yields "" rather than the
        /// default path.
        /// </summary>
        private string GetStringValue(NameValueCollection config, string valueName, string defaultValue)
        {
            string val = config[valueName];
            if (val == null)
            {
                return defaultValue;
            }
            else
            {
                return val;
            }
        }
	}
}
