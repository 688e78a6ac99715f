/*
 * Exercises ForumManager and ForumProvider directly against the PostgreSQL-backed "Forums"
 * provider and a second provider named "Second". Seeds create categories, forums, threads and
 * replies, with creation times offset in minutes from one fixed day, so orderings can be asserted
 * exactly. Ids turns any returned list into its IDs, so results can be compared as arrays. Dispose
 * removes the seeded data through the Seeds and deletes the test's variable row with a direct SQL
 * command.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using Npgsql;
using Xunit;

namespace Telerik.Forums.Tests
{
    /// <summary>
    /// The data job through ForumManager against the database provider (example/db.sh starts the database).
    /// </summary>
    public class DataTests : IDisposable
    {
        /// <summary>
        /// The manager most tests read through. Its Provider also backs the seed built in the
        /// constructor.
        /// </summary>
        private readonly ForumManager m = new ForumManager("Forums");
        private readonly Seed seed;
        /// <summary>
        /// A separate provider with its own Seed, used to show that categories and variables stay
        /// apart between applications.
        /// </summary>
        private readonly Seed second = new Seed(new ForumManager("Second").Provider);
        /// <summary>
        /// A name held for the whole test, so the variable rows written by the providers test can
        /// be deleted by that name in Dispose.
        /// </summary>
        private readonly string variable = SiteClient.U("V");
        /// <summary>
        /// A fixed base day: the thread and reply helpers add minutes to it, so each post's
        /// creation time, and hence its order, is known exactly.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2001, 2, 3);

        public DataTests()
        {
            // Set here and not in the field initializer because a C# field initializer may not
            // read the instance field m.
            this.seed = new Seed(this.m.Provider);
        }

        public void Dispose()
        {
            this.seed.Dispose();
            this.second.Dispose();
            // The variable rows are deleted by name alone, through the "Forums" connection string,
            // so the rows that both providers wrote under this name go. The name is passed as a
            // parameter.
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Forums"].ConnectionString))
            using (var command = new NpgsqlCommand("DELETE FROM forum_variables WHERE name = @name", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("name", this.variable);
                command.ExecuteNonQuery();
            }
        }

        private static Guid[] Ids(IList items)
        {
            // Checks IPost, then IForum, and casts anything else to ICategory, so an element of
            // any other type throws InvalidCastException.
            return items.Cast<object>().Select(i => i is IPost ? ((IPost)i).ID : i is IForum ? ((IForum)i).ID : ((ICategory)i).ID).ToArray();
        }

        private IPost Thread(IForum f, int minute = 0, PostStatus status = PostStatus.ThreadVisible, string owner = null)
        {
            // Threads are created with the given owner (none by default) at Day plus the given
            // minutes. They are visible unless a status is given.
            return this.seed.Thread(f, owner, status, Day.AddMinutes(minute));
        }

        private IPost Reply(IPost parent, int minute = 0, PostStatus status = PostStatus.PostVisible)
        {
            // Replies have no owner, so GetPostsByAuthor only ever finds the threads created with
            // an owner.
            return this.seed.Reply(parent, null, status, Day.AddMinutes(minute));
        }

        [Fact]
        public void CategoryForumThreadReply_ReadBack()
        {
            ICategory c = this.seed.Category();
            IForum f = this.seed.Forum(c);
            IPost t = Thread(f);
            IPost r = Reply(t, 1);

            Assert.Equal(c.Name, m.GetCategory(c.ID).Name);
            Assert.Equal(new[] { f.ID }, Ids(m.GetCategory(c.ID).Forums));
            Assert.Equal(c.ID, m.GetForum(f.ID).Category.ID);
            // The returned forum must carry the given category and name, DenyAnonymous true from
            // the first flag, and Visible status.
            IForum made = m.CreateForum(c, "Made", true, false);
            Assert.Equal(new object[] { c.ID, "Made", true, ForumStatus.Visible }, new object[] { made.Category.ID, made.Name, made.DenyAnonymous, made.Status });
            Assert.Equal(new[] { t.ID }, Ids(m.GetForumThreads(f.ID, false)));
            // GetPosts on a thread lists only its replies, not the thread post itself, so index 0
            // is the single reply r.
            IPost read = (IPost)m.GetPosts(t.ID, false, false)[0];
            Assert.Equal(r.Content, read.Content);
            Assert.Equal(t.Title, read.Thread.Title);
            Assert.Equal(f.ID, read.ForumID.ID);

            // Save after a change updates the same row.
            c.Name = SiteClient.U("Renamed");
            m.SaveCategory(c);
            Assert.Equal(c.Name, m.GetCategory(c.ID).Name);
            // A Guid that matches no row gives null, not an exception.
            Assert.Null(m.GetCategory(Guid.NewGuid()));
        }

        [Fact]
        public void Reply_TakesParentsForumAndThread()
        {
            IForum f = this.seed.Forum();
            IPost t = Thread(f);
            IPost r1 = Reply(t, 1);
            IPost r2 = Reply(r1, 2);

            // Set the way the controls do: parent given, thread and forum wrong or missing.
            IPost r3 = m.CreatePost();
            // A different, freshly seeded forum is set on r3 on purpose. The save must replace it
            // with the forum of r3's parent.
            r3.ForumID = this.seed.Forum();
            r3.Parent = m.GetPost(r2.ID);
            r3.DateCreated = Day.AddMinutes(3);
            r3.Status = PostStatus.PostVisible;
            m.SavePost(r3);

            // The thread post is the root: it has no Thread and no Parent of its own.
            Assert.Null(m.GetPost(t.ID).Thread);
            Assert.Null(m.GetPost(t.ID).Parent);
            foreach (IPost r in new[] { r1, r2, r3 })
            {
                IPost read = m.GetPost(r.ID);
                Assert.Equal(t.ID, read.Thread.ID);
                Assert.Equal(f.ID, read.ForumID.ID);
            }
            // Parent is kept as given: r3 stays under r2, while its Thread points to the root t.
            Assert.Equal(r2.ID, m.GetPost(r3.ID).Parent.ID);
            // Checked on the object held in memory, not one read back, so SavePost has set Thread
            // on r3 itself.
            Assert.Equal(t.ID, r3.Thread.ID);
            // The replies of every depth come back in creation order (minutes 1, 2, 3). The forum
            // that was wrongly set on r3 gets no thread.
            Assert.Equal(new[] { r1.ID, r2.ID, r3.ID }, Ids(m.GetPosts(t.ID, false, false)));
            Assert.Equal(new[] { t.ID }, Ids(m.GetForumThreads(f.ID, false)));
        }

        [Fact]
        public void HiddenAndVisibleFilters()
        {
            ICategory c = this.seed.Category();
            IForum visible = this.seed.Forum(c);
            IForum hidden = this.seed.Forum(c, ForumStatus.Hidden);
            // A hidden forum with no category, for the uncategorized queries.
            IForum loose = this.seed.Forum(null, ForumStatus.Hidden);

            // With true, hidden forums are left out. Of the two forums in category c, only the
            // visible one stays.
            Assert.Equal(new[] { visible.ID }, Ids(m.GetForums(c.ID, true)));
            Assert.Equal(2, m.GetForums(c.ID, false).Count);
            Assert.Equal(new[] { visible.ID }, Ids(m.GetForums(new[] { visible.ID, hidden.ID }, true)));
            Assert.DoesNotContain(hidden.ID, Ids(m.GetForums(true)));
            Assert.Contains(hidden.ID, Ids(m.GetForums(false)));
            Assert.DoesNotContain(loose.ID, Ids(m.GetForumsUncategorized(true)));
            Assert.Contains(loose.ID, Ids(m.GetForumsUncategorized(false)));

            IPost t = Thread(visible, 0, PostStatus.ThreadHidden);
            IPost shown = Thread(visible, 1);
            IPost r = Reply(shown, 2);
            Reply(shown, 3, PostStatus.PostHidden);
            Reply(t, 4);
            // What a visitor may read: no hidden post, nothing in a hidden thread.
            Assert.Equal(new[] { r.ID, shown.ID }, Ids(m.GetForumPosts(visible.ID)));
            Assert.Equal(new[] { shown.ID }, Ids(m.GetForumThreads(visible.ID, true)));
            Assert.Equal(2, m.GetForumThreads(visible.ID, false).Count);
            // The third argument keeps only visible replies, so the hidden reply drops out. With
            // false, both replies are counted.
            Assert.Equal(new[] { r.ID }, Ids(m.GetPosts(shown.ID, false, true)));
            Assert.Equal(2, m.GetPosts(shown.ID, false, false).Count);
        }

        [Fact]
        public void Ordering_NewestFirst_AndMaxAll()
        {
            IForum f = this.seed.Forum();
            string owner = SiteClient.U("O");
            IPost t1 = Thread(f, 0, owner: owner);
            IPost t2 = Thread(f, 10, owner: owner);
            IPost r1 = Reply(t1, 20);
            IPost r2 = Reply(t1, 30);

            // Threads are listed newest first: t2 at minute 10 comes before t1 at minute 0.
            Assert.Equal(new[] { t2.ID, t1.ID }, Ids(m.GetForumThreads(f.ID, false)));
            // Replies come oldest first by default, r1 at minute 20 and then r2 at minute 30. A
            // second argument of true reverses that order.
            Assert.Equal(new[] { r1.ID, r2.ID }, Ids(m.GetPosts(t1.ID, false, false)));
            Assert.Equal(new[] { r2.ID, r1.ID }, Ids(m.GetPosts(t1.ID, true, false)));
            // GetForumPosts and Forum.Posts mix threads and replies into one list, newest first:
            // r2 (30), r1 (20), t2 (10), t1 (0).
            Assert.Equal(new[] { r2.ID, r1.ID, t2.ID, t1.ID }, Ids(m.GetForumPosts(f.ID)));
            Assert.Equal(new[] { r2.ID, r1.ID, t2.ID, t1.ID }, Ids(m.GetForum(f.ID).Posts));
            Assert.Equal(new[] { t2.ID, t1.ID }, Ids(m.GetPostsByAuthor(owner)));

            // The posts lie on a day in 2001, so t1 is found in the list only because minus one
            // lifts the count limit.
            IList recent = m.GetRecentPosts(0, -1);
            DateTime[] dates = recent.Cast<IPost>().Select(p => p.DateCreated).ToArray();
            Assert.Equal(dates.OrderByDescending(d => d), dates);
            Assert.Contains(t1.ID, Ids(recent));
            // Other rows in the database fill this page, so exactly two posts come back.
            Assert.Equal(2, m.GetRecentPosts(1, 2).Count);

            IList forums = m.GetRecentForums(0, -1);
            Assert.Contains(f.ID, Ids(forums));
            dates = forums.Cast<IForum>().Select(x => x.DateCreated).ToArray();
            Assert.Equal(dates.OrderByDescending(d => d), dates);
            Assert.Single(m.GetRecentForums(0, 1));

            string suffix = SiteClient.U("");
            ICategory a = this.seed.Category("A" + suffix);
            ICategory b = this.seed.Category("B" + suffix);
            // The shared suffix sorts "A"+suffix before "B"+suffix. Filtering to the two IDs keeps
            // other categories in the database from affecting the comparison.
            Assert.Equal(new[] { a.ID, b.ID }, Ids(m.GetCategories()).Where(id => id == a.ID || id == b.ID));
            Assert.Equal(new[] { b.ID, a.ID }, Ids(m.GetCategories("Name DESC")).Where(id => id == a.ID || id == b.ID));
            // The IDs are asked for as b, a but come back as a, b, in name order, not in the order
            // given.
            Assert.Equal(new[] { a.ID, b.ID }, Ids(m.GetCategoriesByIds(b.ID, a.ID)));
        }

        [Fact]
        public void Deletes_Cascade()
        {
            ICategory c = this.seed.Category();
            IForum f1 = this.seed.Forum(c);
            IForum f2 = this.seed.Forum();
            IPost t1 = Thread(f1);
            IPost r1 = Reply(t1, 1);
            IPost t2 = Thread(f1, 2);
            IPost t3 = Thread(f2);
            IPost r3 = Reply(Reply(t3, 1), 2);

            // Deleting a thread takes its reply with it and leaves the sibling thread t2.
            m.DeletePost(t1.ID);
            Assert.Null(m.GetPost(r1.ID));
            Assert.NotNull(m.GetPost(t2.ID));

            // Deleting an uncategorized forum removes its thread and the reply nested two levels
            // down.
            m.DeleteForum(f2.ID);
            Assert.Null(m.GetPost(r3.ID));
            Assert.Null(m.GetPost(t3.ID));

            // Deleting a category removes its forum f1 and f1's remaining thread t2.
            m.DeleteCategory(c.ID);
            Assert.Null(m.GetCategory(c.ID));
            Assert.Null(m.GetForum(f1.ID));
            Assert.Null(m.GetPost(t2.ID));
        }

        [Fact]
        public void DuplicateCategoryName_IsDbException()
        {
            ICategory c = this.seed.Category();
            // A new category with a taken name fails on save. ThrowsAny accepts any subtype of
            // DbException, such as the one Npgsql throws.
            Assert.ThrowsAny<DbException>(() => m.SaveCategory(m.CreateCategory(c.Name)));
            ICategory other = this.seed.Category();
            other.Name = c.Name;
            // Renaming an existing category to a taken name fails the same way as creating one.
            Assert.ThrowsAny<DbException>(() => m.SaveCategory(other));
        }

        [Fact]
        public void Providers_KeepRowsAndVariablesApart()
        {
            ForumProvider second = this.second.Data;
            Assert.Equal("/forums", m.Provider.Application);
            Assert.Equal("/second", second.Application);

            ICategory c = this.seed.Category();
            Assert.Null(second.GetCategory(c.ID));
            Assert.DoesNotContain(c.ID, Ids(second.GetCategories()));
            // The same name can be saved under the second provider, so names need only be unique
            // within one application.
            ICategory same = this.second.Category(c.Name);
            Assert.Equal(c.Name, second.GetCategory(same.ID).Name);
            Assert.Equal(c.Name, m.GetCategory(c.ID).Name);

            string name = this.variable;
            m.Provider.SetVariable(name, "first");
            Assert.Equal("first", m.Provider.GetVariable(name));
            // A variable set without the shared flag is seen only by the provider that set it. The
            // shared read (true) does not find it either.
            Assert.Null(second.GetVariable(name));
            Assert.Null(m.Provider.GetVariable(name, true));
            second.SetVariable(name, "shared", true);
            // A variable set with the shared flag by the second provider can be read in shared
            // mode through the first. The first provider's own value of "first" stays as it was.
            Assert.Equal("shared", m.Provider.GetVariable(name, true));
            Assert.Equal("first", m.Provider.GetVariable(name));
            m.Provider.SetVariable(name, "changed");
            // A later SetVariable overwrites the provider's own value, and GetVariable with false
            // reads that same value.
            Assert.Equal("changed", m.Provider.GetVariable(name, false));
        }
    }
}
