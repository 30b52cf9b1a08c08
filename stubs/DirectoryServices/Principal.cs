// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): a user or group entry.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public abstract class Principal : IDisposable
    {
        internal Principal(PrincipalContext context, string samAccountName)
        {
            Context = context;
            SamAccountName = samAccountName;
            Name = samAccountName;
        }

        internal Principal(PrincipalContext context, XElement entry) : this(context, (string)entry.Attribute("Name"))
        {
            Name = (string)entry.Attribute("Cn") ?? SamAccountName;
            DisplayName = (string)entry.Attribute("DisplayName");
            _Persisted = true;
        }

        private bool _Persisted;

        internal PrincipalContext Context { get; }
        public string SamAccountName { get; }
        public string Name { get; }
        public string DisplayName { get; internal set; }

        internal abstract string Kind { get; }

        internal static Principal FromEntry(PrincipalContext context, XElement entry) =>
            entry.Name == "User" ? (Principal)new UserPrincipal(context, entry) : new GroupPrincipal(context, entry);

        /// <summary>
        /// The groups this principal is a direct member of; a member's name resolves as in a
        /// group's Members, by account name, else by common name. They are read through the
        /// principal's context, which must not be disposed.
        /// </summary>
        public IEnumerable<Principal> GetGroups() => Context.Disposed ? throw new ObjectDisposedException(nameof(PrincipalContext)) :
            DirectoryStore.Read(root => root.Elements("Group")
                .Where(g => g.Elements("Member").Any(m => DirectoryStore.Find(root, (string)m.Attribute("Name")) is XElement e && e.Name == Kind && DirectoryStore.IsNamed(e, SamAccountName)))
                .Select(g => FromEntry(Context, g)).ToList());

        public bool IsMemberOf(GroupPrincipal group) => GetGroups().Any(g => string.Equals(g.SamAccountName, group.SamAccountName, StringComparison.OrdinalIgnoreCase));

        public void Save() => Save(Context);

        public void Save(PrincipalContext context) => DirectoryStore.Update(root =>
        {
            var entry = root.Elements(Kind).FirstOrDefault(e => DirectoryStore.IsNamed(e, SamAccountName));
            if (entry == null)
            {
                if (root.Elements().Any(e => DirectoryStore.IsNamed(e, SamAccountName)))
                {
                    throw new PrincipalExistsException("An entry named " + SamAccountName + " already exists.");
                }
                entry = new XElement(Kind, new XAttribute("Name", SamAccountName));
                root.Add(entry);
            }
            WriteTo(entry);
            _Persisted = true;
        });

        internal abstract void WriteTo(XElement entry);

        /// <summary>
        /// Removes the entry and every membership naming it; a principal that was never saved
        /// cannot be deleted.
        /// </summary>
        public void Delete() => DirectoryStore.Update(root =>
        {
            if (!_Persisted)
            {
                throw new InvalidOperationException("The principal " + SamAccountName + " was never saved, so it cannot be deleted.");
            }

            root.Elements().Where(e => e.Name == Kind && DirectoryStore.IsNamed(e, SamAccountName)).Remove();
            root.Elements("Group").Elements("Member").Where(m => DirectoryStore.IsNamed(m, SamAccountName)).Remove();
        });

        public void Dispose()
        {
        }
    }
}
