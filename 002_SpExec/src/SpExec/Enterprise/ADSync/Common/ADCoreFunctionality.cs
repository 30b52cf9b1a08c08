/*
 * Wraps Active Directory lookups and edits from System.DirectoryServices.AccountManagement in
 * virtual methods that subclasses can override. The domain name comes from WMI, and CreateContext
 * builds a domain PrincipalContext from it, with or without explicit credentials. Most other
 * methods take such a context and find users or groups by identity within it. The create-or-add
 * methods find or create a principal and make it a member of a given parent group. SavePrincipal
 * persists a group whose member list was changed.
 */
using Zentevik.GALNENIA.SpeechExec;
using System.Management;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace SpExec.Enterprise.ADSync.Common
{
	public class ADCoreFunctionality
	{
		/// <summary>
		/// Queries Win32_ComputerSystem and answers from the first result: the workgroup name when
		/// partofdomain is false, otherwise the domain name. No result, or any exception (including
		/// a failed cast of partofdomain), gives null.
		/// </summary>
		internal virtual string GetComputerDomainNameOfComputer()
		{
			try
			{
				using (var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_ComputerSystem")))
				{
					foreach (var managementObject in searcher.Get())
					{
						if (!(bool)managementObject["partofdomain"])
							return managementObject["workgroup"] as string;

						return managementObject["domain"] as string;
					}
				}
			}
			catch
			{ }

			return null;
		}

		internal virtual PrincipalContext CreateContext()
		{
			Trace.LogEnter("ADCoreFunctionality", "CreateContext");
			return new PrincipalContext(ContextType.Domain, GetComputerDomainNameOfComputer());
		}

		public virtual PrincipalContext CreateContext(string username, string password)
		{
			Trace.LogEnter("ADFunctionality", "CreateContext", "{0}", username);
			// The domain is looked up again on each call, and the credentials are passed to the
			// context unchanged.
			return new PrincipalContext(ContextType.Domain, GetComputerDomainNameOfComputer(), username, password);
		}

		internal virtual GroupPrincipal FindGroup(PrincipalContext context, string groupname)
		{
			Trace.LogEnter("ADFunctionality", "FindGroup", "{0}", groupname);
			return GroupPrincipal.FindByIdentity(context, groupname);
		}

		internal virtual void SavePrincipal(GroupPrincipal groupPrincipal)
		{
			Trace.LogEnter("ADFunctionality", "SavePrincipal");
			groupPrincipal.Save();
		}
		
		internal virtual UserPrincipal GetUser(PrincipalContext context, string username)
		{
			Trace.LogEnter("ADFunctionality", "GetUser", "{0}", username);
			return UserPrincipal.FindByIdentity(context, username);
		}

		internal virtual string GetUserDisplayName(PrincipalContext context, string username)
		{
			Trace.LogEnter("ADFunctionality", "GetUserParentGroups", "{0}", username);
			try
			{
				using (var user = UserPrincipal.FindByIdentity(context, username))
				{
					// A missing user or any failure during the lookup yields an empty string
					// instead of an exception.
					return (user == null) ? "" : user.DisplayName;
				}
			}
			catch
			{
				return "";
			}
		}

		internal virtual Principal[] GetUserParentGroups(PrincipalContext context, string username)
		{
			Trace.LogEnter("ADFunctionality", "GetUserParentGroups", "{0}", username);
			using (var user = UserPrincipal.FindByIdentity(context, username))
			{
				// ToArray enumerates the groups while the user is still in scope, before the using
				// block disposes it.
				return user.GetGroups().ToArray();
			}
		}

		internal virtual Principal[] GetGroupParentGroups(PrincipalContext context, string childGroupName)
		{
			Trace.LogEnter("ADFunctionality", "GetGroupParentGroups", "{0}", childGroupName);
			using (var group = GroupPrincipal.FindByIdentity(context, childGroupName))
			{
				return group.GetGroups().ToArray();
			}
		}

		internal virtual Principal[] GetChildrenOfGroup(PrincipalContext context, string groupName)
		{
			Trace.LogEnter("ADFunctionality", "GetChildrenOfGroup", "{0}", groupName);
			using (var group = GroupPrincipal.FindByIdentity(context, groupName))
			{
				// GetMembers without arguments lists direct members only, which can be users or
				// groups.
				return group.GetMembers().ToArray();
			}
		}

		internal virtual void AddGroupToParentGroupIfNeeded(PrincipalContext context, GroupPrincipal parentGroupPrincipal, GroupPrincipal groupPrincipal)
		{
			Trace.LogEnter("ADFunctionality", "AddGroupToParentGroupIfNeeded");
			// Membership is checked from the child's side with an exact, case-sensitive
			// SamAccountName match. Both principals are saved only when the child is not already
			// in the parent.
			if (!groupPrincipal.GetGroups().ToArray().Any(x => x.SamAccountName == parentGroupPrincipal.SamAccountName))
			{
				parentGroupPrincipal.Members.Add(groupPrincipal);
				groupPrincipal.Save();
				parentGroupPrincipal.Save();
			}
		}

		internal virtual GroupPrincipal CreateGroupOrAddToGroup(PrincipalContext context, GroupPrincipal parentGroupPrincipal, string groupName)
		{
			Trace.LogEnter("ADFunctionality", "CreateGroup", "{0}", groupName);

			var groupPrincipal = GroupPrincipal.FindByIdentity(context, groupName);
			if (groupPrincipal == null)
			{
				groupPrincipal = new GroupPrincipal(context, groupName);
				// The new group must exist in the store before it can be added as a member; if
				// adding throws, the saved principal is deleted. Either error is rethrown.
				groupPrincipal.Save(context);
				try
				{
					parentGroupPrincipal.Members.Add(groupPrincipal);
				}
				catch
				{
					groupPrincipal.Delete();
					throw;
				}
			}
			else
			{
				// Compares each parent group's SamAccountName with the parent's, ignoring case.
				if (!groupPrincipal.GetGroups().ToArray().Any(x => string.Compare(x.SamAccountName, parentGroupPrincipal.SamAccountName, ignoreCase: true) == 0))
				{
					// Only the child is saved here. The change to the parent's Members is written
					// only when the parent itself is saved, for example through SavePrincipal.
					parentGroupPrincipal.Members.Add(groupPrincipal);
					groupPrincipal.Save();
				}
			}

			// The found or newly created group is returned undisposed, so the caller owns it.
			return groupPrincipal;
		}

		internal virtual UserPrincipal CreateUserOrAddToGroup(PrincipalContext context, GroupPrincipal groupPrincipal, string username, string password)
		{
			Trace.LogEnter("ADFunctionality", "CreateUserOrAddToGroup", "{0}", username);
			
			var userPrincipal = UserPrincipal.FindByIdentity(context, username);
			if (userPrincipal == null)
			{
				// The final argument creates the account enabled, username becomes its
				// SamAccountName and password its initial password.
				userPrincipal = new UserPrincipal(context, username, password, true);
				// The user is saved, and so exists, before being added; if adding fails the
				// saved user is deleted. Either exception is rethrown.
				userPrincipal.Save(context);
				try
				{
					groupPrincipal.Members.Add(userPrincipal);
				}
				catch
				{
					userPrincipal.Delete();
					throw;
				}
			}
			else
			{
				// This is the same case-insensitive check as for groups. The user is added and
				// saved only if none of its groups has the target's SamAccountName, and the target
				// group is not saved here.
				if (!userPrincipal.GetGroups().ToArray().Any(x => string.Compare(x.SamAccountName, groupPrincipal.SamAccountName, ignoreCase: true) == 0))
				{
					groupPrincipal.Members.Add(userPrincipal);
					userPrincipal.Save();
				}
			}

			return userPrincipal;
		}
	}
}
