/*
 * Gives the Forums control a toolbox entry whose display name and description come from localized
 * resource messages.
 */
using System;
using Telerik.Web;
using Telerik.Forums.Resources;

namespace Telerik.Forums.WebControls
{
	[Serializable]
	internal class ForumsToolboxItem : ToolboxItem
	{
		public ForumsToolboxItem()
			: base(typeof(Forums))
		{
            base.DisplayName = Messages.Forums_DisplayName;
            base.Description = Messages.Forums_Description;
		}
    }
}
