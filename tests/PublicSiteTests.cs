using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Telerik.Forums.Data;
using Xunit;

namespace Telerik.Forums.Tests
{
    /// <summary>
    /// The public controls as a user clicks through them in the running example site: Forums.aspx
    /// (all in one), ForumList.aspx, SingleForum.aspx, SingleThread.aspx and EditPost.aspx.
    /// </summary>
    public class PublicSiteTests : IDisposable
    {
        private readonly PostgreSqlForumProvider data = SiteClient.Data();
        private readonly SiteClient site = new SiteClient();
        private readonly ICategory category;

        public PublicSiteTests()
        {
            this.category = this.data.CreateCategory(U("Category "));
            this.data.SaveCategory(this.category);
        }

        public void Dispose()
        {
            this.data.DeleteCategory(this.category.ID);
            this.site.Dispose();
        }

        [Fact]
        public void Forums_AdminWalksFromCategoriesToANewThreadRepliesWithQuoteDeletesAndGoesBack()
        {
            IForum forum = this.Forum();
            string title = U("Thread ");
            this.site.SignIn("admin");
            this.site.Get("Forums.aspx");
            Assert.Contains(this.category.Name, this.site.Html);

            this.Open(forum.Name);
            this.Follow("newThreadButton1");
            this.Save("tbThreadTitle", title, "editor", "first words");
            IPost thread = this.data.GetForumThreads(forum.ID, false).Cast<IPost>().Single();
            Assert.Equal(new[] { title, "first words", "admin" }, new[] { thread.Title, thread.Content, thread.Owner });
            Assert.Contains("mode=singleThread&thread=" + thread.ID, this.site.Url.Query);
            Assert.Contains(title, this.site.Html);

            this.Follow("replyToThread");
            this.Save("editor", "second words");
            IPost reply = this.data.GetPosts(thread.ID, false, true).Cast<IPost>().Single();
            Assert.Contains("<blockquote>first words</blockquote>", reply.Content);
            Assert.EndsWith("</div>second words", reply.Content);
            Assert.Contains("second words", this.site.Html);

            this.Follow("deleteThreadButton");
            Assert.Empty(this.data.GetForumThreads(forum.ID, false));
            Assert.Contains("mode=singleForum&forum=" + forum.ID, this.site.Url.Query);
            this.Follow("backToForumsButton1");
            Assert.Contains(forum.Name, this.site.Html);
        }

        [Fact]
        public void ForumList_OpensAForumWhoseThreadOpensOnTheThreadPageAndLeadsBack()
        {
            IForum forum = this.Forum();
            IPost thread = this.Thread(forum, "member");
            this.site.Get("ForumList.aspx");
            Assert.Contains(this.category.Name, this.site.Html);

            this.Open(forum.Name);
            Assert.Equal("/SingleForum.aspx", this.site.Url.AbsolutePath);
            Assert.Contains(forum.Name, this.site.Html);

            this.Open(thread.Title);
            Assert.Equal("/SingleThread.aspx", this.site.Url.AbsolutePath);
            Assert.Contains(thread.Content, this.site.Html);

            this.Follow("backToThreadsButton");
            Assert.Equal("/SingleForum.aspx", this.site.Url.AbsolutePath);
            this.Follow("backToForumsButton1");
            Assert.Equal("/ForumList.aspx", this.site.Url.AbsolutePath);
        }

        [Fact]
        public void SingleForum_AnonymousStartsAThreadWhereAllowed_ALockedForumDisablesNewThread()
        {
            IForum forum = this.Forum();
            string title = U("Anonymous ");
            this.site.Get("SingleForum.aspx?forum=" + forum.ID);
            this.Follow("newThreadButton1");
            Assert.Equal("/EditPost.aspx", this.site.Url.AbsolutePath);
            this.Save("tbThreadTitle", title, "editor", "hello");

            Assert.Equal("/SingleThread.aspx", this.site.Url.AbsolutePath);
            Assert.Contains(title, this.site.Html);
            IPost thread = this.data.GetForumThreads(forum.ID, false).Cast<IPost>().Single();
            Assert.Equal(title, thread.Title);
            Assert.True(string.IsNullOrEmpty(thread.Owner));

            this.site.SignIn("admin");
            this.site.Get("SingleForum.aspx?forum=" + this.Forum(status: ForumStatus.Locked).ID);
            Assert.Throws<InvalidOperationException>(() => this.site.Target("newThreadButton1"));
        }

        [Fact]
        public void SingleThread_AdminRepliesWithQuoteEditsAndDeletes_ALockedThreadDisablesItsButtons()
        {
            IForum forum = this.Forum();
            IPost thread = this.Thread(forum, "admin");
            this.site.SignIn("admin");
            this.site.Get("SingleThread.aspx?thread=" + thread.ID);

            this.Follow("replyToThread");
            Assert.Equal("/EditPost.aspx", this.site.Url.AbsolutePath);
            this.Save("editor", "my reply");
            Assert.Equal("/SingleThread.aspx", this.site.Url.AbsolutePath);
            IPost reply = this.data.GetPosts(thread.ID, false, true).Cast<IPost>().Single();
            Assert.StartsWith("<div class=\"quote\"><p>admin ", reply.Content);
            Assert.EndsWith("<blockquote>" + thread.Content + "</blockquote></div>my reply", reply.Content);

            this.Follow("btnEdit");
            Assert.Equal("my reply", this.Field("editor"));
            this.Save("editor", "my edited reply");
            Assert.EndsWith("</blockquote></div>my edited reply", this.data.GetPost(reply.ID).Content);
            Assert.Contains("my edited reply", this.site.Html);

            this.Follow("btnDelete");
            Assert.Null(this.data.GetPost(reply.ID));
            Assert.DoesNotContain("my edited reply", this.site.Html);

            IPost locked = this.Thread(forum, "admin", PostStatus.ThreadLocked);
            this.Reply(locked);
            this.site.Get("SingleThread.aspx?thread=" + locked.ID);
            foreach (string id in new[] { "replyToThread", "editThreadButton", "deleteThreadButton", "postReplyButton1", "btnReply", "btnEdit", "btnDelete" })
            {
                Assert.Throws<InvalidOperationException>(() => this.site.Target(id));
            }
        }

        [Fact]
        public void EditPost_AMemberEditsTheirOwnThreadWithoutGrantedRights_AnotherMemberIsSentToLogin()
        {
            IPost thread = this.Thread(this.Forum(), "member");
            string title = U("Renamed ");
            this.site.SignIn("other");
            this.site.Get("EditPost.aspx?mode=editThread&thread=" + thread.ID);
            Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);

            this.site.SignIn("member");
            this.site.Get("EditPost.aspx?mode=editThread&thread=" + thread.ID);
            Assert.Equal(thread.Title, this.Field("tbThreadTitle"));
            this.Save("tbThreadTitle", title, "editor", "new body");

            Assert.Equal("/SingleThread.aspx", this.site.Url.AbsolutePath);
            Assert.Contains(title, this.site.Html);
            IPost stored = this.data.GetPost(thread.ID);
            Assert.Equal(new[] { title, "new body", "member" }, new[] { stored.Title, stored.Content, stored.Owner });
        }

        [Fact]
        public void AForumThatDeniesAnonymousUsersSendsThemToLoginAndBack()
        {
            IForum forum = this.Forum(denyAnonymous: true);
            this.site.Get("Forums.aspx?mode=editThread&forum=" + forum.ID);
            Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);
            Assert.Equal("?ReturnUrl=" + Uri.EscapeDataString("/Forums.aspx?mode=editThread&forum=" + forum.ID), this.site.Url.Query, StringComparer.OrdinalIgnoreCase);

            this.site.Get("SingleForum.aspx?forum=" + forum.ID);
            this.Follow("newThreadButton1");
            Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);
            this.site.Click(this.site.Name("signIn"), new Dictionary<string, string> { { this.site.Name("userName"), "admin" }, { this.site.Name("password"), "admin" } });

            Assert.Equal("/EditPost.aspx?mode=editThread&forum=" + forum.ID, this.site.Url.PathAndQuery);
            Assert.Equal(string.Empty, this.Field("tbThreadTitle"));
        }

        [Fact]
        public void AModeratedForumHoldsANewReplyBackFromThePublicPages()
        {
            IForum forum = this.Forum(moderate: true);
            IPost thread = this.Thread(forum, "admin");
            this.site.Get("SingleThread.aspx?thread=" + thread.ID);
            this.Follow("replyToThread");
            this.Save("editor", "held by EditPost");
            this.site.Get("Forums.aspx?mode=singleThread&thread=" + thread.ID);
            this.Follow("postReplyButton1");
            this.Save("editor", "held by Forums");

            Assert.DoesNotContain("held by", this.site.Html);
            this.site.Get("SingleThread.aspx?thread=" + thread.ID);
            Assert.DoesNotContain("held by", this.site.Html);
            IPost[] replies = this.data.GetPosts(thread.ID, false, false).Cast<IPost>().ToArray();
            Assert.Equal(2, replies.Length);
            Assert.All(replies, r => Assert.Equal(PostStatus.PostHidden, r.Status));
            Assert.Empty(this.data.GetPosts(thread.ID, false, true));
        }

        private static string U(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        private IForum Forum(bool denyAnonymous = false, bool moderate = false, ForumStatus status = ForumStatus.Visible)
        {
            IForum forum = this.data.CreateForum(this.category, U("Forum "), denyAnonymous, moderate, status);
            this.data.SaveForum(forum);
            return forum;
        }

        private IPost Thread(IForum forum, string owner, PostStatus status = PostStatus.ThreadVisible)
        {
            IPost thread = this.data.CreatePost();
            thread.ForumID = forum;
            thread.Title = U("Thread ");
            thread.Content = U("Body ");
            thread.Owner = owner;
            thread.Status = status;
            thread.DateCreated = DateTime.Now;
            this.data.SavePost(thread);
            return thread;
        }

        private void Reply(IPost thread)
        {
            IPost reply = this.data.CreatePost(thread);
            reply.Content = U("Reply ");
            reply.Owner = "admin";
            reply.DateCreated = DateTime.Now;
            this.data.SavePost(reply);
        }

        /// <summary>Clicks the grid link (a forum or thread name) with the given text.</summary>
        private void Open(string text)
        {
            Match link = Regex.Match(this.site.Html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;([^&]*)&#39;\\)\"[^>]*>" + Regex.Escape(text) + "<");
            Assert.True(link.Success, "No link '" + text + "' on " + this.site.Url);
            this.site.PostBack(link.Groups[1].Value, null, link.Groups[2].Value);
        }

        private void Follow(string id)
        {
            this.site.PostBack(this.site.Target(id));
        }

        /// <summary>Fills the given fields (ID, value, ...) and clicks saveButton.</summary>
        private void Save(params string[] idsAndValues)
        {
            var fields = new Dictionary<string, string>();
            for (int i = 0; i < idsAndValues.Length; i += 2)
            {
                fields[this.site.Name(idsAndValues[i])] = idsAndValues[i + 1];
            }
            this.site.Click(this.site.Name("saveButton"), fields);
        }

        private string Field(string id)
        {
            string name = Regex.Escape(this.site.Name(id));
            Match m = Regex.Match(this.site.Html, "<textarea[^>]*name=\"" + name + "\"[^>]*>\\r?\\n?(.*?)</textarea>|<input[^>]*value=\"([^\"]*)\"[^>]*name=\"" + name + "\"|<input[^>]*name=\"" + name + "\"[^>]*value=\"([^\"]*)\"", RegexOptions.Singleline);
            return System.Net.WebUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value);
        }
    }
}
