/*
 * Declares the provider name and the forum and thread page addresses that an edit-post control is
 * configured with.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Forums.WebControls;

namespace Telerik.Forums
{
    internal interface IEditPost
    {
        string ProviderName { get; set; }

        string SingleForumPage { get; set; }

        string SingleThreadPage { get; set; }
    }
}
