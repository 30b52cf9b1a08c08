/*
 * Models a directory user by logon name, display name, role, admin groups and first and last name,
 * and decides whether that user administers a given group. Every constructor chains to the
 * single-name one, so DisplayName starts as the logon name. The constructors replace it only with
 * a non-empty display name. Role defaults to User, and Groups stays null unless passed.
 */
using Zentevik.GALNENIA.SpeechExec;
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace SpExec.Enterprise.ADSync.Common
{
    public enum ADUserRole
    {
        User,
        GroupAdministrator,
        SystemAdministrator,
        StatisticsUser,
    }
    public class ADUser
    {
        public ADUser(string name)
        {
            this.Name = name;
            this.DisplayName = name;
        }

        public ADUser(string name, string displayName)
            : this(name)
        {
            if (!String.IsNullOrEmpty(displayName))
            {
                this.DisplayName = displayName;
            }
        }

        public ADUser(string name, ADUserRole role)
            : this(name)
        {
            this.Role = role;
        }

        public ADUser(string name, ADUserRole role, string[] groups)
            : this(name, role)
        {
            this.Groups = groups;
        }

        public ADUser(string name, string displayName, string firstName, string lastName) : this(name, displayName)
        {
            this.FirstName = firstName;
            this.LastName = lastName;
        }

        // User logon name
        public string Name { get; private set; }
        public string DisplayName { get; internal set; }
        public ADUserRole Role { get; internal set; }
        public string[] Groups { get; internal set; }
        public string FirstName { get; internal set; }
        public string LastName { get; internal set; }


        public bool IsAdminOfGroup(string groupName)
        {
            switch (Role)
            {
                case ADUserRole.GroupAdministrator:
                    // Group names match ignoring case under the current culture: Groups {"Sales"}
                    // with "SALES" gives true. A null Groups gives false.
                    return Groups != null && Groups.Any(x => String.Compare(x, groupName, true) == 0);
                case ADUserRole.SystemAdministrator:
                    return true;
                // Statistics users and plain users administer no group.
                case ADUserRole.StatisticsUser:
                    return false;
                default:
                    return false;
            }
        }
    }
}
