namespace Telerik.Forums.WebControls
{
    /// <summary>
    /// EditPost toolbox item
    /// </summary>
    [System.Serializable]
    public class EditPostToolboxItem : Telerik.Web.ToolboxItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditPostToolboxItem"/> class
        /// </summary>
        public EditPostToolboxItem()
            : base(typeof(EditPost))
        {
            // The toolbox entry's name and description come from the forum resource strings, so
            // changing those resources changes what the designer shows.
            this.DisplayName = Telerik.Forums.Resources.Messages.EditPost_DisplayName;
            this.Description = Telerik.Forums.Resources.Messages.EditPost_Description;
        }
    }
}
