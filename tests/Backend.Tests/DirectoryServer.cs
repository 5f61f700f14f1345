/*
 * Builds a throwaway OpenLDAP server per instance. The constructor writes slapd.conf and a seed
 * LDIF into a new test folder, loads the seed offline with slapadd, then starts slapd on a
 * loopback port and waits until it accepts TCP connections. After that it sets
 * AD_DOMAIN_CONTROLLER, AD_BIND_DN and AD_BIND_PASSWORD, so later code in the process can bind as
 * the root DN. Read, Exists and Delete share one lazily opened, bound connection, so tests can
 * inspect what the code under test changed. Dispose kills slapd.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Novell.Directory.Ldap;

namespace Backend.Tests
{
    /// <summary>
    /// A fresh directory for each test: slapd with the Active Directory stand-in's schema and
    /// rootDSE (stubs/ldap) on a free loopback port, seeded with three mail domains (alpha.test,
    /// beta.test, and gamma.test with a name holding a comma), the org OU OU=Org1,OU=Hosting
    /// with its default group Org1_DL, and the Exchange lists of Org1 and alpha.test. The AD_* settings point the stand-ins at it.
    /// </summary>
    public sealed class DirectoryServer : IDisposable
    {
        /// <summary>
        /// Every DN below is built on this suffix, which is also the database suffix in slapd.conf,
        /// so each seeded entry must sit beneath it.
        /// </summary>
        public const string Base = "dc=example,dc=test";
        /// <summary>
        /// Root DN matching rootpw in the config; the helper connection and the environment
        /// variables both bind as it.
        /// </summary>
        public const string Admin = "cn=admin," + Base;
        public const string Password = "secret";
        public const string OrgOU = "OU=Org1,OU=Hosting," + Base;
        public const string Users = "CN=Users," + Base;
        public const string Lists = "CN=Address Lists Container," + Base;
        /// <summary>
        /// homeMDB value given to seeded mailboxes; no entry with this DN is seeded, so it is only
        /// an attribute value on each user.
        /// </summary>
        private const string Database = "CN=DB1,CN=Databases," + Base;

        private readonly Process m_Slapd;
        /// <summary>
        /// Loopback port chosen in the constructor; Listening, Connect and the AD_DOMAIN_CONTROLLER
        /// value all use it.
        /// </summary>
        public readonly int Port;

        public DirectoryServer()
        {
            TestEnvironment.Prepare();
            string folder = TestEnvironment.NewFolder();
            // The schema and rootDSE files are expected in an ldap folder beside the test
            // binaries.
            string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ldap");
            System.IO.Directory.CreateDirectory(Path.Combine(folder, "db"));
            // The config loads the schema, the mdb backend from /usr/lib/ldap and the rootDSE, and
            // points the one database at the per-test db folder; the final empty string makes the
            // file end with a newline.
            File.WriteAllText(Path.Combine(folder, "slapd.conf"), string.Join("\n", new[] {
                "include " + Path.Combine(schema, "ad.schema"),
                "modulepath /usr/lib/ldap", "moduleload back_mdb",
                "pidfile " + Path.Combine(folder, "slapd.pid"),
                "rootDSE " + Path.Combine(schema, "rootDSE.ldif"),
                "database mdb", "suffix \"" + Base + "\"", "rootdn \"" + Admin + "\"", "rootpw " + Password,
                "directory " + Path.Combine(folder, "db"), "" }));
            File.WriteAllText(Path.Combine(folder, "seed.ldif"), Seed());
            // slapadd writes the seed straight into the mdb files before slapd runs, so no bind or
            // network is needed; a nonzero exit throws with the tool's stderr.
            Run("slapadd", "-f " + Path.Combine(folder, "slapd.conf") + " -l " + Path.Combine(folder, "seed.ldif"));

            // Binding to port 0 lets the OS pick a free port; the listener is stopped again so
            // slapd can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // -d 0 keeps slapd in the foreground, so this Process is the server itself and the
            // Kill in Dispose stops it; -h limits it to the chosen loopback port.
            m_Slapd = Process.Start(new ProcessStartInfo("slapd", "-d 0 -h ldap://127.0.0.1:" + Port + "/ -f " + Path.Combine(folder, "slapd.conf")) { UseShellExecute = false, RedirectStandardError = true });
            // Polls every 50 ms for up to 100 tries, about five seconds, until a TCP connect
            // succeeds.
            for (int i = 0; i < 100 && !Listening(); i++)
                Thread.Sleep(50);
            // Set only once the server is up: host and port share one value, followed by the root
            // DN and password.
            Environment.SetEnvironmentVariable("AD_DOMAIN_CONTROLLER", "127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable("AD_BIND_DN", Admin);
            Environment.SetEnvironmentVariable("AD_BIND_PASSWORD", Password);
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process has ended when Dispose returns.
            m_Slapd.Kill();
            m_Slapd.WaitForExit();
        }

        /// <summary>
        /// True once a TCP connect succeeds; a refused connect raises SocketException, which is
        /// read as not listening yet.
        /// </summary>
        private bool Listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a tool to completion; stderr is read fully before WaitForExit so the child cannot
        /// block on a full pipe, and that text becomes the exception message on a nonzero exit.
        /// </summary>
        private static void Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(program + " failed: " + error);
            }
        }

        /// <summary>
        /// One LDIF record is a dn line, one line per attribute and a blank line separating it from
        /// the next record; for example Entry("CN=x," + Base, "cn: x") gives "dn:
        /// CN=x,dc=example,dc=test\ncn: x\n\n".
        /// </summary>
        private static string Entry(string dn, params string[] attributes)
        {
            return "dn: " + dn + "\n" + string.Join("\n", attributes) + "\n\n";
        }

        /// <summary>
        /// A mail-enabled user has mail, mailNickname and homeMDB together; dave in the seed lacks
        /// the last two, so he differs from these mailboxes.
        /// </summary>
        private static string Mailbox(string name, string mail, string parent)
        {
            return Entry("CN=" + name + "," + parent, "objectClass: user", "cn: " + name, "mail: " + mail, "mailNickname: " + name, "homeMDB: " + Database);
        }

        /// <summary>
        /// Parents precede children, which slapadd needs: the base, OU=Hosting, the org OU and
        /// Users come before their entries, and the list container comes before its lists. In the
        /// DN of Smith, John the comma is escaped as \, while the cn value keeps the plain comma.
        /// </summary>
        private static string Seed()
        {
            return Entry(Base, "objectClass: domainDNS", "dc: example")
                + Entry("OU=Hosting," + Base, "objectClass: organizationalUnit", "ou: Hosting")
                + Entry(OrgOU, "objectClass: organizationalUnit", "ou: Org1")
                + Entry("CN=Org1_DL," + OrgOU, "objectClass: group", "cn: Org1_DL")
                + Entry(Users, "objectClass: container", "cn: Users")
                + Mailbox("ann", "ann@alpha.test", Users)
                + Mailbox("bob", "bob@alpha.test", Users)
                + Mailbox("SystemMailbox{1f05a927}", "SystemMailbox{1f05a927}@alpha.test", Users)
                + Mailbox("carl", "carl@beta.test", Users)
                + Mailbox("erin", "erin@alpha.test", OrgOU)
                + Entry("CN=dave," + Users, "objectClass: user", "cn: dave", "mail: dave@alpha.test")
                + Entry("CN=Smith\\, John," + Users, "objectClass: user", "cn: Smith, John", "mail: john@gamma.test", "mailNickname: john", "homeMDB: " + Database)
                + Entry("CN=Sales," + Users, "objectClass: group", "cn: Sales", "mail: sales@alpha.test", "mailNickname: Sales")
                + Entry("CN=Ops," + Users, "objectClass: group", "cn: Ops", "mail: ops@beta.test", "mailNickname: Ops")
                + Entry(Lists, "objectClass: container", "cn: Address Lists Container")
                + Entry("CN=Org1_GAL," + Lists, "objectClass: msExchGlobalAddressList", "cn: Org1_GAL")
                + Entry("CN=Org1_AL," + Lists, "objectClass: msExchAddressList", "cn: Org1_AL")
                + Entry("CN=Org1_OAB," + Lists, "objectClass: msExchOAB", "cn: Org1_OAB")
                + Entry("CN=Org1_ABP," + Lists, "objectClass: msExchAddressBookMailboxPolicy", "cn: Org1_ABP")
                + Entry("CN=alpha.test_GAL," + Lists, "objectClass: msExchGlobalAddressList", "cn: alpha.test_GAL")
                + Entry("CN=alpha.test_AL," + Lists, "objectClass: msExchAddressList", "cn: alpha.test_AL")
                + Entry("CN=alpha.test_OAB," + Lists, "objectClass: msExchOAB", "cn: alpha.test_OAB");
        }

        /// <summary>
        /// Created on first use by Connect and reused by every later Read, Exists and Delete on
        /// this instance.
        /// </summary>
        private LdapConnection m_Connection;

        /// <summary>One connection for the test, left open: Novell's Disconnect is not safe on
        /// Mono 6.8, and the connection ends by itself when slapd stops.</summary>
        private LdapConnection Connect()
        {
            if (m_Connection == null)
            {
                m_Connection = new LdapConnection();
                // Keeps the garbage collector from running the connection's finalizer, so the
                // connection is not torn down that way either.
                GC.SuppressFinalize(m_Connection);
                m_Connection.Connect("127.0.0.1", Port);
                // Binds as the root DN so reads return every attribute and Delete is permitted.
                m_Connection.Bind(LdapConnection.Ldap_V3, Admin, Password);
            }
            return m_Connection;
        }

        /// <summary>The values of an attribute, read back over LDAP; null when the entry is missing.</summary>
        public string[] Read(string dn, string attribute)
        {
            LdapConnection connection = Connect();
            try
            {
                // A missing DN throws NO_SUCH_OBJECT, while an entry without the attribute yields
                // an empty array, so null and empty mean different things to callers.
                LdapAttribute values = connection.Read(dn).getAttribute(attribute);
                return values == null ? new string[0] : values.StringValueArray;
            }
            catch (LdapException ex)
            {
                // Only a missing entry maps to null; any other LDAP error reaches the test.
                if (ex.ResultCode == LdapException.NO_SUCH_OBJECT)
                    return null;
                throw;
            }
        }

        public bool Exists(string dn)
        {
            // cn is read only to test presence; any entry that is found gives a non-null array,
            // even an empty one.
            return Read(dn, "cn") != null;
        }

        public void Delete(string dn)
        {
            // Unlike Read, a missing DN is not mapped here, so its LdapException reaches the
            // caller.
            Connect().Delete(dn);
        }
    }
}
