// Stand-in for the CMS host's RSS service: the channel-provider contract, feed items and the
// settings and view control contracts.
namespace Telerik.Rss
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web.Caching;

    public enum SyndicationType
    {
        Full,
        Summary,
        TitleOnly,
    }

    public enum DBBool
    {
        False,
        True,
    }

    public class RssGuid
    {
        public RssGuid(string name, DBBool permaLink)
        {
            this.Name = name;
            this.PermaLink = permaLink;
        }

        public string Name { get; private set; }

        public DBBool PermaLink { get; private set; }
    }

    public class RssItem
    {
        public string Title { get; set; }
        public Uri Link { get; set; }
        public string Description { get; set; }
        public string Comments { get; set; }
        public DateTime PubDate { get; set; }
        public RssGuid Guid { get; set; }
    }

    public interface IRssProvider
    {
        string Name { get; }
        string Description { get; }
        void Initialize(IDictionary<string, string> settings);
        IList<RssItem> GetRssItems(NameValueCollection query);
        CacheDependency GetCacheDependency();
    }

    /// <summary>A channel that a module offers: its provider type and its controls by type name.</summary>
    public class RssProviderInfo
    {
        public RssProviderInfo(string name, Type providerType, string settingsControlType, string viewControlType, IDictionary<string, string> settings, string description)
        {
            this.Name = name;
            this.ProviderType = providerType;
            this.SettingsControlType = settingsControlType;
            this.ViewControlType = viewControlType;
            this.Settings = settings;
        }

        public string Name { get; private set; }
        public Type ProviderType { get; private set; }
        public string SettingsControlType { get; private set; }
        public string ViewControlType { get; private set; }
        public IDictionary<string, string> Settings { get; private set; }
    }

    public interface IRssProviderModule
    {
        RssProviderInfo[] GetRssProviders();
    }
}

namespace Telerik.Framework.Rss
{
    using System.Collections.Generic;

    public interface IRssSettingsControl
    {
        void InitSettings(IDictionary<string, string> rssSettings);
        IDictionary<string, string> SaveSettings();
    }

    public interface IRssViewControl
    {
        void InitializeSettings(IDictionary<string, string> rssSettings);
    }
}
