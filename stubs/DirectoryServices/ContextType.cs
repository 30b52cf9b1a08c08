// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): the kind of store a context opens.
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain,
    }
}
