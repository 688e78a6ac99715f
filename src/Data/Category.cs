using System;
using System.Collections;

namespace Telerik.Forums.Data
{
	/// <summary>
	/// A forum category stored by <see cref="PostgreSqlForumProvider"/>.
	/// </summary>
	public class Category : ICategory
	{
		private readonly PostgreSqlForumProvider provider;

		internal Category(PostgreSqlForumProvider provider)
		{
			this.provider = provider;
			this.ID = Guid.NewGuid();
		}

		public Guid ID { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Every forum of the category, hidden ones included, read from storage on each access.
		/// </summary>
		public IList Forums
		{
			get
			{
				return this.provider.GetForums(this.ID, false);
			}
		}
	}
}
