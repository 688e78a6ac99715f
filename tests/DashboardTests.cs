using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Forums.Tests
{
    /// <summary>
    /// The dashboard items, setting panel and recent items through the example's dashboard page; their
    /// rules in-process. (In-process, the module's public calls need the user's roles, and touching
    /// System.Web's roles or pages breaks the test process's configuration under Mono: the rules are
    /// reached through the module's private list builders instead.)
    /// </summary>
    public class DashboardTests
    {
        private static string U(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        private static IForum Forum(ForumProvider p, int seconds)
        {
            IForum f = p.CreateForum(Guid.Empty, U("F"), false, false, ForumStatus.Visible);
            f.DateCreated = DateTime.Now.AddSeconds(seconds);
            p.SaveForum(f);
            return f;
        }

        private static IPost Post(ForumProvider p, IForum f, IPost parent, string owner, int seconds, string title = null)
        {
            IPost post = parent == null ? p.CreatePost() : p.CreatePost(parent);
            if (parent == null)
            {
                post.ForumID = f;
                post.Status = PostStatus.ThreadVisible;
            }
            post.Title = title;
            post.Content = "text";
            post.Owner = owner;
            post.DateCreated = DateTime.Now.AddSeconds(seconds);
            p.SavePost(post);
            return post;
        }

        // ---- through the running example site ----

        /// <summary>As admin: gives Members View on Support on the admin permissions page (rights live in the site).</summary>
        private static void GrantMembersView()
        {
            using (var admin = new SiteClient())
            {
                admin.SignIn("admin");
                admin.Get("Sitefinity/Admin/Modules.aspx?module=Forums&provider=Support");
                admin.PostBack(admin.Target("permissionsButton"));
                admin.Click(admin.Name("saveRights"), new Dictionary<string, string> { { admin.Name("Members_View"), "on" } });
            }
        }

        private static string[] GridRows(SiteClient c, string item)
        {
            string grid = Regex.Match(c.Html, "id=\"[^\"]*" + item + "View_DashboardGrid\".*?</table>", RegexOptions.Singleline).Value;
            return Regex.Matches(grid, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1).Select(m => m.Groups[1].Value).ToArray();
        }

        private static void Rows(SiteClient c, string key, string rows)
        {
            c.PostBack(c.Name(key), new Dictionary<string, string> { { c.Name(key), rows } });
        }

        [Fact]
        public void DashboardPage_NewestItemsOfBothProviders_CutToRows_AndMyRecentPosts()
        {
            GrantMembersView();
            var support = SiteClient.Data("/example-support");
            IForum older = Forum(SiteClient.Data(), 0), newer = Forum(support, 1);
            IPost thread = Post(support, newer, null, "member", 2, U("T"));
            IPost reply = Post(support, newer, thread, "admin", 3);
            using (var c = new SiteClient())
            {
                c.SignIn("admin");
                c.Get("Dashboard.aspx");
                Rows(c, "modifiedForumRowPerPage", "20");
                Rows(c, "newPostForumRowPerPage", "20");
                string[] forums = GridRows(c, "showLastModifiedForums");
                int i = Array.FindIndex(forums, r => r.Contains(newer.Name)), j = Array.FindIndex(forums, r => r.Contains(older.Name));
                Assert.True(i >= 0 && i < j, "the newest forum first");
                Assert.Contains("<td>Support</td>", forums[i]);
                Assert.Contains("<td>Forums</td>", forums[j]);
                Assert.Contains(GridRows(c, "showNewForumPosts"), r => r.Contains(">Re: " + thread.Title + "</a>"));
                Assert.Contains("Modules.aspx?module=Forums&amp;id=" + newer.ID + "&amp;tid=" + reply.ID + "&amp;provider=Support\">Re: " + thread.Title + " (Support)</a>", c.Html);

                Rows(c, "modifiedForumRowPerPage", "1");
                Assert.Single(GridRows(c, "showLastModifiedForums"));
            }
            SiteClient.Data().DeleteForum(older);
            support.DeleteForum(newer);
        }

        private static Guid[] FeedPosts(SiteClient c)
        {
            c.Get("Rss.ashx");
            return Regex.Matches(c.Html, "<guid[^>]*>([^<]+)</guid>").Cast<Match>().Select(m => new Guid(m.Groups[1].Value)).ToArray();
        }

        private static void SaveDefaultProvider(SiteClient c, string provider)
        {
            c.Get("Dashboard.aspx");
            c.Click(c.Name("SaveForumButton"), new Dictionary<string, string> { { c.Name("ProviderDropDownList"), provider } });
        }

        [Fact]
        public void DashboardPage_SavesTheDefaultProvider_ThatTheRssFeedReads()
        {
            GrantMembersView();
            var support = SiteClient.Data("/example-support");
            IForum forum = Forum(support, 0);
            Post(support, forum, null, "other", 0, U("T"));
            using (var c = new SiteClient())
            {
                c.SignIn("other");
                SaveDefaultProvider(c, "Forums");
                Guid[] before = FeedPosts(c);
                try
                {
                    SaveDefaultProvider(c, "Support");
                    Assert.Contains("Forum settings saved!", c.Html);
                    c.Get("Dashboard.aspx");
                    Assert.Contains("<option selected=\"selected\" value=\"Support\">", c.Html);
                    Guid[] after = FeedPosts(c);
                    Assert.NotEmpty(before.Concat(after));
                    Assert.All(before, id => Assert.NotNull(SiteClient.Data().GetPost(id)));
                    Assert.All(after, id => Assert.NotNull(support.GetPost(id)));
                }
                finally
                {
                    SaveDefaultProvider(c, "Forums");
                    support.DeleteForum(forum);
                }
            }
        }

        [Fact]
        public void DashboardPage_NothingForAUserWithoutView()
        {
            GrantMembersView();
            IForum forum = Forum(SiteClient.Data(), 0);
            Post(SiteClient.Data(), forum, null, "guest", 0, U("T"));
            using (var c = new SiteClient())
            {
                c.SignIn("guest");
                c.Get("Dashboard.aspx");
                Assert.Contains("offers you no dashboard items", c.Html);
                Assert.DoesNotContain("DashboardGrid", c.Html);
                Assert.DoesNotContain("ProviderDropDownList", c.Html);
                Assert.DoesNotContain("Forum Post:", c.Html);
            }
            SiteClient.Data().DeleteForum(forum);
        }

        // ---- the rules, in-process (tests/App.config: visible providers Forums and Second) ----

        private static List<object> List(string method, params object[] args)
        {
            var found = typeof(ForumsModule).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static, null, args.Select(a => a.GetType()).ToArray(), null);
            return ((IEnumerable)found.Invoke(null, args)).Cast<object>().ToList();
        }

        private static object Get(object row, string property)
        {
            return row.GetType().GetProperty(property).GetValue(row);
        }

        /// <summary>In-process items are dated an hour ahead, so no other test's items come between them.</summary>
        private const int Ahead = 3600;

        [Fact]
        public void Lists_NewestFirstAcrossProviders_CutClampAndMinusOneForAll()
        {
            ForumProvider first = ForumManager.Providers["Forums"], second = ForumManager.Providers["Second"];
            IForum old = Forum(first, -86400 * 3650), f1 = Forum(first, Ahead), f2 = Forum(second, Ahead + 1);
            IPost oldPost = Post(first, old, null, null, -86400 * 3650, U("T"));
            IPost thread = Post(first, f1, null, null, Ahead + 2, U("T")), reply = Post(second, f2, Post(second, f2, null, null, Ahead - 60, U("T")), null, Ahead + 3);
            foreach (var c in new[] { Tuple.Create("GetRecentForums", new[] { f2.ID, f1.ID }, old.ID), Tuple.Create("GetRecentPosts", new[] { reply.ID, thread.ID }, oldPost.ID) })
            {
                List<object> rows = List(c.Item1, 2);
                Assert.Equal(c.Item2, rows.Select(r => (Guid)Get(r, "ID")));
                Assert.Equal(new[] { "Second", "Forums" }, rows.Select(r => Get(r, "Provider")));
                Assert.Single(List(c.Item1, 1));
                Assert.Empty(List(c.Item1, 0));
                Assert.Contains(List(c.Item1, -1), r => (Guid)Get(r, "ID") == c.Item3);
                Assert.Contains(List(c.Item1, int.MaxValue), r => (Guid)Get(r, "ID") == c.Item3);
            }
        }

        [Fact]
        public void PostsByAuthor_ReTitleWalksUpTheParents_OnlyVisibleProvidersCounted()
        {
            ForumProvider first = ForumManager.Providers["Forums"], second = ForumManager.Providers["Second"];
            string owner = U("O");
            IForum f = Forum(first, 0);
            IPost thread = Post(first, f, null, null, 0, U("T"));
            Post(first, f, Post(first, f, thread, null, 1), owner, 3);
            Post(second, Forum(second, 0), null, owner, 2, "Second's");
            Assert.Equal(new[] { "Re: " + thread.Title, "Second's" }, List("GetRecentPosts", 10, owner).Select(p => Get(p, "Title")));

            FieldInfo visible = typeof(ForumProvider).GetField("visible", BindingFlags.NonPublic | BindingFlags.Instance);
            PropertyInfo several = typeof(ForumsModule).GetProperty("HasMultipleProvider", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.True((bool)several.GetValue(null));
            visible.SetValue(second, false);
            try
            {
                Assert.False((bool)several.GetValue(null));
                Assert.Equal(new[] { "Forums" }, List("GetRecentPosts", 10, owner).Select(p => Get(p, "Provider")));
            }
            finally
            {
                visible.SetValue(second, true);
            }
        }
    }
}
