// Stand-in for the CMS host: its security service (rights per role on secured objects, the
// signed-in user, the rights editor and the profile link) as the forums module calls it.
namespace Telerik.Security
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Security;
    using Telerik.Security.Permissions;

    /// <summary>
    /// Keeps rights as bit flags per role on a secured object's ID, in memory for the application.
    /// </summary>
    public class SecurityManager
    {
        public const string AdministratorsRole = "Administrators";

        private static readonly Dictionary<string, Dictionary<Guid, Rights>> stores = new Dictionary<string, Dictionary<Guid, Rights>>();
        private readonly string providerName;

        public SecurityManager(string providerName)
        {
            this.providerName = providerName ?? string.Empty;
        }

        public Rights GetRights(Guid securedId)
        {
            lock (stores)
            {
                Dictionary<Guid, Rights> store;
                if (!stores.TryGetValue(this.providerName, out store))
                {
                    store = new Dictionary<Guid, Rights>();
                    stores.Add(this.providerName, store);
                }
                Rights rights;
                if (!store.TryGetValue(securedId, out rights))
                {
                    rights = new Rights();
                    store.Add(securedId, rights);
                }
                return rights;
            }
        }

        public static string GetCurrentUserName()
        {
            HttpContext context = HttpContext.Current;
            if (context == null || context.User == null || !context.User.Identity.IsAuthenticated)
            {
                return string.Empty;
            }
            return context.User.Identity.Name;
        }

        public static string[] GetCurrentUserRoles()
        {
            string user = GetCurrentUserName();
            if (user.Length == 0 || !Roles.Enabled)
            {
                return new string[0];
            }
            return Roles.GetRolesForUser(user);
        }

        public static bool IsCurrentUserUnrestricted()
        {
            return Array.IndexOf(GetCurrentUserRoles(), AdministratorsRole) >= 0;
        }
    }
}

namespace Telerik.Security.Permissions
{
    using System;
    using System.Collections.Generic;
    using System.Security;

    /// <summary>Rights of the host's CRUD model, as bit flags.</summary>
    public static class CrudRights
    {
        public const int View = 1;
        public const int Create = 2;
        public const int Modify = 4;
        public const int Delete = 8;
        public const int ChangePermissions = 16;

        public static readonly string[] Names = { "View", "Create", "Modify", "Delete", "ChangePermissions" };
    }

    /// <summary>Rights of one secured object: role name to bit flags.</summary>
    public class Rights : Dictionary<string, int>
    {
        public Rights() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    public interface ISecured
    {
        Guid ID { get; }
        Rights GetRights();
    }

    public abstract class SecuredBase : ISecured
    {
        protected Telerik.Security.SecurityManager securityManager;

        public abstract Guid ID { get; }

        public virtual Rights GetRights()
        {
            return securityManager.GetRights(this.ID);
        }
    }

    /// <summary>Passes when the current user's roles hold the requested rights on the object.</summary>
    public class ApplicationPermission
    {
        private readonly ISecured secured;
        private readonly int requestedRights;

        public ApplicationPermission(ISecured secured, int requestedRights)
        {
            this.secured = secured;
            this.requestedRights = requestedRights;
        }

        public virtual bool CheckDemand()
        {
            return CheckDemand(this.requestedRights);
        }

        public virtual bool CheckDemand(int rights)
        {
            if (Telerik.Security.SecurityManager.IsCurrentUserUnrestricted())
            {
                return true;
            }
            int held = 0;
            Rights all = this.secured.GetRights();
            foreach (string role in Telerik.Security.SecurityManager.GetCurrentUserRoles())
            {
                int r;
                if (all.TryGetValue(role, out r))
                {
                    held |= r;
                }
            }
            return (held & rights) == rights;
        }

        public void Demand()
        {
            if (!CheckDemand())
            {
                throw new SecurityException("The current user lacks the requested rights.");
            }
        }
    }
}
