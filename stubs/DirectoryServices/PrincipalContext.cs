// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): a connection to the directory.
namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        /// <summary>
        /// Binds with the user's credentials: an unknown user or a wrong password is refused.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name, string userName, string password)
        {
            var accepted = DirectoryStore.Read(root =>
            {
                var user = DirectoryStore.Find(root, userName, "User");
                return user != null && (string)user.Attribute("Password") == (password ?? "");
            });
            if (!accepted)
            {
                throw new DirectoryServicesCOMException("The user name or password is incorrect.");
            }
        }

        internal bool Disposed { get; private set; }

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
