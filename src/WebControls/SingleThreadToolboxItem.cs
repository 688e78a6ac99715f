/*
 * Registers SingleThread as a designer toolbox item, taking its display name and description from
 * the Messages resources.
 */
using System;
using System.Web.UI;
using Telerik.Forums.WebControls;


namespace Telerik.Forums.WebControls
{
    [Serializable]
    internal class SingleThreadToolboxItem : Telerik.Web.ToolboxItem
    {
        public SingleThreadToolboxItem()
            : base(typeof(SingleThread))
        {
            DisplayName = Resources.Messages.SingleThread_DisplayName;
            Description = Resources.Messages.SingleThread_Description;        
        }
    }
}
