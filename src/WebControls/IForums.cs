/*
 * Declares the provider name and the login, forum list, single forum, single thread and edit post
 * page addresses that an implementing forums control is configured with.
 */
using System.Web.UI;
using Telerik.Forums.WebControls;
using Telerik.Web;
using Telerik.Framework.Web;

namespace Telerik.Forums.WebControls
{
    internal interface IForums
    {
        string ProviderName { get; set; }

        string LoginPage { get; set; }

        string AllForumsPage { get; set; }

        string SingleForumPage { get; set; }

        string SingleThreadPage { get; set; }

        string EditPostPage { get; set; }
    }
}
