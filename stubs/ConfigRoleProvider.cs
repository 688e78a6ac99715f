// Stand-in for the CMS host's role service: a role provider for ASP.NET's Roles API whose users
// and roles are read from its configuration entry, e.g.
// <add name="Config" type="Telerik.Security.ConfigRoleProvider, Telerik.Host.Stubs"
//      roles="Administrators:admin;Members:member,admin" />
namespace Telerik.Security
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration.Provider;
    using System.Linq;
    using System.Web.Security;

    public class ConfigRoleProvider : RoleProvider
    {
        private readonly Dictionary<string, HashSet<string>> members = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            foreach (string entry in (config["roles"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(':');
                HashSet<string> users = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (parts.Length > 1)
                {
                    foreach (string user in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        users.Add(user.Trim());
                    }
                }
                this.members[parts[0].Trim()] = users;
            }
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            HashSet<string> users;
            return this.members.TryGetValue(roleName, out users) && users.Contains(username ?? string.Empty);
        }

        public override string[] GetRolesForUser(string username)
        {
            return this.members.Where(p => p.Value.Contains(username ?? string.Empty)).Select(p => p.Key).ToArray();
        }

        public override string[] GetAllRoles()
        {
            return this.members.Keys.ToArray();
        }

        public override bool RoleExists(string roleName)
        {
            return this.members.ContainsKey(roleName);
        }

        public override string[] GetUsersInRole(string roleName)
        {
            HashSet<string> users;
            return this.members.TryGetValue(roleName, out users) ? users.ToArray() : new string[0];
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            return GetUsersInRole(roleName).Where(u => u.IndexOf(usernameToMatch, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }

        public override void CreateRole(string roleName)
        {
            throw new ProviderException("Roles are read from configuration.");
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new ProviderException("Roles are read from configuration.");
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new ProviderException("Roles are read from configuration.");
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new ProviderException("Roles are read from configuration.");
        }
    }
}
