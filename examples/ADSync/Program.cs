// Example: runs the AD library's public calls for the user named on the command line, against the
// directory that AD_DIRECTORY_FILE names, and prints what they return.
using System;
using System.Collections.Generic;
using System.Linq;
using SpExec.Enterprise.ADSync.Common;

class Program
{
    static void Main(string[] args)
    {
        // Any other argument count prints the usage line and returns before the directory is
        // touched.
        if (args.Length != 2)
        {
            Console.WriteLine("usage: ADSync <user name> <password>");
            return;
        }
        string user = args[0], password = args[1];
        var ad = new ADFunctionality(null);

        // ADGroupNames holds one group name per line; replacing the line breaks prints them on one
        // line, comma-separated.
        Console.WriteLine("Group names: " + ADFunctionality.ADGroupNames.Replace(Environment.NewLine, ", "));
        // The first value says whether the group structure is complete, and the second lists the
        // names of the groups found missing.
        var (valid, missing) = ad.IsSEEADRootValidExt(true);
        Console.WriteLine($"IsSEEADRootValidExt: {valid}, missing: {string.Join(", ", missing)}");
        Console.WriteLine("CheckSEEAllowedAuthMobileGroupValidity: " + ad.CheckSEEAllowedAuthMobileGroupValidity());
        Console.WriteLine("ValidateCredentials: " + ad.ValidateCredentials(user, password));
        // If AuthenticateUser throws, the group listing that needs the same credentials is skipped
        // and only the exception's message is printed.
        try
        {
            var adUser = ad.AuthenticateUser(user, password);
            // Groups may be null, so an empty array is joined in its place.
            Console.WriteLine($"AuthenticateUser: {adUser.Role}, groups: {string.Join(", ", adUser.Groups ?? new string[0])}");
            Console.WriteLine("GetGroupsContainingUser: " + string.Join(", ", ad.GetGroupsContainingUser(user, password)));
        }
        catch (Exception ex)
        {
            Console.WriteLine("AuthenticateUser refused: " + ex.Message);
        }
        Console.WriteLine("GetUser: " + (ad.GetUser(user)?.SamAccountName ?? "(none)"));
        // The result is keyed by the names passed in; the tests show an unknown user mapped to an
        // empty string and a user without a display name mapped to null.
        Console.WriteLine("GetUsersDisplayName: " + ad.GetUsersDisplayName(new[] { user })[user]);
        // true lists the author groups, false the transcriptionist groups; a null result, which
        // the tests show when the root group is missing, prints nothing after the label.
        foreach (var authors in new[] { true, false })
        {
            var groups = ad.GetGroupsWithUsers(authors, new Dictionary<string, string>());
            Console.WriteLine((authors ? "Author" : "Transcriptionist") + " groups: " +
                string.Join("; ", groups?.Select(g => g.Key + ": " + string.Join(", ", g.Value.Select(u => u.Name))) ?? new string[0]));
        }
        var emsUsers = ad.CollectEMSUsers();
        Console.WriteLine("CollectEMSUsers: valid: " + string.Join(", ", emsUsers.ValidUsers.Select(u => u.LoginName)) +
            "; invalid: " + string.Join(", ", emsUsers.InvalidUsers.Select(u => u.LoginName)));
    }
}
