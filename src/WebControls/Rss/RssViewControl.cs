/*
 * Shows a read-only summary of forum RSS feed settings by filling the text controls of a loaded
 * template. The settings dictionary passed to InitializeSettings is the shared state, so it must
 * be set before child controls are created. CreateChildControls instantiates the template into a
 * ControlContainer, formats each setting through GetValue and then hides list items that do not
 * apply. GetValue turns empty values into fallback messages, resolves forum ids to names and maps
 * syndication codes to display text.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Text;
using Telerik.Framework.Rss;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine;
using FW = Telerik.Framework.Web;

namespace Telerik.Forums.WebControls.Rss
{
	public class RssViewControl : CompositeControl, IRssViewControl
	{
		/// <summary>
		/// Each property looks up its control by ID on first access and caches it, so it only works
		/// after the template has been instantiated into this container.
		/// </summary>
		protected class ControlContainer : GenericContainer<RssViewControl>
		{
			private ITextControl itemCount;
			private ITextControl summaryLength;
			private ITextControl syndicationType;
			private ITextControl postUrl;
			private ITextControl selectedForums;
			private ITextControl forumProvider;
			private HtmlGenericControl forumProviderLi;
			private HtmlGenericControl summaryLi;
			public ControlContainer(RssViewControl owner) : base(owner)
			{
			}
			public ITextControl ItemCount
			{
				get
				{
					if (this.itemCount == null)
					{
						this.itemCount = (ITextControl)base.FindRequiredControl<Control>("itemCount");
					}
					return this.itemCount;
				}
			}
			public ITextControl SummaryLength
			{
				get
				{
					if (this.summaryLength == null)
					{
						this.summaryLength = (ITextControl)base.FindRequiredControl<Control>("summaryLength");
					}
					return this.summaryLength;
				}
			}
			public ITextControl SyndicationType
			{
				get
				{
					if (this.syndicationType == null)
					{
						this.syndicationType = (ITextControl)base.FindRequiredControl<Control>("syndicationType");
					}
					return this.syndicationType;
				}
			}
			public ITextControl PostUrl
			{
				get
				{
					if (this.postUrl == null)
					{
						this.postUrl = (ITextControl)base.FindRequiredControl<Control>("postUrl");
					}
					return this.postUrl;
				}
			}
			public ITextControl SelectedForums
			{
				get
				{
					if (this.selectedForums == null)
					{
						this.selectedForums = (ITextControl)base.FindRequiredControl<Control>("selectedForums");
					}
					return this.selectedForums;
				}
			}
			public ITextControl ForumProvider
			{
				get
				{
					if (this.forumProvider == null)
					{
						this.forumProvider = (ITextControl)base.FindRequiredControl<Control>("forumProvider");
					}
					return this.forumProvider;
				}
			}
			public HtmlGenericControl ProviderLi
			{
				get
				{
					if (this.forumProviderLi == null)
					{
						this.forumProviderLi = base.FindRequiredControl<HtmlGenericControl>("forumProviderLi");
					}
					return this.forumProviderLi;
				}
			}
			public HtmlGenericControl SummaryLi
			{
				get
				{
					if (this.summaryLi == null)
					{
						this.summaryLi = base.FindRequiredControl<HtmlGenericControl>("summaryLengthLi");
					}
					return this.summaryLi;
				}
			}
		}
		/// <summary>
		/// Adds nothing to the container; it is only the type argument passed to GetTemplate for
		/// the item template.
		/// </summary>
		protected class DefaultTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
			}
		}
		private IDictionary<string, string> settings;
		private RssViewControl.ControlContainer container;
		private ITemplate template;
		/// <summary>
		/// Kept in ViewState so a path assigned on one request survives postbacks; with no value
		/// set the built-in settings template path is used.
		/// </summary>
		public string TemplatePath
		{
			get
			{
				object obj = base.ViewState["TemplatePath"];
				if (obj == null)
				{
					return "~/Sitefinity/Admin/ControlTemplates/Forums/RssViewSettingsControl.ascx";
				}
				return (string)obj;
			}
			set
			{
				base.ViewState["TemplatePath"] = value;
			}
		}
		/// <summary>
		/// Loaded once and cached; later changes to TemplatePath do not reload it.
		/// </summary>
		public ITemplate ItemTemplate
		{
			get
			{
				if (this.template == null)
				{
					this.template = FW.ControlUtils.GetTemplate<RssViewControl.DefaultTemplate>(this.TemplatePath);
				}
				return this.template;
			}
		}
		public void InitializeSettings(IDictionary<string, string> rssSettings)
		{
			this.settings = rssSettings;
		}
		protected override void CreateChildControls()
		{
			this.container = new RssViewControl.ControlContainer(this);
			// Must run before any container property is read, since those properties search the
			// instantiated template.
			this.ItemTemplate.InstantiateIn(this.container);
			// These keys are read with the indexer, so the settings dictionary must contain each
			// of them; only SummaryLength below is optional.
			this.container.ForumProvider.Text = this.GetValue("ForumsProvider", this.settings["ForumsProvider"]);
			this.container.ItemCount.Text = this.GetValue("ItemCount", this.settings["ItemCount"]);
			this.container.SelectedForums.Text = this.GetValue("SelectedForums", this.settings["SelectedForums"]);
			this.container.PostUrl.Text = this.GetValue("SingleThreadUrl", this.settings["SingleThreadUrl"]);
			string summaryLength;
			if (this.settings.TryGetValue("SummaryLength", out summaryLength))
			{
				this.container.SummaryLength.Text = this.GetValue("SummaryLength", summaryLength);
			}
			else
			{
				// A missing SummaryLength key shows the default summary count instead of the "not
				// set" message.
				this.container.SummaryLength.Text = this.GetValue("SummaryLength", SummarySettings.Default.Count.ToString());
			}
			this.container.SyndicationType.Text = this.GetValue("SyndicationType", this.settings["SyndicationType"]);
			// The provider row is hidden when the provider is empty, because GetValue returns an
			// empty string for it.
			if (string.IsNullOrEmpty(this.container.ForumProvider.Text))
			{
				this.container.ProviderLi.Visible = false;
			}
			// Compares the translated text, so an unknown syndication code, which maps to an empty
			// string, also hides the summary length row.
			if (this.container.SyndicationType.Text != Resources.Messages.SummaryDD)
			{
				this.container.SummaryLi.Visible = false;
			}
			this.Controls.Add(this.container);
		}
		/// <summary>
		/// Every key except SelectedForums and ForumsProvider shows the "not set" message for null
		/// or empty input; unknown keys give an empty string.
		/// </summary>
		private string GetValue(string key, string value)
		{
			switch (key)
			{
			case "ItemCount":
				if (string.IsNullOrEmpty(value))
				{
					return Resources.Messages.NotSet;
				}
				return value;
			// An empty value means no filter, shown as all forums, while a non-empty list in which
			// no forum resolves gives an empty string.
			case "SelectedForums":
				{
					if (string.IsNullOrEmpty(value))
					{
						return Resources.Messages.AllForums;
					}
					ForumManager forumManager = new ForumManager(this.settings["ForumsProvider"]);
					StringBuilder names = new StringBuilder();
					// Ids are separated by semicolons and parsing failures are swallowed, so for
					// "x;<valid id>" only the valid forum's name appears. Ids that do not match an
					// existing forum are skipped.
					foreach (string id in value.Split(';'))
					{
						Guid forumId = Guid.Empty;
						try
						{
							forumId = new Guid(id);
						}
						catch
						{
						}
						if (forumId != Guid.Empty)
						{
							IForum forum = forumManager.GetForum(forumId);
							if (forum != null)
							{
								names.Append(forum.Name);
								names.Append(", ");
							}
						}
					}
					// Each name is followed by ", ", so the last separator is cut off: "A, B, "
					// becomes "A, B".
					if (names.ToString().Length > 0)
					{
						return names.ToString().Remove(names.ToString().LastIndexOf(", "));
					}
					return string.Empty;
				}
			case "SingleThreadUrl":
				if (string.IsNullOrEmpty(value))
				{
					return Resources.Messages.NotSet;
				}
				return value;
			case "SummaryLength":
				if (string.IsNullOrEmpty(value))
				{
					return Resources.Messages.NotSet;
				}
				return value;
			// Stored codes Full, Summary and TitleOnly are replaced by their display messages; any
			// other code gives an empty string.
			case "SyndicationType":
				if (string.IsNullOrEmpty(value))
				{
					return Resources.Messages.NotSet;
				}
				switch (value)
				{
				case "Full":
					return Resources.Messages.FullDD;
				case "Summary":
					return Resources.Messages.SummaryDD;
				case "TitleOnly":
					return Resources.Messages.TitleOnlyDD;
				}
				return string.Empty;
			case "ForumsProvider":
				if (string.IsNullOrEmpty(value))
				{
					return string.Empty;
				}
				return value;
			default:
				return string.Empty;
			}
		}
	}
}
