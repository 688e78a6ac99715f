/*
 * Turns forum posts into RSS items for a syndication channel. Initialize reads a settings
 * dictionary into private fields, falling back to defaults for missing or unparsable values, and
 * it has to run before GetRssItems, which reads those fields. GetRssItems loads either the
 * selected forums or all forums from a ForumManager, maps each post to an item whose title, link
 * and description depend on whether the post belongs to a thread and on the syndication type, and
 * caps the list at the item count. Both methods, and the lazily built UriBase, read
 * HttpContext.Current, so they need a live web request.
 */
namespace Telerik.Forums.Rss
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;
    using System.Web;
    using System.Web.Caching;
    using Telerik.Cms.Web;
    using Telerik.Forums.Resources;
    using Telerik.Rss;
    using Telerik.Cms.Engine;
    using System.Text.RegularExpressions;

    public class RssChannelProvider : IRssProvider
    {
        private const int DEFAULT_ITEM_COUNT = 15;

        public const string KeyItemCount = "ItemCount";
        public const string KeyPostUrl = "SingleThreadUrl";
        public const string KeySelectedForums = "SelectedForums";
        public const string KeyForumsProvider = "ForumsProvider";
        public const string KeySyndicationType = "SyndicationType";
        public const string KeySummaryLength = "SummaryLength";

        /// <summary>
        /// Maximum number of items returned by GetRssItems; set only by Initialize and defaulting
        /// to 15.
        /// </summary>
        private int itemCount;
        private string singleThreadPage;
        /// <summary>
        /// Empty means every forum of the provider is syndicated.
        /// </summary>
        private Guid[] selectedForums;
        private string forumsProvider;
        private SyndicationType syndicationType;
        private int summaryLength;
        /// <summary>
        /// Cached for the provider's lifetime after the first read of UriBase.
        /// </summary>
        private string uriBase;

        #region Public Properties

        /// <summary>
        /// Gives the name of the RSS channel.
        /// </summary>
        /// <value></value>
        public string Name
        {
            get
            {
                return Messages.ForumsChannels;
            }
        }

        /// <summary>
        /// Gives the description of the RSS channel.
        /// </summary>
        /// <value></value>
        public string Description
        {
            get
            {
                return Messages.ForumsChannelDescription;
            }
        }

        /// <summary>
        /// Gets the provider URI part (e.g. http://localhost/).
        /// </summary>
        /// <value>The URI.</value>
        private string UriBase
        {
            get
            {
                if (string.IsNullOrEmpty(uriBase))
                {
                    string relativeUrl = HttpContext.Current.Request.Url.AbsolutePath;
                    string absoluteUrl = HttpContext.Current.Request.Url.AbsoluteUri;
                    uriBase = absoluteUrl.Substring(0, absoluteUrl.IndexOf(relativeUrl));

                    if (uriBase.EndsWith("/"))
                    {
                        uriBase.Remove(uriBase.Length - 1, 1);
                    }
                }

                return uriBase;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the RSS items for the channel.
        /// </summary>
        /// <returns>Returns a list of items.</returns>
        /// <param name="query">The query.</param>
        public IList<RssItem> GetRssItems(NameValueCollection query)
        {
            IList forums;
            ForumManager manager = new ForumManager(forumsProvider);

            // With no forum IDs configured, every forum of the provider is syndicated.
            if (selectedForums == null || selectedForums.Length == 0)
            {
                forums = manager.GetForums(true);
            }
            else
            {
                forums = manager.GetForums(selectedForums, true);
            }

            List<RssItem> items = new List<RssItem>();
            RssItem item;

            foreach (IForum forum in forums)
            {
                foreach (IPost post in forum.Posts)
                {
                    item = new RssItem();
                    item.PubDate = post.DateCreated;

                    StringBuilder title = new StringBuilder();
                    // A post with a thread is treated as a reply: it is titled "UPDATE: " plus the
                    // thread title and links to that thread. Otherwise the post is taken as the
                    // thread's first post, and its own title and ID are used.
                    if (post.Thread != null)
                    {
                        title.Append("UPDATE: ");
                        title.Append(post.Thread.Title);
                    }
                    else
                    {
                        title.Append(post.Title);
                    }
                    item.Title = title.ToString();
                    // The post ID, not the link, identifies the item, so several replies in one
                    // thread get distinct guids while sharing one link.
                    item.Guid = new RssGuid(post.ID.ToString(), DBBool.False);
                    string itemLink;
                    if (!singleThreadPage.StartsWith("http://") && !singleThreadPage.StartsWith("https://"))
                    {
                        // resolve the link, if it's relative
                        itemLink = UriBase + singleThreadPage;
                    }
                    else
                    {
                        itemLink = singleThreadPage;
                    }
                    // append the thread ID as QS param
                    itemLink += "?mode=singleThread&thread=";
                    if (post.Thread != null)
                    {
                        itemLink += post.Thread.ID.ToString();
                    }
                    else
                    {
                        itemLink += post.ID.ToString();
                    }

                    // Constructing an absolute Uri throws UriFormatException if the combined
                    // string is not a valid absolute address.
                    item.Link = new Uri(itemLink, UriKind.Absolute);
                    // for now, return the address of the post
                    item.Comments = new Uri(itemLink, UriKind.Absolute).ToString();

                    string contentToRender;
                    // Content choice: Full uses the raw post body, Summary shortens it by
                    // character count, and TitleOnly repeats the item title without the "UPDATE: "
                    // prefix. An undefined enum value, which Enum.Parse accepts from a numeric
                    // setting, yields null.
                    switch (syndicationType)
                    {
                        case SyndicationType.Full:
                            contentToRender = post.Content;
                            break;
                        case SyndicationType.Summary:
                            contentToRender = CreatePostSummary(post.Content);
                            break;
                        case SyndicationType.TitleOnly:
                            contentToRender = post.Thread != null ? post.Thread.Title : post.Title;
                            break;
                        default:
                            contentToRender = null;
                            break;
                    }

                    // Links inside the content are rewritten by LinkParser, with
                    // ContentManager.ResolveItemUrl as the callback for item URLs.
                    item.Description = LinkParser.ResolveLinks(contentToRender, new GetItemUrl(ContentManager.ResolveItemUrl));

                    // The limit is checked before adding, so the list never exceeds itemCount. The
                    // break only leaves the current forum's posts; each later forum breaks again
                    // on its first post. An itemCount of 0 or less adds nothing and leads to the
                    // placeholder item.
                    if (items.Count >= itemCount)
                    {
                        break;
                    }

                    items.Add(item);
                }
            }

            // if there is no forums and/or posts, display howto item
            if (items.Count == 0)
            {
                RssItem howtoItem = new RssItem();
                // The placeholder link is not resolved against UriBase, so a relative
                // singleThreadPage stays relative here.
                howtoItem.Link = new Uri(singleThreadPage, UriKind.RelativeOrAbsolute);
                howtoItem.Comments = singleThreadPage;
                howtoItem.Title = Messages.NoForumsSoFar;
                items.Add(howtoItem);
            }

            return items;
        }

        /// <summary>
        /// Initializes the RSS provider with settings stored in Web.Config or from the object context.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void Initialize(IDictionary<string, string> settings)
        {
            string s;

            // parse the item count
            if (settings.TryGetValue(KeyItemCount, out s))
            {
                // int.TryParse accepts negative numbers, and those are kept as they are; only
                // empty or non-numeric text falls back to 15.
                if (string.IsNullOrEmpty(s) || !int.TryParse(s, out itemCount))
                {
                    itemCount = DEFAULT_ITEM_COUNT;
                }
            }
            else
            {
                itemCount = DEFAULT_ITEM_COUNT;
            }

            // parse the post page
            if (settings.TryGetValue(KeyPostUrl, out s))
            {
                // ApplyAppPathModifier adds the cookieless session ID to the path when the
                // application uses one.
                singleThreadPage = HttpContext.Current.Response.ApplyAppPathModifier(s);
            }
            else
            {
                // Without a configured page, links point back at the current request URL,
                // without its query string.
                singleThreadPage = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
            }

            //Parse the forum provider
            if (settings.TryGetValue(KeyForumsProvider, out s))
            {
                forumsProvider = s;
            }
            else
            {
                // An empty name is passed unchanged to ForumManager in GetRssItems.
                forumsProvider = string.Empty;
            }

            // parse the syndication type
            if (settings.TryGetValue(KeySyndicationType, out s))
            {
                try
                {
                    // Enum.Parse is case-sensitive for names, so "full" fails and falls back to
                    // Full, while numeric strings succeed even when they match no defined member.
                    syndicationType = (SyndicationType)Enum.Parse(typeof(SyndicationType), s);
                }
                catch (ArgumentException)
                {
                    syndicationType = SyndicationType.Full;
                }
            }
            else
            {
                syndicationType = SyndicationType.Full;
            }

            // parse the summary length
            if (settings.TryGetValue(KeySummaryLength, out s))
            {
                if (!int.TryParse(s, out summaryLength))
                {
                    summaryLength = SummarySettings.Default.Count;
                }
            }
            else
            {
                summaryLength = SummarySettings.Default.Count;
            }

            // get selected forums to be rendered
            if (settings.TryGetValue(KeySelectedForums, out s) && !string.IsNullOrEmpty(s))
            {
                List<Guid> result = new List<Guid>();
                // For example, " id1 ;; bad ;id2" gives two GUIDs: empty entries are skipped, and
                // entries that are not GUIDs or are Guid.Empty are dropped. Duplicates are kept.
                string[] ids = s.Split(';');
                foreach (string id in ids)
                {
                    string trimmedId = id.Trim();
                    if (trimmedId.Length > 0)
                    {
                        Guid newId = Guid.Empty;
                        try
                        {
                            newId = new Guid(trimmedId);
                        }
                        catch { }
                        // An ID that cannot be parsed is left out.
                        if (newId != Guid.Empty)
                        {
                            result.Add(newId);
                        }
                    }
                }
                selectedForums = result.ToArray();
            }
            else
            {
                // An empty array rather than null, so GetRssItems takes the all-forums branch.
                selectedForums = new Guid[] { };
            }
        }

        /// <summary>
        /// Gets the cache dependency.
        /// </summary>
        /// <returns></returns>
        public CacheDependency GetCacheDependency()
        {
            // No cache dependency is supplied for the feed.
            return null;
        }

        #endregion

        #region Private Methods

        private string CreatePostSummary(string description)
        {
            // strip the html elements if their text is more than the summaryLength
            SummarySettings settings = new SummarySettings(SummarySettings.SummaryMode.ByChar, summaryLength, false, new string[0]);
            return SummaryParser.GetSummary(description, settings);
        }

        private string StripHtml(string description)
        {
            // The lazy pattern removes each span from '<' to the nearest following '>', including
            // spans that cross newlines; for example, "<b>hi</b>" becomes "hi".
            return Regex.Replace(description, @"<(.|\n)*?>", string.Empty); //striphtml
        }
        #endregion
    }
}
