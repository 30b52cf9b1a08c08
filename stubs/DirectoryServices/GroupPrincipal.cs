// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): a group.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context, string samAccountName) : base(context, samAccountName)
        {
            Members = new PrincipalCollection(this);
        }

        internal GroupPrincipal(PrincipalContext context, XElement entry) : base(context, entry)
        {
            Members = new PrincipalCollection(this);
        }

        internal override string Kind => "Group";

        public PrincipalCollection Members { get; }

        /// <summary>
        /// The first entry found wins here, unlike the library, which throws
        /// MultipleMatchesException when an identity matches several principals.
        /// </summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue) =>
            DirectoryStore.Read(root => DirectoryStore.Find(root, identityValue, "Group") is XElement entry ? new GroupPrincipal(context, entry) : null);

        /// <summary>
        /// The direct members, users and groups.
        /// </summary>
        public IEnumerable<Principal> GetMembers() => Members.ToList();

        internal override void WriteTo(XElement entry)
        {
            foreach (var added in Members.Added)
            {
                if (!entry.Elements("Member").Any(m => DirectoryStore.IsNamed(m, added)))
                {
                    entry.Add(new XElement("Member", new XAttribute("Name", added)));
                }
            }
            Members.Added.Clear();
        }
    }
}
