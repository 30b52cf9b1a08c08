// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): a group's members; an added
// member is written when the group is saved.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalCollection : IEnumerable<Principal>
    {
        private readonly GroupPrincipal _Group;

        internal PrincipalCollection(GroupPrincipal group)
        {
            _Group = group;
        }

        internal List<string> Added { get; } = new List<string>();

        /// <summary>
        /// Adds a member; a principal that already occurs in the collection is refused.
        /// </summary>
        public void Add(Principal principal)
        {
            if (this.Any(p => string.Equals(p.SamAccountName, principal.SamAccountName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new PrincipalExistsException("The principal " + principal.SamAccountName + " already occurs in the collection.");
            }
            Added.Add(principal.SamAccountName);
        }

        public IEnumerator<Principal> GetEnumerator() =>
            DirectoryStore.Read(root =>
            {
                var stored = DirectoryStore.Find(root, _Group.SamAccountName, "Group")?.Elements("Member").Select(m => (string)m.Attribute("Name")) ?? Enumerable.Empty<string>();
                return stored.Concat(Added).Distinct(StringComparer.OrdinalIgnoreCase)
                    .Select(name => DirectoryStore.Find(root, name)).Where(e => e != null)
                    .Select(e => Principal.FromEntry(_Group.Context, e)).ToList();
            }).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
