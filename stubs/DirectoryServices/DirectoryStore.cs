// Stand-in for Active Directory (System.DirectoryServices.AccountManagement): the directory itself.
// Users, groups and direct memberships are kept in the XML file that AD_DIRECTORY_FILE names:
// <Directory><User Name="" Password="" DisplayName="" GivenName="" Surname="" />
// <Group Name="" Cn=""><Member Name="" /></Group></Directory>
// Name is the account name; Cn, the common name, defaults to it.
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    internal static class DirectoryStore
    {
        private static readonly object FileLock = new object();

        private static string FilePath =>
            Environment.GetEnvironmentVariable("AD_DIRECTORY_FILE") ?? throw new InvalidOperationException("The directory is not reachable: AD_DIRECTORY_FILE is not set.");

        internal static T Read<T>(Func<XElement, T> query)
        {
            lock (FileLock)
            {
                return query(XDocument.Load(FilePath).Root);
            }
        }

        internal static void Update(Action<XElement> change)
        {
            lock (FileLock)
            {
                var document = XDocument.Load(FilePath);
                change(document.Root);
                document.Save(FilePath);
            }
        }

        internal static bool IsNamed(XElement element, string name) =>
            string.Equals((string)element.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase);

        internal static XElement Find(XElement root, string name, string kind = null) =>
            root.Elements().FirstOrDefault(e => (kind == null || e.Name == kind) && IsNamed(e, name))
            ?? root.Elements().FirstOrDefault(e => (kind == null || e.Name == kind) && string.Equals((string)e.Attribute("Cn"), name, StringComparison.OrdinalIgnoreCase));
    }
}
