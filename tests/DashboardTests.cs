/*
 * Drives the example site's dashboard page through SiteClient and checks what it renders. Each
 * test first grants Members View on the Support provider as admin, then seeds forums and posts
 * through two Seeds, one for each provider's data. It then signs in as a given user and reads the
 * grids back out of the page HTML with regular expressions. GridRows pulls one grid's rows, and
 * Rows posts a new rows-per-page value back to the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Forums.Tests
{
    /// <summary>
    /// The dashboard items, setting panel and recent items through the example's dashboard page.
    /// </summary>
    public class DashboardTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so each test gets
        /// its own pair of Seeds: one over the default site data and one over the
        /// "/example-support" data.
        /// </summary>
        private readonly Seed forums = new Seed(SiteClient.Data());
        private readonly Seed support = new Seed(SiteClient.Data("/example-support"));

        public void Dispose()
        {
            this.forums.Dispose();
            this.support.Dispose();
        }

        /// <summary>As admin: gives Members View on Support on the admin permissions page (rights live in the site).</summary>
        private static void GrantMembersView()
        {
            // Uses a client of its own, so the signed-in session of the test's client is not
            // touched. The grant goes through the Support modules page and the panel behind
            // permissionsButton, then clicks saveRights with the Members_View box posted as "on".
            using (var admin = new SiteClient())
            {
                admin.SignIn("admin");
                admin.Get("Sitefinity/Admin/Modules.aspx?module=Forums&provider=Support");
                admin.Follow("permissionsButton");
                admin.Click(admin.Name("saveRights"), new Dictionary<string, string> { { admin.Name("Members_View"), "on" } });
            }
        }

        private static string[] GridRows(SiteClient c, string item)
        {
            // Non-greedy and Singleline, so the match runs across newlines from the element whose
            // id ends in item + "View_DashboardGrid" to the first "</table>" after it. For
            // example, item "showNewForumPosts" matches an id ending in
            // "showNewForumPostsView_DashboardGrid". A page without that grid gives no rows.
            string grid = Regex.Match(c.Html, "id=\"[^\"]*" + item + "View_DashboardGrid\".*?</table>", RegexOptions.Singleline).Value;
            // Skip(1) drops the first row, taken as the header. Each string is the inner HTML
            // between <tr> and </tr>.
            return Regex.Matches(grid, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1).Select(m => m.Groups[1].Value).ToArray();
        }

        private static void Rows(SiteClient c, string key, string rows)
        {
            // Posts back with the setting's control as the event target and the new count as its
            // field value, so the page reloads with that many rows in the grid.
            c.PostBack(c.Name(key), new Dictionary<string, string> { { c.Name(key), rows } });
        }

        [Fact]
        public void DashboardPage_NewestItemsOfBothProviders_CutToRows_AndMyRecentPosts()
        {
            GrantMembersView();
            DateTime now = DateTime.Now;
            // The creation times give a known newest-first order: newer (Support, now+1s) comes
            // before older (Forums, now), and old (ten years back) falls out of any short list.
            IForum old = this.forums.Forum(created: now.AddYears(-10)), older = this.forums.Forum(created: now), newer = this.support.Forum(created: now.AddSeconds(1));
            IPost thread = this.support.Thread(newer, "member", created: now.AddSeconds(2));
            // The title is wrapped in markup and saved again, so the assertions below can check
            // that the title reaches the page HTML-encoded.
            thread.Title = "<i>" + thread.Title + "</i>";
            this.support.Data.SavePost(thread);
            // The inner call replies to the thread at +3s. The outer call replies to that reply as
            // admin at +4s, making the newest post a reply to a reply.
            this.support.Reply(this.support.Reply(thread, created: now.AddSeconds(3)), "admin", created: now.AddSeconds(4));
            // Built to match the raw HTML: the ampersands in the href are "&amp;", and the link
            // text is "Re: " plus the encoded thread title.
            string threadLink = "Modules.aspx?module=Forums&amp;id=" + newer.ID + "&amp;tid=" + thread.ID + "&amp;provider=Support\">Re: " + WebUtility.HtmlEncode(thread.Title);
            using (var c = new SiteClient())
            {
                c.SignIn("admin");
                c.Get("Dashboard.aspx");
                // A count of twenty is set on both grids, so the few items just created are not
                // cut off by a smaller count.
                Rows(c, "modifiedForumRowPerPage", "20");
                Rows(c, "newPostForumRowPerPage", "20");
                string[] rows = GridRows(c, "showLastModifiedForums");
                // Both indexes must be found and newer must come first. This shows that one list
                // mixes both providers, ordered by creation time.
                int i = Array.FindIndex(rows, r => r.Contains(newer.Name)), j = Array.FindIndex(rows, r => r.Contains(older.Name));
                Assert.True(i >= 0 && i < j, "the newest forum first");
                Assert.Contains("<td>Support</td>", rows[i]);
                Assert.Contains("<td>Forums</td>", rows[j]);
                // An untitled reply to an untitled reply is titled after the thread and opens it.
                Assert.Contains(GridRows(c, "showNewForumPosts"), r => r.Contains(threadLink + "</a>"));
                // The same link also appears elsewhere on the page with the provider name in
                // brackets, outside the new-posts grid.
                Assert.Contains(threadLink + " (Support)</a>", c.Html);

                Rows(c, "modifiedForumRowPerPage", "1");
                Assert.Single(GridRows(c, "showLastModifiedForums"));
                // A count of minus one lifts the cut: the forum created ten years back, which a
                // short list leaves out, shows up again.
                Rows(c, "modifiedForumRowPerPage", "-1");
                Assert.Contains(GridRows(c, "showLastModifiedForums"), r => r.Contains(old.Name));

                // Opens the thread the link points to. The breadcrumb must show the provider's
                // module name, the forum name and the encoded title, each separated by "&gt;".
                c.Get("Sitefinity/Admin/Modules.aspx?module=Forums&id=" + newer.ID + "&tid=" + thread.ID + "&provider=Support");
                Assert.Contains("Forums &gt; " + newer.Name + " &gt; " + WebUtility.HtmlEncode(thread.Title), c.Html);
                Assert.Contains(thread.Content, c.Html);
            }
        }

        private static Guid[] FeedPosts(SiteClient c)
        {
            c.Get("Rss.ashx");
            // Each <guid> value is parsed as a Guid, so a guid that is not a Guid string throws
            // and fails the test.
            return Regex.Matches(c.Html, "<guid[^>]*>([^<]+)</guid>").Cast<Match>().Select(m => new Guid(m.Groups[1].Value)).ToArray();
        }

        private static void SaveDefaultProvider(SiteClient c, string provider)
        {
            c.Get("Dashboard.aspx");
            // Clicks SaveForumButton with the chosen value in ProviderDropDownList. The page is
            // fetched first so the click has the page's form to post.
            c.Click(c.Name("SaveForumButton"), new Dictionary<string, string> { { c.Name("ProviderDropDownList"), provider } });
        }

        [Fact]
        public void DashboardPage_SavesTheDefaultProvider_AndTheFeedStaysTheChannels()
        {
            GrantMembersView();
            this.support.Thread(this.support.Forum(), "other");
            using (var c = new SiteClient())
            using (var anonymous = new SiteClient())
            {
                c.SignIn("other");
                try
                {
                    SaveDefaultProvider(c, "Support");
                    Assert.Contains("Forum settings saved!", c.Html);
                    c.Get("Dashboard.aspx");
                    Assert.Contains("<option selected=\"selected\" value=\"Support\">", c.Html);
                    // The signed-in user's feed must match an anonymous client's feed, so the
                    // saved default provider leaves Rss.ashx as it is.
                    Assert.Equal(FeedPosts(anonymous), FeedPosts(c));
                }
                finally
                {
                    // Puts "Forums" back as the default even when an assertion fails, so later
                    // tests see the page unchanged.
                    SaveDefaultProvider(c, "Forums");
                }
            }
        }

        [Fact]
        public void DashboardPage_NothingForAUserWithoutView()
        {
            GrantMembersView();
            this.forums.Thread(this.forums.Forum(), "guest");
            using (var c = new SiteClient())
            {
                c.SignIn("guest");
                c.Get("Dashboard.aspx");
                // The guest has a thread in Forums, yet sees only the notice: no grid, no provider
                // choice and no recent post.
                Assert.Contains("offers you no dashboard items", c.Html);
                Assert.DoesNotContain("DashboardGrid", c.Html);
                Assert.DoesNotContain("ProviderDropDownList", c.Html);
                Assert.DoesNotContain("Forum Post:", c.Html);
            }
        }
    }
}
