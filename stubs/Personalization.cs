// Stand-in for the CMS host's personalization service: per-user module and global values, the
// dashboard item and setting-panel bases, and recent items.
namespace Telerik.Personalization
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>Keeps values per signed-in user, for the life of the application.</summary>
    public class PersonalizationManager
    {
        private static readonly PersonalizationManager defaultInstance = new PersonalizationManager();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static PersonalizationManager DefaultInstance
        {
            get { return defaultInstance; }
        }

        private static string Key(string scope, string key)
        {
            HttpContext context = HttpContext.Current;
            string user = context != null && context.User != null && context.User.Identity.IsAuthenticated ? context.User.Identity.Name : null;
            return user == null ? null : user + "\n" + scope + "\n" + key;
        }

        private TValue Get<TValue>(string fullKey, TValue defaultValue)
        {
            object value;
            lock (this.values)
            {
                if (fullKey == null || !this.values.TryGetValue(fullKey, out value))
                {
                    return defaultValue;
                }
            }
            return (TValue)value;
        }

        private void Set(string fullKey, object value)
        {
            if (fullKey == null)
            {
                return;
            }
            lock (this.values)
            {
                this.values[fullKey] = value;
            }
        }

        public TValue GetModuleValue<TValue>(string key, string moduleName)
        {
            return GetModuleValue<TValue>(key, moduleName, default(TValue));
        }

        public TValue GetModuleValue<TValue>(string key, string moduleName, TValue defaultValue)
        {
            return Get(Key("module:" + moduleName, key), defaultValue);
        }

        public void SaveModuleValue<TValue>(string key, string moduleName, TValue value)
        {
            Set(Key("module:" + moduleName, key), value);
        }

        public TValue GetGlobalValue<TValue>(string key, TValue defaultValue)
        {
            return Get(Key("global", key), defaultValue);
        }

        public void SaveGlobalValue<TValue>(string key, TValue value)
        {
            Set(Key("global", key), value);
        }
    }

    public interface IPersonalizationSetting
    {
        int SettingOrder { get; set; }
        string TemplatePath { get; set; }
        string SettingText { get; }
        bool CanBecomeVisible { get; }
    }

    public class SettingSavedEventArgs : EventArgs
    {
        public SettingSavedEventArgs(bool failed, string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>Base of a module's panel on the user's settings page.</summary>
    public abstract class PersonalizationSettingPanel : CompositeControl, IPersonalizationSetting
    {
        public int SettingOrder { get; set; }

        public string TemplatePath { get; set; }

        public string SettingText { get; protected set; }

        public virtual bool CanBecomeVisible
        {
            get { return true; }
        }

        protected PersonalizationManager SettingManager
        {
            get { return PersonalizationManager.DefaultInstance; }
        }

        public event EventHandler<SettingSavedEventArgs> SaveClicked;

        protected void RaiseSaveClicked(bool failed, string message)
        {
            if (this.SaveClicked != null)
            {
                this.SaveClicked(this, new SettingSavedEventArgs(failed, message));
            }
        }
    }

    public interface IPersonalizedModule
    {
        IDictionary<string, string> DashboardSettings { get; }
        IPersonalizationSetting CreateSettingPanel();
    }

    public interface IPersonalizedDashboard
    {
        IList<IPersonalizedDashboardItem> DashboardItems { get; }
    }

    public interface IPersonalizedDashboardItem
    {
        string ModuleName { get; }
        string Title { get; }
        string CloseSettingKey { get; }
        string RowPerPageSettingKey { get; }
        string TemplatePath { get; }
        int ProviderColumnIndex { get; }
        bool ShowProviderName { get; }
        object DataSource { get; }
        void SaveRowPerPage(int rowPerPage);
    }

    public class PersonalizedDashboardItemSettingSaveEventArgs : EventArgs
    {
        public PersonalizedDashboardItemSettingSaveEventArgs(int rowPerPage)
        {
            this.RowPerPage = rowPerPage;
        }

        public int RowPerPage { get; private set; }
    }

    /// <summary>One item on the host's dashboard, shown through its template.</summary>
    public class PersonalizedDashboardItem : IPersonalizedDashboardItem
    {
        public string ModuleName { get; set; }
        public string Title { get; set; }
        public string CloseSettingKey { get; set; }
        public string RowPerPageSettingKey { get; set; }
        public string TemplatePath { get; set; }
        public int ProviderColumnIndex { get; set; }
        public bool ShowProviderName { get; set; }
        public object DataSource { get; set; }

        public event EventHandler<PersonalizedDashboardItemSettingSaveEventArgs> Saved;

        /// <summary>Stores the user's rows per page for the item, then raises Saved.</summary>
        public void SaveRowPerPage(int rowPerPage)
        {
            PersonalizationManager.DefaultInstance.SaveModuleValue(this.RowPerPageSettingKey, this.ModuleName, rowPerPage);
            if (this.Saved != null)
            {
                this.Saved(this, new PersonalizedDashboardItemSettingSaveEventArgs(rowPerPage));
            }
        }
    }

    public class PersonalizationRecentItem
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public DateTime LastModified { get; set; }
        public string Url { get; set; }
    }

    public interface IPersonalizationRecentItemProvider
    {
        IList<PersonalizationRecentItem> GetRecentItems(string userName, int count);
        IList<PersonalizationRecentItem> GetRecentItems(int count);
    }
}

namespace Telerik.Personalization.Configuration
{
    using System.Configuration;

    /// <summary>The host's dashboard defaults: an item is shown unless appSettings turns it off.</summary>
    public class DashboardVisibilitySettings
    {
        public bool IsVisible(string key)
        {
            return ConfigurationManager.AppSettings[key] != "false";
        }
    }

    public class PersonalizationSection
    {
        private readonly DashboardVisibilitySettings visibility = new DashboardVisibilitySettings();

        public DashboardVisibilitySettings DashboardVisibilitySettings
        {
            get { return this.visibility; }
        }
    }

    public static class ConfigHelper
    {
        private static readonly PersonalizationSection handler = new PersonalizationSection();

        public static PersonalizationSection Handler
        {
            get { return handler; }
        }
    }
}
