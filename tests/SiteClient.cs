using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Telerik.Forums.Data;

namespace Telerik.Forums.Tests
{
    /// <summary>
    /// A browser-like client of the running example site (test.sh starts it): keeps cookies,
    /// reads a form's fields and posts them back as the page's own postback would.
    /// </summary>
    public sealed class SiteClient : IDisposable
    {
        public static readonly Uri Root = new Uri(Environment.GetEnvironmentVariable("FORUMS_SITE_URL") ?? "http://127.0.0.1:8080/");

        private readonly HttpClient http;

        public SiteClient()
        {
            this.http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true }) { BaseAddress = Root, Timeout = TimeSpan.FromMinutes(2) };
        }

        /// <summary>The storage of the site's default provider ("Forums" in example/web.config).</summary>
        public static PostgreSqlForumProvider Data(string applicationName = "/example")
        {
            var provider = new PostgreSqlForumProvider();
            provider.Initialize("Site", new NameValueCollection { { "connectionStringName", "Forums" }, { "applicationName", applicationName } });
            return provider;
        }

        public static string U(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        public string Html { get; private set; }

        public Uri Url { get; private set; }

        public string Get(string path)
        {
            return this.Send(this.http.GetAsync(path).Result);
        }

        /// <summary>
        /// Posts the page's form back, with the given fields set and the event target; a field
        /// given as null is left out, as an unchecked box is.
        /// </summary>
        public string PostBack(string eventTarget, IDictionary<string, string> fields = null, string eventArgument = "")
        {
            var form = FormFields(this.Html);
            form["__EVENTTARGET"] = eventTarget ?? string.Empty;
            form["__EVENTARGUMENT"] = eventArgument;
            if (fields != null)
            {
                foreach (var field in fields)
                {
                    if (field.Value == null)
                    {
                        form.Remove(field.Key);
                    }
                    else
                    {
                        form[field.Key] = field.Value;
                    }
                }
            }
            var action = Regex.Match(this.Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value;
            var target = new Uri(this.Url, WebUtility.HtmlDecode(action));
            return this.Send(this.http.PostAsync(target, new FormUrlEncodedContent(form)).Result);
        }

        /// <summary>Clicks a submit button: its name goes with the form, as a browser sends it.</summary>
        public string Click(string buttonName, IDictionary<string, string> fields = null)
        {
            var all = fields == null ? new Dictionary<string, string>() : new Dictionary<string, string>(fields);
            all[buttonName] = "x";
            return this.PostBack(null, all);
        }

        public void SignIn(string user)
        {
            this.Get("Login.aspx");
            this.Click(this.Name("signIn"), new Dictionary<string, string> { { this.Name("userName"), user }, { this.Name("password"), user } });
        }

        /// <summary>Clicks the postback link whose target ends with the given ID.</summary>
        public string Follow(string id)
        {
            return this.PostBack(this.Target(id));
        }

        /// <summary>Field IDs and values to form names and values.</summary>
        public Dictionary<string, string> Fields(params string[] idsAndValues)
        {
            var fields = new Dictionary<string, string>();
            for (int i = 0; i < idsAndValues.Length; i += 2)
            {
                fields[this.Name(idsAndValues[i])] = idsAndValues[i + 1];
            }
            return fields;
        }

        /// <summary>The value shown in the text box or text area with the given ID.</summary>
        public string Field(string id)
        {
            string name = Regex.Escape(this.Name(id));
            Match m = Regex.Match(this.Html, "<textarea[^>]*name=\"" + name + "\"[^>]*>\\r?\\n?(.*?)</textarea>|<input[^>]*value=\"([^\"]*)\"[^>]*name=\"" + name + "\"|<input[^>]*name=\"" + name + "\"[^>]*value=\"([^\"]*)\"", RegexOptions.Singleline);
            return WebUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value);
        }

        /// <summary>The first table row of the page that shows the given text.</summary>
        public string Row(string text)
        {
            return Regex.Matches(this.Html, "<tr>.*?</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(m => m.Value).First(r => Regex.IsMatch(r, ">\\s*" + Regex.Escape(text) + "\\s*<"));
        }

        /// <summary>The full form name of the first field whose name ends with the given ID.</summary>
        public string Name(string id)
        {
            var m = Regex.Match(this.Html, "name=\"([^\"]*\\b" + Regex.Escape(id) + ")\"");
            if (!m.Success)
            {
                throw new InvalidOperationException("No field '" + id + "' on " + this.Url);
            }
            return m.Groups[1].Value;
        }

        /// <summary>The postback target of the first link whose target ends with the given ID.</summary>
        public string Target(string id)
        {
            var m = Regex.Match(this.Html, "__doPostBack\\(&#39;([^&]*\\b" + Regex.Escape(id) + ")&#39;|__doPostBack\\('([^']*\\b" + Regex.Escape(id) + ")'");
            if (!m.Success)
            {
                throw new InvalidOperationException("No postback link '" + id + "' on " + this.Url);
            }
            return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
        }

        private static Dictionary<string, string> FormFields(string html)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, "<input[^>]*>", RegexOptions.IgnoreCase))
            {
                string tag = input.Value;
                string type = Attr(tag, "type") ?? "text";
                string name = Attr(tag, "name");
                if (name == null || type == "submit" || type == "button" || type == "image"
                    || ((type == "checkbox" || type == "radio") && !tag.Contains("checked")))
                {
                    continue;
                }
                fields[name] = Attr(tag, "value") ?? (type == "checkbox" ? "on" : string.Empty);
            }
            foreach (Match area in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                fields[WebUtility.HtmlDecode(area.Groups[1].Value)] = WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
            }
            foreach (Match select in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var options = Regex.Matches(select.Groups[2].Value, "<option([^>]*)>").Cast<Match>().ToList();
                var chosen = options.FirstOrDefault(o => o.Groups[1].Value.Contains("selected")) ?? options.FirstOrDefault();
                if (chosen != null)
                {
                    fields[WebUtility.HtmlDecode(select.Groups[1].Value)] = Attr(chosen.Value, "value") ?? string.Empty;
                }
            }
            return fields;
        }

        private static string Attr(string tag, string name)
        {
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        private string Send(HttpResponseMessage response)
        {
            this.Url = response.RequestMessage.RequestUri;
            this.Html = response.Content.ReadAsStringAsync().Result;
            return this.Html;
        }

        public void Dispose()
        {
            this.http.Dispose();
        }
    }

    /// <summary>
    /// Rows a test seeds through a provider, saved as the controls save them. Dispose deletes the
    /// categories and forums made here or added to its lists, with their posts.
    /// </summary>
    public sealed class Seed : IDisposable
    {
        public readonly ForumProvider Data;
        public readonly List<Guid> Categories = new List<Guid>();
        public readonly List<Guid> Forums = new List<Guid>();

        public Seed(ForumProvider data)
        {
            this.Data = data;
        }

        public ICategory Category(string name = null)
        {
            ICategory category = this.Data.CreateCategory(name ?? SiteClient.U("Category "));
            this.Data.SaveCategory(category);
            this.Categories.Add(category.ID);
            return category;
        }

        public IForum Forum(ICategory category = null, ForumStatus status = ForumStatus.Visible, bool denyAnonymous = false, bool moderate = false, DateTime? created = null)
        {
            IForum forum = this.Data.CreateForum(category != null ? category.ID : Guid.Empty, SiteClient.U("Forum "), denyAnonymous, moderate, status);
            forum.DateCreated = created ?? forum.DateCreated;
            this.Data.SaveForum(forum);
            this.Forums.Add(forum.ID);
            return forum;
        }

        public IPost Thread(IForum forum, string owner = null, PostStatus status = PostStatus.ThreadVisible, DateTime? created = null, string content = null)
        {
            IPost thread = this.Data.CreatePost();
            thread.ForumID = forum;
            thread.Title = SiteClient.U("Thread ");
            thread.Content = content ?? SiteClient.U("Body ");
            thread.Owner = owner;
            thread.Status = status;
            thread.DateCreated = created ?? DateTime.Now;
            this.Data.SavePost(thread);
            return thread;
        }

        /// <summary>An untitled reply; its status is the one the provider gives unless one is named.</summary>
        public IPost Reply(IPost parent, string owner = null, PostStatus? status = null, DateTime? created = null, string content = null)
        {
            IPost reply = this.Data.CreatePost(parent);
            reply.Content = content ?? SiteClient.U("Reply ");
            reply.Owner = owner;
            reply.Status = status ?? reply.Status;
            reply.DateCreated = created ?? DateTime.Now;
            this.Data.SavePost(reply);
            return reply;
        }

        public void Dispose()
        {
            this.Forums.ForEach(this.Data.DeleteForum);
            this.Categories.ForEach(this.Data.DeleteCategory);
        }
    }
}
