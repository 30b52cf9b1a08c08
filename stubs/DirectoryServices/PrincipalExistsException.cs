// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): saving a name that is taken.
namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalExistsException : Exception
    {
        public PrincipalExistsException(string message) : base(message)
        {
        }
    }
}
