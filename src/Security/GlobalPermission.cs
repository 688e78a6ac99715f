namespace Telerik.Forums.Security
{
    using System.Web.UI;
    using Telerik.Security;
    using Telerik.Security.Permissions;

    /// <summary>
    /// This class encapsulates the static security root for the Forums module.
    /// 
    /// Code example:
    /// <code>
    /// using Telerik.Forums;
    /// using Telerik.Web.Security;
    /// 
    /// const int rights = (int)CrudRights.View | (int)CrudRights.Edit | (int)CrudRights.Delete;
    /// 
    /// // this will compare the current account's rights with the given ones
    /// ForumsPermission ds = new ForumsPermission(rights, AdminDefaultPage.Name);
    /// if(ds.CheckDemand())
    /// {
    ///		// the current account does have the requested rights
    /// }
    /// </code>
    /// </summary>
    public class GlobalPermission : ApplicationPermission
    {
        private IForum forum;

        /// <summary>
        /// Checks rights against the forum provider's security root with no requested rights.
        /// </summary>
        public GlobalPermission(string providerName)
            : this(new GlobalPermissions(providerName))
        { }

        public GlobalPermission(GlobalPermissions secObj)
            : base(secObj, 0)
        { }

        public GlobalPermission(string providerName, int requestedRights)
            : this(new GlobalPermissions(providerName), requestedRights)
        { }

        public GlobalPermission(GlobalPermissions secObj, int requestedRights)
            : base(secObj, requestedRights)
        { }

        /// <summary>
        /// The forum is stored but not read by CheckDemand.
        /// </summary>
        public GlobalPermission(GlobalPermissions secObj, IForum forum)
            : base(secObj, 0)
        {
            this.forum = forum;
        }

        public GlobalPermission(GlobalPermissions secObj, int requestedRights, IForum forum)
            : base(secObj, requestedRights)
        {
            this.forum = forum;
        }

        /// <summary>
        /// Processes the demand.
        /// </summary>
        public override bool  CheckDemand()
        {
            // Unrestricted users pass without the base rights check.
            if (SecurityManager.IsCurrentUserUnrestricted())
            {
                return true; //administrator or other privileged person
            }

            return base.CheckDemand();
        }
    }
}
