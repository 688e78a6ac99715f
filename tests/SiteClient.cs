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
}
