using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using Npgsql;
using NpgsqlTypes;

namespace Telerik.Forums.Data
{
	/// <summary>
	/// Stores forums, posts, categories and variables in the database tables of Schema.sql.
	/// Configuration attributes: connectionStringName (an entry of connectionStrings) and
	/// applicationName, which scopes every row so that several providers can share one database.
	/// </summary>
	public class PostgreSqlForumProvider : ForumProvider
	{
		private const string CategoryColumns = "id, name, description";
		private const string ForumColumns = "id, category_id, name, description, date_created, deny_anonymous, moderate_posts, status";
		private const string PostColumns = "id, forum_id, parent_id, thread_id, title, content, date_created, author_ip, owner, status";

		private string connectionString;
		private string applicationName;

		public override string Application
		{
			get
			{
				return this.applicationName;
			}
		}

		#region Configuration
		public override void Initialize(string name, NameValueCollection config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			if (string.IsNullOrEmpty(name))
			{
				name = "PostgreSqlForumProvider";
			}
			base.Initialize(name, config);

			string connectionStringName = config["connectionStringName"];
			if (string.IsNullOrEmpty(connectionStringName))
			{
				throw new ProviderException("The attribute 'connectionStringName' is missing or empty.");
			}
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];
			if (settings == null || string.IsNullOrEmpty(settings.ConnectionString))
			{
				throw new ProviderException("The connection string '" + connectionStringName + "' was not found or is empty.");
			}
			this.connectionString = settings.ConnectionString;

			this.applicationName = config["applicationName"];
			if (string.IsNullOrEmpty(this.applicationName))
			{
				this.applicationName = "/";
			}
		}
		#endregion

		#region Variables
		public override string GetVariable(string name)
		{
			return this.GetVariable(name, false);
		}

		/// <summary>
		/// A global variable is shared by every provider of every application; otherwise the value
		/// belongs to this provider's application.
		/// </summary>
		public override string GetVariable(string name, bool global)
		{
			object value = this.Scalar("SELECT value FROM forum_variables WHERE is_global = @global AND application = @scope AND name = @name",
				"global", global, "scope", global ? string.Empty : this.applicationName, "name", name);
			return value as string;
		}

		public override void SetVariable(string name, string value)
		{
			this.SetVariable(name, value, false);
		}

		public override void SetVariable(string name, string value, bool global)
		{
			this.Execute("INSERT INTO forum_variables (application, is_global, name, value) VALUES (@scope, @global, @name, @value) " +
				"ON CONFLICT (is_global, application, name) DO UPDATE SET value = EXCLUDED.value",
				"global", global, "scope", global ? string.Empty : this.applicationName, "name", name, "value", value);
		}
		#endregion

		#region Forum Members
		public override IForum CreateForum()
		{
			return new Forum(this);
		}

		public override IForum CreateForum(ICategory category, string name, bool denyAnonymous, bool moderatePosts, ForumStatus status)
		{
			Forum forum = this.NewForum(name, denyAnonymous, moderatePosts, status);
			forum.Category = category;
			return forum;
		}

		/// <summary>
		/// Guid.Empty leaves the forum uncategorized. Like the other overload, the forum is not saved.
		/// </summary>
		public override IForum CreateForum(Guid categoryID, string name, bool denyAnonymous, bool moderatePosts, ForumStatus status)
		{
			Forum forum = this.NewForum(name, denyAnonymous, moderatePosts, status);
			forum.CategoryKey = categoryID == Guid.Empty ? (Guid?)null : categoryID;
			return forum;
		}

		private Forum NewForum(string name, bool denyAnonymous, bool moderatePosts, ForumStatus status)
		{
			Forum forum = new Forum(this);
			forum.Name = name;
			forum.DenyAnonymous = denyAnonymous;
			forum.ModeratePosts = moderatePosts;
			forum.Status = status;
			return forum;
		}

		/// <summary>
		/// Inserts the forum, or updates the row with the same ID.
		/// </summary>
		public override void SaveForum(IForum forum)
		{
			if (forum == null)
			{
				throw new ArgumentNullException("forum");
			}
			Forum own = forum as Forum;
			Guid? categoryID = own != null ? own.CategoryKey : (forum.Category != null ? (Guid?)forum.Category.ID : null);
			this.Execute("INSERT INTO forum_forums (application, " + ForumColumns + ") " +
				"VALUES (@app, @id, @category, @name, @description, @date, @deny, @moderate, @status) " +
				"ON CONFLICT (application, id) DO UPDATE SET category_id = EXCLUDED.category_id, name = EXCLUDED.name, " +
				"description = EXCLUDED.description, date_created = EXCLUDED.date_created, deny_anonymous = EXCLUDED.deny_anonymous, " +
				"moderate_posts = EXCLUDED.moderate_posts, status = EXCLUDED.status",
				"id", forum.ID, "category", categoryID, "name", forum.Name ?? string.Empty, "description", forum.Description,
				"date", forum.DateCreated, "deny", forum.DenyAnonymous, "moderate", forum.ModeratePosts, "status", forum.Status.ToString());
		}

		public override void DeleteForum(IForum forum)
		{
			if (forum != null)
			{
				this.DeleteForum(forum.ID);
			}
		}

		/// <summary>
		/// The forum's posts go with it.
		/// </summary>
		public override void DeleteForum(Guid forumID)
		{
			this.Execute("DELETE FROM forum_forums WHERE application = @app AND id = @id", "id", forumID);
		}

		public override IForum GetForum(Guid forumID)
		{
			IList list = this.Query<IForum>(this.ReadForum, "SELECT " + ForumColumns + " FROM forum_forums WHERE application = @app AND id = @id", "id", forumID);
			return list.Count > 0 ? (IForum)list[0] : null;
		}

		public override IList GetForums(bool excludeHidden)
		{
			return this.SelectForums("TRUE", excludeHidden);
		}

		public override IList GetForums(Guid[] ids, bool excludeHidden)
		{
			return this.SelectForums("id = ANY(@ids)", excludeHidden, "ids", ids ?? new Guid[0]);
		}

		/// <summary>
		/// A null category gives the uncategorized forums.
		/// </summary>
		public override IList GetForums(ICategory category, bool excludeHidden)
		{
			return this.GetForums(category != null ? category.ID : Guid.Empty, excludeHidden);
		}

		/// <summary>
		/// Guid.Empty gives the uncategorized forums.
		/// </summary>
		public override IList GetForums(Guid categoryID, bool excludeHidden)
		{
			if (categoryID == Guid.Empty)
			{
				return this.GetForumsUncategorized(excludeHidden);
			}
			return this.SelectForums("category_id = @category", excludeHidden, "category", categoryID);
		}

		public override IList GetForumsUncategorized(bool excludeHidden)
		{
			return this.SelectForums("category_id IS NULL", excludeHidden);
		}

		/// <summary>
		/// Newest first; a negative max returns every forum from start on.
		/// </summary>
		public override IList GetRecentForums(int start, int max)
		{
			return this.Query<IForum>(this.ReadForum, "SELECT " + ForumColumns + " FROM forum_forums WHERE application = @app " +
				"ORDER BY date_created DESC, id OFFSET @start LIMIT @max", "start", Math.Max(start, 0), "max", Limit(max));
		}

		/// <summary>
		/// Forums matching the condition, sorted by name; excludeHidden drops ForumStatus.Hidden.
		/// </summary>
		private IList SelectForums(string condition, bool excludeHidden, params object[] parameters)
		{
			string sql = "SELECT " + ForumColumns + " FROM forum_forums WHERE application = @app AND " + condition;
			if (excludeHidden)
			{
				sql += " AND status <> @hidden";
				parameters = Append(parameters, "hidden", ForumStatus.Hidden.ToString());
			}
			return this.Query<IForum>(this.ReadForum, sql + " ORDER BY name, date_created", parameters);
		}

		private IForum ReadForum(NpgsqlDataReader reader)
		{
			Forum forum = new Forum(this);
			forum.ID = reader.GetGuid(0);
			forum.CategoryKey = NullableGuid(reader, 1);
			forum.Name = reader.GetString(2);
			forum.Description = NullableString(reader, 3);
			forum.DateCreated = reader.GetDateTime(4);
			forum.DenyAnonymous = reader.GetBoolean(5);
			forum.ModeratePosts = reader.GetBoolean(6);
			forum.Status = (ForumStatus)Enum.Parse(typeof(ForumStatus), reader.GetString(7));
			return forum;
		}
		#endregion

		#region Post Members
		/// <summary>
		/// A new, unsaved thread.
		/// </summary>
		public override IPost CreatePost()
		{
			return new Post(this);
		}

		/// <summary>
		/// Guid.Empty gives a new thread; any other ID must be an existing post.
		/// </summary>
		public override IPost CreatePost(Guid parentID)
		{
			if (parentID == Guid.Empty)
			{
				return this.CreatePost();
			}
			IPost parent = this.GetPost(parentID);
			if (parent == null)
			{
				throw new ArgumentException("There is no post with ID " + parentID + ".", "parentID");
			}
			return this.CreatePost(parent);
		}

		/// <summary>
		/// A new, unsaved reply under parent, in the parent's forum and thread (the parent itself
		/// when it is a thread). A null parent gives a new thread.
		/// </summary>
		public override IPost CreatePost(IPost parent)
		{
			Post post = new Post(this);
			if (parent != null)
			{
				post.Parent = parent;
				post.Thread = parent.Thread ?? parent;
				post.ForumID = parent.ForumID;
				post.Status = post.ForumID != null && post.ForumID.ModeratePosts ? PostStatus.PostHidden : PostStatus.PostVisible;
			}
			return post;
		}

		/// <summary>
		/// Inserts the post, or updates the row with the same ID. A post with a parent is stored in
		/// the parent's forum and thread, and the post object is updated to match; a post without a
		/// parent is a thread and has no Thread.
		/// </summary>
		public override void SavePost(IPost post)
		{
			if (post == null)
			{
				throw new ArgumentNullException("post");
			}
			Guid? forumID;
			Guid? parentID;
			Guid? threadID;
			Post own = post as Post;
			Post ownParent = post.Parent as Post;
			if (ownParent != null)
			{
				parentID = ownParent.ID;
				threadID = ownParent.ThreadKey ?? ownParent.ID;
				forumID = ownParent.ForumKey;
			}
			else if (post.Parent != null)
			{
				parentID = post.Parent.ID;
				threadID = post.Parent.Thread != null ? post.Parent.Thread.ID : post.Parent.ID;
				forumID = post.Parent.ForumID != null ? (Guid?)post.Parent.ForumID.ID : null;
			}
			else
			{
				parentID = null;
				threadID = null;
				forumID = own != null ? own.ForumKey : (post.ForumID != null ? (Guid?)post.ForumID.ID : null);
			}
			if (!forumID.HasValue)
			{
				throw new ArgumentException("The post has no forum.", "post");
			}

			this.Execute("INSERT INTO forum_posts (application, " + PostColumns + ") " +
				"VALUES (@app, @id, @forum, @parent, @thread, @title, @content, @date, @ip, @owner, @status) " +
				"ON CONFLICT (application, id) DO UPDATE SET forum_id = EXCLUDED.forum_id, parent_id = EXCLUDED.parent_id, " +
				"thread_id = EXCLUDED.thread_id, title = EXCLUDED.title, content = EXCLUDED.content, date_created = EXCLUDED.date_created, " +
				"author_ip = EXCLUDED.author_ip, owner = EXCLUDED.owner, status = EXCLUDED.status",
				"id", post.ID, "forum", forumID, "parent", parentID, "thread", threadID, "title", post.Title, "content", post.Content,
				"date", post.DateCreated, "ip", post.AuthorIP, "owner", post.Owner, "status", post.Status.ToString());

			if (own != null)
			{
				own.SetKeys(forumID, parentID, threadID);
			}
			else if (parentID.HasValue)
			{
				post.Thread = threadID == parentID ? post.Parent : this.GetPost(threadID.Value);
				post.ForumID = this.GetForum(forumID.Value);
			}
			else
			{
				post.Thread = null;
			}
		}

		public override void DeletePost(IPost post)
		{
			if (post != null)
			{
				this.DeletePost(post.ID);
			}
		}

		/// <summary>
		/// Replies under the post go with it, so deleting a thread deletes the whole thread.
		/// </summary>
		public override void DeletePost(Guid postID)
		{
			this.Execute("DELETE FROM forum_posts WHERE application = @app AND id = @id", "id", postID);
		}

		public override IPost GetPost(Guid postID)
		{
			IList list = this.SelectPosts("id = @id", "id", postID);
			return list.Count > 0 ? (IPost)list[0] : null;
		}

		/// <summary>
		/// The replies of a thread (or the direct replies of a reply) by date, oldest first unless
		/// descending; visibleOnly keeps PostStatus.PostVisible ones.
		/// </summary>
		public override IList GetPosts(Guid parentID, bool descending, bool visibleOnly)
		{
			string sql = "SELECT " + PostColumns + " FROM forum_posts WHERE application = @app AND (thread_id = @parent OR parent_id = @parent)";
			if (visibleOnly)
			{
				sql += " AND status = @visible";
			}
			sql += descending ? " ORDER BY date_created DESC, id" : " ORDER BY date_created, id";
			return this.Query<IPost>(this.ReadPost, sql, "parent", parentID, "visible", PostStatus.PostVisible.ToString());
		}

		public override IList GetPosts(IPost parent)
		{
			return this.GetPosts(parent != null ? parent.ID : Guid.Empty, false, false);
		}

		/// <summary>
		/// Posts whose Owner is authorName, newest first.
		/// </summary>
		public override IList GetPostsByAuthor(string authorName)
		{
			return this.SelectPosts("owner IS NOT DISTINCT FROM @owner ORDER BY date_created DESC, id", "owner", authorName);
		}

		/// <summary>
		/// The posts of the forum that a visitor may read, threads and replies, newest first:
		/// neither hidden themselves nor in a hidden thread.
		/// </summary>
		public override IList GetForumPosts(Guid parentForumID)
		{
			return this.SelectPosts("forum_id = @forum AND status NOT IN (@threadHidden, @postHidden) AND NOT EXISTS (SELECT 1 FROM forum_posts t " +
				"WHERE t.application = @app AND t.id = forum_posts.thread_id AND t.status = @threadHidden) ORDER BY date_created DESC, id",
				"forum", parentForumID, "threadHidden", PostStatus.ThreadHidden.ToString(), "postHidden", PostStatus.PostHidden.ToString());
		}

		public override IList GetForumPosts(IForum parentForum)
		{
			return this.GetForumPosts(parentForum != null ? parentForum.ID : Guid.Empty);
		}

		/// <summary>
		/// Newest first; a negative max returns every post from start on.
		/// </summary>
		public override IList GetRecentPosts(int start, int max)
		{
			return this.SelectPosts("TRUE ORDER BY date_created DESC, id OFFSET @start LIMIT @max", "start", Math.Max(start, 0), "max", Limit(max));
		}

		public override IList GetForumThreads(IForum parentForum, bool excludeHidden)
		{
			return this.GetForumThreads(parentForum != null ? parentForum.ID : Guid.Empty, excludeHidden);
		}

		/// <summary>
		/// The forum's threads (posts without a parent), newest first; excludeHidden drops
		/// PostStatus.ThreadHidden.
		/// </summary>
		public override IList GetForumThreads(Guid parentForumID, bool excludeHidden)
		{
			string condition = "forum_id = @forum AND parent_id IS NULL";
			if (excludeHidden)
			{
				condition += " AND status <> @hidden";
			}
			return this.SelectPosts(condition + " ORDER BY date_created DESC, id", "forum", parentForumID, "hidden", PostStatus.ThreadHidden.ToString());
		}

		private IList SelectPosts(string conditionAndOrder, params object[] parameters)
		{
			return this.Query<IPost>(this.ReadPost, "SELECT " + PostColumns + " FROM forum_posts WHERE application = @app AND " + conditionAndOrder, parameters);
		}

		private IPost ReadPost(NpgsqlDataReader reader)
		{
			Post post = new Post(this);
			post.ID = reader.GetGuid(0);
			post.SetKeys(reader.GetGuid(1), NullableGuid(reader, 2), NullableGuid(reader, 3));
			post.Title = NullableString(reader, 4);
			post.Content = NullableString(reader, 5);
			post.DateCreated = reader.GetDateTime(6);
			post.AuthorIP = NullableString(reader, 7);
			post.Owner = NullableString(reader, 8);
			post.Status = (PostStatus)Enum.Parse(typeof(PostStatus), reader.GetString(9));
			return post;
		}
		#endregion

		#region Category Members
		public override ICategory CreateCategory()
		{
			return new Category(this);
		}

		/// <summary>
		/// A new, unsaved category.
		/// </summary>
		public override ICategory CreateCategory(string name)
		{
			Category category = new Category(this);
			category.Name = name;
			return category;
		}

		/// <summary>
		/// Inserts the category, or updates the row with the same ID. A name already used by
		/// another category of this application raises the driver's unique-violation error (a
		/// System.Data.Common.DbException).
		/// </summary>
		public override void SaveCategory(ICategory category)
		{
			if (category == null)
			{
				throw new ArgumentNullException("category");
			}
			this.Execute("INSERT INTO forum_categories (application, " + CategoryColumns + ") VALUES (@app, @id, @name, @description) " +
				"ON CONFLICT (application, id) DO UPDATE SET name = EXCLUDED.name, description = EXCLUDED.description",
				"id", category.ID, "name", category.Name ?? string.Empty, "description", category.Description);
		}

		public override void DeleteCategory(ICategory category)
		{
			if (category != null)
			{
				this.DeleteCategory(category.ID);
			}
		}

		/// <summary>
		/// The category's forums and their posts go with it.
		/// </summary>
		public override void DeleteCategory(Guid categoryID)
		{
			this.Execute("DELETE FROM forum_categories WHERE application = @app AND id = @id", "id", categoryID);
		}

		public override ICategory GetCategory(Guid categoryID)
		{
			IList list = this.Query<ICategory>(this.ReadCategory, "SELECT " + CategoryColumns + " FROM forum_categories WHERE application = @app AND id = @id", "id", categoryID);
			return list.Count > 0 ? (ICategory)list[0] : null;
		}

		/// <summary>
		/// All categories, sorted by name.
		/// </summary>
		public override IList GetCategories()
		{
			return this.GetCategories(null);
		}

		/// <summary>
		/// All categories, sorted by a grid sort expression such as "Name" or "Name DESC". Only the
		/// column names ID, Name and Description are known; anything else sorts by name.
		/// </summary>
		public override IList GetCategories(string sortExpr)
		{
			return this.Query<ICategory>(this.ReadCategory, "SELECT " + CategoryColumns + " FROM forum_categories WHERE application = @app ORDER BY " + CategoryOrder(sortExpr));
		}

		public override IList GetCategoriesByIds(params Guid[] ids)
		{
			return this.Query<ICategory>(this.ReadCategory, "SELECT " + CategoryColumns + " FROM forum_categories WHERE application = @app AND id = ANY(@ids) ORDER BY name",
				"ids", ids ?? new Guid[0]);
		}

		private static string CategoryOrder(string sortExpr)
		{
			string column = "name";
			string direction = string.Empty;
			string[] parts = (sortExpr ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 0)
			{
				switch (parts[0].ToLowerInvariant())
				{
					case "id":
						column = "id";
						break;
					case "description":
						column = "description";
						break;
				}
				if (parts.Length > 1 && string.Equals(parts[1], "DESC", StringComparison.OrdinalIgnoreCase))
				{
					direction = " DESC";
				}
			}
			return column == "name" ? "name" + direction : column + direction + ", name";
		}

		private ICategory ReadCategory(NpgsqlDataReader reader)
		{
			Category category = new Category(this);
			category.ID = reader.GetGuid(0);
			category.Name = reader.GetString(1);
			category.Description = NullableString(reader, 2);
			return category;
		}
		#endregion

		#region Database access
		private NpgsqlConnection Open()
		{
			if (this.connectionString == null)
			{
				throw new InvalidOperationException("The provider has not been initialized.");
			}
			NpgsqlConnection connection = new NpgsqlConnection(this.connectionString);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// A command with @app set to the application name and the given parameters, passed as
		/// name, value pairs; a null value is sent as NULL.
		/// </summary>
		private NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] parameters)
		{
			NpgsqlCommand command = new NpgsqlCommand(sql, connection);
			command.Parameters.AddWithValue("app", this.applicationName);
			for (int i = 0; i + 1 < parameters.Length; i += 2)
			{
				object value = parameters[i + 1];
				if (value is NpgsqlParameter)
				{
					NpgsqlParameter parameter = (NpgsqlParameter)value;
					parameter.ParameterName = (string)parameters[i];
					command.Parameters.Add(parameter);
				}
				else
				{
					command.Parameters.AddWithValue((string)parameters[i], value ?? DBNull.Value);
				}
			}
			return command;
		}

		private int Execute(string sql, params object[] parameters)
		{
			using (NpgsqlConnection connection = this.Open())
			using (NpgsqlCommand command = this.Command(connection, sql, parameters))
			{
				return command.ExecuteNonQuery();
			}
		}

		private object Scalar(string sql, params object[] parameters)
		{
			using (NpgsqlConnection connection = this.Open())
			using (NpgsqlCommand command = this.Command(connection, sql, parameters))
			{
				object value = command.ExecuteScalar();
				return value == DBNull.Value ? null : value;
			}
		}

		private IList Query<T>(Func<NpgsqlDataReader, T> read, string sql, params object[] parameters)
		{
			ArrayList list = new ArrayList();
			using (NpgsqlConnection connection = this.Open())
			using (NpgsqlCommand command = this.Command(connection, sql, parameters))
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					list.Add(read(reader));
				}
			}
			return list;
		}

		/// <summary>
		/// The LIMIT value for a max argument: NULL (no limit) when max is negative.
		/// </summary>
		private static NpgsqlParameter Limit(int max)
		{
			NpgsqlParameter parameter = new NpgsqlParameter();
			parameter.NpgsqlDbType = NpgsqlDbType.Integer;
			parameter.Value = max < 0 ? (object)DBNull.Value : max;
			return parameter;
		}

		private static object[] Append(object[] parameters, string name, object value)
		{
			object[] result = new object[parameters.Length + 2];
			parameters.CopyTo(result, 0);
			result[parameters.Length] = name;
			result[parameters.Length + 1] = value;
			return result;
		}

		private static Guid? NullableGuid(NpgsqlDataReader reader, int ordinal)
		{
			return reader.IsDBNull(ordinal) ? (Guid?)null : reader.GetGuid(ordinal);
		}

		private static string NullableString(NpgsqlDataReader reader, int ordinal)
		{
			return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
		}
		#endregion
	}
}
