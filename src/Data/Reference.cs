using System;

namespace Telerik.Forums.Data
{
	/// <summary>
	/// The ID of a related item and the item itself, fetched from storage when first asked for.
	/// </summary>
	internal struct Reference<T> where T : class
	{
		private Guid? id;
		private T item;

		public Guid? ID
		{
			get
			{
				return this.id;
			}
		}

		public T Get(Func<Guid, T> load)
		{
			if (this.item == null && this.id.HasValue && load != null)
			{
				this.item = load(this.id.Value);
			}
			return this.item;
		}

		public void Set(T value, Guid? id)
		{
			this.item = value;
			this.id = id;
		}
	}
}
