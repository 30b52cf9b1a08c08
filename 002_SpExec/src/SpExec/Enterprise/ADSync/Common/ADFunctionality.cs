/*
 * Works out which Active Directory group names the program uses, either built-in defaults or
 * configured overrides, and uses them to authenticate users and assign roles, to check and repair
 * the group tree under Root, to create groups and users, to list groups with their members, and to
 * collect the users allowed to use mobile. Directory access goes through ADCoreFunctionality and
 * ADGroupFunctionality instances taken from ObjectFactory, usually with one PrincipalContext
 * opened and disposed per call. The six group names are static properties shared by every
 * instance, and each constructor overwrites all of them, so the most recent construction decides
 * the names that every method and IsMatchingGroupNameOverride see. EMSUser, EMSUsers and
 * EMSUserComparer carry the result of the mobile user collection, and the comparer treats two
 * users with the same login name as one.
 */
using System;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using Zentevik.GALNENIA.SpeechExec.Core;
using static Zentevik.GALNENIA.SpeechExec.Trace;

namespace SpExec.Enterprise.ADSync.Common
{
    public class ADFunctionality
    {
        // AD Group name defaults
        private const string DefaultRoot = "SEEADRoot";
        private const string DefaultAdminRoot = "SEEAdminsRoot";
        private const string DefaultAuthorsRoot = "SEEAllowedAuth";
        private const string DefaultTranscriptionistsRoot = "SEEAllowedTrans";
        private const string DefaultStatisticsUsersRoot = "SEEAllowedStatisticsUsers";
        /// <summary>
        /// This mobile group and the statistics group are optional: the override constructor
        /// replaces them only when an optionalOverrideGroupNames block is present.
        /// </summary>
        private const string DefaultAuthorsAllowedToUseMobile = "SEEAllowedAuthMobile";// SE 4.9 requirement
        // end of AD Group name defaults

        public static bool GroupNameOverrideEnabled { get; private set; }
        /// <summary>
        /// Root is the top group. The validators accept another group as correctly placed only when
        /// Root appears among that group's parent groups.
        /// </summary>
        public static string Root { get; private set; }
        public static string AdminRoot { get; private set; }
        public static string AuthorsRoot { get; private set; }
        public static string TranscriptionistsRoot { get; private set; }
        public static string StatisticsUsersRoot { get; private set; }
        public static string AuthorsAllowedToUseMobile { get; private set; }

        /// <summary>
        /// Resets all six names to their defaults and turns overrides off, discarding any values an
        /// earlier construction left in the shared static properties.
        /// </summary>
        internal ADFunctionality()
        {
            GroupNameOverrideEnabled = false;
            Root = DefaultRoot;
            AdminRoot = DefaultAdminRoot;
            AuthorsRoot = DefaultAuthorsRoot;
            TranscriptionistsRoot = DefaultTranscriptionistsRoot;
            StatisticsUsersRoot = DefaultStatisticsUsersRoot;
            AuthorsAllowedToUseMobile = DefaultAuthorsAllowedToUseMobile;
        }

        /// <summary>
        /// Each name takes its override value when overrides are enabled, the block holding it is
        /// present and the value is non-empty, and otherwise takes its default.
        /// </summary>
        public ADFunctionality(ADGroupOverrideSettings groupOverrideSettings)
        {
            LogEnter("ADFunctionality", "ADFunctionality");

            // Groups name values are never empty
            if (groupOverrideSettings == null)
            {
                // A null settings object counts as overrides disabled, so every name falls back to
                // its default below.
                GroupNameOverrideEnabled = false;
            }
            else
            {
                GroupNameOverrideEnabled = groupOverrideSettings.groupNameOverrideEnabled;
            }

            // With overrides disabled the && stops before groupOverrideSettings is dereferenced,
            // which is why a null settings object never reaches the member access.
            if (GroupNameOverrideEnabled && groupOverrideSettings.mandatoryOverrideGroupNames != null)
            {
                // Default values should be populated only if override setting not set
                Root = !string.IsNullOrEmpty(groupOverrideSettings.mandatoryOverrideGroupNames.Root) ? groupOverrideSettings.mandatoryOverrideGroupNames.Root : DefaultRoot;
                // Each name falls back on its own. For example, a mandatory block with Root empty
                // and AdminRoot set to "MyAdmins" gives Root the default "SEEADRoot" while
                // AdminRoot becomes "MyAdmins".
                AdminRoot = !string.IsNullOrEmpty(groupOverrideSettings.mandatoryOverrideGroupNames.AdminRoot) ? groupOverrideSettings.mandatoryOverrideGroupNames.AdminRoot : DefaultAdminRoot;
                AuthorsRoot = !string.IsNullOrEmpty(groupOverrideSettings.mandatoryOverrideGroupNames.AuthorsRoot) ? groupOverrideSettings.mandatoryOverrideGroupNames.AuthorsRoot : DefaultAuthorsRoot;
                TranscriptionistsRoot = !string.IsNullOrEmpty(groupOverrideSettings.mandatoryOverrideGroupNames.TranscriptionistsRoot) ? groupOverrideSettings.mandatoryOverrideGroupNames.TranscriptionistsRoot : DefaultTranscriptionistsRoot;
            }
            else
            {
                // Reached when overrides are off or the mandatory block is absent. The optional
                // block is handled separately below either way.
                Root = DefaultRoot;
                AdminRoot = DefaultAdminRoot;
                AuthorsRoot = DefaultAuthorsRoot;
                TranscriptionistsRoot = DefaultTranscriptionistsRoot;
            }

            // An enabled override that has only a mandatory block still leaves the statistics and
            // mobile group names at their defaults.
            if (GroupNameOverrideEnabled && groupOverrideSettings.optionalOverrideGroupNames != null)
            {
                // Default values should be populated only if override setting not set
                StatisticsUsersRoot = !string.IsNullOrEmpty(groupOverrideSettings.optionalOverrideGroupNames.StatisticsUsersRoot) ? groupOverrideSettings.optionalOverrideGroupNames.StatisticsUsersRoot : DefaultStatisticsUsersRoot;
                AuthorsAllowedToUseMobile = !string.IsNullOrEmpty(groupOverrideSettings.optionalOverrideGroupNames.AuthorsAllowedToUseMobile) ? groupOverrideSettings.optionalOverrideGroupNames.AuthorsAllowedToUseMobile : DefaultAuthorsAllowedToUseMobile;
            }
            else
            {
                StatisticsUsersRoot = DefaultStatisticsUsersRoot;
                AuthorsAllowedToUseMobile = DefaultAuthorsAllowedToUseMobile;
            }
        }

        //This is static for the case of the service which is constructed using ADFunctionality() (which sets all the static values as from the default override settings)
        // and then calls IsMatchingGroupNameOverride(new ADGroupOverrideSettings()) testing if the xml settings differ from the defaults
        public static bool IsMatchingGroupNameOverride(ADGroupOverrideSettings groupOverrideSettings)
        {
            LogEnter("ADFunctionality", "IsMatchingGroupNameOverride");
            var m = groupOverrideSettings.mandatoryOverrideGroupNames;
            var o = groupOverrideSettings.optionalOverrideGroupNames;
            // Compares the current static names with the raw override values using ordinal string
            // equality, without the empty-to-default fallback the constructor applies. A missing
            // block gives false, and so does an empty override value, because "" never equals a
            // resolved name such as "SEEADRoot".
            return (m != null && o != null &&
                   Root == m.Root &&
                   AdminRoot == m.AdminRoot &&
                   AuthorsRoot == m.AuthorsRoot &&
                   TranscriptionistsRoot == m.TranscriptionistsRoot &&
                   StatisticsUsersRoot == o.StatisticsUsersRoot &&
                   AuthorsAllowedToUseMobile == o.AuthorsAllowedToUseMobile);
        }

        /// <summary>
        /// Joins the six names in the order Root, AdminRoot, AuthorsRoot, TranscriptionistsRoot,
        /// StatisticsUsersRoot, AuthorsAllowedToUseMobile, one per line, with no trailing newline.
        /// </summary>
        public static string ADGroupNames => Root + Environment.NewLine + AdminRoot + Environment.NewLine + AuthorsRoot + Environment.NewLine + TranscriptionistsRoot + Environment.NewLine + StatisticsUsersRoot + Environment.NewLine + AuthorsAllowedToUseMobile;

        /// <summary>
        /// Decides the role in priority order: system administrator, then group administrator, then
        /// statistics user. Any exception from binding or from a lookup propagates to the caller.
        /// </summary>
        public virtual ADUser AuthenticateUser(string username, string password)
        {
            LogEnter("ADFunctionality", "AuthenticateUser", "{0}", new object[] { username });
            var user = new ADUser(username);
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            // The context binds with the caller's own credentials and stays open until role and
            // groups are settled, because every group lookup below goes through it.
            using (var context = coreADFunc.CreateContext(username, password))
            {
                var adminADFunc = ObjectFactory.GetInstance<ADGroupFunctionality>();
                var usersAdminGroups = new List<string>();
                var userGroups = coreADFunc.GetUserParentGroups(context, username);
                foreach (var g in userGroups)
                {
                    // Membership in AdminRoot among the returned groups makes the user a system
                    // administrator. The loop still runs to the end, but the admin group names it
                    // collects are only used when that role was not reached.
                    if (g.Name == AdminRoot)
                        user.Role = ADUserRole.SystemAdministrator;

                    // Collects the names that ADGroupFunctionality recognises as admin group
                    // names. They are candidates for the group administrator check below.
                    if (adminADFunc.IsAdminGroupName(g.Name))
                        usersAdminGroups.Add(g.Name);
                }

                // Becoming a group administrator needs an admin-style group that itself lists
                // AdminRoot among its parent groups. Each such group adds the managed group name
                // derived from it by GetGroupNameFromAdminGroupName.
                if (user.Role != ADUserRole.SystemAdministrator)
                {
                    var groupList = new List<string>();
                    foreach (var g in usersAdminGroups)
                    {
                        foreach (var gr in coreADFunc.GetGroupParentGroups(context, g))
                        {
                            if (gr.Name == AdminRoot)
                            {
                                user.Role = ADUserRole.GroupAdministrator;
                                groupList.Add(adminADFunc.GetGroupNameFromAdminGroupName(g));
                                // Stops scanning this admin group's parents after the first
                                // AdminRoot match, so each admin group adds at most one name.
                                break;
                            }
                        }
                    }
                    // When no admin group qualified, the user object is replaced by the one
                    // LookForStatisticsUser builds, so the returned role and groups come only from
                    // that lookup.
                    if (groupList.Count > 0)
                        user.Groups = groupList.ToArray();
                    else
                        user = LookForStatisticsUser(coreADFunc, context, userGroups, username);
                }
                else
                {
                    // A system administrator gets an empty array, not null, meaning no group
                    // restriction is recorded.
                    user.Groups = new string[0];
                }
            }
            return user;
        }

        /// <summary>
        /// Returns a user whose Groups is empty unless one of the user's groups is
        /// StatisticsUsersRoot and that group lists Root among its parents. In that case the role
        /// becomes StatisticsUser and Groups holds that single group name.
        /// </summary>
        public virtual ADUser LookForStatisticsUser(ADCoreFunctionality coreADFunc, PrincipalContext context, Principal[] userGroups, string userName)
        {
            var user = new ADUser(userName);
            user.Groups = new string[0];
            foreach (var g in userGroups)
            {
                if (g.Name == StatisticsUsersRoot)
                {
                    foreach (var gr in coreADFunc.GetGroupParentGroups(context, g.Name))
                    {
                        if (gr.Name == Root)
                        {
                            user.Role = ADUserRole.StatisticsUser;
                            user.Groups = new string[] { g.Name };
                            break;
                        }
                    }
                }
            }
            return user;
        }

        //////////////////////////////////////////
        // Active Directory structure validators
        //////////////////////////////////////////
        public virtual (bool, List<string>) IsSEEADRootValidExt(bool checkGroupsRoot)
        {
            // Checks that Root can be looked up and that AdminRoot, and when requested AuthorsRoot
            // and TranscriptionistsRoot, list Root among their parent groups. Returns the overall
            // result together with the names that failed.
            LogEnter("ADFunctionality", "IsSEEADRootValid");
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            // Holds the group being examined, so the outer catch can name it in its log message.
            string rootUnderTest = "";
            List<string> missingGroups = new List<string>();
            try
            {
                using (var context = coreADFunc.CreateContext())
                {
                    rootUnderTest = Root;
                    try
                    {
                        // Only whether this lookup throws matters. An exception means Root is
                        // unusable, so validation stops at once with Root as the only missing
                        // group.
                        coreADFunc.GetGroupParentGroups(context, Root);
                    }
                    catch (Exception e)
                    {
                        LogErrorC(e);
                        missingGroups.Add(Root);
                        return (false, missingGroups);
                    }

                    rootUnderTest = AdminRoot;
                    var isAdminRootValid = false;
                    try
                    {
                        // A failing lookup is logged and leaves isAdminRootValid false. AdminRoot
                        // is then reported as missing instead of the whole check being aborted.
                        isAdminRootValid = coreADFunc.GetGroupParentGroups(context, AdminRoot).Any(x => x.Name == Root);
                    }
                    catch (Exception e)
                    {
                        LogErrorC(e);
                    }

                    // Without checkGroupsRoot both flags start true, so they neither fail the
                    // result nor enter the missing list. With it they start false and only turn
                    // true through the lookups below.
                    var isAuthorsRootValid = !checkGroupsRoot;
                    var isTranscriptionistsRootValid = !checkGroupsRoot;

                    // The author and transcriptionist roots are examined only after AdminRoot
                    // passes. For example, with checkGroupsRoot true and AdminRoot failing, the
                    // result is (false, [AdminRoot, AuthorsRoot, TranscriptionistsRoot]).
                    if (isAdminRootValid && checkGroupsRoot)
                    {
                        rootUnderTest = AuthorsRoot;
                        try
                        {
                            isAuthorsRootValid = coreADFunc.GetGroupParentGroups(context, AuthorsRoot).Any(x => x.Name == Root);
                        }
                        catch (Exception e)
                        {
                            LogErrorC(e);
                        }

                        rootUnderTest = TranscriptionistsRoot;
                        try
                        {
                            isTranscriptionistsRootValid = coreADFunc.GetGroupParentGroups(context, TranscriptionistsRoot).Any(x => x.Name == Root);
                        }
                        catch (Exception e)
                        {
                            LogErrorC(e);
                        }
                    }

                    if (!isAdminRootValid)
                        missingGroups.Add(AdminRoot);
                    if (!isAuthorsRootValid)
                        missingGroups.Add(AuthorsRoot);
                    if (!isTranscriptionistsRootValid)
                        missingGroups.Add(TranscriptionistsRoot);

                    // Missing names are listed in the fixed order AdminRoot, AuthorsRoot,
                    // TranscriptionistsRoot, and the flag is true only when that list is empty.
                    return (isAdminRootValid && isAuthorsRootValid && isTranscriptionistsRootValid, missingGroups);
                }
            }
            catch (Exception e)
            {
                LogErrorC("Exception when checking parents of: " + rootUnderTest);
                LogErrorC(e);
                return (false, missingGroups);
            }
        }

        public virtual bool IsSEEADRootValid(bool checkGroupsRoot)
        {
            LogEnter("ADFunctionality", "IsSEEADRootValid");
            // Keeps only the flag and drops the list of missing groups.
            return IsSEEADRootValidExt(checkGroupsRoot).Item1;
        }

        /// <summary>
        /// Requires Root and AdminRoot to be valid, then makes sure AuthorsRoot and
        /// TranscriptionistsRoot exist under Root. A missing group is created, an existing empty
        /// one is linked under Root, and an existing one with members makes the method return
        /// false.
        /// </summary>
        public virtual bool IsSEEADRootValidForSEERootCreation()
        {
            LogEnter("ADFunctionality", "IsSEEADRootValidForSEERootCreation");
            if (!IsSEEADRootValid(false))
            {
                return false;
            }
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            try
            {
                using (var context = coreADFunc.CreateContext())
                {
                    using (GroupPrincipal seeAdRoot = coreADFunc.FindGroup(context, Root))
                    {
                        // Groups are handled one at a time. An AuthorsRoot group created and saved
                        // in the first pass stays in place even if TranscriptionistsRoot then
                        // fails the member check.
                        foreach (var gName in new[] { AuthorsRoot, TranscriptionistsRoot })
                        {
                            GroupPrincipal g = coreADFunc.FindGroup(context, gName);
                            if (g == null)
                            {
                                coreADFunc.CreateGroupOrAddToGroup(context, seeAdRoot, gName);
                                coreADFunc.SavePrincipal(seeAdRoot);
                                continue;
                            }
                            var mbrs = coreADFunc.GetChildrenOfGroup(context, gName);
                            // An existing group is only linked under Root while it has no
                            // children. A null children result counts as empty.
                            if (mbrs != null && mbrs.Length != 0)
                            {
                                return false;
                            }
                            coreADFunc.AddGroupToParentGroupIfNeeded(context, seeAdRoot, g);
                        }
                    }
                }
            }
            catch
            {
                // Any exception, whether from a lookup, creation or saving, becomes false rather
                // than propagating.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Groups the keys without regard to case under the invariant culture and throws
        /// DuplicatedADEntryException listing every key that occurs more than once. For example,
        /// ["Sales","sales","HR"] throws with ["Sales"], because the first key seen names the
        /// group.
        /// </summary>
        private void CheckADDuplications<T>(T[] entries, Func<T, string> getEntryFunc, string container = null)
        {
            var duplicates = entries.GroupBy(getEntryFunc, StringComparer.InvariantCultureIgnoreCase).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            if (duplicates.Any())
                throw new DuplicatedADEntryException(duplicates.ToArray(), container);
        }

        /// <summary>
        /// Maps each group name to its users, placing each user name under one group only. The
        /// first group in sort order claims a shared user unless localUsersInGroup assigns that
        /// user to a later group.
        /// </summary>
        public virtual Dictionary<string, ADUser[]> GetGroupsWithUsers(bool authorGroups, Dictionary<string, string> localUsersInGroup)
        {
            LogEnter("ADFunctionality", "GetGroupsWithUsers", "{0}", new object[] { authorGroups });
            ADGroupFunctionality adGroupFunc = ObjectFactory.GetInstance<ADGroupFunctionality>();
            // A null group list gives a null result, which is not the same as an empty dictionary.
            var groups = adGroupFunc.GetGroups(authorGroups);
            if (groups == null)
                return null;

            // Maps each user name, with case-sensitive keys, to the group that currently holds
            // that user in the result.
            var usernameCounter = new Dictionary<string, string>();
            var res = new Dictionary<string, ADUser[]>();

            LogC("ADFunctionality.GetGroupsWithUsers START");

            // Group names that differ only in case abort the whole call with an exception before
            // any user is read.
            CheckADDuplications(groups, g => g);

            // Groups are visited in the default culture-aware string order, and this order decides
            // which group first claims a shared user.
            foreach (var group in groups.OrderBy(x => x))
            {
                LogC("  group " + group);

                var usersInGroup = new List<ADUser>();
                var usersArr = adGroupFunc.GetUsersFromGroup(group);
                if (usersArr != null)
                {
                    // Duplicate user names within one group, ignoring case, abort with an
                    // exception that names the group.
                    CheckADDuplications(usersArr, u => u.Name, group);
                    foreach (var user in usersArr)
                    {
                        LogC("    user " + user.Name);
                        if (!usernameCounter.ContainsKey(user.Name))
                        {
                            LogC("      " + user.Name + " not found, adding");
                            usernameCounter[user.Name] = group;
                            usersInGroup.Add(user);
                        }
                        else
                        {
                            // If user is assigned to 2 groups of same type ("Author group" or "Transcriptionists group")
                            // then display this user as member of only that group which holds the 
                            // account user is authenticate with.
                            string localUserName;
                            // Example: if u1 is in groups A and B and localUsersInGroup["u1"] is
                            // "B", then A claims u1 first, and at B u1 is removed from res["A"]
                            // and added to B. Without that mapping u1 stays only in A.
                            if (localUsersInGroup.TryGetValue(user.Name, out localUserName) && localUserName == group)
                            {
                                LogC("      " + user.Name + " already found, updating previous group");
                                var prevGroup = usernameCounter[user.Name];
                                // res[prevGroup] always exists here, because the previous group
                                // was visited in an earlier iteration and stored before this
                                // group.
                                res[prevGroup] = res[prevGroup].Where(x => x.Name != user.Name).ToArray();
                                usersInGroup.Add(user);
                                usernameCounter[user.Name] = group;
                            }
                            else
                            {
                                LogC("      no action with " + user.Name);
                            }
                        }
                    }
                }
                res[group] = usersInGroup.ToArray();
            }

            LogC("ADFunctionality.GetGroupsWithUsers END");

            return res;
        }

        /// <summary>
        /// Looks up every name through one shared context. A repeated username simply overwrites
        /// its own entry, and any lookup exception propagates.
        /// </summary>
        public Dictionary<string, string> GetUsersDisplayName(IEnumerable<string> usernames)
        {
            LogEnter("ADFunctionality", "GetUsersDisplayName");
            Dictionary<string, string> users = new Dictionary<string, string>();
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            using (var context = coreADFunc.CreateContext())
            {
                foreach (var username in usernames)
                {
                    users[username] = coreADFunc.GetUserDisplayName(context, username);
                }
            }
            return users;
        }

        /// <summary>
        /// The first dictionary in the array is placed under AuthorsRoot and later ones under
        /// TranscriptionistsRoot. Failures are collected rather than thrown, except for failures in
        /// finding a root group or in saving.
        /// </summary>
        public virtual void CreateGroupsAndUsers(Dictionary<string, List<string>>[] namesOfGroupsAndUsersByAdRootGroups, out string[] groupsFailedToCreate, out string[] usersFaildToCreate)
        {
            LogEnter("ADFunctionality", "CreateGroupsAndUsers");
            var groupsNotCreated = new List<string>();
            var usersNotCreated = new List<string>();
            ADCoreFunctionality coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            using (var context = coreADFunc.CreateContext())
            {
                foreach (var namesOfGroupsAndUsersByAdRootGroup in namesOfGroupsAndUsersByAdRootGroups)
                {
                    // The test is reference equality with element 0, so a later entry that is the
                    // same dictionary instance as element 0 also goes under AuthorsRoot.
                    var parentName = namesOfGroupsAndUsersByAdRootGroup == namesOfGroupsAndUsersByAdRootGroups[0] ? AuthorsRoot : TranscriptionistsRoot;

                    using (GroupPrincipal adRootGroup = coreADFunc.FindGroup(context, parentName))
                    {
                        foreach (var g in namesOfGroupsAndUsersByAdRootGroup)
                        {
                            var groupName = g.Key;
                            GroupPrincipal groupToFill = null;
                            try
                            {
                                groupToFill = coreADFunc.CreateGroupOrAddToGroup(context, adRootGroup, groupName);
                            }
                            catch
                            {
                                // When a group cannot be created or linked, its users are skipped
                                // entirely and are not added to the failed-user list.
                                groupsNotCreated.Add(groupName);
                                continue;
                            }

                            foreach (var user in g.Value)
                            {
                                try
                                {
                                    // A user that fails is recorded and the remaining users of the
                                    // group are still processed.
                                    coreADFunc.CreateUserOrAddToGroup(context, groupToFill, user, string.Empty);
                                }
                                catch
                                {
                                    usersNotCreated.Add(user);
                                }
                            }
                            // Each group is saved once after all of its users have been handled,
                            // and the root group is saved after all of its groups.
                            coreADFunc.SavePrincipal(groupToFill);
                        }
                        coreADFunc.SavePrincipal(adRootGroup);
                    }
                }
            }
            // Outputs are null rather than empty arrays when nothing failed. For example, one
            // failed user and no failed groups gives groupsFailedToCreate null and
            // usersFaildToCreate holding one name.
            groupsFailedToCreate = groupsNotCreated.Count > 0 ? groupsNotCreated.ToArray() : null;
            usersFaildToCreate = usersNotCreated.Count > 0 ? usersNotCreated.ToArray() : null;
        }

        public virtual UserPrincipal GetUser(string username)
        {
            LogEnter("ADFunctionality", "GetUser");
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            // The context stays open: the returned principal reads its groups and other
            // properties through it.
            return coreADFunc.GetUser(coreADFunc.CreateContext(), username);
        }

        /// <summary>
        /// Validates whether there is a user with username and password.
        /// </summary>
        public bool ValidateCredentials(string userName, string password)
        {
            LogEnter("ADFunctionality", "ValidateCredentials", "userName: {0}", new object[] { userName });
            // Both binding and the user lookup run under the supplied credentials. Only
            // DirectoryServicesCOMException counts as a failed validation and returns false; any
            // other exception is logged and rethrown.
            try
            {
                var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
                using (var context = coreADFunc.CreateContext(userName, password))
                {
                    coreADFunc.GetUser(context, userName);
                }
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException pe)
            {
                LogErrorC(pe);
                return false;
            }
            catch (Exception e)
            {
                LogErrorC(e);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Binds with the user's own credentials and returns the names of the groups reported for
        /// that user. Failures propagate to the caller.
        /// </summary>
        public List<string> GetGroupsContainingUser(string username, string password)
        {
            LogEnter("ADFunctionality", "GetGroupsContainingUser", "{0}", new object[] { username });
            var groups = new List<string>();
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>();
            using (var context = coreADFunc.CreateContext(username, password))
            {
                var userGroups = coreADFunc.GetUserParentGroups(context, username);
                userGroups.ToList().ForEach(g => { groups.Add(g.Name); });
            }
            return groups;
        }

        // SE 4.9 requirement
        public bool CheckSEEAllowedAuthMobileGroupValidity()
        {
            LogEnter("ADFunctionality", "CheckSEEAllowedAuthMobileGroupValidity");
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>(false);
            try
            {
                using (var context = coreADFunc.CreateContext())
                {
                    // The mobile group is valid only when it exists and lists Root among its
                    // parents. Any exception, including a failed lookup, yields false.
                    var seeAllowedAuthMobileExists = coreADFunc.FindGroup(context, AuthorsAllowedToUseMobile) != null;
                    var seeAllowedAuthMobileBelongsToRule = false;

                    if (seeAllowedAuthMobileExists)
                    {
                        seeAllowedAuthMobileBelongsToRule = coreADFunc.GetGroupParentGroups(context, AuthorsAllowedToUseMobile).Any(x => x.Name == Root);
                    }
                    return seeAllowedAuthMobileExists && seeAllowedAuthMobileBelongsToRule;
                }
            }
            catch
            {
                return false;
            }
        }

        // SE 4.9 requirement
        public EMSUsers CollectEMSUsers()
        {
            // Splits the members of the mobile group into valid and invalid users, deciding by
            // their relation to the groups directly under AuthorsRoot. Any exception gives null,
            // which differs from an EMSUsers holding empty arrays.
            LogEnter("ADFunctionality", "CollectEMSUsers");
            var coreADFunc = ObjectFactory.GetInstance<ADCoreFunctionality>(false);
            try
            {
                using (var context = coreADFunc.CreateContext())
                {
                    // EMS users are direct users or group members of group SEEAllowedAuthMobile
                    // the SEEAllowedAuthMobile group can contain users and new style author groups (not only the direct author users)
                    // EMS users filtered out are the ones which would be transcriptionists by member of old author groups
                    // these user would appear in author groups but shall not appear to use PSO

                    // a) all groups which are members of authors group become valid groups
                    var authorGroups = coreADFunc.GetChildrenOfGroup(context, AuthorsRoot).OfType<GroupPrincipal>();

                    // b) members of SEEAllowedAuthMobile group can be
                    //      1) users
                    //      2) groups, we take them as valid groups to compare with authors groups and filter out valid and invalid users
                    var emsGroupMembers = coreADFunc.GetChildrenOfGroup(context, AuthorsAllowedToUseMobile);
                    // Direct user members and group members are split here, because each kind is
                    // validated differently below.
                    var directEmsUsers = emsGroupMembers.OfType<UserPrincipal>();
                    var emsGroups = emsGroupMembers.OfType<GroupPrincipal>();

                    var validEmsUsers = new List<EMSUser>();
                    var invalidEmsUsers = new List<EMSUser>();

                    // c.1) filter out the users who would belong to groups
                    foreach (var emsUserPrincipal in directEmsUsers)
                    {
                        // Login name comes from SamAccountName and display name from Name, and the
                        // comparer later matches users by that login name.
                        var emsUser = new EMSUser(emsUserPrincipal.SamAccountName, emsUserPrincipal.Name);
                        bool valid = false;
                        foreach (var authorGroup in authorGroups)
                        {
                            // A direct user is valid as soon as it is a member of any group under
                            // AuthorsRoot. Otherwise it is listed as invalid.
                            if (emsUserPrincipal.IsMemberOf(authorGroup))
                            {
                                validEmsUsers.Add(emsUser);
                                valid = true;
                                break;
                            }
                        }
                        if (!valid)
                        {
                            invalidEmsUsers.Add(emsUser);
                        }
                    }

                    // c.2) filter out users who belong to new style author groups
                    foreach (var emsGroup in emsGroups)
                    {
                        // take "new style" authors and compare if valid groups include the current emsGroup
                        var assignedGroupInMobileGroup = emsGroup.Members.Where(emsMember => emsMember is UserPrincipal).Select(emsMember => new EMSUser(emsMember.SamAccountName, emsMember.Name));
                        // take current valid group provided by "Active Directory" and check if assigned groupe nmae (coming from "mobile rule group") is the same as taken from active directory
                        bool valid = false;
                        // A group member of the mobile group counts only when its name equals the
                        // name of a group directly under AuthorsRoot, and then only its direct
                        // user members are taken.
                        foreach (var authorGroup in authorGroups)
                        {
                            // when to take group users
                            if (emsGroup.Name == authorGroup.Name)
                            {
                                // Merging with EMSUserComparer keeps one entry per login name, so
                                // a user that is both a direct member and in a valid group appears
                                // once among the valid users.
                                validEmsUsers = validEmsUsers.Union(assignedGroupInMobileGroup.ToArray(), new EMSUserComparer()).ToList();
                                valid = true;
                                break;
                            }
                        }

                        // assign to invalid user list
                        if (!valid)
                        {
                            invalidEmsUsers = invalidEmsUsers.Union(assignedGroupInMobileGroup.ToArray()).ToList();
                        }
                    }
                    return new EMSUsers(validEmsUsers.ToArray(), invalidEmsUsers.ToArray());
                }
            }
            catch
            {
                return null;
            }
        }

    }

    // SE 4.9 requirement
    public class EMSUser
    {
        /// <summary>
        /// Immutable pair of login and display name, and only the login name takes part in equality
        /// through EMSUserComparer.
        /// </summary>
        public EMSUser(string loginName, string displayedName)
        {
            this.LoginName = loginName;
            this.DisplayedName = displayedName;
        }
        public string LoginName { get; private set; }
        public string DisplayedName { get; private set; }
    }

    // SE 4.9 requirement
    public class EMSUsers
    {
        /// <summary>
        /// Stores the two arrays as given, without copying or checking them for null.
        /// </summary>
        public EMSUsers(EMSUser[] validUsers, EMSUser[] invalidUsers)
        {
            ValidUsers = validUsers;
            InvalidUsers = invalidUsers;
        }
        public EMSUser[] ValidUsers { get; private set; }
        public EMSUser[] InvalidUsers { get; private set; }
    }

    // SE 4.9 requirement, used when merging collections which can have shared members (between author groups and EMS user group)
    public class EMSUserComparer : IEqualityComparer<EMSUser>
    {
        /// <summary>
        /// Two users are equal when they are the same reference or have ordinally equal login
        /// names. Display names are ignored, and a null is equal only to another null.
        /// </summary>
        public bool Equals(EMSUser x, EMSUser y)
        {

            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;

            //Check whether the objects' properties are equal.
            if (x.LoginName == y.LoginName)
                return true;

            return false;
        }

        // If Equals() returns true for a pair of objects 
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(EMSUser obj)
        {
            // Hashes only LoginName, which matches Equals, so users that compare equal always land
            // in the same hash bucket during Union.
            return obj.LoginName.GetHashCode();
        }
    }

}
