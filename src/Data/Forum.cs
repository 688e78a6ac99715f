using System;
using System.Collections;

namespace Telerik.Forums.Data
{
	/// <summary>
	/// A forum stored by <see cref="PostgreSqlForumProvider"/>. The category is loaded on first use.
	/// </summary>
	public class Forum : IForum
	{
		private readonly PostgreSqlForumProvider provider;
		private Reference<ICategory> category;

		internal Forum(PostgreSqlForumProvider provider)
		{
			this.provider = provider;
			this.ID = Guid.NewGuid();
			this.DateCreated = DateTime.Now;
			this.Status = ForumStatus.Visible;
		}

		public Guid ID { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public DateTime DateCreated { get; set; }

		public bool DenyAnonymous { get; set; }

		public bool ModeratePosts { get; set; }

		public ForumStatus Status { get; set; }

		/// <summary>
		/// Null when the forum is uncategorized.
		/// </summary>
		public ICategory Category
		{
			get
			{
				return this.category.Get(this.provider.GetCategory);
			}
			set
			{
				this.category.Set(value, value != null ? (Guid?)value.ID : null);
			}
		}

		/// <summary>
		/// The posts of the forum that a visitor may read, newest first.
		/// </summary>
		public IList Posts
		{
			get
			{
				return this.provider.GetForumPosts(this.ID);
			}
		}

		internal Guid? CategoryKey
		{
			get
			{
				return this.category.ID;
			}
			set
			{
				this.category.Set(null, value);
			}
		}
	}
}
