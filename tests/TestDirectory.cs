/*
 * Writes a directory XML of groups and users, sets AD_DIRECTORY_FILE to it, and then returns a new
 * ADFunctionality; EMSServer calls this every time one is constructed. Groups can contain groups,
 * so membership may be indirect: alice is in Sales, which is in SEEAllowedAuth, and she is also
 * directly in SEEAllowedAuthMobile. Parallel test runs are turned off for the whole assembly, as
 * the environment variable and app settings these helpers change are shared by the process.
 */
using System;
using System.IO;
using SpExec.Enterprise.ADSync.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Writes a directory for the Active Directory stand-in to a temporary file and points
    /// AD_DIRECTORY_FILE at it. Every user's password is "pw".
    /// </summary>
    public static class TestDirectory
    {
        /// <summary>
        /// A member name may be a user or another group. tina is in Typing and directly in
        /// SEEAllowedAuthMobile, but not in Sales, SEEAdminsRoot or anything under SEEAllowedAuth,
        /// and the authorization tests rely on that.
        /// </summary>
        public const string Standard = @"
  <Group Name='SEEADRoot'><Member Name='SEEAdminsRoot'/><Member Name='SEEAllowedAuth'/><Member Name='SEEAllowedTrans'/><Member Name='SEEAllowedStatisticsUsers'/><Member Name='SEEAllowedAuthMobile'/></Group>
  <Group Name='SEEAdminsRoot'><Member Name='admin'/><Member Name='adm_Sales'/></Group>
  <Group Name='adm_Sales'><Member Name='grpadmin'/></Group>
  <Group Name='SEEAllowedStatisticsUsers'><Member Name='stat'/></Group>
  <Group Name='SEEAllowedAuth'><Member Name='Sales'/><Member Name='Legal'/></Group>
  <Group Name='Sales'><Member Name='alice'/><Member Name='bob'/></Group>
  <Group Name='Legal'><Member Name='bob'/><Member Name='carol'/></Group>
  <Group Name='SEEAllowedTrans'><Member Name='Typing'/></Group>
  <Group Name='Typing'><Member Name='tina'/></Group>
  <Group Name='SEEAllowedAuthMobile'><Member Name='alice'/><Member Name='tina'/><Member Name='Legal'/><Member Name='Typing'/></Group>";

        public const string Users = @"
  <User Name='admin' Password='pw'/><User Name='grpadmin' Password='pw'/><User Name='stat' Password='pw'/>
  <User Name='alice' Password='pw' DisplayName='Alice Archer' GivenName='Alice' Surname='Archer'/>
  <User Name='bob' Password='pw'/><User Name='carol' Password='pw'/><User Name='tina' Password='pw'/>";

        /// <summary>
        /// Writes the entries and returns the library with the default group names.
        /// </summary>
        public static ADFunctionality Write(string entries = Standard + Users)
        {
            // Each call writes to a new GUID-named file; earlier files stay in the temp folder,
            // and the variable names only the latest.
            var path = Path.Combine(Path.GetTempPath(), "ad-" + Guid.NewGuid() + ".xml");
            // Single quotes in the entries become double quotes, and the whole is wrapped in a
            // Directory root element.
            File.WriteAllText(path, "<Directory>" + entries.Replace('\'', '"') + "</Directory>");
            Environment.SetEnvironmentVariable("AD_DIRECTORY_FILE", path);
            return new ADFunctionality(null);
        }
    }
}
