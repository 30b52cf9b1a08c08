/*
 * Exercises ADFunctionality against the directory file that TestDirectory writes: authentication
 * and roles, credential and user lookups, checks of the group structure, creation of groups and
 * users, the author and transcriptionist group listings, collection of mobile users, and
 * group-name overrides. Each test starts from TestDirectory.Write, which returns an
 * ADFunctionality. A later Write replaces the file, and the same object then reads the new
 * contents, so the file, not the object, decides each result. The group names live in static
 * members of ADFunctionality, which each constructor call resets from its settings.
 */
using System.Collections.Generic;
using System.Linq;
using SpExec.Enterprise.ADSync.Common;
using Xunit;

namespace Security.Tests
{
    public class ADFunctionalityTests
    {
        [Fact]
        public void AuthenticateUser_GivesEachRole()
        {
            var ad = TestDirectory.Write();

            // A system administrator comes back with an empty Groups list and still counts as
            // admin of Legal.
            var admin = ad.AuthenticateUser("admin", "pw");
            Assert.Equal(ADUserRole.SystemAdministrator, admin.Role);
            Assert.Empty(admin.Groups);
            Assert.True(admin.IsAdminOfGroup("Legal"));

            var groupAdmin = ad.AuthenticateUser("grpadmin", "pw");
            Assert.Equal(ADUserRole.GroupAdministrator, groupAdmin.Role);
            Assert.Equal(new[] { "Sales" }, groupAdmin.Groups);
            // Group matching ignores case: "sales" matches the Sales entry in Groups.
            Assert.True(groupAdmin.IsAdminOfGroup("sales"));
            Assert.False(groupAdmin.IsAdminOfGroup("Legal"));

            var statistics = ad.AuthenticateUser("stat", "pw");
            Assert.Equal(ADUserRole.StatisticsUser, statistics.Role);
            // A statistics user's Groups holds the statistics root group itself.
            Assert.Equal(new[] { "SEEAllowedStatisticsUsers" }, statistics.Groups);

            var user = ad.AuthenticateUser("alice", "pw");
            Assert.Equal(ADUserRole.User, user.Role);
            // An ordinary user is admin of no group, not even Sales, which alice belongs to
            // according to the next test.
            Assert.False(user.IsAdminOfGroup("Sales"));
        }

        [Fact]
        public void CredentialsGroupsAndUserLookups()
        {
            var ad = TestDirectory.Write();

            Assert.True(ad.ValidateCredentials("alice", "pw"));
            Assert.False(ad.ValidateCredentials("alice", "wrong"));
            Assert.False(ad.ValidateCredentials("nobody", "pw"));
            // The names are sorted before comparing, so the result does not depend on the order in
            // which the groups come back.
            Assert.Equal(new[] { "SEEAllowedAuthMobile", "Sales" }, ad.GetGroupsContainingUser("alice", "pw").OrderBy(g => g, System.StringComparer.Ordinal));
            var alice = ad.GetUser("alice");
            Assert.Equal("Alice", alice.GivenName);
            Assert.Contains(alice.GetGroups(), g => g.Name == "Sales");
            Assert.Null(ad.GetUser("nobody"));

            // Three cases in one call: alice has a display name; bob's entry has none and maps to
            // null; the unknown name still gets a key, with an empty string.
            var names = ad.GetUsersDisplayName(new[] { "alice", "bob", "nobody" });
            Assert.Equal("Alice Archer", names["alice"]);
            Assert.Null(names["bob"]);
            Assert.Equal("", names["nobody"]);
        }

        [Fact]
        public void StructureChecks_ListTheMissingGroups()
        {
            var ad = TestDirectory.Write();
            // The standard directory passes both the strict structure check and the mobile group
            // check.
            Assert.True(ad.IsSEEADRootValid(true));
            Assert.True(ad.CheckSEEAllowedAuthMobileGroupValidity());

            // With the SEEAllowedTrans and SEEAllowedAuthMobile memberships removed, the strict
            // check reports only SEEAllowedTrans, the lenient check (false) still passes, and the
            // mobile check fails.
            TestDirectory.Write(TestDirectory.Standard.Replace("<Member Name='SEEAllowedTrans'/>", "").Replace("<Member Name='SEEAllowedAuthMobile'/>", "") + TestDirectory.Users);
            var (valid, missing) = ad.IsSEEADRootValidExt(true);
            Assert.False(valid);
            Assert.Equal(new[] { "SEEAllowedTrans" }, missing);
            Assert.True(ad.IsSEEADRootValidExt(false).Item1);
            Assert.False(ad.CheckSEEAllowedAuthMobileGroupValidity());

            // Removing the single SEEAdminsRoot membership, with no users written, yields three
            // missing names, listed in this order.
            TestDirectory.Write(TestDirectory.Standard.Replace("<Member Name='SEEAdminsRoot'/>", ""));
            Assert.Equal(new[] { "SEEAdminsRoot", "SEEAllowedAuth", "SEEAllowedTrans" }, ad.IsSEEADRootValidExt(true).Item2);

            // With no root group at all, only the root itself is reported missing, and the mobile
            // check fails as well.
            TestDirectory.Write("<Group Name='Other'/>");
            (valid, missing) = ad.IsSEEADRootValidExt(true);
            Assert.False(valid);
            Assert.Equal(new[] { "SEEADRoot" }, missing);
            Assert.False(ad.CheckSEEAllowedAuthMobileGroupValidity());
        }

        [Fact]
        public void SEERootCreation_CreatesTheGroupRootsAndRefusesOnesWithMembers()
        {
            // A root holding SEEAdminsRoot, with an empty SEEAllowedTrans and no SEEAllowedAuth,
            // passes both the creation check and the strict check.
            var ad = TestDirectory.Write("<Group Name='SEEADRoot'><Member Name='SEEAdminsRoot'/></Group><Group Name='SEEAdminsRoot'/><Group Name='SEEAllowedTrans'/>");
            Assert.True(ad.IsSEEADRootValidForSEERootCreation());
            Assert.True(ad.IsSEEADRootValid(true));

            // A SEEAllowedAuth group that already has a member makes the structure unfit for
            // creation and also fails the strict check.
            ad = TestDirectory.Write("<Group Name='SEEADRoot'><Member Name='SEEAdminsRoot'/></Group><Group Name='SEEAdminsRoot'/><Group Name='SEEAllowedAuth'><Member Name='x'/></Group><User Name='x'/>");
            Assert.False(ad.IsSEEADRootValidForSEERootCreation());
            Assert.False(ad.IsSEEADRootValid(true));
        }

        [Fact]
        public void CreateGroupsAndUsers_FillsTheRootsAndReportsFailures_LeavingCollidingEntriesAlone()
        {
            var ad = TestDirectory.Write();
            // The author map holds two collisions: Legal, an existing group, is named as a user,
            // and admin, an existing user, is named as a group.
            var authors = new Dictionary<string, List<string>> { ["Finance"] = new List<string> { "fred", "alice", "Legal" }, ["admin"] = new List<string> { "gina" } };
            var transcriptionists = new Dictionary<string, List<string>> { ["Typing"] = new List<string> { "tom" } };

            ad.CreateGroupsAndUsers(new[] { authors, transcriptionists }, out var groupsFailed, out var usersFailed);

            // Each colliding name is reported in its own failure list, and the entry keeps its old
            // kind: admin still authenticates as a system administrator.
            Assert.Equal(new[] { "admin" }, groupsFailed);
            Assert.Equal(new[] { "Legal" }, usersFailed);
            Assert.Equal(ADUserRole.SystemAdministrator, ad.AuthenticateUser("admin", "pw").Role);
            var authorGroups = ad.GetGroupsWithUsers(true, new Dictionary<string, string>());
            Assert.True(authorGroups.ContainsKey("Legal"));
            Assert.Equal(new[] { "alice", "fred" }, authorGroups["Finance"].Select(u => u.Name).OrderBy(n => n));
            // tina is already in Typing in the standard directory, and tom is added beside her.
            Assert.Equal(new[] { "tina", "tom" }, ad.GetGroupsWithUsers(false, new Dictionary<string, string>())["Typing"].Select(u => u.Name));
            // Created users are saved with an empty password, so fred binds with an empty string.
            Assert.True(ad.ValidateCredentials("fred", ""));

            // An existing membership counts when the parent's common name differs from its account name.
            ad = TestDirectory.Write(TestDirectory.Standard.Replace("'SEEAllowedAuth'>", "'SEEAllowedAuth' Cn='Authors'>").Replace("'Sales'>", "'Sales' Cn='Sales Team'>") + TestDirectory.Users);
            authors = new Dictionary<string, List<string>> { ["Sales"] = new List<string> { "alice", "fred" } };
            ad.CreateGroupsAndUsers(new[] { authors }, out groupsFailed, out usersFailed);
            // With no failures, both out lists are null rather than empty.
            Assert.Null(groupsFailed);
            Assert.Null(usersFailed);
            // The listing is keyed by common name, so Sales shows up as Sales Team.
            Assert.Equal(new[] { "alice", "fred" }, ad.GetGroupsWithUsers(true, new Dictionary<string, string>())["Sales Team"].Select(u => u.Name).OrderBy(n => n));
        }

        [Fact]
        public void GetGroupsWithUsers_KeepsEachUserInOneGroup()
        {
            var ad = TestDirectory.Write();

            var groups = ad.GetGroupsWithUsers(true, new Dictionary<string, string>());
            Assert.Equal(new[] { "bob", "carol" }, groups["Legal"].Select(u => u.Name));
            Assert.Equal(new[] { "alice" }, groups["Sales"].Select(u => u.Name));
            Assert.Equal("Alice Archer", groups["Sales"][0].DisplayName);

            // Mapping bob to Sales moves him out of Legal, so each user is listed in one group
            // only.
            groups = ad.GetGroupsWithUsers(true, new Dictionary<string, string> { ["bob"] = "Sales" });
            Assert.Equal(new[] { "carol" }, groups["Legal"].Select(u => u.Name));
            Assert.Equal(new[] { "alice", "bob" }, groups["Sales"].Select(u => u.Name));

            // A second group whose common name is also Sales makes the listing throw, and the
            // exception names the shared name.
            TestDirectory.Write(TestDirectory.Standard.Replace("<Member Name='Legal'/></Group>", "<Member Name='Legal'/><Member Name='Sales2'/></Group><Group Name='Sales2' Cn='Sales'/>") + TestDirectory.Users);
            var duplicated = Assert.Throws<DuplicatedADEntryException>(() => ad.GetGroupsWithUsers(true, new Dictionary<string, string>()));
            Assert.Equal(new[] { "Sales" }, duplicated.DuplicatedEntries);

            TestDirectory.Write("<Group Name='Other'/>");
            // Without the root group, the listing is null, not empty.
            Assert.Null(ad.GetGroupsWithUsers(true, new Dictionary<string, string>()));
        }

        [Fact]
        public void CollectEMSUsers_SplitsValidAndInvalidMobileUsers()
        {
            var ad = TestDirectory.Write();

            var users = ad.CollectEMSUsers();

            Assert.Equal(new[] { "alice", "bob", "carol" }, users.ValidUsers.Select(u => u.LoginName).OrderBy(n => n));
            // tina is reported invalid twice, so InvalidUsers holds one entry per occurrence, not
            // one per user.
            Assert.Equal(new[] { "tina", "tina" }, users.InvalidUsers.Select(u => u.LoginName));
        }

        [Fact]
        public void GroupNameOverride_FallsBackToTheDefaults()
        {
            var settings = new ADGroupOverrideSettings
            {
                groupNameOverrideEnabled = true,
                mandatoryOverrideGroupNames = new MandatoryOverrideGroupNames { Root = "Root1", AdminRoot = "", AuthorsRoot = "Auth1", TranscriptionistsRoot = "Trans1" },
            };

            new ADFunctionality(settings);
            // The empty AdminRoot falls back to SEEAdminsRoot, and the optional names that were
            // not given fall back to their defaults; ADGroupNames lists all six, one per line, in
            // this order.
            Assert.Equal("Root1\nSEEAdminsRoot\nAuth1\nTrans1\nSEEAllowedStatisticsUsers\nSEEAllowedAuthMobile".Replace("\n", System.Environment.NewLine), ADFunctionality.ADGroupNames);
            // The override does not match while a mandatory name is empty; it matches once every
            // name is filled in.
            Assert.False(ADFunctionality.IsMatchingGroupNameOverride(settings));

            settings.optionalOverrideGroupNames = new OptionalOverrideGroupNames { StatisticsUsersRoot = "Stat1", AuthorsAllowedToUseMobile = "Mobile1" };
            settings.mandatoryOverrideGroupNames.AdminRoot = "Admins1";
            new ADFunctionality(settings);
            Assert.Equal("Mobile1", ADFunctionality.AuthorsAllowedToUseMobile);
            Assert.True(ADFunctionality.IsMatchingGroupNameOverride(settings));

            // Turning the override off restores the default names even though the settings still
            // hold others, and the settings no longer count as matching.
            settings.groupNameOverrideEnabled = false;
            new ADFunctionality(settings);
            Assert.Equal("SEEADRoot", ADFunctionality.Root);
            Assert.False(ADFunctionality.IsMatchingGroupNameOverride(settings));
        }
    }
}
