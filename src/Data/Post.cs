using System;

namespace Telerik.Forums.Data
{
	/// <summary>
	/// A thread (no parent) or a reply stored by <see cref="PostgreSqlForumProvider"/>. The forum,
	/// parent and thread are loaded on first use.
	/// </summary>
	public class Post : IPost
	{
		private readonly PostgreSqlForumProvider provider;
		private Reference<IForum> forum;
		private Reference<IPost> parent;
		private Reference<IPost> thread;

		internal Post(PostgreSqlForumProvider provider)
		{
			this.provider = provider;
			this.ID = Guid.NewGuid();
			this.DateCreated = DateTime.Now;
			this.Status = PostStatus.ThreadVisible;
		}

		public Guid ID { get; set; }

		public string Title { get; set; }

		public string Content { get; set; }

		public DateTime DateCreated { get; set; }

		public string AuthorIP { get; set; }

		public string Owner { get; set; }

		public PostStatus Status { get; set; }

		public IForum ForumID
		{
			get
			{
				return this.forum.Get(this.provider.GetForum);
			}
			set
			{
				this.forum.Set(value, value != null ? (Guid?)value.ID : null);
			}
		}

		/// <summary>
		/// The post this one answers; null for a thread.
		/// </summary>
		public IPost Parent
		{
			get
			{
				return this.parent.Get(this.provider.GetPost);
			}
			set
			{
				this.parent.Set(value, value != null ? (Guid?)value.ID : null);
			}
		}

		/// <summary>
		/// The thread a reply belongs to; null for a thread.
		/// </summary>
		public IPost Thread
		{
			get
			{
				return this.thread.Get(this.provider.GetPost);
			}
			set
			{
				this.thread.Set(value, value != null ? (Guid?)value.ID : null);
			}
		}

		internal Guid? ForumKey
		{
			get
			{
				return this.forum.ID;
			}
		}

		internal Guid? ThreadKey
		{
			get
			{
				return this.thread.ID;
			}
		}

		internal Guid? ParentKey
		{
			get
			{
				return this.parent.ID;
			}
		}

		/// <summary>
		/// Points the post at other rows by ID only; the objects are fetched when first read.
		/// </summary>
		internal void SetKeys(Guid? forumID, Guid? parentID, Guid? threadID)
		{
			this.forum.Set(null, forumID);
			this.parent.Set(null, parentID);
			this.thread.Set(null, threadID);
		}
	}
}
