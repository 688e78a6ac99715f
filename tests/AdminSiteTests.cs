using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Telerik.Forums.Data;
using Xunit;

namespace Telerik.Forums.Tests
{
    /// <summary>
    /// The admin page (Sitefinity/Admin/Modules.aspx: the control panel and its command panel) and
    /// the PostEditor page, clicked through in the running example site.
    /// </summary>
    public class AdminSiteTests : AdminSite
    {
        [Fact]
        public void Forums_ACreatedForumIsListedInItsCategory_ItsSettingsChange_AndItIsDeleted()
        {
            ICategory category = this.Category();
            string name = U("Forum ");
            this.Admin("admin");
            this.site.PostBack(this.site.Target("createForumButton"), this.Fields("forumNameText", name, "forumDescriptionText", "about it",
                "ddlForumCategory", category.ID.ToString(), "ddlForumStatus", "Locked"));
            IForum forum = this.data.GetForums(category.ID, false).Cast<IForum>().Single();
            this.forums.Add(forum.ID);
            Assert.Equal(new object[] { name, "about it", ForumStatus.Locked }, new object[] { forum.Name, forum.Description, forum.Status });
            Assert.Contains(name, Regex.Match(this.site.Html, "<h3>" + category.Name + "</h3>.*?</table>", RegexOptions.Singleline).Value);

            this.site.PostBack(this.InRow(name, "btnForumSettings"));
            Assert.Equal(name, this.Field("forumNameText"));
            this.site.PostBack(this.site.Target("saveChangesButton"), this.Fields("forumNameText", name + "!", "ddlForumCategory", "None",
                "ddlForumStatus", "Visible", "denyAnonymous", "No", "moderatePosts", "Yes"));
            forum = this.data.GetForum(forum.ID);
            Assert.Equal(new object[] { name + "!", null, ForumStatus.Visible, false, true },
                new object[] { forum.Name, forum.Category, forum.Status, forum.DenyAnonymous, forum.ModeratePosts });
            Assert.Contains("Forums &gt; " + name + "!", this.site.Html);

            this.Follow("toAllForumsButton");
            this.site.PostBack(this.InRow(name + "!", "btnDeleteForum"));
            Assert.Null(this.data.GetForum(forum.ID));
            Assert.DoesNotContain(name, this.site.Html);
        }

        [Fact]
        public void Categories_AreCreatedRenamedAndDeleted_ADuplicateOrUncategorizedNameIsRefused()
        {
            string a = U("A "), b = U("B "), c = U("C ");
            this.Admin("admin");
            this.Follow("allCategoriesButton");
            foreach (string name in new[] { a, b })
            {
                this.site.PostBack(this.site.Target("btnCreateCategory"), this.Fields("categoryName", name));
            }
            ICategory[] stored = this.data.GetCategories().Cast<ICategory>().Where(x => x.Name == a || x.Name == b).ToArray();
            this.categories.AddRange(stored.Select(x => x.ID));
            Assert.Equal(2, stored.Length);
            this.site.PostBack(this.site.Target("btnCreateCategory"), this.Fields("categoryName", a));
            Assert.Equal("This category already exists.", Message(this.site.Html));
            this.site.PostBack(this.site.Target("btnCreateCategory"), this.Fields("categoryName", "UnCategorized"));
            Assert.Equal("Uncategorized", Message(this.site.Html));
            Assert.DoesNotContain(this.data.GetCategories().Cast<ICategory>(), x => x.Name.ToLower() == "uncategorized");

            this.Rename(a, c);
            Assert.Equal("Forum renamed successfully.", Message(this.site.Html));
            Guid id = stored.Single(x => x.Name == a).ID;
            Assert.Equal(c, this.data.GetCategory(id).Name);
            this.Rename(c, b);
            Assert.Equal("This category already exists.", Message(this.site.Html));
            this.Rename(c, "uncategorized");
            Assert.Equal("Uncategorized", Message(this.site.Html));
            Assert.Equal(c, this.data.GetCategory(id).Name);

            this.site.PostBack(this.InRow(c, "btnDeleteCategory"));
            Assert.Null(this.data.GetCategory(id));
            Assert.DoesNotContain(c, this.site.Html);
        }

        [Fact]
        public void AForumsThreads_ANewThreadIsSaved_AndDeletedFromTheList_OpenedFromALinkWithId()
        {
            IForum forum = this.Forum();
            string title = U("Thread ");
            this.Admin("admin", "?module=Forums&id=" + forum.ID);
            Assert.Contains("Forums &gt; " + forum.Name, this.site.Html);

            this.Follow("newThreadButton");
            this.site.PostBack(this.site.Target("saveButton1"), this.Fields("tbThreadTitle", title, "postEditor", "first words"));
            IPost thread = this.data.GetForumThreads(forum.ID, false).Cast<IPost>().Single();
            Assert.Equal(new object[] { title, "first words", "admin", PostStatus.ThreadVisible }, new object[] { thread.Title, thread.Content, thread.Owner, thread.Status });
            Assert.Contains("Forums &gt; " + forum.Name + " &gt; " + title, this.site.Html);

            this.Follow("btnToAllThreads");
            this.site.PostBack(this.InRow(title, "btnDeleteThread"));
            Assert.Empty(this.data.GetForumThreads(forum.ID, false));
            Assert.DoesNotContain(title, this.site.Html);
        }

        [Fact]
        public void AThreadsPosts_StatusEditOfPostAndThread_ReplyWithQuote_AndDelete_OpenedFromALinkWithTid()
        {
            IForum forum = this.Forum();
            IPost thread = this.Thread(forum, "first words");
            IPost plain = this.Reply(thread, "plain words", PostStatus.PostVisible);
            this.Admin("admin", "?module=Forums&id=" + forum.ID + "&tid=" + thread.ID + "&provider=Forums");
            Assert.Contains("plain words", this.site.Html);
            foreach (string status in new[] { "Hidden", "Locked", "Visible" })
            {
                this.site.PostBack(this.site.Name("ddlThreadStatus"), this.Fields("ddlThreadStatus", status));
                Assert.Equal("Thread" + status, this.data.GetPost(thread.ID).Status.ToString());
                Assert.Equal(status != "Locked", this.site.Html.Contains("replyToThread&#39;"));
            }

            this.Follow("btnEdit");
            Assert.Equal("plain words", this.Field("postEditor"));
            this.site.PostBack(this.site.Target("saveButton2"), this.Fields("postEditor", "edited words"));
            Assert.Equal("edited words", this.data.GetPost(plain.ID).Content);

            this.Follow("editThread");
            Assert.Equal(new[] { thread.Title, "first words" }, new[] { this.Field("tbThreadTitle"), this.Field("postEditor") });
            this.site.PostBack(this.site.Target("saveButton2"), this.Fields("tbThreadTitle", "Renamed", "postEditor", "first words!"));
            Assert.Equal(new[] { "Renamed", "first words!" }, new[] { this.data.GetPost(thread.ID).Title, this.data.GetPost(thread.ID).Content });

            this.Follow("replyToThread");
            Assert.Contains("<blockquote>first words!</blockquote>", this.Field("tbQuote"));
            this.site.PostBack(this.site.Target("saveButton1"), this.Fields("postEditor", "quoting words"));
            IPost quoting = this.data.GetPosts(thread.ID, false, false).Cast<IPost>().Single(p => p.ID != plain.ID);
            Assert.Matches("^<div class=\"quote\">.*<blockquote>first words!</blockquote></div>quoting words$", quoting.Content);

            this.Follow("btnDelete");
            Assert.Null(this.data.GetPost(plain.ID));
            Assert.DoesNotContain("edited words", this.site.Html);
            Assert.Contains("quoting words", this.site.Html);
        }

        [Fact]
        public void AHeldReplyMadeOnThePublicPagesOfAModeratedForum_IsShownAndHiddenAgain()
        {
            IPost thread = this.Thread(this.Forum(moderate: true), "text");
            this.site.Get("SingleThread.aspx?thread=" + thread.ID);
            this.Follow("replyToThread");
            this.site.Click(this.site.Name("saveButton"), this.Fields("editor", "held words"));
            IPost held = this.data.GetPosts(thread.ID, false, false).Cast<IPost>().Single();
            Assert.Equal(PostStatus.PostHidden, held.Status);

            this.Admin("admin", "?tid=" + thread.ID);
            Assert.Contains("held words", this.site.Html);
            this.Follow("btnStatus");
            Assert.Equal(PostStatus.PostVisible, this.data.GetPost(held.ID).Status);
            this.Follow("btnStatus");
            Assert.Equal(PostStatus.PostHidden, this.data.GetPost(held.ID).Status);
        }

        [Fact]
        public void CommandPanel_SwitchesToTheOtherProvider_AndGivesItsForumsCategoriesPermissionsAndForumCommands()
        {
            this.site.Get("Sitefinity/Admin/Modules.aspx");
            Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);
            PostgreSqlForumProvider support = SiteClient.Data("/example-support");
            string name = U("Support ");
            this.Admin("admin");
            this.site.PostBack(this.site.Name("providersList"), this.Fields("providersList", "Support"));
            this.site.PostBack(this.site.Target("createForumButton"), this.Fields("forumNameText", name));
            IForum forum = support.GetForums(false).Cast<IForum>().Single(f => f.Name == name);
            try
            {
                Assert.DoesNotContain(this.data.GetForums(false).Cast<IForum>(), f => f.Name == name);
                this.site.PostBack(this.InRow(name, "btnOpenForum"));
                this.Follow("forumSettingsButton");
                Assert.Equal(name, this.Field("forumNameText"));
                this.Follow("allThreadsButton");
                Assert.Contains("Forums &gt; " + name, this.site.Html);
                this.Follow("toAllForumsButton");
                Assert.Matches("<option selected=\"selected\" value=\"Support\">", this.site.Html);
                this.Follow("allCategoriesButton");
                Assert.Contains("Forums &gt; Categories", this.site.Html);
                this.Follow("permissionsButton");
                Assert.Contains("Forums &gt; Permissions", this.site.Html);
                this.Follow("allForumsButton");
                Assert.Contains(name, this.site.Html);
            }
            finally
            {
                support.DeleteForum(forum.ID);
            }
        }

        [Fact]
        public void PostEditorPage_StartsAThreadInAForum_RepliesToIt_AndEditsAPost()
        {
            IForum forum = this.Forum();
            this.site.SignIn("admin");
            this.site.Get("PostEditor.aspx?forum=" + forum.ID);
            this.site.PostBack(this.site.Target("saveButton"), this.Fields("tbTitle", "Editor thread", "content", "thread words"));
            IPost thread = this.data.GetForumThreads(forum.ID, false).Cast<IPost>().Single();
            Assert.Equal(new[] { "Editor thread", "thread words" }, new[] { thread.Title, thread.Content });
            Assert.Contains("The post is saved.", this.site.Html);

            this.site.Get("PostEditor.aspx?parent=" + thread.ID);
            Assert.DoesNotContain("tbTitle", this.site.Html);
            this.site.PostBack(this.site.Target("saveButton"), this.Fields("content", "reply words"));
            IPost reply = this.data.GetPosts(thread.ID, false, false).Cast<IPost>().Single();
            Assert.Equal(new object[] { "reply words", thread.ID, forum.ID }, new object[] { reply.Content, reply.Parent.ID, reply.ForumID.ID });

            this.site.Get("PostEditor.aspx?post=" + thread.ID);
            Assert.Equal(new[] { "Editor thread", "thread words" }, new[] { this.Field("tbTitle"), this.Field("content") });
            this.site.PostBack(this.site.Target("saveButton"), this.Fields("tbTitle", "Edited thread", "content", "edited words"));
            thread = this.data.GetPost(thread.ID);
            Assert.Equal(new[] { "Edited thread", "edited words" }, new[] { thread.Title, thread.Content });
        }
    }

    /// <summary>
    /// The rights editor and the rights' rules. These change the site's rights, so they run alone,
    /// and put the rights back as they found them.
    /// </summary>
    [Collection("AdminRightsTests")]
    public class AdminRightsTests : AdminSite
    {
        [Fact]
        public void RightsEditor_SavesEachRolesRights_OnlyChangePermissionsLetsThemBeEdited_AndAnAdministratorPassesEveryCheck()
        {
            string[] before = this.SetRights("Support");
            try
            {
                Assert.Contains("saveRights", this.site.Html);
                Assert.Contains("createNewButton", this.site.Get("Sitefinity/Admin/Modules.aspx?provider=Support"));
                this.SetRights("Support", "Members_View", "Members_Create");
                Assert.Equal("Permissions successfully changed!", Message(this.site.Html));
                Assert.Matches("Members_View\" checked=\"checked\"", this.site.Html);
                Assert.DoesNotMatch("Members_Modify\" checked=\"checked\"", this.site.Html);

                this.Admin("member", "?provider=Support");
                this.Follow("permissionsButton");
                Assert.Matches("Members_Create\" disabled=\"disabled\" checked=\"checked\"", this.site.Html);
                Assert.DoesNotContain("saveRights", this.site.Html);

                this.SetRights("Support", "Members_View", "Members_ChangePermissions");
                this.Admin("member", "?provider=Support");
                this.Follow("permissionsButton");
                Assert.Contains("saveRights", this.site.Html);
            }
            finally
            {
                this.SetRights("Support", before);
            }
        }

        [Fact]
        public void WithoutCreate_AMembersCreateButtonsAreHiddenOrDisabledWithTheirMessage_InTheAdminAndOnThePublicPages()
        {
            IForum forum = this.Forum();
            string[] before = this.SetRights("Forums");
            try
            {
                this.Member(forum, false);
                this.SetRights("Forums", "Members_View", "Members_Create");
                this.Member(forum, true);
            }
            finally
            {
                this.SetRights("Forums", before);
            }
        }

        private void Member(IForum forum, bool create)
        {
            this.Admin("member", "?provider=Forums");
            Assert.Equal(create, this.site.Html.Contains("createNewButton"));
            this.site.Get("Sitefinity/Admin/Modules.aspx?provider=Forums&id=" + forum.ID);
            Assert.Equal(create, this.site.Html.Contains("newThreadButton"));
            Assert.Equal(!create, Regex.IsMatch(this.site.Html, "createNewEmpty\"(?![^>]*href)[^>]*>You do not have permissions to create a forum thread!<"));
            this.site.Get("SingleForum.aspx?forum=" + forum.ID);
            Assert.Equal(create, this.site.Html.Contains("newThreadButton1"));
            this.site.Get("PostEditor.aspx?forum=" + forum.ID);
            Assert.Equal(!create, this.site.Html.Contains("You may not post in this forum."));
        }

        /// <summary>As admin, checks exactly the given boxes of the provider's rights editor; returns those checked before.</summary>
        private string[] SetRights(string provider, params string[] boxes)
        {
            this.Admin("admin", "?provider=" + provider);
            this.Follow("permissionsButton");
            var all = Regex.Matches(this.site.Html, "name=\"([^\"]*PermissionSet1\\$(\\w+))\"( checked)?").Cast<Match>().ToList();
            if (boxes.Length > 0 || all.Any(m => m.Groups[3].Success))
            {
                this.site.Click(this.site.Name("saveRights"), all.ToDictionary(m => m.Groups[1].Value, m => boxes.Contains(m.Groups[2].Value) ? "on" : null));
            }
            return all.Where(m => m.Groups[3].Success).Select(m => m.Groups[2].Value).ToArray();
        }
    }

    /// <summary>Helpers of the admin site tests: the admin page, grid rows, fields and seeded data.</summary>
    public abstract class AdminSite : IDisposable
    {
        protected readonly PostgreSqlForumProvider data = SiteClient.Data();
        protected readonly SiteClient site = new SiteClient();
        protected readonly List<Guid> categories = new List<Guid>();
        protected readonly List<Guid> forums = new List<Guid>();

        public void Dispose()
        {
            this.forums.ForEach(this.data.DeleteForum);
            this.categories.ForEach(this.data.DeleteCategory);
            this.site.Dispose();
        }

        protected static string U(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        protected static string Message(string html)
        {
            return WebUtility.HtmlDecode(Regex.Match(html, "class=\"message [a-z]+\">([^<]*)<").Groups[1].Value).Trim();
        }

        protected void Admin(string user, string query = "")
        {
            this.site.SignIn(user);
            this.site.Get("Sitefinity/Admin/Modules.aspx" + query);
        }

        protected void Follow(string id)
        {
            this.site.PostBack(this.site.Target(id));
        }

        /// <summary>Field IDs and values to form names and values.</summary>
        protected Dictionary<string, string> Fields(params string[] idsAndValues)
        {
            var fields = new Dictionary<string, string>();
            for (int i = 0; i < idsAndValues.Length; i += 2)
            {
                fields[this.site.Name(idsAndValues[i])] = idsAndValues[i + 1];
            }
            return fields;
        }

        /// <summary>The postback target, or else the form name, of a control in the grid row showing the text.</summary>
        protected string InRow(string text, string id)
        {
            string row = Regex.Matches(this.site.Html, "<tr>.*?</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(m => m.Value).First(r => Regex.IsMatch(r, ">\\s*" + Regex.Escape(text) + "\\s*<"));
            Match m2 = Regex.Match(row, "__doPostBack\\(&#39;([^&]*\\b" + id + ")&#39;|name=\"([^\"]*\\b" + id + ")\"");
            return m2.Groups[1].Success ? m2.Groups[1].Value : m2.Groups[2].Value;
        }

        protected void Rename(string from, string to)
        {
            this.site.PostBack(this.InRow(from, "btnSubmitRename"), new Dictionary<string, string> { { this.InRow(from, "tbCategoryName"), to } });
        }

        protected string Field(string id)
        {
            string name = Regex.Escape(this.site.Name(id));
            Match m = Regex.Match(this.site.Html, "<textarea[^>]*name=\"" + name + "\"[^>]*>\\r?\\n?(.*?)</textarea>|<input[^>]*value=\"([^\"]*)\"[^>]*name=\"" + name + "\"|<input[^>]*name=\"" + name + "\"[^>]*value=\"([^\"]*)\"", RegexOptions.Singleline);
            return WebUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value);
        }

        protected ICategory Category()
        {
            ICategory category = this.data.CreateCategory(U("Category "));
            this.data.SaveCategory(category);
            this.categories.Add(category.ID);
            return category;
        }

        protected IForum Forum(bool moderate = false)
        {
            IForum forum = this.data.CreateForum(Guid.Empty, U("Forum "), false, moderate, ForumStatus.Visible);
            this.data.SaveForum(forum);
            this.forums.Add(forum.ID);
            return forum;
        }

        protected IPost Thread(IForum forum, string content)
        {
            IPost thread = this.data.CreatePost();
            thread.ForumID = forum;
            thread.Title = U("Thread ");
            thread.Content = content;
            thread.Owner = "member";
            this.data.SavePost(thread);
            return thread;
        }

        protected IPost Reply(IPost thread, string content, PostStatus status)
        {
            IPost reply = this.data.CreatePost(thread);
            reply.Content = content;
            reply.Owner = "member";
            reply.Status = status;
            this.data.SavePost(reply);
            return reply;
        }
    }


    [CollectionDefinition("AdminRightsTests", DisableParallelization = true)]
    public class AdminRightsTestsCollection
    {
    }
}
