/*
 * Supplies designer category and description text for the forum controls from the Messages
 * resource manager. WebSysCategory tries the standard category lookup first and falls back to a
 * resource key. WebSysDescriptionAttribute treats its constructor argument as a resource key and
 * resolves it on the first read of Description.
 */
using System;
using System.ComponentModel;
using System.Text;
using Telerik.Forums.Resources;

namespace Telerik.Forums
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class WebSysCategory : CategoryAttribute
    {
        internal WebSysCategory(string category)
            : base(category)
        {
        }

        protected override string GetLocalizedString(string value)
        {
            // The base lookup runs first; only when it returns null is a key built by prefixing
            // Category_, so "Data" is looked up as Category_Data.
            string localizedString = base.GetLocalizedString(value);
            if (localizedString == null)
            {
                localizedString = Messages.ResourceManager.GetString(string.Concat(new object[] { "Category_", value }));
            }
            return localizedString;
        }

        public override object TypeId
        {
            get
            {
                return typeof(CategoryAttribute);
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal class WebSysDescriptionAttribute : DescriptionAttribute
    {
        private bool replaced;
        private string resourceStringName;

        internal WebSysDescriptionAttribute(string resourceStringName)
        {
            this.resourceStringName = resourceStringName;
        }

        public override string Description
        {
            get
            {
                if (!this.replaced)
                {
                    // The flag is set before the lookup, so the resource is read at most once per
                    // attribute instance, even when the lookup returns null.
                    this.replaced = true;

                    this.DescriptionValue = Messages.ResourceManager.GetString(this.resourceStringName);
                }
                return base.Description;
            }
        }

        public override object TypeId
        {
            get
            {
                return typeof(DescriptionAttribute);
            }
        }
    }
}
