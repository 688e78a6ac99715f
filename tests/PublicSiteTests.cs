/*
 * Walks the example site's public pages as a browser would, through a SiteClient. Forums and
 * threads are seeded directly into the default site data, or into the "/example-plain" data. The
 * tests then post back on links and buttons, and check both the rendered HTML and the rows saved
 * through the Seeds' providers. Open clicks a grid link by its visible text, Save fills fields by
 * ID and clicks saveButton, and Forum creates forums in the one category this test instance made.
 * Signing in through the shared client changes the user for every later request in the same test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Forums.Tests
{
    /// <summary>
    /// The public controls as a user clicks through them in the running example site: Forums.aspx
    /// (all in one), ForumList.aspx, SingleForum.aspx, SingleThread.aspx and EditPost.aspx.
    /// </summary>
    public class PublicSiteTests : IDisposable
    {
        /// <summary>
        /// Seeds over the default site data and the Plain provider's data. xUnit gives each test a
        /// new instance, so each test has its own seeds, client and category.
        /// </summary>
        private readonly Seed seed = new Seed(SiteClient.Data());
        private readonly Seed plain = new Seed(SiteClient.Data("/example-plain"));
        private readonly SiteClient site = new SiteClient();
        private readonly ICategory category;

        public PublicSiteTests()
        {
            // Every forum made through the Forum helper is placed in this category, so the
            // category pages list the test's forums.
            this.category = this.seed.Category();
        }

        public void Dispose()
        {
            this.seed.Dispose();
            this.plain.Dispose();
            // The seeds are disposed before the client.
            this.site.Dispose();
        }

        [Fact]
        public void Forums_AdminWalksFromCategoriesToANewThreadRepliesWithQuoteDeletesAndGoesBack()
        {
            IForum forum = this.Forum();
            string title = SiteClient.U("Thread ");
            this.site.SignIn("admin");
            this.site.Get("Forums.aspx");
            Assert.Contains(this.category.Name, this.site.Html);
            // Row returns the row holding the forum name. A forum with no posts shows "No posts"
            // and has no goToPost link to a last post.
            Assert.Contains("No posts", this.site.Row(forum.Name));
            Assert.DoesNotContain("goToPost", this.site.Row(forum.Name));

            this.Open(forum.Name);
            this.site.Follow("newThreadButton1");
            this.Save("tbThreadTitle", title, "editor", "first words");
            // Read from the database and not from the page: Single also checks that exactly one
            // thread was created.
            IPost thread = this.seed.Data.GetForumThreads(forum.ID, false).Cast<IPost>().Single();
            Assert.Equal(new[] { title, "first words", "admin" }, new[] { thread.Title, thread.Content, thread.Owner });
            // After the save, the same Forums.aspx switches to the single-thread mode for the new
            // thread.
            Assert.Contains("mode=singleThread&thread=" + thread.ID, this.site.Url.Query);
            Assert.Contains(title, this.site.Html);

            this.site.Follow("replyToThread");
            this.Save("editor", "second words");
            // The third argument true asks for visible replies only, and the admin's reply must be
            // among them.
            IPost reply = this.seed.Data.GetPosts(thread.ID, false, true).Cast<IPost>().Single();
            // The reply opened with a quote of the thread: the thread's text sits in a blockquote,
            // and the typed words follow after the quote's closing div.
            Assert.Contains("<blockquote>first words</blockquote>", reply.Content);
            Assert.EndsWith("</div>second words", reply.Content);
            Assert.Contains("second words", this.site.Html);

            this.site.Follow("deleteThreadButton");
            // The thread is gone from the database, and the page has gone back to the forum's view
            // in the same Forums.aspx.
            Assert.Empty(this.seed.Data.GetForumThreads(forum.ID, false));
            Assert.Contains("mode=singleForum&forum=" + forum.ID, this.site.Url.Query);
            this.site.Follow("backToForumsButton1");
            Assert.Contains(forum.Name, this.site.Html);
        }

        [Fact]
        public void ForumList_OpensAForumWhoseThreadOpensOnTheThreadPageAndLeadsBack()
        {
            IForum forum = this.Forum();
            IPost thread = this.seed.Thread(forum, "member");
            IForum empty = this.Forum();
            this.site.Get("ForumList.aspx");
            Assert.Contains(this.category.Name, this.site.Html);
            // Only a forum that holds a post links to that post. The empty forum's row has no such
            // link.
            Assert.Contains("goToPost", this.site.Row(forum.Name));
            Assert.DoesNotContain("goToPost", this.site.Row(empty.Name));

            this.Open(forum.Name);
            // Unlike Forums.aspx, the list page sends a chosen forum to a page of its own.
            Assert.Equal("/SingleForum.aspx", this.site.Url.AbsolutePath);
            Assert.Contains(forum.Name, this.site.Html);

            this.Open(thread.Title);
            Assert.Equal("/SingleThread.aspx", this.site.Url.AbsolutePath);
            Assert.Contains(thread.Content, this.site.Html);

            this.site.Follow("backToThreadsButton");
            Assert.Equal("/SingleForum.aspx", this.site.Url.AbsolutePath);
            this.site.Follow("backToForumsButton1");
            Assert.Equal("/ForumList.aspx", this.site.Url.AbsolutePath);
        }

        [Fact]
        public void SingleForum_AnonymousStartsAThreadWhereAllowed_ALockedForumDisablesNewThread()
        {
            IForum forum = this.Forum();
            string title = SiteClient.U("Anonymous ");
            // A hidden thread seeded as admin must not be listed for an anonymous visitor.
            IPost hidden = this.seed.Thread(forum, "admin", PostStatus.ThreadHidden);
            this.site.Get("SingleForum.aspx?forum=" + forum.ID);
            Assert.DoesNotContain(hidden.Title, this.site.Html);
            this.site.Follow("newThreadButton1");
            Assert.Equal("/EditPost.aspx", this.site.Url.AbsolutePath);
            this.Save("tbThreadTitle", title, "editor", "hello");

            Assert.Equal("/SingleThread.aspx", this.site.Url.AbsolutePath);
            Assert.Contains(title, this.site.Html);
            // The true argument keeps only visible threads, so the hidden one is left out. Single
            // then proves the anonymous thread was saved as visible.
            IPost thread = this.seed.Data.GetForumThreads(forum.ID, true).Cast<IPost>().Single();
            Assert.Equal(title, thread.Title);
            // An anonymous post is stored with no owner, either null or empty.
            Assert.True(string.IsNullOrEmpty(thread.Owner));

            this.site.SignIn("admin");
            IForum locked = this.Forum(status: ForumStatus.Locked);
            this.site.Get("SingleForum.aspx?forum=" + locked.ID);
            Assert.Contains(locked.Name, this.site.Html);
            // A locked forum still renders its New thread button, but disabled, with no postback
            // link.
            Assert.Contains("newThreadButton1\" class=\"aspNetDisabled\">New thread<", this.site.Html);
            // Target finds no postback target for the disabled button and throws.
            Assert.Throws<InvalidOperationException>(() => this.site.Target("newThreadButton1"));

            // A forum view whose template has no empty message (the Plain provider's) still shows.
            IForum bare = this.plain.Forum();
            // The provider in the query string makes the page read the Plain data. A forum with no
            // threads must still show its name there.
            this.site.Get("SingleForum.aspx?provider=Plain&forum=" + bare.ID);
            Assert.Contains(bare.Name, this.site.Html);
        }

        [Fact]
        public void Forums_InPlace_AdminEditsAThreadThenStartsANewOneBesideIt()
        {
            // Seeded through the Plain data, with a category of its own, because InPlace.aspx
            // shows that provider.
            IForum forum = this.plain.Forum(this.plain.Category());
            IPost thread = this.plain.Thread(forum, "admin");
            this.site.SignIn("admin");
            this.site.Get("InPlace.aspx");
            this.Open(forum.Name);
            this.Open(thread.Title);
            this.site.Follow("editThreadButton");
            this.Save("tbThreadTitle", "Edited", "editor", "edited body");
            this.site.Follow("backToThreadsButton");
            this.site.Follow("newThreadButton1");
            this.Save("tbThreadTitle", "New", "editor", "new body");

            // Sorted by title, so the comparison holds whatever order the threads are listed in:
            // the edit renamed the one thread, and the new one was added beside it.
            Assert.Equal(new[] { "Edited", "New" }, this.plain.Data.GetForumThreads(forum.ID, false).Cast<IPost>().Select(t => t.Title).OrderBy(t => t));
        }

        [Fact]
        public void SingleThread_AdminRepliesWithQuoteEditsAndDeletes_ALockedThreadDisablesItsButtons()
        {
            IForum forum = this.Forum();
            IPost thread = this.seed.Thread(forum, "admin");
            // Markup in the title is saved, so each page below must show it HTML-encoded, between
            // > and <, and never raw.
            thread.Title = "<i>" + thread.Title + "</i>";
            this.seed.Data.SavePost(thread);
            this.site.SignIn("admin");
            foreach (string page in new[] { "Forums.aspx?mode=singleThread&thread=" + thread.ID, "SingleForum.aspx?forum=" + forum.ID, "SingleThread.aspx?thread=" + thread.ID })
            {
                this.site.Get(page);
                Assert.Contains(">" + System.Net.WebUtility.HtmlEncode(thread.Title) + "<", this.site.Html);
                Assert.DoesNotContain(thread.Title, this.site.Html);
            }

            this.site.Follow("replyToThread");
            Assert.Equal("/EditPost.aspx", this.site.Url.AbsolutePath);
            this.Save("editor", "my reply");
            Assert.Equal("/SingleThread.aspx", this.site.Url.AbsolutePath);
            IPost reply = this.seed.Data.GetPosts(thread.ID, false, true).Cast<IPost>().Single();
            // A reply opened from the thread starts with a quote block naming the thread's author,
            // admin.
            Assert.StartsWith("<div class=\"quote\"><p>admin ", reply.Content);
            Assert.EndsWith("<blockquote>" + thread.Content + "</blockquote></div>my reply", reply.Content);

            this.site.Follow("btnEdit");
            // The editor shows only the reply's own words, without the quote, yet the saved
            // content below keeps the quote in front of the edit.
            Assert.Equal("my reply", this.site.Field("editor"));
            this.Save("editor", "my edited reply");
            Assert.EndsWith("</blockquote></div>my edited reply", this.seed.Data.GetPost(reply.ID).Content);
            Assert.Contains("my edited reply", this.site.Html);

            this.site.Follow("btnDelete");
            // The deleted reply is gone both from the database and from the page shown afterwards.
            Assert.Null(this.seed.Data.GetPost(reply.ID));
            Assert.DoesNotContain("my edited reply", this.site.Html);

            // A locked thread with one reply shows both posts. None of the seven buttons listed
            // below can be targeted: reply, thread edit and delete, the reply buttons, and each
            // post's edit and delete.
            IPost locked = this.seed.Thread(forum, "admin", PostStatus.ThreadLocked);
            IPost lockedReply = this.seed.Reply(locked, "admin");
            this.site.Get("SingleThread.aspx?thread=" + locked.ID);
            Assert.Contains(locked.Content, this.site.Html);
            Assert.Contains(lockedReply.Content, this.site.Html);
            foreach (string id in new[] { "replyToThread", "editThreadButton", "deleteThreadButton", "postReplyButton1", "btnReply", "btnEdit", "btnDelete" })
            {
                Assert.Throws<InvalidOperationException>(() => this.site.Target(id));
            }
        }

        [Fact]
        public void EditPost_AMemberEditsTheirOwnThreadWithoutGrantedRights_AnotherMemberOrAVisitorIsSentToLogin()
        {
            IPost thread = this.seed.Thread(this.Forum(), "member");
            string title = SiteClient.U("Renamed ");
            // An anonymous visitor who asks to edit the thread, on either page, is sent to the
            // login page.
            foreach (string page in new[] { "EditPost.aspx?mode=editThread&thread=", "Forums.aspx?mode=editThread&thread=" })
            {
                this.site.Get(page + thread.ID);
                Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);
            }
            this.site.SignIn("other");
            this.site.Get("EditPost.aspx?mode=editThread&thread=" + thread.ID);
            // A signed-in member who does not own the thread is sent to login as well.
            Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);

            this.site.SignIn("member");
            this.site.Get("EditPost.aspx?mode=editThread&thread=" + thread.ID);
            // The owner gets the edit form filled with the stored title.
            Assert.Equal(thread.Title, this.site.Field("tbThreadTitle"));
            this.Save("tbThreadTitle", title, "editor", "new body");

            Assert.Equal("/SingleThread.aspx", this.site.Url.AbsolutePath);
            Assert.Contains(title, this.site.Html);
            IPost stored = this.seed.Data.GetPost(thread.ID);
            // The owner saved the edit, and the stored owner stays "member".
            Assert.Equal(new[] { title, "new body", "member" }, new[] { stored.Title, stored.Content, stored.Owner });
        }

        [Fact]
        public void AForumThatDeniesAnonymousUsersSendsThemToLoginAndBack()
        {
            IForum forum = this.Forum(denyAnonymous: true);
            this.site.Get("Forums.aspx?mode=editThread&forum=" + forum.ID);
            Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);
            // The return address is the escaped path and query of the page first asked for. The
            // comparison ignores case.
            Assert.Equal("?ReturnUrl=" + Uri.EscapeDataString("/Forums.aspx?mode=editThread&forum=" + forum.ID), this.site.Url.Query, StringComparer.OrdinalIgnoreCase);

            this.site.Get("SingleForum.aspx?forum=" + forum.ID);
            this.site.Follow("newThreadButton1");
            Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);
            // Signs in on the login form as admin. The redirect afterwards must return to the
            // new-thread form asked for from the forum page.
            this.site.Click(this.site.Name("signIn"), new Dictionary<string, string> { { this.site.Name("userName"), "admin" }, { this.site.Name("password"), "admin" } });

            Assert.Equal("/EditPost.aspx?mode=editThread&forum=" + forum.ID, this.site.Url.PathAndQuery);
            // Back on the form after login, the title field is empty, ready for a new thread.
            Assert.Equal(string.Empty, this.site.Field("tbThreadTitle"));
        }

        [Fact]
        public void AModeratedForumHoldsANewReplyBackFromThePublicPages()
        {
            IForum forum = this.Forum(moderate: true);
            IPost thread = this.seed.Thread(forum, "admin");
            this.site.Get("SingleThread.aspx?thread=" + thread.ID);
            this.site.Follow("replyToThread");
            // Both replies are sent without signing in: one through EditPost.aspx and one through
            // Forums.aspx in place.
            this.Save("editor", "held by EditPost");
            this.site.Get("Forums.aspx?mode=singleThread&thread=" + thread.ID);
            this.site.Follow("postReplyButton1");
            this.Save("editor", "held by Forums");

            Assert.DoesNotContain("held by", this.site.Html);
            this.site.Get("SingleThread.aspx?thread=" + thread.ID);
            Assert.DoesNotContain("held by", this.site.Html);
            IPost[] replies = this.seed.Data.GetPosts(thread.ID, false, false).Cast<IPost>().ToArray();
            Assert.Equal(2, replies.Length);
            // The moderated forum keeps both replies, each stored as PostHidden, which is why no
            // public page shows them.
            Assert.All(replies, r => Assert.Equal(PostStatus.PostHidden, r.Status));
            Assert.Empty(this.seed.Data.GetPosts(thread.ID, false, true));
            this.site.Get("ForumList.aspx");
            // The forum list row still names admin, the author of the thread, since the held
            // replies are not shown as the latest post.
            Assert.Contains(">admin</span>", this.site.Row(forum.Name));
        }

        private IForum Forum(bool denyAnonymous = false, bool moderate = false, ForumStatus status = ForumStatus.Visible)
        {
            // Defaults to a visible forum in the test's category that allows anonymous users and
            // is not moderated.
            return this.seed.Forum(this.category, status, denyAnonymous, moderate);
        }

        /// <summary>Clicks the grid link (a forum or thread name) with the given text.</summary>
        private void Open(string text)
        {
            // Matches the grid link's href, where the page HTML-encodes the quotes as &#39;, and
            // captures the postback's event target and argument. The text is escaped and must be
            // the whole link text, up to the "<" after it. Neither value may contain "&".
            Match link = Regex.Match(this.site.Html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;([^&]*)&#39;\\)\"[^>]*>" + Regex.Escape(text) + "<");
            Assert.True(link.Success, "No link '" + text + "' on " + this.site.Url);
            // Replays the postback with that target and argument, and with no extra field values.
            this.site.PostBack(link.Groups[1].Value, null, link.Groups[2].Value);
        }

        /// <summary>Fills the given fields (ID, value, ...) and clicks saveButton.</summary>
        private void Save(params string[] idsAndValues)
        {
            // Fields turns the ID and value pairs into the form's field names. For example,
            // ("editor", "hello") posts "hello" into the editor field before the save button is
            // clicked.
            this.site.Click(this.site.Name("saveButton"), this.site.Fields(idsAndValues));
        }
    }
}
