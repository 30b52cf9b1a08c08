// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): saving a name that is taken, or adding a member twice.
namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalExistsException : Exception
    {
        public PrincipalExistsException(string message) : base(message)
        {
        }
    }
}
