<%@ WebHandler Language="C#" Class="ForumsRssFeed" %>
// The host's feed address: the forums module's RSS channel, with its saved settings, as RSS 2.0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Telerik.Rss;

public class ForumsRssFeed : IHttpHandler
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        RssProviderInfo channel = new Telerik.Forums.ForumsModule().GetRssProviders()[0];
        IRssProvider provider = (IRssProvider)Activator.CreateInstance(channel.ProviderType);
        // The settings page (RssSettings.aspx) saves the channel's settings as one query string.
        string file = context.Server.MapPath("~/App_Data/ForumsRss.txt");
        if (File.Exists(file))
        {
            var saved = HttpUtility.ParseQueryString(File.ReadAllText(file));
            provider.Initialize(saved.AllKeys.ToDictionary(k => k, k => saved[k]));
        }
        else
        {
            provider.Initialize(channel.Settings);
        }
        IList<RssItem> items = provider.GetRssItems(context.Request.QueryString);

        context.Response.ContentType = "application/rss+xml";
        context.Response.ContentEncoding = Encoding.UTF8;
        var xml = new XmlTextWriter(context.Response.Output);
        xml.Formatting = Formatting.Indented;
        xml.WriteStartDocument();
        xml.WriteStartElement("rss");
        xml.WriteAttributeString("version", "2.0");
        xml.WriteStartElement("channel");
        xml.WriteElementString("title", provider.Name);
        xml.WriteElementString("link", new Uri(context.Request.Url, VirtualPathUtility.ToAbsolute("~/")).AbsoluteUri);
        xml.WriteElementString("description", provider.Description);
        foreach (RssItem item in items)
        {
            xml.WriteStartElement("item");
            xml.WriteElementString("title", item.Title);
            if (item.Link != null)
            {
                // The how-to item's link may be relative to the site.
                xml.WriteElementString("link", new Uri(context.Request.Url, item.Link.OriginalString).AbsoluteUri);
            }
            if (item.Description != null)
            {
                xml.WriteElementString("description", item.Description);
            }
            if (item.Comments != null)
            {
                xml.WriteElementString("comments", item.Comments);
            }
            if (item.PubDate != DateTime.MinValue)
            {
                xml.WriteElementString("pubDate", item.PubDate.ToUniversalTime().ToString("r"));
            }
            if (item.Guid != null)
            {
                xml.WriteStartElement("guid");
                xml.WriteAttributeString("isPermaLink", item.Guid.PermaLink == DBBool.True ? "true" : "false");
                xml.WriteString(item.Guid.Name);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }
        xml.WriteEndElement();
        xml.WriteEndElement();
        xml.WriteEndDocument();
        xml.Flush();
    }
}
