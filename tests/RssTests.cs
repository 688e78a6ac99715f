using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml.Linq;
using Telerik.Forums.Rss;
using Telerik.Rss;
using Xunit;

namespace Telerik.Forums.Tests
{
    /// <summary>
    /// The RSS channel: settings saved on the example's settings page shape its feed (Rss.ashx),
    /// and the rules of RssChannelProvider, in-process on the "Forums" provider.
    /// </summary>
    public class RssTests : IDisposable
    {
        private readonly Seed support = new Seed(SiteClient.Data("/example-support"));
        private readonly Seed seed = new Seed(new ForumManager("Forums").Provider);

        /// <summary>
        /// Mono's System.Web takes over the process's configuration when it first starts (at the
        /// first HttpRequest), and then no longer reads Tests.dll.config; a client configuration is
        /// put back. Tests run one at a time, so no other test reads the configuration meanwhile.
        /// </summary>
        static RssTests()
        {
            new HttpRequest("", "http://localhost/", "");
            Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(client, true));
        }

        public void Dispose()
        {
            this.support.Dispose();
            this.seed.Dispose();
        }

        /// <summary>A forum holding a thread and the given number of replies, newer than it.</summary>
        private static IForum Forum(Seed seed, int replies, out IPost thread)
        {
            IForum forum = seed.Forum();
            thread = seed.Thread(forum, content: "<p>Thread text</p>", created: DateTime.Now.AddHours(-1));
            for (int i = 1; i <= replies; i++)
            {
                seed.Reply(thread, content: "Reply text " + i, created: thread.DateCreated.AddMinutes(i));
            }
            return forum;
        }

        private static IList<RssItem> Items(params string[] pairs)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Rss.ashx", ""), new HttpResponse(TextWriter.Null));
            // Without a single-thread page, items link to the request's own address.
            var settings = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                settings[pairs[i]] = pairs[i + 1];
            }
            try
            {
                var provider = new RssChannelProvider();
                provider.Initialize(settings);
                return provider.GetRssItems(null);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void SavedSettings_ShapeTheFeed_AndShowAgain()
        {
            IPost thread, next;
            IForum forum = Forum(this.support, 1, out thread);
            IForum other = Forum(this.support, 0, out next);
            using (var site = new SiteClient())
            {
                site.SignIn("admin");
                try
                {
                    // The forum tree lists the saved provider's forums.
                    Save(site, "forumProvider", "Support", "forumsOption", "AllForums");
                    Assert.Contains("value=\"" + forum.ID + "\"", site.Html);
                    Save(site, "forumProvider", "Support", "forumsOption", "ChooseForums", "selectedForums", forum.ID.ToString(), "itemsCount", "1",
                        "syndicationType", "Summary", "summaryLength", "5", "postUrl", "~/SingleThread.aspx");

                    // Shown again by the settings control and by the view control.
                    Assert.Contains("value=\"" + forum.ID + "\" checked=\"checked\"", site.Html);
                    Assert.Matches("value=\"1\"[^>]*itemsCount", site.Html);
                    Assert.Contains("Forums provider: Support</li>", site.Html);
                    Assert.Contains("Forums: " + forum.Name + "</li>", site.Html);

                    XElement item = XDocument.Parse(site.Get("Rss.ashx")).Descendants("item").Single();
                    Assert.Equal("UPDATE: " + thread.Title, (string)item.Element("title"));
                    Assert.Equal(new Uri(SiteClient.Root, "SingleThread.aspx?mode=singleThread&thread=" + thread.ID), new Uri((string)item.Element("link")));
                    Assert.Equal("Reply", (string)item.Element("description"));

                    // Another forum ticked alone takes the place of the saved one; an absolute https page is linked as it is.
                    string page = "https://forums.test/Thread.aspx";
                    Save(site, "forumProvider", "Support", "forumsOption", "ChooseForums", "selectedForums", other.ID.ToString(), "postUrl", page);
                    Assert.DoesNotContain("value=\"" + forum.ID + "\" checked", site.Html);
                    Assert.Contains("Forums: " + other.Name + "</li>", site.Html);
                    item = XDocument.Parse(site.Get("Rss.ashx")).Descendants("item").Single();
                    Assert.Equal(next.Title, (string)item.Element("title"));
                    Assert.Equal(page + "?mode=singleThread&thread=" + next.ID, (string)item.Element("link"));
                }
                finally
                {
                    // The feed of all the default provider's forums again, for the tests that read it.
                    Save(site, "forumProvider", "Forums", "forumsOption", "AllForums", "itemsCount", "15", "syndicationType", "Full", "postUrl", "~/SingleThread.aspx");
                }
            }
        }

        private static void Save(SiteClient site, params string[] idsAndValues)
        {
            site.Get("RssSettings.aspx");
            site.Click(site.Name("save"), site.Fields(idsAndValues));
        }

        [Fact]
        public void ItemCount_MissingOrBadGivesFifteen_AndLimitsAcrossForums()
        {
            IPost thread;
            string both = Forum(this.seed, 1, out thread).ID + ";" + Forum(this.seed, 15, out thread).ID;

            Assert.Equal(15, Items(RssChannelProvider.KeySelectedForums, both).Count);
            Assert.Equal(15, Items(RssChannelProvider.KeySelectedForums, both, RssChannelProvider.KeyItemCount, "x").Count);
            Assert.Equal(17, Items(RssChannelProvider.KeySelectedForums, both, RssChannelProvider.KeyItemCount, "17").Count);
            Assert.Null(Items(RssChannelProvider.KeySelectedForums, both, RssChannelProvider.KeyItemCount, "0").Single().Guid);
        }

        [Fact]
        public void Items_TitledAndLinkedByThread_WithContentBySyndicationType()
        {
            IPost thread, other;
            IForum forum = Forum(this.seed, 1, out thread);
            Forum(this.seed, 1, out other);
            // Blank and unparsable ids are passed over; the other forum is not selected.
            string selected = " " + forum.ID + " ; junk ;;";
            string link = "http://localhost/Rss.ashx?mode=singleThread&thread=" + thread.ID;

            IList<RssItem> full = Items(RssChannelProvider.KeySelectedForums, selected, RssChannelProvider.KeySyndicationType, "Bogus");
            Assert.Equal(new[] { "UPDATE: " + thread.Title, thread.Title }, full.Select(i => i.Title));
            Assert.Equal(new[] { link, link }, full.Select(i => i.Link.ToString()));
            Assert.Equal(new[] { "Reply text 1", "<p>Thread text</p>" }, full.Select(i => i.Description));
            Assert.Equal(thread.ID.ToString(), full[1].Guid.Name);

            IList<RssItem> titles = Items(RssChannelProvider.KeySelectedForums, selected, RssChannelProvider.KeySyndicationType, "TitleOnly");
            Assert.Equal(new[] { thread.Title, thread.Title }, titles.Select(i => i.Description));

            // A forum with nothing in it gives the how-to item.
            IForum empty = this.seed.Forum();
            RssItem howTo = Items(RssChannelProvider.KeySelectedForums, empty.ID.ToString()).Single();
            Assert.Null(howTo.Guid);
            Assert.Equal("http://localhost/Rss.ashx", howTo.Link.ToString());
        }
    }
}
