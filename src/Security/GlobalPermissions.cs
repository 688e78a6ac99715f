namespace Telerik.Forums.Security
{
    using System;
    using Telerik.Security;
    using Telerik.Security.Permissions;

    /// <summary>
    /// Represents a set of security rights.
    /// </summary>
    /// <remarks>
    /// Code example:
    /// <code>
    /// using Telerik.Security;
    /// using Telerik.Security.Permissions;
    /// 
    /// // create an app permission class to combine the needed security rights
    /// ForumsPermission rootPerm = new ForumsPermission(Ctx.CurrentAccount.Permissions.CreateRights(true));
    /// 
    /// // now check whether Ctx.CurrentAccount has these rights or not
    /// if(rootPerm.CheckDemand())
    /// {
    ///		// the CurrentAccount does have the rights
    /// }
    /// else
    /// {
    ///		// the CurrentAccount has no such rights
    ///		string missingFunctionalityList = rootPerm.GetInaccessibleRights().ToString();
    /// }
    /// </code>
    /// </remarks>
    public class GlobalPermissions : SecuredBase
    {
        /// <summary>
        /// Security root for one forum provider. Its ID is created on first use and then persisted
        /// as a provider variable.
        /// </summary>
        private Guid rootId;

        /// <summary>
        /// Initializes a new instance of the GlobalPermissions class.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        public GlobalPermissions(string providerName)
        {
            ForumManager fm = new ForumManager(providerName);

            string value = fm.GetVariable(Variables.SecurityRootID);
            // On first access a new root ID is generated and saved, so later instances reuse the
            // same root. Two first accesses racing can each save a different ID.
            if (String.IsNullOrEmpty(value))
            {
                rootId = Guid.NewGuid();
                fm.SetVariable(Variables.SecurityRootID, rootId.ToString());
            }
            else
            {
                // Throws FormatException if the stored variable is not a valid GUID.
                rootId = new Guid(value);
            }

            // Rights are resolved through the security provider configured for this forum
            // provider.
            securityManager = new SecurityManager(fm.Provider.SecurityProviderName);
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value></value>
        public override Guid ID
        {
            get
            {
                return rootId;
            }
        }
    }
}
