// Stand-in for Active Directory's client side (System.DirectoryServices): the DirectoryEntry,
// DirectorySearcher and ActiveDirectory.Domain members that HCOrgUnit calls, on an LDAP server
// through Novell.Directory.Ldap (which ships with Mono). It answers as AD does: a serverless path
// ("LDAP://CN=...", "LDAP://rootDSE") goes to the domain controller named by the AD_DOMAIN_CONTROLLER
// setting (host:port); an entry opened without credentials binds with AD_BIND_DN and
// AD_BIND_PASSWORD, the stand-in for the process's own account; distinguishedName and name read as
// the entry's DN and RDN value; a new entry gets its RDN attribute. Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
	/// <summary>An LDAP error, as ADSI reports it.</summary>
	public class DirectoryServicesCOMException : COMException
	{
		public DirectoryServicesCOMException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public class DirectoryEntry : IDisposable
	{
		private const int NoSuchObject = 32;

		private readonly string m_Server;
		private readonly string m_User;
		private readonly string m_Password;
		private string m_DN;
		private PropertyCollection m_Properties;
		private string m_NewClass;

		/// <summary>
		/// One bound connection per server and account for the life of the process, as ADSI keeps
		/// its connections: entries share it, and closing an entry leaves it open. They are closed
		/// when the process ends, before the runtime aborts the threads still running (a reader
		/// thread aborted then can crash Mono 6.8).
		/// </summary>
		private static readonly Dictionary<string, LdapConnection> s_Connections = new Dictionary<string, LdapConnection>();

		static DirectoryEntry()
		{
			AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
			{
				lock (s_Connections)
				{
					foreach (LdapConnection connection in s_Connections.Values)
						Disconnect(connection);
				}
			};
		}

		public DirectoryEntry(string path) : this(path, null, null)
		{
		}

		public DirectoryEntry(string path, string username, string password)
		{
			Match match = Regex.Match(path ?? "", @"^LDAP://(?:(?<server>[^/,=]+)/)?(?<dn>.*)$", RegexOptions.IgnoreCase);
			if (!match.Success)
				throw new DirectoryServicesCOMException("Unknown error (0x80005000)", null);
			m_Server = match.Groups["server"].Success ? match.Groups["server"].Value : Environment.GetEnvironmentVariable("AD_DOMAIN_CONTROLLER");
			m_DN = match.Groups["dn"].Value;
			m_User = username ?? Environment.GetEnvironmentVariable("AD_BIND_DN");
			m_Password = password ?? Environment.GetEnvironmentVariable("AD_BIND_PASSWORD");
		}

		private DirectoryEntry(DirectoryEntry parent, string dn, string newClass)
		{
			m_Server = parent.m_Server;
			m_User = parent.m_User;
			m_Password = parent.m_Password;
			m_DN = dn;
			m_NewClass = newClass;
			if (newClass != null)
				m_Properties = new PropertyCollection(this, new LdapAttributeSet());
		}

		private bool IsRootDSE
		{
			get { return string.Equals(m_DN, "rootDSE", StringComparison.OrdinalIgnoreCase); }
		}

		public string Path
		{
			get { return "LDAP://" + (m_Server == null ? "" : m_Server + "/") + m_DN; }
		}

		internal string DN
		{
			get { return m_DN; }
		}

		public PropertyCollection Properties
		{
			get
			{
				if (m_Properties == null)
				{
					LdapEntry entry = Run(c => IsRootDSE ? ReadRootDSE(c) : c.Read(m_DN));
					m_Properties = new PropertyCollection(this, entry.getAttributeSet());
				}
				return m_Properties;
			}
		}

		public DirectoryEntries Children
		{
			get { return new DirectoryEntries(this); }
		}

		internal DirectoryEntry Child(string dn, string newClass)
		{
			return new DirectoryEntry(this, dn, newClass);
		}

		/// <summary>Writes the changed properties; a new child entry is created here.</summary>
		public void CommitChanges()
		{
			if (m_Properties == null)
				return;
			if (m_NewClass != null)
			{
				LdapAttributeSet attributes = new LdapAttributeSet();
				attributes.Add(new LdapAttribute("objectClass", m_NewClass));
				string[] rdn = RdnParts(m_DN);
				if (m_Properties.Changed().TrueForAll(p => !string.Equals(p.PropertyName, rdn[0], StringComparison.OrdinalIgnoreCase)))
					attributes.Add(new LdapAttribute(rdn[0], rdn[1]));
				foreach (PropertyValueCollection property in m_Properties.Changed())
				{
					if (property.Count > 0)
						attributes.Add(new LdapAttribute(property.PropertyName, property.Strings()));
				}
				Run(c => { c.Add(new LdapEntry(m_DN, attributes)); return (object)null; });
				m_NewClass = null;
			}
			else
			{
				List<LdapModification> changes = new List<LdapModification>();
				foreach (PropertyValueCollection property in m_Properties.Changed())
				{
					if (property.Count > 0)
						changes.Add(new LdapModification(LdapModification.REPLACE, new LdapAttribute(property.PropertyName, property.Strings())));
					else if (property.WasSet)
						changes.Add(new LdapModification(LdapModification.DELETE, new LdapAttribute(property.PropertyName)));
				}
				if (changes.Count > 0)
					Run(c => { c.Modify(m_DN, changes.ToArray()); return (object)null; });
			}
			m_Properties.Committed();
		}

		/// <summary>Renames at once, as ADSI does; newName is an RDN such as "CN=new".</summary>
		public void Rename(string newName)
		{
			string parent = ParentDN(m_DN);
			Run(c => { c.Rename(m_DN, newName, true); return (object)null; });
			m_DN = parent.Length == 0 ? newName : newName + "," + parent;
			m_Properties = null;
		}

		/// <summary>Moves at once under the new parent, keeping the RDN.</summary>
		public void MoveTo(DirectoryEntry newParent)
		{
			string rdn = FirstRdn(m_DN);
			Run(c => { c.Rename(m_DN, rdn, newParent.m_DN, true); return (object)null; });
			m_DN = rdn + "," + newParent.m_DN;
			m_Properties = null;
		}

		/// <summary>True when the path names an entry; other LDAP errors are thrown.</summary>
		public static bool Exists(string path)
		{
			DirectoryEntry entry = new DirectoryEntry(path);
			try
			{
				entry.Run(c => entry.IsRootDSE ? ReadRootDSE(c) : c.Read(entry.m_DN));
				return true;
			}
			catch (DirectoryServicesCOMException ex)
			{
				LdapException ldap = ex.InnerException as LdapException;
				if (ldap != null && ldap.ResultCode == NoSuchObject)
					return false;
				throw;
			}
			finally
			{
				entry.Dispose();
			}
		}

		/// <summary>The entry's connection is shared and stays open (see s_Connections).</summary>
		public void Close()
		{
		}

		/// <summary>
		/// Novell's Disconnect aborts the connection's reader thread, which Mono 6.8 cannot do
		/// safely (the runtime asserts), or closes the stream the reader thread is reading, whose
		/// ObjectDisposedException nobody catches. So the socket's receive side is shut first: the
		/// reader thread meets the end of the stream, closes the connection itself and ends, and
		/// only then is the connection disconnected.
		/// </summary>
		internal static void Disconnect(LdapConnection connection)
		{
			try
			{
				const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
				object inner = typeof(LdapConnection).GetProperty("Connection", Private).GetValue(connection, null);
				Thread reader = (Thread)inner.GetType().GetField("reader", Private).GetValue(inner);
				TcpClient socket = (TcpClient)inner.GetType().GetField("socket", Private).GetValue(inner);
				try
				{
					socket.Client.Shutdown(SocketShutdown.Receive);
				}
				catch (Exception)
				{
					// Closed already: the server ended the connection, and the reader with it.
				}
				// A reader that has not ended by then is left to its connection, not closed under it.
				if (reader != null && !reader.Join(5000))
					return;
				connection.Disconnect();
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{
			Close();
		}

		internal T Run<T>(Func<LdapConnection, T> action)
		{
			try
			{
				return action(Connection());
			}
			catch (LdapException ex)
			{
				string message = ex.ResultCode == NoSuchObject ? "There is no such object on the server." : ex.LdapErrorMessage ?? ex.Message;
				throw new DirectoryServicesCOMException(message, ex);
			}
		}

		/// <summary>The shared connection for this entry's server and account; one that the server
		/// has closed is replaced.</summary>
		private LdapConnection Connection()
		{
			if (string.IsNullOrEmpty(m_Server))
				throw new DirectoryServicesCOMException("The specified domain either does not exist or could not be contacted (no AD_DOMAIN_CONTROLLER set).", null);
			string key = m_Server + "\n" + m_User + "\n" + m_Password;
			lock (s_Connections)
			{
				LdapConnection connection;
				if (s_Connections.TryGetValue(key, out connection) && connection.Connected)
					return connection;
				string[] hostPort = m_Server.Split(':');
				connection = new LdapConnection();
				// Its finalizer would disconnect the unsafe way (see Disconnect).
				GC.SuppressFinalize(connection);
				connection.Connect(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 389);
				try
				{
					connection.Bind(LdapConnection.Ldap_V3, m_User ?? "", m_Password ?? "");
				}
				catch (LdapException)
				{
					Disconnect(connection);
					throw;
				}
				s_Connections[key] = connection;
				return connection;
			}
		}

		private static LdapEntry ReadRootDSE(LdapConnection connection)
		{
			LdapSearchResults results = connection.Search("", LdapConnection.SCOPE_BASE, "(objectClass=*)", new[] { "*", "+" }, false);
			LdapEntry entry = results.next();
			// The search is read to its end, so that no reply is left outstanding.
			while (results.hasMore())
				results.next();
			return entry;
		}

		internal static string FirstRdn(string dn)
		{
			return Regex.Match(dn, @"^(?:[^,\\]|\\.)*").Value;
		}

		internal static string ParentDN(string dn)
		{
			string rdn = FirstRdn(dn);
			return dn.Length > rdn.Length ? dn.Substring(rdn.Length + 1).Trim() : "";
		}

		internal static string[] RdnParts(string dn)
		{
			string rdn = FirstRdn(dn);
			int equals = rdn.IndexOf('=');
			// A value escapes a character either as itself (\,) or as its hex code (\2C, as slapd
			// writes it); the name is the value with both undone.
			return new[] { rdn.Substring(0, equals).Trim(), Regex.Replace(rdn.Substring(equals + 1).Trim(), @"\\([0-9A-Fa-f]{2}|.)", m => m.Groups[1].Value.Length == 2 ? ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString() : m.Groups[1].Value) };
		}
	}

	public class DirectoryEntries
	{
		private readonly DirectoryEntry m_Parent;

		internal DirectoryEntries(DirectoryEntry parent)
		{
			m_Parent = parent;
		}

		/// <summary>A new child, created on the server by its CommitChanges.</summary>
		public DirectoryEntry Add(string name, string schemaClassName)
		{
			return m_Parent.Child(name + "," + m_Parent.DN, schemaClassName);
		}

		public void Remove(DirectoryEntry entry)
		{
			m_Parent.Run(c => { c.Delete(entry.DN); return (object)null; });
		}
	}

	public class PropertyCollection
	{
		private readonly DirectoryEntry m_Entry;
		private readonly Dictionary<string, PropertyValueCollection> m_Values = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

		internal PropertyCollection(DirectoryEntry entry, LdapAttributeSet attributes)
		{
			m_Entry = entry;
			foreach (LdapAttribute attribute in attributes)
				m_Values[attribute.Name] = new PropertyValueCollection(attribute.Name, attribute.StringValueArray);
		}

		public PropertyValueCollection this[string propertyName]
		{
			get
			{
				if (string.Equals(propertyName, "distinguishedName", StringComparison.OrdinalIgnoreCase))
					return new PropertyValueCollection(propertyName, new[] { m_Entry.DN });
				if (string.Equals(propertyName, "name", StringComparison.OrdinalIgnoreCase))
					return new PropertyValueCollection(propertyName, new[] { DirectoryEntry.RdnParts(m_Entry.DN)[1] });
				PropertyValueCollection values;
				if (!m_Values.TryGetValue(propertyName, out values))
				{
					values = new PropertyValueCollection(propertyName, new string[0]);
					m_Values[propertyName] = values;
				}
				return values;
			}
		}

		internal List<PropertyValueCollection> Changed()
		{
			List<PropertyValueCollection> changed = new List<PropertyValueCollection>();
			foreach (PropertyValueCollection values in m_Values.Values)
			{
				if (values.IsChanged)
					changed.Add(values);
			}
			return changed;
		}

		internal void Committed()
		{
			foreach (PropertyValueCollection values in m_Values.Values)
				values.Committed();
		}
	}

	public class PropertyValueCollection : IEnumerable
	{
		private readonly List<object> m_Values;
		private int m_OriginalCount;

		internal PropertyValueCollection(string name, string[] values)
		{
			PropertyName = name;
			m_Values = new List<object>(values);
			m_OriginalCount = m_Values.Count;
		}

		public string PropertyName { get; private set; }

		internal bool IsChanged { get; private set; }

		internal bool WasSet
		{
			get { return m_OriginalCount > 0; }
		}

		public int Count
		{
			get { return m_Values.Count; }
		}

		public object this[int index]
		{
			get { return m_Values[index]; }
		}

		/// <summary>Null when empty, the value when single, else an object[] of them.</summary>
		public object Value
		{
			get { return m_Values.Count == 0 ? null : m_Values.Count == 1 ? m_Values[0] : m_Values.ToArray(); }
			set
			{
				m_Values.Clear();
				if (value is object[])
					m_Values.AddRange((object[])value);
				else if (value != null)
					m_Values.Add(value);
				IsChanged = true;
			}
		}

		public int Add(object value)
		{
			m_Values.Add(value);
			IsChanged = true;
			return m_Values.Count - 1;
		}

		public bool Contains(object value)
		{
			foreach (object item in m_Values)
			{
				if (string.Equals(Convert.ToString(item), Convert.ToString(value), StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		public void Clear()
		{
			m_Values.Clear();
			IsChanged = true;
		}

		public IEnumerator GetEnumerator()
		{
			return m_Values.GetEnumerator();
		}

		internal string[] Strings()
		{
			return m_Values.ConvertAll(v => v is bool ? ((bool)v ? "TRUE" : "FALSE") : Convert.ToString(v)).ToArray();
		}

		internal void Committed()
		{
			IsChanged = false;
			m_OriginalCount = m_Values.Count;
		}
	}

	public class DirectorySearcher : IDisposable
	{
		private readonly DirectoryEntry m_Root;

		public DirectorySearcher(DirectoryEntry searchRoot)
		{
			m_Root = searchRoot;
			Filter = "(objectClass=*)";
		}

		public string Filter { get; set; }

		/// <summary>Taken as set; the stand-in reads all results in one search.</summary>
		public int PageSize { get; set; }

		/// <summary>The entries under the root (the root too) that match, as AD's subtree search.</summary>
		public SearchResultCollection FindAll()
		{
			// AD takes white space between the parts of a filter; LDAP does not.
			string filter = Regex.Replace(Filter.Trim(), @"(?<=[(&|!)])\s+(?=[()])", "");
			List<SearchResult> results = new List<SearchResult>();
			m_Root.Run(c =>
			{
				LdapSearchResults found = c.Search(m_Root.DN, LdapConnection.SCOPE_SUB, filter, new[] { "1.1" }, false);
				while (found.hasMore())
				{
					try
					{
						results.Add(new SearchResult(m_Root.Child(found.next().DN, null)));
					}
					catch (LdapReferralException)
					{
					}
				}
				return (object)null;
			});
			return new SearchResultCollection(results);
		}

		public SearchResult FindOne()
		{
			SearchResultCollection all = FindAll();
			return all.Count == 0 ? null : all[0];
		}

		public void Dispose()
		{
		}
	}

	public class SearchResultCollection : IEnumerable, IDisposable
	{
		private readonly List<SearchResult> m_Results;

		internal SearchResultCollection(List<SearchResult> results)
		{
			m_Results = results;
		}

		public int Count
		{
			get { return m_Results.Count; }
		}

		public SearchResult this[int index]
		{
			get { return m_Results[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_Results.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	public class SearchResult
	{
		private readonly DirectoryEntry m_Entry;

		internal SearchResult(DirectoryEntry entry)
		{
			m_Entry = entry;
		}

		public DirectoryEntry GetDirectoryEntry()
		{
			return m_Entry;
		}
	}
}

namespace System.DirectoryServices.ActiveDirectory
{
	/// <summary>The current domain: its one domain controller is the AD_DOMAIN_CONTROLLER setting.</summary>
	public class Domain
	{
		public DomainControllerCollection DomainControllers { get; private set; }

		public static Domain GetCurrentDomain()
		{
			string server = Environment.GetEnvironmentVariable("AD_DOMAIN_CONTROLLER");
			if (string.IsNullOrEmpty(server))
				throw new InvalidOperationException("Current security context is not associated with an Active Directory domain or forest.");
			Domain domain = new Domain();
			domain.DomainControllers = new DomainControllerCollection(new DomainController(server));
			return domain;
		}
	}

	public class DomainControllerCollection : IEnumerable
	{
		private readonly DomainController[] m_Controllers;

		internal DomainControllerCollection(params DomainController[] controllers)
		{
			m_Controllers = controllers;
		}

		public IEnumerator GetEnumerator()
		{
			return m_Controllers.GetEnumerator();
		}
	}

	public class DomainController
	{
		internal DomainController(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
