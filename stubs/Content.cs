// Stand-in for the CMS host's content engine: links between content items, text summaries,
// dates and timing, as the forums module calls them.
namespace Telerik.Cms.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public delegate string GetItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl);

    public delegate string ResolveUrl(string url);

    public interface IContent
    {
        Guid ID { get; }
        string UrlWithExtension { get; }
    }

    public interface IContentProvider
    {
        IContent GetContent(Guid id);
    }

    /// <summary>The host's content providers; none is configured in this stand-in.</summary>
    public static class ContentManager
    {
        private static readonly Dictionary<string, IContentProvider> providers = new Dictionary<string, IContentProvider>();

        public static IDictionary<string, IContentProvider> Providers
        {
            get { return providers; }
        }

        /// <summary>Gives the URL of a content item, or null when no provider knows it.</summary>
        public static string ResolveItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl)
        {
            IContentProvider found;
            if (provider != null && providers.TryGetValue(provider, out found))
            {
                IContent item = found.GetContent(id);
                if (item != null)
                {
                    return item.UrlWithExtension;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Turns the stored item links of rich text ("[provider]guid" in href or src) into URLs, and
    /// back.
    /// </summary>
    public static class LinkParser
    {
        private static readonly Regex StoredLink = new Regex(@"(?<attr>(?:href|src)\s*=\s*[""'])\[(?<provider>[^\]]*)\](?<id>[0-9a-fA-F-]{36})", RegexOptions.IgnoreCase);

        public static string ResolveLinks(string content, GetItemUrl getItemUrl)
        {
            return ResolveLinks(content, getItemUrl, null, false);
        }

        public static string ResolveLinks(string content, GetItemUrl getItemUrl, ResolveUrl resolveUrl, bool resolveAsAbsoluteUrl)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }
            return StoredLink.Replace(content, delegate(Match m)
            {
                string url = getItemUrl(m.Groups["provider"].Value, new Guid(m.Groups["id"].Value), resolveAsAbsoluteUrl);
                if (url == null)
                {
                    return m.Value;
                }
                if (resolveUrl != null)
                {
                    url = resolveUrl(url);
                }
                return m.Groups["attr"].Value + url;
            });
        }

        /// <summary>Content is stored with links as they are given; nothing to turn back.</summary>
        public static string UnresolveLinks(string content)
        {
            return content;
        }
    }

    public class SummarySettings
    {
        public enum SummaryMode
        {
            ByChar,
        }

        private static readonly SummarySettings defaultSettings = new SummarySettings(SummaryMode.ByChar, 300, false, new string[0]);

        public SummarySettings(SummaryMode mode, int count, bool keepTags, string[] allowedTags)
        {
            this.Count = count;
        }

        public static SummarySettings Default
        {
            get { return defaultSettings; }
        }

        public int Count { get; private set; }
    }

    public static class SummaryParser
    {
        /// <summary>Strips the markup and cuts the text to the count of characters.</summary>
        public static string GetSummary(string content, SummarySettings settings)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }
            string text = Regex.Replace(content, @"<(.|\n)*?>", string.Empty);
            text = System.Web.HttpUtility.HtmlDecode(Regex.Replace(text, @"\s+", " ")).Trim();
            int count = Math.Max(settings.Count, 0);
            return text.Length <= count ? text : text.Substring(0, count);
        }
    }
}

namespace Telerik.Cms
{
    /// <summary>The host's date helper; the module only names it.</summary>
    public static class DateTimeHelper
    {
    }
}

namespace Telerik.Utilities
{
    using System;
    using System.Diagnostics;

    /// <summary>Times a block of code and writes the time to the trace.</summary>
    public sealed class CodeBenchmark : IDisposable
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private readonly string name;

        private CodeBenchmark(string name)
        {
            this.name = name;
        }

        public static CodeBenchmark Start()
        {
            return new CodeBenchmark(new StackFrame(1).GetMethod().Name);
        }

        public void Dispose()
        {
            this.watch.Stop();
            Trace.WriteLine(string.Format("{0}: {1} ms", this.name, this.watch.ElapsedMilliseconds));
        }
    }
}

namespace Telerik.Cms.Web
{
    using System;
    using System.Web;

    public interface ICmsUrlContext
    {
        SiteMapNode GetSiteMapNode();
    }

    public interface IUrlService
    {
        ICmsUrlContext GetUrlContext(Guid id);
    }

    /// <summary>The host's URL services; this stand-in has no language service.</summary>
    public static class UrlServices
    {
        public static IUrlService GetLanguageService()
        {
            return null;
        }
    }
}
