// Stand-in for the CMS host: the base controls and helpers that the module's controls are built
// on (template loading, template containers, messages, editor attributes, the property dialog).
namespace Telerik.Framework.Web
{
    using System.Web;
    using System.Web.Hosting;
    using System.Web.UI;

    public static class ControlUtils
    {
        /// <summary>
        /// Loads the user control at the virtual path as a template when the file exists, else
        /// returns a new T.
        /// </summary>
        public static ITemplate GetTemplate<T>(string path) where T : ITemplate, new()
        {
            if (!string.IsNullOrEmpty(path) && HostingEnvironment.VirtualPathProvider != null
                && HostingEnvironment.VirtualPathProvider.FileExists(path))
            {
                Page page = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
                if (page != null)
                {
                    return new LoadedTemplate(page, page.LoadTemplate(path));
                }
            }
            return new T();
        }

        /// <summary>
        /// Builds the loaded user control's tree when it is instantiated, as ASP.NET on .NET Framework
        /// does (Mono builds it only at the control's Init), so a container finds the template's
        /// controls before the container is added to the page.
        /// </summary>
        private sealed class LoadedTemplate : ITemplate
        {
            private readonly Page page;
            private readonly ITemplate template;

            public LoadedTemplate(Page page, ITemplate template)
            {
                this.page = page;
                this.template = template;
            }

            public void InstantiateIn(Control container)
            {
                int first = container.Controls.Count;
                this.template.InstantiateIn(container);
                for (int i = first; i < container.Controls.Count; i++)
                {
                    UserControl control = container.Controls[i] as UserControl;
                    if (control != null)
                    {
                        control.InitializeAsUserControl(this.page);
                    }
                }
            }
        }
    }
}

namespace Telerik.Cms.Web.UI
{
    using System;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>A control that can tell whether it has anything to show.</summary>
    public interface IEmptyControl
    {
        bool IsEmpty { get; }
    }

    /// <summary>
    /// Holds an instantiated template for its owner and finds the template's controls by ID, also
    /// inside the naming container of a loaded user control.
    /// </summary>
    public class GenericContainer<T> : Control, INamingContainer where T : Control
    {
        public GenericContainer(T owner)
        {
        }

        /// <summary>The control that holds the template's own controls: a loaded user control, or this.</summary>
        public Control TemplateContainer
        {
            get
            {
                foreach (Control child in this.Controls)
                {
                    if (child is UserControl)
                    {
                        return child;
                    }
                }
                return this;
            }
        }

        protected virtual TControl FindRequiredControl<TControl>(string id) where TControl : class
        {
            return (TControl)(object)this.FindControl(typeof(TControl), id, true);
        }

        protected virtual TControl FindOptionalControl<TControl>(string id) where TControl : class
        {
            return this.FindControl(typeof(TControl), id, false) as TControl;
        }

        protected virtual Control FindControl(Type type, string id, bool required)
        {
            Control found = Find(this, id);
            if (found != null && !type.IsInstanceOfType(found))
            {
                throw new InvalidOperationException(string.Format("The control with ID '{0}' in the template of {1} must be of type {2}.", id, typeof(T).Name, type.FullName));
            }
            if (found == null && required)
            {
                throw new InvalidOperationException(string.Format("The template of {0} must contain a control of type {1} with ID '{2}'.", typeof(T).Name, type.FullName, id));
            }
            return found;
        }

        private static Control Find(Control parent, string id)
        {
            Control found = parent.FindControl(id);
            if (found != null)
            {
                return found;
            }
            foreach (Control child in parent.Controls)
            {
                if (child is UserControl)
                {
                    found = Find(child, id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }

    public enum MessageMode
    {
        Info,
        Success,
        Error,
    }

    /// <summary>Shows a message; hidden while it has none.</summary>
    public class MessageControl : WebControl
    {
        public string Message
        {
            get { return (string)ViewState["Message"] ?? string.Empty; }
            set { ViewState["Message"] = value; }
        }

        public MessageMode Mode
        {
            get { return (MessageMode)(ViewState["Mode"] ?? MessageMode.Info); }
            set { ViewState["Mode"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.Message.Length == 0)
            {
                return;
            }
            this.CssClass = "message " + this.Mode.ToString().ToLowerInvariant();
            base.Render(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(this.Message);
        }
    }

    /// <summary>Names the host's editor for a property in the page designer.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WebEditorAttribute : Attribute
    {
        public WebEditorAttribute(string editorTypeName)
        {
        }
    }

    public class PropertyValueChangedEventArgs : EventArgs
    {
        public PropertyValueChangedEventArgs(string propertyName, object propertyValue)
        {
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }

        public string PropertyName { get; private set; }

        public object PropertyValue { get; private set; }
    }

    public delegate void PropertyValueChangedEventHandler(object source, PropertyValueChangedEventArgs e);

    /// <summary>
    /// The host's property editor dialog, as a plain text box with an OK button that raises
    /// PropertyChanged with the property's new value.
    /// </summary>
    public class PropertyEditorDialog : CompositeControl
    {
        private TextBox value;

        public object TypeContainer { get; set; }

        public event PropertyValueChangedEventHandler PropertyChanged;

        private string PropertyName
        {
            get { return (string)ViewState["PropertyName"]; }
            set { ViewState["PropertyName"] = value; }
        }

        public void Show(string propertyName, string editorTypeName, object defaultValue, Control owner)
        {
            EnsureChildControls();
            this.PropertyName = propertyName;
            this.value.Text = defaultValue == null ? string.Empty : defaultValue.ToString();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.PropertyName != null)
            {
                base.Render(writer);
            }
        }

        protected override void CreateChildControls()
        {
            this.value = new TextBox();
            this.value.ID = "value";
            Controls.Add(this.value);
            Button ok = new Button();
            ok.ID = "ok";
            ok.Text = "OK";
            ok.Click += delegate
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyValueChangedEventArgs(this.PropertyName, this.value.Text));
                }
                this.PropertyName = null;
            };
            Controls.Add(ok);
        }
    }
}
