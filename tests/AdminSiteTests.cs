/*
 * End-to-end tests that sign in to the running example site through a SiteClient, click through
 * the admin modules page and the PostEditor page, and check both the returned HTML and the stored
 * data read back through a Seed. AdminSite gives each test class a Seed over the default data and
 * a SiteClient, plus helpers that open the admin page as a user, read the page message and find a
 * control's postback target inside the grid row that shows a given text. AdminSiteTests covers
 * forums, categories, threads, posts, providers and the post editor. AdminRightsTests edits the
 * provider rights and always restores the boxes checked before, in a finally block.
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
    /// The admin page (Sitefinity/Admin/Modules.aspx: the control panel and its command panel) and
    /// the PostEditor page, clicked through in the running example site.
    /// </summary>
    public class AdminSiteTests : AdminSite
    {
        [Fact]
        public void Forums_ACreatedForumIsListedInItsCategory_ItsSettingsChange_AndItIsDeleted()
        {
            // The category comes from the seed, but the forum is created through the page, so its
            // ID is looked up afterwards and added to seed.Forums by hand.
            ICategory category = this.seed.Category();
            string name = SiteClient.U("Forum ");
            this.Admin("admin", "?module=Forums&addNew=true");
            Assert.Contains("Forums &gt; New Forum", this.site.Html);
            // The create form is posted with the name, description, the category's ID as dropdown
            // value and the Locked status; the stored forum must carry all of them.
            this.site.PostBack(this.site.Target("createForumButton"), this.site.Fields("forumNameText", name, "forumDescriptionText", "about it",
                "ddlForumCategory", category.ID.ToString(), "ddlForumStatus", "Locked"));
            IForum forum = this.seed.Data.GetForums(category.ID, false).Cast<IForum>().Single();
            this.seed.Forums.Add(forum.ID);
            Assert.Equal(new object[] { name, "about it", ForumStatus.Locked }, new object[] { forum.Name, forum.Description, forum.Status });
            // The match runs from the category's h3 heading to the first closing table tag after
            // it, so the new name must appear in that category's own table and not just anywhere
            // on the page.
            Assert.Contains(name, Regex.Match(this.site.Html, "<h3>" + category.Name + "</h3>.*?</table>", RegexOptions.Singleline).Value);

            this.site.PostBack(this.InRow(name, "btnForumSettings"));
            Assert.Equal(name, this.site.Field("forumNameText"));
            // Choosing None in the category dropdown must leave the stored Category null, and the
            // two Yes/No lists map to the DenyAnonymous and ModeratePosts flags checked below.
            this.site.PostBack(this.site.Target("saveChangesButton"), this.site.Fields("forumNameText", name + "!", "ddlForumCategory", "None",
                "ddlForumStatus", "Visible", "denyAnonymous", "No", "moderatePosts", "Yes"));
            forum = this.seed.Data.GetForum(forum.ID);
            Assert.Equal(new object[] { name + "!", null, ForumStatus.Visible, false, true },
                new object[] { forum.Name, forum.Category, forum.Status, forum.DenyAnonymous, forum.ModeratePosts });
            Assert.Contains("Forums &gt; " + name + "!", this.site.Html);

            this.site.Follow("toAllForumsButton");
            // The delete button is found in the row of the renamed forum, since the old name is no
            // longer shown.
            this.site.PostBack(this.InRow(name + "!", "btnDeleteForum"));
            Assert.Null(this.seed.Data.GetForum(forum.ID));
            Assert.DoesNotContain(name, this.site.Html);
        }

        [Fact]
        public void Categories_AreCreatedRenamedAndDeleted_ADuplicateOrUncategorizedNameIsRefused()
        {
            // b ends with an apostrophe, a parenthesis, a semicolon and a double quote, which have
            // to survive inside the ToggleDiv onclick script of its row.
            string a = SiteClient.U("A "), b = SiteClient.U("B ") + "');\"x", c = SiteClient.U("C ");
            this.Admin("admin");
            this.site.Follow("allCategoriesButton");
            foreach (string name in new[] { a, b })
            {
                this.site.PostBack(this.site.Target("btnCreateCategory"), this.site.Fields("categoryName", name));
            }
            // Only the two names just created are picked out, because the store may hold other
            // categories.
            ICategory[] stored = this.seed.Data.GetCategories().Cast<ICategory>().Where(x => x.Name == a || x.Name == b).ToArray();
            this.seed.Categories.AddRange(stored.Select(x => x.ID));
            Assert.Equal(2, stored.Length);
            // The onclick of b's row is found through the start of b, which has no characters the
            // page would encode.
            string toggle = Regex.Match(this.site.Html, "onclick=\"(ToggleDiv[^\"]*" + b.Substring(0, 34) + "[^\"]*)\"").Groups[1].Value;
            // After decoding, the onclick must be one ToggleDiv call whose single-quoted argument
            // holds only non-quote, non-backslash characters or backslash escapes, so b's own
            // apostrophe and parenthesis cannot end the string early.
            Assert.Matches("^ToggleDiv\\('([^'\\\\]|\\\\.)*'\\); return false;$", WebUtility.HtmlDecode(toggle));
            this.site.PostBack(this.site.Target("btnCreateCategory"), this.site.Fields("categoryName", a));
            Assert.Equal("This category already exists.", Message(this.site.Html));
            this.site.PostBack(this.site.Target("btnCreateCategory"), this.site.Fields("categoryName", "UnCategorized"));
            Assert.Equal("Uncategorized", Message(this.site.Html));
            Assert.DoesNotContain(this.seed.Data.GetCategories().Cast<ICategory>(), x => x.Name.ToLower() == "uncategorized");

            // Rename posts the row's rename button with the row's text box set to the new name;
            // the page answers with the message checked on the next line.
            this.Rename(a, c);
            Assert.Equal("Forum renamed successfully.", Message(this.site.Html));
            Guid id = stored.Single(x => x.Name == a).ID;
            Assert.Equal(c, this.seed.Data.GetCategory(id).Name);
            this.Rename(c, b);
            Assert.Equal("This category already exists.", Message(this.site.Html));
            // Renaming to an existing name or to the reserved name is refused, so after both
            // attempts the stored name is still c.
            this.Rename(c, "uncategorized");
            Assert.Equal("Uncategorized", Message(this.site.Html));
            Assert.Equal(c, this.seed.Data.GetCategory(id).Name);

            this.site.PostBack(this.InRow(c, "btnDeleteCategory"));
            Assert.Null(this.seed.Data.GetCategory(id));
            Assert.DoesNotContain(c, this.site.Html);
        }

        [Fact]
        public void AForumsThreads_ANewThreadIsSaved_AndDeletedFromTheList_OpenedFromALinkWithId()
        {
            IForum forum = this.seed.Forum();
            // The title holds markup: it is stored as typed, but every place the page shows it
            // must carry the HTML-encoded form kept in shown.
            string title = "<i>" + SiteClient.U("Thread ") + "</i>", shown = WebUtility.HtmlEncode(title);
            this.Admin("admin", "?module=Forums&id=" + forum.ID);
            Assert.Contains("Forums &gt; " + forum.Name, this.site.Html);

            this.site.Follow("newThreadButton");
            this.site.PostBack(this.site.Target("saveButton1"), this.site.Fields("tbThreadTitle", title, "postEditor", "first words"));
            IPost thread = this.seed.Data.GetForumThreads(forum.ID, false).Cast<IPost>().Single();
            Assert.Equal(new object[] { title, "first words", "admin", PostStatus.ThreadVisible }, new object[] { thread.Title, thread.Content, thread.Owner, thread.Status });
            Assert.Contains("Forums &gt; " + forum.Name + " &gt; " + shown, this.site.Html);
            Assert.Contains("<h2>" + shown + "</h2>", this.site.Html);

            this.site.Follow("btnToAllThreads");
            this.site.PostBack(this.InRow(shown, "btnDeleteThread"));
            Assert.Empty(this.seed.Data.GetForumThreads(forum.ID, false));
            Assert.DoesNotContain(shown, this.site.Html);
        }

        [Fact]
        public void AThreadsPosts_StatusEditOfPostAndThread_ReplyWithQuote_AndDelete_OpenedFromALinkWithTid()
        {
            IForum forum = this.seed.Forum();
            IPost thread = this.seed.Thread(forum, "member", content: "first words");
            IPost plain = this.seed.Reply(thread, "member", PostStatus.PostVisible, content: "plain words");
            // Opening the admin page with tid shows the thread's posts directly; the provider
            // parameter names the default provider explicitly.
            this.Admin("admin", "?module=Forums&id=" + forum.ID + "&tid=" + thread.ID + "&provider=Forums");
            Assert.Contains("plain words", this.site.Html);
            foreach (string status in new[] { "Locked", "Visible", "Hidden" })
            {
                // The status dropdown posts back by its form name; each choice is stored as the
                // Thread-prefixed enum value, so Locked must read back as ThreadLocked.
                this.site.PostBack(this.site.Name("ddlThreadStatus"), this.site.Fields("ddlThreadStatus", status));
                Assert.Equal("Thread" + status, this.seed.Data.GetPost(thread.ID).Status.ToString());
                Assert.Equal(status != "Locked", this.site.Html.Contains("replyToThread&#39;"));
            }

            this.site.Follow("btnEdit");
            Assert.Equal("plain words", this.site.Field("postEditor"));
            this.site.PostBack(this.site.Target("saveButton2"), this.site.Fields("postEditor", "edited words"));
            Assert.Equal("edited words", this.seed.Data.GetPost(plain.ID).Content);

            this.site.Follow("editThread");
            Assert.Equal(new[] { thread.Title, "first words" }, new[] { this.site.Field("tbThreadTitle"), this.site.Field("postEditor") });
            this.site.PostBack(this.site.Target("saveButton2"), this.site.Fields("tbThreadTitle", "Renamed", "postEditor", "first words!"));
            thread = this.seed.Data.GetPost(thread.ID);
            Assert.Equal(new object[] { "Renamed", "first words!", PostStatus.ThreadHidden }, new object[] { thread.Title, thread.Content, thread.Status });

            this.site.Follow("replyToThread");
            Assert.Contains("<blockquote>first words!</blockquote>", this.site.Field("tbQuote"));
            this.site.PostBack(this.site.Target("saveButton1"), this.site.Fields("postEditor", "quoting words"));
            IPost quoting = this.seed.Data.GetPosts(thread.ID, false, false).Cast<IPost>().Single(p => p.ID != plain.ID);
            // The saved reply stores the quote inside a quote div, with the typed text following
            // after it.
            Assert.Matches("^<div class=\"quote\">.*<blockquote>first words!</blockquote></div>quoting words$", quoting.Content);

            // Following btnDelete removes the plain reply, while the quoting reply stays on the
            // page.
            this.site.Follow("btnDelete");
            Assert.Null(this.seed.Data.GetPost(plain.ID));
            Assert.DoesNotContain("edited words", this.site.Html);
            Assert.Contains("quoting words", this.site.Html);
        }

        [Fact]
        public void AHeldReply_IsShownOnTheAdminPage_ItsStatusButtonShowsAndHidesIt_AndTheAdminsReplyIsHeld()
        {
            // In a moderated forum a reply created without a user is stored hidden, as the next
            // assertion requires.
            IPost thread = this.seed.Thread(this.seed.Forum(moderate: true), "member");
            IPost held = this.seed.Reply(thread, content: "held words");
            Assert.Equal(PostStatus.PostHidden, held.Status);

            this.Admin("admin", "?tid=" + thread.ID);
            Assert.Contains("held words", this.site.Html);
            // Each follow of btnStatus flips the reply between PostVisible and PostHidden.
            this.site.Follow("btnStatus");
            Assert.Equal(PostStatus.PostVisible, this.seed.Data.GetPost(held.ID).Status);
            this.site.Follow("btnStatus");
            Assert.Equal(PostStatus.PostHidden, this.seed.Data.GetPost(held.ID).Status);

            this.site.Follow("replyToThread");
            this.site.PostBack(this.site.Target("saveButton1"), this.site.Fields("postEditor", "admin words"));
            // Even the admin's own reply in a moderated forum is held; EndsWith is used because a
            // reply's content may carry a quote in front of the typed text.
            Assert.Equal(PostStatus.PostHidden, this.seed.Data.GetPosts(thread.ID, false, false).Cast<IPost>().Single(p => p.Content.EndsWith("admin words")).Status);
        }

        [Fact]
        public void CommandPanel_SwitchesToTheOtherProvider_AndGivesItsForumsCategoriesPermissionsAndForumCommands()
        {
            // Without signing in, the admin page redirects to the login page.
            this.site.Get("Sitefinity/Admin/Modules.aspx");
            Assert.Equal("/Login.aspx", this.site.Url.AbsolutePath);
            string name = SiteClient.U("Support ");
            this.Admin("admin");
            // Switching the providers dropdown posts back, and the forum created next goes to the
            // Support provider's store, not the default one.
            this.site.PostBack(this.site.Name("providersList"), this.site.Fields("providersList", "Support"));
            this.site.PostBack(this.site.Target("createForumButton"), this.site.Fields("forumNameText", name));
            // A second Seed over the support application reads the Support store, records the new
            // forum there and shows it is absent from the default store.
            using (var support = new Seed(SiteClient.Data("/example-support")))
            {
                support.Forums.Add(support.Data.GetForums(false).Cast<IForum>().Single(f => f.Name == name).ID);
                Assert.DoesNotContain(this.seed.Data.GetForums(false).Cast<IForum>(), f => f.Name == name);
                this.site.PostBack(this.InRow(name, "btnOpenForum"));
                this.site.Follow("forumSettingsButton");
                Assert.Equal(name, this.site.Field("forumNameText"));
                this.site.Follow("allThreadsButton");
                Assert.Contains("Forums &gt; " + name, this.site.Html);
                this.site.Follow("toAllForumsButton");
                // After going back to all forums, the providers dropdown must still have Support
                // selected.
                Assert.Matches("<option selected=\"selected\" value=\"Support\">", this.site.Html);
                this.site.Follow("allCategoriesButton");
                Assert.Contains("Forums &gt; Categories", this.site.Html);
                this.site.Follow("permissionsButton");
                Assert.Contains("Forums &gt; Permissions", this.site.Html);
                this.site.Follow("allForumsButton");
                Assert.Contains(name, this.site.Html);
            }
        }

        [Fact]
        public void BuiltInTemplates_OfTheCommandPanelAndTheNewForumForm_CreateAForumAndGiveItsCommands()
        {
            string name = SiteClient.U("Plain ");
            using (var plain = new Seed(SiteClient.Data("/example-plain")))
            {
                // The provider is chosen by the query string here; the new forum is posted with no
                // category, so its Category must read back null.
                this.Admin("admin", "?provider=Plain&addNew=true");
                this.site.PostBack(this.site.Target("createForumButton"), this.site.Fields("forumNameText", name, "ddlForumStatus", "Hidden"));
                IForum forum = plain.Data.GetForums(false).Cast<IForum>().Single(f => f.Name == name);
                plain.Forums.Add(forum.ID);
                Assert.Equal(new object[] { null, ForumStatus.Hidden }, new object[] { forum.Category, forum.Status });
                this.site.PostBack(this.InRow(name, "btnOpenForum"));
                this.site.Follow("forumSettingsButton");
                Assert.Equal(name, this.site.Field("forumNameText"));
                this.site.Follow("toAllForumsButton");
                this.site.Follow("allCategoriesButton");
                Assert.Contains("Forums &gt; Categories", this.site.Html);
            }
        }

        /// <summary>
        /// Runs once per provider, each with its own Seed over that provider's application.
        /// </summary>
        [Theory]
        [InlineData("Forums", "/example")]
        [InlineData("Plain", "/example-plain")]
        public void PostEditorPage_StartsAThreadInAForum_RepliesToIt_AndEditsAPost(string provider, string application)
        {
            using (var seed = new Seed(SiteClient.Data(application)))
            {
                IForum forum = seed.Forum();
                this.site.SignIn("admin");
                this.site.Get("PostEditor.aspx?provider=" + provider + "&forum=" + forum.ID);
                this.site.PostBack(this.site.Target("saveButton"), this.site.Fields("tbTitle", "Editor thread", "content", "thread words"));
                IPost thread = seed.Data.GetForumThreads(forum.ID, false).Cast<IPost>().Single();
                // The author IP is the loopback address because the test reaches the site from the
                // same machine.
                Assert.Equal(new[] { "Editor thread", "thread words", "admin", "127.0.0.1" }, new[] { thread.Title, thread.Content, thread.Owner, thread.AuthorIP });
                Assert.Contains("The post is saved.", this.site.Html);

                this.site.Get("PostEditor.aspx?provider=" + provider + "&parent=" + thread.ID);
                // A reply form, opened with parent, has no title box.
                Assert.DoesNotContain("tbTitle", this.site.Html);
                this.site.PostBack(this.site.Target("saveButton"), this.site.Fields("content", "reply words"));
                IPost reply = seed.Data.GetPosts(thread.ID, false, false).Cast<IPost>().Single();
                // The reply must point at the thread as parent and at the thread's forum.
                Assert.Equal(new object[] { "reply words", thread.ID, forum.ID }, new object[] { reply.Content, reply.Parent.ID, reply.ForumID.ID });

                // Opening with post loads an existing post; a thread loads both its title and its
                // content.
                this.site.Get("PostEditor.aspx?provider=" + provider + "&post=" + thread.ID);
                Assert.Equal(new[] { "Editor thread", "thread words" }, new[] { this.site.Field("tbTitle"), this.site.Field("content") });
                this.site.PostBack(this.site.Target("saveButton"), this.site.Fields("tbTitle", "Edited thread", "content", "edited words"));
                thread = seed.Data.GetPost(thread.ID);
                Assert.Equal(new[] { "Edited thread", "edited words" }, new[] { thread.Title, thread.Content });
            }
        }
    }

    /// <summary>
    /// The rights editor and the rights' rules. These change the site's rights, so they run alone,
    /// and put the rights back as they found them.
    /// </summary>
    public class AdminRightsTests : AdminSite
    {
        [Fact]
        public void RightsEditor_SavesEachRolesRights_OnlyChangePermissionsLetsThemBeEdited_AndAnAdministratorPassesEveryCheck()
        {
            // With no boxes given, SetRights clears every box of the Support rights and returns
            // those that were checked, for the finally block to restore.
            string[] before = this.SetRights("Support");
            try
            {
                // With every right cleared, the administrator still sees the save button and the
                // create button.
                Assert.Contains("saveRights", this.site.Html);
                Assert.Contains("createNewButton", this.site.Get("Sitefinity/Admin/Modules.aspx?provider=Support"));
                this.SetRights("Support", "Members_View", "Members_Create");
                Assert.Equal("Permissions successfully changed!", Message(this.site.Html));
                Assert.Matches("Members_View\" checked=\"checked\"", this.site.Html);
                Assert.DoesNotMatch("Members_Modify\" checked=\"checked\"", this.site.Html);

                this.Admin("member", "?provider=Support");
                this.site.Follow("permissionsButton");
                // The member sees the saved rights as disabled boxes and gets no save button,
                // because the member lacks ChangePermissions.
                Assert.Matches("Members_Create\" disabled=\"disabled\" checked=\"checked\"", this.site.Html);
                Assert.DoesNotContain("saveRights", this.site.Html);

                // Granting ChangePermissions to members is enough to give the member the save
                // button.
                this.SetRights("Support", "Members_View", "Members_ChangePermissions");
                this.Admin("member", "?provider=Support");
                this.site.Follow("permissionsButton");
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
            IForum forum = this.seed.Forum();
            string[] before = this.SetRights("Forums");
            try
            {
                // Runs the member's create checks once with all rights cleared and once with
                // Create granted.
                this.Member(forum, false);
                this.SetRights("Forums", "Members_View", "Members_Create");
                this.Member(forum, true);
            }
            finally
            {
                this.SetRights("Forums", before);
            }
        }

        /// <summary>
        /// Checks each entry point for creating: the admin forum list, the new-forum form, a
        /// forum's thread list, the public forum page and the post editor, each showing its button
        /// or its refusal.
        /// </summary>
        private void Member(IForum forum, bool create)
        {
            this.Admin("member", "?provider=Forums");
            Assert.Equal(create, this.site.Html.Contains("createNewButton"));
            this.site.Get("Sitefinity/Admin/Modules.aspx?provider=Forums&addNew=true");
            Assert.Equal(!create, this.site.Html.Contains("You do not have permissions to create a forum!"));
            this.site.Get("Sitefinity/Admin/Modules.aspx?provider=Forums&id=" + forum.ID);
            Assert.Equal(create, this.site.Html.Contains("newThreadButton"));
            // The refusal must be a createNewEmpty element with no href before its closing
            // bracket, so it is shown as text, not as a link.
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
            this.site.Follow("permissionsButton");
            // Group 1 is each rights box's full form name, group 2 its last segment after
            // PermissionSet1$, group 3 present only when the box is checked.
            var all = Regex.Matches(this.site.Html, "name=\"([^\"]*PermissionSet1\\$(\\w+))\"( checked)?").Cast<Match>().ToList();
            // The save is skipped only when no box is wanted and none is checked, the one case
            // where the page already matches.
            if (boxes.Length > 0 || all.Any(m => m.Groups[3].Success))
            {
                // Every box is sent: on for the requested names, null for the rest.
                this.site.Click(this.site.Name("saveRights"), all.ToDictionary(m => m.Groups[1].Value, m => boxes.Contains(m.Groups[2].Value) ? "on" : null));
            }
            // The result is read from the page loaded before the save, so it lists the boxes
            // checked before this call.
            return all.Where(m => m.Groups[3].Success).Select(m => m.Groups[2].Value).ToArray();
        }
    }

    /// <summary>Helpers of the admin site tests: the admin page, grid rows and seeded data.</summary>
    public abstract class AdminSite : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so every test
        /// gets its own Seed and SiteClient.
        /// </summary>
        protected readonly Seed seed = new Seed(SiteClient.Data());
        protected readonly SiteClient site = new SiteClient();

        public void Dispose()
        {
            this.seed.Dispose();
            this.site.Dispose();
        }

        protected static string Message(string html)
        {
            // Matches the first element whose class is message followed by a mode, as
            // MessageControl renders it; with no such element the result is empty.
            return WebUtility.HtmlDecode(Regex.Match(html, "class=\"message [a-z]+\">([^<]*)<").Groups[1].Value).Trim();
        }

        protected void Admin(string user, string query = "")
        {
            this.site.SignIn(user);
            this.site.Get("Sitefinity/Admin/Modules.aspx" + query);
        }

        /// <summary>The postback target, or else the form name, of a control in the grid row showing the text.</summary>
        protected string InRow(string text, string id)
        {
            // Looks only in the row showing the text; the first alternative takes a link's
            // HTML-encoded __doPostBack target ending in the id, the second the name attribute of
            // an input ending in it.
            Match m = Regex.Match(this.site.Row(text), "__doPostBack\\(&#39;([^&]*\\b" + id + ")&#39;|name=\"([^\"]*\\b" + id + ")\"");
            // When neither alternative matches, the empty group 2 value is returned.
            return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
        }

        protected void Rename(string from, string to)
        {
            // The button and the text box are both taken from the row of the old name, and the
            // text box's form name carries the new name.
            this.site.PostBack(this.InRow(from, "btnSubmitRename"), new Dictionary<string, string> { { this.InRow(from, "tbCategoryName"), to } });
        }
    }
}
