// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): a user account.
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal : Principal
    {
        private readonly string _NewPassword;

        /// <summary>
        /// The enabled argument is ignored in this stub, unlike the library, which sets the
        /// account's Enabled property from it.
        /// </summary>
        public UserPrincipal(PrincipalContext context, string samAccountName, string password, bool enabled) : base(context, samAccountName)
        {
            _NewPassword = password;
        }

        internal UserPrincipal(PrincipalContext context, XElement entry) : base(context, entry)
        {
            GivenName = (string)entry.Attribute("GivenName");
            Surname = (string)entry.Attribute("Surname");
        }

        internal override string Kind => "User";

        public string GivenName { get; }
        public string Surname { get; }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue) =>
            DirectoryStore.Read(root => DirectoryStore.Find(root, identityValue, "User") is XElement entry ? new UserPrincipal(context, entry) : null);

        internal override void WriteTo(XElement entry)
        {
            if (_NewPassword != null)
            {
                entry.SetAttributeValue("Password", _NewPassword);
            }
        }
    }
}
