// Part of the PowerShell stand-in (stubs/PowerShell): the Exchange cmdlets that SyreTra runs once a
// remote session is imported, working on the directory (the Active Directory stand-in) with the
// session's credential. Mailboxes are users with homeMDB, distribution groups are groups with
// mail; address lists, global address lists, offline address books and address book policies are
// entries of their own classes, found by name. The DomainController parameter picks the server,
// else the default domain controller setting. Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
	internal class ExchangeCmdlets
	{
		private static readonly Dictionary<string, string> ListClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "AddressList", "msExchAddressList" },
			{ "GlobalAddressList", "msExchGlobalAddressList" },
			{ "OfflineAddressBook", "msExchOAB" }
		};

		private static readonly string[] Names =
		{
			"Get-Mailbox", "Set-Mailbox", "Get-DistributionGroup", "Set-DistributionGroup",
			"Get-AddressList", "Get-GlobalAddressList", "Get-OfflineAddressBook",
			"Update-AddressList", "Update-GlobalAddressList", "Update-OfflineAddressBook"
		};

		private readonly RemoteSession m_Session;
		private string m_Server;

		public ExchangeCmdlets(RemoteSession session)
		{
			m_Session = session;
		}

		public static bool Knows(string name)
		{
			return Array.Exists(Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
		}

		public void Invoke(string name, List<Argument> arguments, List<PSObject> input, List<PSObject> output, List<object> errors)
		{
			string verb = name.Substring(0, name.IndexOf('-')).ToLowerInvariant();
			string noun = name.Substring(name.IndexOf('-') + 1);
			Dictionary<string, object> parameters;
			if (noun.Equals("Mailbox", StringComparison.OrdinalIgnoreCase) && verb == "get")
			{
				parameters = ScriptEngine.Bind(name, arguments, "Identity", "ResultSize", "OrganizationalUnit", "Filter", "DomainController");
				UseServer(parameters);
				// ResultSize is bound but never applied, so every match is returned. Real
				// Get-Mailbox returns at most 1000 by default and honours ResultSize.
				foreach (DirectoryEntry user in Find("user", "(homeMDB=*)", parameters))
					output.Add(Describe(user, true));
			}
			else if (noun.Equals("DistributionGroup", StringComparison.OrdinalIgnoreCase) && verb == "get")
			{
				parameters = ScriptEngine.Bind(name, arguments, "Identity", "ResultSize", "OrganizationalUnit", "Filter", "DomainController");
				UseServer(parameters);
				foreach (DirectoryEntry group in Find("group", "(mail=*)", parameters))
					output.Add(Describe(group, false));
			}
			else if (noun.Equals("DistributionGroup", StringComparison.OrdinalIgnoreCase))
			{
				parameters = ScriptEngine.Bind(name, arguments, "Identity", "EmailAddressPolicyEnabled", "DomainController");
				UseServer(parameters);
				DirectoryEntry group = Single("group", "(mail=*)", parameters["Identity"]);
				if (parameters.ContainsKey("EmailAddressPolicyEnabled"))
					group.Properties["msExchEnableEmailAddressPolicy"].Value = Convert.ToBoolean(parameters["EmailAddressPolicyEnabled"]) ? "TRUE" : "FALSE";
				group.CommitChanges();
			}
			else if (noun.Equals("Mailbox", StringComparison.OrdinalIgnoreCase))
			{
				parameters = ScriptEngine.Bind(name, arguments, "Identity", "AddressBookPolicy", "OfflineAddressBook", "DomainController");
				UseServer(parameters);
				List<object> identities = new List<object>();
				if (parameters.ContainsKey("Identity"))
					identities.Add(parameters["Identity"]);
				foreach (PSObject item in input)
					identities.Add(item.Properties["DistinguishedName"] != null ? item.Properties["DistinguishedName"].Value : item.BaseObject);
				foreach (object identity in identities)
				{
					try
					{
						SetMailbox(Single("user", "(homeMDB=*)", identity), parameters);
					}
					catch (CmdletError ex)
					{
						errors.Add(new PSObject(ex.Record));
					}
				}
			}
			else
			{
				string objectClass = ListClasses[noun];
				parameters = ScriptEngine.Bind(name, arguments, "Identity", "DomainController");
				UseServer(parameters);
				if (verb == "get")
				{
					List<DirectoryEntry> lists = parameters.ContainsKey("Identity") ? new List<DirectoryEntry> { Single(objectClass, null, parameters["Identity"]) } : Search(NamingContext(), "(objectClass=" + objectClass + ")");
					foreach (DirectoryEntry list in lists)
						output.Add(new PSObject(new Hashtable { { "Name", list.Properties["name"].Value }, { "DistinguishedName", list.Properties["distinguishedName"].Value } }));
				}
				else
				{
					DirectoryEntry list = Single(objectClass, null, parameters.ContainsKey("Identity") ? parameters["Identity"] : null);
					// Updating only stamps msExchLastUpdateTime. Exchange's Update- cmdlets also
					// rebuild the list's membership or regenerate the offline address book.
					list.Properties["msExchLastUpdateTime"].Value = DateTime.UtcNow.ToString("yyyyMMddHHmmss.fff") + "Z";
					list.CommitChanges();
				}
			}
		}

		private void SetMailbox(DirectoryEntry user, Dictionary<string, object> parameters)
		{
			if (parameters.ContainsKey("AddressBookPolicy"))
				user.Properties["msExchAddressBookPolicyLink"].Value = parameters["AddressBookPolicy"] == null ? null : Single("msExchAddressBookMailboxPolicy", null, parameters["AddressBookPolicy"]).Properties["distinguishedName"].Value;
			if (parameters.ContainsKey("OfflineAddressBook"))
				user.Properties["msExchUseOAB"].Value = parameters["OfflineAddressBook"] == null ? null : Single("msExchOAB", null, parameters["OfflineAddressBook"]).Properties["distinguishedName"].Value;
			user.CommitChanges();
		}

		private static PSObject Describe(DirectoryEntry entry, bool mailbox)
		{
			Hashtable properties = new Hashtable();
			properties["Name"] = entry.Properties["name"].Value;
			properties["Alias"] = entry.Properties["mailNickname"].Value;
			properties["PrimarySmtpAddress"] = entry.Properties["mail"].Value;
			properties["WindowsEmailAddress"] = entry.Properties["mail"].Value;
			properties["DistinguishedName"] = entry.Properties["distinguishedName"].Value;
			if (mailbox)
			{
				object database = entry.Properties["homeMDB"].Value;
				properties["Database"] = database == null ? null : Regex.Match(database.ToString(), @"^[^=]+=((?:[^,\\]|\\.)*)").Groups[1].Value;
			}
			return new PSObject(properties);
		}

		private void UseServer(Dictionary<string, object> parameters)
		{
			if (parameters.ContainsKey("DomainController") && parameters["DomainController"] != null)
				m_Server = Convert.ToString(parameters["DomainController"]);
		}

		private DirectoryEntry Entry(string dn)
		{
			return new DirectoryEntry("LDAP://" + (string.IsNullOrEmpty(m_Server) ? "" : m_Server + "/") + dn, m_Session.Credential.UserName, m_Session.Credential.PlainPassword());
		}

		private string NamingContext()
		{
			using (DirectoryEntry rootDSE = Entry("rootDSE"))
				return rootDSE.Properties["defaultNamingContext"].Value.ToString();
		}

		private List<DirectoryEntry> Search(string baseDN, string filter)
		{
			List<DirectoryEntry> found = new List<DirectoryEntry>();
			using (DirectorySearcher searcher = new DirectorySearcher(Entry(baseDN)))
			{
				searcher.Filter = filter;
				foreach (SearchResult result in searcher.FindAll())
					found.Add(result.GetDirectoryEntry());
			}
			return found;
		}

		/// <summary>Get-Mailbox and Get-DistributionGroup: under the OU (a DN or a name), matching the filter.</summary>
		private List<DirectoryEntry> Find(string objectClass, string presence, Dictionary<string, object> parameters)
		{
			if (parameters.ContainsKey("Identity"))
				return new List<DirectoryEntry> { Single(objectClass, presence, parameters["Identity"]) };
			string baseDN = NamingContext();
			if (parameters.ContainsKey("OrganizationalUnit"))
			{
				string ou = Convert.ToString(parameters["OrganizationalUnit"]);
				List<DirectoryEntry> units = ou.Contains("=") ? null : Search(baseDN, "(&(objectClass=organizationalUnit)(ou=" + Escape(ou) + "))");
				if (units != null && units.Count != 1)
					throw NotFound(ou);
				baseDN = units == null ? ou : units[0].Properties["distinguishedName"].Value.ToString();
				if (!DirectoryEntry.Exists(Entry(baseDN).Path))
					throw NotFound(ou);
			}
			List<DirectoryEntry> entries = Search(baseDN, "(&(objectClass=" + objectClass + ")" + presence + ")");
			if (parameters.ContainsKey("Filter"))
				entries = entries.FindAll(Matcher(Convert.ToString(parameters["Filter"])));
			return entries;
		}

		/// <summary>The one entry of the class whose name, address or DN is the identity.</summary>
		private DirectoryEntry Single(string objectClass, string presence, object identity)
		{
			string text = Convert.ToString(identity);
			if (string.IsNullOrEmpty(text))
				throw new CmdletError("Cannot bind argument to parameter 'Identity' because it is null.");
			List<DirectoryEntry> found;
			if (text.Contains("="))
				found = DirectoryEntry.Exists(Entry(text).Path) ? new List<DirectoryEntry> { Entry(text) } : new List<DirectoryEntry>();
			else
				found = Search(NamingContext(), "(&(objectClass=" + objectClass + ")" + (presence ?? "") + "(|(cn=" + Escape(text) + ")" + (objectClass == "user" || objectClass == "group" ? "(mail=" + Escape(text) + "))" : ")") + ")");
			if (found.Count != 1)
				throw NotFound(text);
			return found[0];
		}

		private static CmdletError NotFound(string identity)
		{
			return new CmdletError("The operation couldn't be performed because object '" + identity + "' couldn't be found.");
		}

		/// <summary>
		/// An OPATH filter "Property -like 'pattern'" (or -eq) on the properties the cmdlets show.
		/// </summary>
		private static Predicate<DirectoryEntry> Matcher(string filter)
		{
			// Only a single comparison is accepted. Real OPATH filters also combine conditions
			// with -and, -or and -not and allow other operators.
			Match match = Regex.Match(filter.Trim(), @"^(?<property>\w+)\s+-(?<op>like|eq)\s+'(?<value>(?:[^']|'')*)'$", RegexOptions.IgnoreCase);
			if (!match.Success)
				throw new CmdletError("Cannot bind parameter 'Filter' to the target. Invalid filter syntax: " + filter);
			string value = match.Groups["value"].Value.Replace("''", "'");
			string pattern = match.Groups["op"].Value.ToLowerInvariant() == "like" ? "^" + Regex.Escape(value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$" : "^" + Regex.Escape(value) + "$";
			string property = match.Groups["property"].Value;
			return entry =>
			{
				PSPropertyInfo shown = Describe(entry, false).Properties[property];
				object actual = shown == null ? null : shown.Value;
				return actual != null && Regex.IsMatch(actual.ToString(), pattern, RegexOptions.IgnoreCase);
			};
		}

		private static string Escape(string value)
		{
			return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");
		}
	}
}
