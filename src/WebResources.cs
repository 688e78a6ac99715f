using System.Web.UI;

[assembly: WebResource("Telerik.Forums.Resources.Forums.js", "text/javascript")]
[assembly: WebResource("Telerik.Forums.Resources.Rss.js", "text/javascript")]
