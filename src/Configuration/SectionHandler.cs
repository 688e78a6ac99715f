/*
 * Reads the forums configuration section once and exposes it statically. The section supplies a
 * default provider name, the provider settings collection, an integer setting order and three
 * template paths. The last four have declared defaults that apply when their attribute is left
 * out.
 */
using System.Configuration;
using System.Web.Configuration;

namespace Telerik.Forums.Configuration
{
	public class ConfigHelper
	{
		/// <summary>
		/// The section is looked up once, when ConfigHelper is first used. If the section is not
		/// present, the cast yields null, so Handler returns null and callers must check for that.
		/// </summary>
		private static SectionHandler handler = 
			(SectionHandler)ConfigurationManager.GetSection("telerik/forums");

		public static SectionHandler Handler
		{
			get
			{
				return handler;
			}
		}
	}

	/// <summary>
	/// Typed view over the section's attributes. Each property reads and writes through the
	/// ConfigurationSection indexer by attribute name, so each name must match its
	/// ConfigurationProperty attribute exactly.
	/// </summary>
	public class SectionHandler : ConfigurationSection
	{
		
		
		[StringValidator()]
		[ConfigurationProperty("defaultProvider")]
		public string DefaultProvider
		{
			get
			{
				return (string)this["defaultProvider"];
			}
			set
			{
				this["defaultProvider"] = value;
			}
		}

		[ConfigurationProperty("providers")]
		public ProviderSettingsCollection Providers
		{
			get
			{
				return (ProviderSettingsCollection)this["providers"];
			}
		}

		/// <summary>
		/// When settingOrder is left out of the configuration, the getter returns the declared
		/// default of 7.
		/// </summary>
		[ConfigurationProperty("settingOrder", DefaultValue = 7, IsRequired = false)]
		public int SettingOrder
		{
			get
			{
				return (int)this["settingOrder"];
			}
			set
			{
				this["settingOrder"] = value;
			}
		}
		[ConfigurationProperty("personalizationSettingTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Personalization/ForumSettings.ascx", IsRequired = false)]
		public string SettingTemplate 
		{ 
			get 
			{
				return (string)this["personalizationSettingTemplate"];
			}
			set 
			{
				this["personalizationSettingTemplate"] = value;
			}
		}
		[ConfigurationProperty("personalizationDashboardModifiedForumTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Personalization/ModifiedForum.ascx", IsRequired = false)]
		public string DashboardModifiedForumTemplate
		{
			get
			{
				return (string)this["personalizationDashboardModifiedForumTemplate"];
			}
			set
			{
				this["personalizationDashboardModifiedForumTemplate"] = value;
			}
		}
		[ConfigurationProperty("personalizationDashboardNewForumPostTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Personalization/NewForumPost.ascx", IsRequired = false)]
		public string DashboardNewForumPostTemplate
		{
			get
			{
				return (string)this["personalizationDashboardNewForumPostTemplate"];
			}
			set
			{
				this["personalizationDashboardNewForumPostTemplate"] = value;
			}
		}
	}
}
