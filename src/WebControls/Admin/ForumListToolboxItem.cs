namespace Telerik.Forums.WebControls.Admin
{
	/// <summary>
	/// Forum List toolbox item.
	/// </summary>
	[System.Serializable]
	public class ForumListToolboxItem : Telerik.Web.ToolboxItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ForumListToolboxItem"/> class.
		/// </summary>
		public ForumListToolboxItem()
            : base(typeof(Telerik.Forums.WebControls.ForumList))
        {
            // The toolbox entry's name and description come from the forum resource strings, so
            // changing those resources changes what the designer shows.
            this.DisplayName = Telerik.Forums.Resources.Messages.ForumList_DisplayName;
            this.Description = Telerik.Forums.Resources.Messages.ForumList_Description;
        }
	}
}
