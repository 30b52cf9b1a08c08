/*
 * Reads the author and transcriptionist group lists and the users in a group from Active
 * Directory, and tests and splits admin group names of the form prefix_group. GetGroups and
 * GetUsersFromGroup each get ADCoreFunctionality from ObjectFactory and open a context for one
 * query. They list the children of the named group and keep only groups or only users. Both return
 * null instead of throwing when the context, query or enumeration throws, so callers must tell
 * null apart from an empty array.
 */
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Core;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Text.RegularExpressions;
namespace SpExec.Enterprise.ADSync.Common
{
    class ADGroupFunctionality
    {
        public const char AdminGroupNameSeparator = '_';

        virtual internal bool IsAdminGroupName(string groupName)
        {
            Trace.LogEnter("ADGroupFunctionality", "IsAdminGroupName", "{0}", groupName);
            if(groupName == null)
            {
                return false;
            }

            // The first '_' splits prefix from group name: "Sales_Team" gives 5 and passes.
            // "_Team" gives 0, "Sales_" gives the last index and "Sales" gives -1, and all three
            // are rejected.
            int separatorAt = groupName.IndexOf(AdminGroupNameSeparator);
            // We want also to avoid: '_' or '_something' as admin group names

            if (separatorAt <= 0 ||
                separatorAt == (groupName.Length - 1))
            {
                return false;
            }

            // Any additional '_' are to be ignored too
            if (Regex.IsMatch(groupName.Split(new char[] { AdminGroupNameSeparator }, 2)[0], "[^a-zA-Z0-9]"))
            {
                return false;
            }

            return true;
        }

        virtual internal string GetGroupNameFromAdminGroupName(string adminGroupName)
        {
            Trace.LogEnter("ADGroupFunctionality", "GetGroupNameFromAdminGroupName", "{0}", adminGroupName);
            // Expects a name IsAdminGroupName accepted. With no '_' IndexOf gives -1, so the whole
            // name comes back, and "Sales_Team_A" gives "Team_A".
            return adminGroupName.Substring(adminGroupName.IndexOf(AdminGroupNameSeparator) + 1);
        }

        virtual internal string[] GetAuthorGroups()
        {
            Trace.LogEnter("ADGroupFunctionality", "GetAuthorGroups");
            return GetGroups(true);
        }

        virtual internal string[] GetTranscriptionistGroups()
        {
            Trace.LogEnter("ADGroupFunctionality", "GetTranscriptionistGroups");
            return GetGroups(false);
        }

        /// <summary>
        /// gets the author/transcriptionists groups
        /// </summary>
        /// <param name="authorGroups">true: author groups; false: transcriptionist</param>
        virtual internal string[] GetGroups(bool authorGroups)
        {
            Trace.LogEnter("ADGroupFunctionality", "GetGroups", "{0}", authorGroups);
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            try
            {
                // The context is disposed when the using block ends, whether the array is returned
                // or an exception goes to the catch.
                using (var context = coreADFunc.CreateContext())
                {
                    var principals = coreADFunc.GetChildrenOfGroup(context, authorGroups ? ADFunctionality.AuthorsRoot : ADFunctionality.TranscriptionistsRoot);
                    var result = new List<string>();
                    foreach (var principal in principals)
                    {
                        // Users and other principal types under the root are skipped; only group
                        // names are returned.
                        if (principal is GroupPrincipal)
                        {
                            result.Add(principal.Name);
                        }
                    }

                    return result.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        virtual internal ADUser[] GetUsersFromGroup(string groupName)
        {
            Trace.LogEnter("ADGroupFunctionality", "GetUsersFromGroup", "{0}", groupName);
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            try
            {
                using (var context = coreADFunc.CreateContext())
                {
                    var principals = coreADFunc.GetChildrenOfGroup(context, groupName);
                    var result = new List<ADUser>();
                    foreach (var principal in principals)
                    {
                        // Each user becomes an ADUser of SamAccountName, DisplayName, given name
                        // and surname. The ADUser constructor falls back to the account name when
                        // DisplayName is null or empty.
                        if (principal is UserPrincipal userPrincipal)
                        {
                            result.Add(new ADUser(principal.SamAccountName, principal.DisplayName, userPrincipal.GivenName, userPrincipal.Surname));
                        }
                    }

                    return result.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
