// Stand-in for the CMS host: the module, toolbox, control-panel and provider-manager bases that
// the host's modules derive from.
namespace Telerik.Web
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Security.Permissions;

    public interface IToolboxItem
    {
        Type ControlType { get; }
        string DisplayName { get; }
        string Description { get; }
    }

    /// <summary>A control that a module offers for the host's pages.</summary>
    [Serializable]
    public class ToolboxItem : IToolboxItem
    {
        public ToolboxItem(Type controlType)
        {
            this.ControlType = controlType;
        }

        public Type ControlType { get; private set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }
    }

    public interface IControlPanelCommand
    {
    }

    /// <summary>A module whose data is guarded by security roots.</summary>
    public abstract class SecuredModule
    {
        public abstract string Name { get; }

        public abstract string Title { get; }

        public abstract string Description { get; }

        public abstract IList<IToolboxItem> Controls { get; }

        public abstract Control CreateControlPanel(TemplateControl parent);

        public abstract IControlPanelCommand[] CreateToolBoxControls(TemplateControl parent);

        public abstract ISecured SecurityRoot { get; }

        public abstract IDictionary<string, ISecured> SecurityRoots { get; }

        public virtual bool CanCreate()
        {
            return true;
        }
    }

    /// <summary>The admin area a module shows; it carries the module's command panels.</summary>
    public abstract class ControlPanelBase : CompositeControl
    {
        protected CommandPanelBase[] commandPnls;

        public virtual string Title
        {
            get { return string.Empty; }
        }

        public CommandPanelBase[] CommandPanels
        {
            get { return this.commandPnls ?? new CommandPanelBase[0]; }
        }

        /// <summary>Builds the panel's controls again on the next request for them.</summary>
        public virtual void Refresh()
        {
            this.ChildControlsCreated = false;
        }
    }

    /// <summary>The command area beside a module's control panel.</summary>
    public abstract class CommandPanelBase : CompositeControl
    {
        private readonly ControlPanelBase controlPanel;

        protected CommandPanelBase(ControlPanelBase controlPanel)
        {
            this.controlPanel = controlPanel;
        }

        public ControlPanelBase ControlPanel
        {
            get { return this.controlPanel; }
        }
    }
}

namespace Telerik.Cms.Web.UI
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Configuration.Provider;

    /// <summary>
    /// Creates the providers listed in the module's settings, once per application, and hands
    /// them out by name; with no name the default provider is used.
    /// </summary>
    public abstract class ManagerBase<T> where T : ProviderBase
    {
        private static Dictionary<string, T> providers;
        private static readonly object sync = new object();
        private readonly string providerName;
        private T provider;

        protected ManagerBase()
        {
        }

        protected ManagerBase(string providerName)
        {
            this.providerName = providerName;
        }

        public abstract string ModuleName { get; }

        public abstract string DefaultProvider { get; }

        protected abstract ProviderSettingsCollection ProvidersSettings { get; }

        public T Provider
        {
            get
            {
                if (this.provider == null)
                {
                    string name = string.IsNullOrEmpty(this.providerName) ? this.DefaultProvider : this.providerName;
                    T found;
                    if (!this.GetProviders().TryGetValue(name ?? string.Empty, out found))
                    {
                        throw new ProviderException(string.Format("The provider '{0}' is not configured for the {1} module.", name, this.ModuleName));
                    }
                    this.provider = found;
                }
                return this.provider;
            }
        }

        public IDictionary<string, T> GetProviders()
        {
            lock (sync)
            {
                if (providers == null)
                {
                    Dictionary<string, T> created = new Dictionary<string, T>();
                    foreach (ProviderSettings settings in this.ProvidersSettings)
                    {
                        Type type = Type.GetType(settings.Type, true, true);
                        T instance = (T)Activator.CreateInstance(type);
                        instance.Initialize(settings.Name, new System.Collections.Specialized.NameValueCollection(settings.Parameters));
                        created.Add(settings.Name, instance);
                    }
                    providers = created;
                }
                return providers;
            }
        }
    }
}
