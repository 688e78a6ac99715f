/*
 * Routes forum, post, category and variable calls unchanged to a ForumProvider chosen by name. The
 * only logic of its own is choosing that provider and looking up permissions. The parameterless
 * constructor prefers a per-module personalized provider name and falls back to the configured
 * default. Two static, lazily built dictionaries are shared by every instance: all providers, and
 * one GlobalPermissions per provider key. SecurityRoots is built from Providers, so its keys are
 * exactly the provider names, and Permissions and GetPermission index it by the current provider's
 * Name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Caching;
using System.Web.Configuration;
using Telerik.Cms.Web.UI;
using Telerik.Forums.Configuration;
using Telerik.Forums.Security;
using Telerik.Personalization;
using Telerik.Security.Permissions;
using Telerik.Web.UI;

namespace Telerik.Forums
{
	public class ForumManager : ManagerBase<ForumProvider>
	{
		private int count = 0;

		public ForumManager() 
		{ 
			// Reads the per-module "defaultProvider" value under the "Forums" module name. When
			// that value is non-empty, it overrides the configured default in DefaultProvider.
			this._personalizedProviderName = PersonalizationManager.DefaultInstance.GetModuleValue<string>("defaultProvider", this.ModuleName);

		}

		/// <summary>
		/// The personalized name stays empty here, so DefaultProvider falls back to the configured
		/// section's value.
		/// </summary>
		public ForumManager(string providerName) : base(providerName) 
		{ 
		}

		#region Properties

		public int Count
		{
			get
			{
				return this.count;
			}
		}

		/// <summary>
		/// Static lookup that returns an empty string when the configuration section was not found,
		/// instead of reading through a null Handler.
		/// </summary>
		public static string DefaultProviderName
		{
			get
			{
				if (ConfigHelper.Handler != null)
				{
					return ConfigHelper.Handler.DefaultProvider;
				}
				return string.Empty;
			}
		}

		private string _personalizedProviderName = string.Empty;
	
		/// <summary>
		/// A non-empty personalized name wins. For example, if personalization returned "" or null,
		/// the configured section's DefaultProvider is used instead.
		/// </summary>
		public override string DefaultProvider
		{
			get
			{
				if (!string.IsNullOrEmpty(this._personalizedProviderName))
					return this._personalizedProviderName;

				return ConfigHelper.Handler.DefaultProvider;
			}
		}

		public override string ModuleName
		{
			get 
			{
				return "Forums";
			}
		}

		/// <summary>
		/// Gives the base class the provider settings from the configuration section, from which it
		/// builds the providers.
		/// </summary>
		protected override ProviderSettingsCollection ProvidersSettings
		{
			get
			{
				return ConfigHelper.Handler.Providers;
			}
		}
		
		private static IDictionary<string, ForumProvider> providers;
		/// <summary>
		/// Built on first access through a temporary ForumManager and then kept in a static field.
		/// Every later call returns the same dictionary, so providers are created once per
		/// application domain.
		/// </summary>
		public static IDictionary<string, ForumProvider> Providers
		{
			get 
			{
				if (providers == null)
				{
					providers = new ForumManager().GetProviders();
				}
				return providers;
			}
		}
		/// <summary>
		/// The Global settings for the current provider
		/// </summary>
		public GlobalPermissions Permissions
		{
			get
			{
				// The current provider's Name must be a key in SecurityRoots. Otherwise the
				// dictionary indexer throws KeyNotFoundException.
				return (GlobalPermissions)ForumManager.SecurityRoots[this.Provider.Name];
			}
		}
		
		private static Dictionary<string, ISecured> securityRoots;
		/// <summary>
		/// Holds one GlobalPermissions per provider key, created on first access. Its order depends
		/// on Providers being filled first.
		/// </summary>
		public static Dictionary<string, ISecured> SecurityRoots
		{
			get
			{
				if (securityRoots == null)
				{
					// Filled before it is published, so no other request sees it half built.
					Dictionary<string, ISecured> roots = new Dictionary<string, ISecured>(Providers.Count);
					foreach (string key in Providers.Keys)
					{
						roots.Add(key, new GlobalPermissions(key));
					}
					securityRoots = roots;
				}
				return securityRoots;
			}
		}
		#endregion Properties
		#region Virtual Class Objects

		/// <summary>
		/// The enum member's name becomes the string key. For example, a member named Theme is
		/// stored under "Theme". The provider overload without the global flag is used.
		/// </summary>
		public void SetVariable(Variables name, string value)
		{
			this.Provider.SetVariable(name.ToString(), value);
		}

		public string GetVariable(Variables name)
		{
			return this.Provider.GetVariable(name.ToString());
		}

		#region Forums

		public IForum CreateForum()
		{
			return this.Provider.CreateForum();
		}

		/// <summary>
		/// The new forum is always created with ForumStatus.Visible. Use the Guid overload to pass
		/// another status.
		/// </summary>
		public IForum CreateForum(ICategory category, string name, bool denyAnonymous, bool moderatePosts)
		{
			return this.Provider.CreateForum(category, name, denyAnonymous, moderatePosts, ForumStatus.Visible);
		}
		
		public IForum CreateForum(Guid categoryID, string name, bool denyAnonymous, bool moderatePosts, ForumStatus status)
		{
			return this.Provider.CreateForum(categoryID, name, denyAnonymous, moderatePosts, status);
		}

		public void SaveForum(IForum forum)
		{
			this.Provider.SaveForum(forum);
		}

		public void DeleteForum(IForum forum)
		{
			this.Provider.DeleteForum(forum);
		}

		public void DeleteForum(Guid forumID)
		{
			this.Provider.DeleteForum(forumID);
		}

		public IForum GetForum(Guid forumID)
		{
			return this.Provider.GetForum(forumID);
		}

		public IList GetForums(bool excludeHidden)
		{
			return this.Provider.GetForums(excludeHidden);
		}

		public IList GetForums(ICategory category, bool excludeHidden)
		{
			return this.Provider.GetForums(category, excludeHidden);
		}

		public IList GetForums(Guid categoryID, bool excludeHidden)
		{
			return this.Provider.GetForums(categoryID, excludeHidden);
		}

		public IList GetForums(Guid[] ids, bool excludeHidden)
		{
			return this.Provider.GetForums(ids, excludeHidden);
		}

		public IList GetForumsUncategorized(bool excludeHidden)
		{
			return this.Provider.GetForumsUncategorized(excludeHidden);
		}

		public IList GetRecentForums(int start, int max)
		{
			return this.Provider.GetRecentForums(start, max);
		}

		#endregion Forums
		#region Posts

		public IPost CreatePost()
		{
			return this.Provider.CreatePost();
		}

		public IPost CreatePost(Guid parentID)
		{
			return this.Provider.CreatePost(parentID);
		}

		public IPost CreatePost(IPost parent)
		{
			return this.Provider.CreatePost(parent);
		}

		public void SavePost(IPost post)
		{
			this.Provider.SavePost(post);
		}

		public void DeletePost(IPost post)
		{
			this.Provider.DeletePost(post);
		}

		public void DeletePost(Guid postID)
		{
			this.Provider.DeletePost(postID);
		}

		public IPost GetPost(Guid postID)
		{
			return this.Provider.GetPost(postID);
		} 


		public IList GetPosts(Guid parentID, bool descending, bool visibleOnly)
		{
			return this.Provider.GetPosts(parentID, descending, visibleOnly);
		}

		public IList GetPostsByAuthor(string authorName)
		{
			return this.Provider.GetPostsByAuthor(authorName);
		}

		public IList GetForumPosts(Guid parentForumID)
		{
			return this.Provider.GetForumPosts(parentForumID);
		}

		public IList GetForumThreads(Guid parentForumID, bool excludeHidden)
		{
			return this.Provider.GetForumThreads(parentForumID, excludeHidden);
		}

		public IList GetPosts(IPost parent)
		{
			return this.Provider.GetPosts(parent);
		}

		public IList GetForumPosts(IForum parentForum)
		{
			return this.Provider.GetForumPosts(parentForum);
		}

		public IList GetRecentPosts(int start, int max)
		{
			return this.Provider.GetRecentPosts(start, max);
		}		

		public IList GetForumThreads(IForum parentForum, bool excludeHidden)
		{
			return this.Provider.GetForumThreads(parentForum, excludeHidden);
		}

		#endregion Posts
		#region Categories

		public ICategory CreateCategory()
		{
			return this.Provider.CreateCategory();
		}

		public ICategory CreateCategory(string name)
		{
			return this.Provider.CreateCategory(name);
		}

		public void SaveCategory(ICategory category)
		{
			this.Provider.SaveCategory(category);
		}

		public void DeleteCategory(ICategory category)
		{
			this.Provider.DeleteCategory(category);
		}

		public void DeleteCategory(Guid categoryID)
		{
			this.Provider.DeleteCategory(categoryID);
		}

		/// <summary>
		///		Returns the <see cref="ICategory"/> with the specified id.
		/// </summary>
		/// <param name="categoryID">The unique id for the category.</param>
		/// <returns>The category object.</returns>
		public ICategory GetCategory(Guid categoryID)
		{
			return this.Provider.GetCategory(categoryID);
		}

		/// <summary>
		///		Returns a collection with all categories.
		/// </summary>
		public IList GetCategories()
		{
			return this.Provider.GetCategories();
		}

		public IList GetCategories(string sortExpr)
		{
			return this.Provider.GetCategories(sortExpr);
		}

		public IList GetCategoriesByIds(params Guid[] ids)
		{
			return this.Provider.GetCategoriesByIds(ids);
		}

		#endregion Categories
		#endregion Virtual Class Objects

		#region SelectCount
		public int SelectCount() 
		{
			
			return count;
		}
		#endregion 

		#region Permissions
		/// <summary>
		/// Wraps the current provider's GlobalPermissions, so it fails in the same way as
		/// Permissions when the provider has no entry.
		/// </summary>
		public GlobalPermission GetPermission() 
		{
			return new GlobalPermission(this.Permissions);
		}

		/// <summary>
		/// Same as the parameterless overload, but passes the requested rights through to
		/// GlobalPermission.
		/// </summary>
		public GlobalPermission GetPermission(int requestRights) 
		{
			return new GlobalPermission(this.Permissions, requestRights);
		}
		#endregion



		
	}
}
