/*
 * Drives RemoteExchange's shell methods against localhost, with DomainController pointed at a
 * DirectoryServer owned by each test class instance. It checks both the methods' results and the
 * directory entries they change. The connectivity test also reaches the internal engine type by
 * reflection to run its finalizer and Dispose on a fresh instance, and checks that a failed
 * connect is tried again by the next call. Other tests chain calls: users are moved into the org
 * OU before their mailboxes are imported. Where logging is on, the committed log XML is read back.
 */
using System;
using System.Reflection;
using System.Xml;
using SyreTra;
using Xunit;

namespace Backend.Tests
{
    // Jobs 14 to 16 and 21 to 23: RemoteExchange's Exchange work through the PowerShell stand-in.
    public class RemoteExchangePowerShellTests : IDisposable
    {
        /// <summary>
        /// A new server for each test, released in Dispose.
        /// </summary>
        private readonly DirectoryServer m_Directory = new DirectoryServer();

        public void Dispose()
        {
            m_Directory.Dispose();
        }

        private RemoteExchange NewExchange()
        {
            RemoteExchange exchange = new RemoteExchange("localhost", DirectoryServer.Admin, DirectoryServer.Password);
            // Every exchange from this helper works through this test's server; CheckTwiceAndDrop
            // and the unreachable host build theirs without it.
            exchange.DomainController = "127.0.0.1:" + m_Directory.Port;
            return exchange;
        }

        [Fact]
        public void CheckConnectivityOpensTheSession()
        {
            // The right password reports the global address list count; a wrong one gives an
            // access-denied ErrorReason, and in both cases the two checks must agree.
            Assert.Equal("Retrieved 2 global address lists.", CheckTwiceAndDrop(DirectoryServer.Password));
            Assert.Contains("Access is denied", CheckTwiceAndDrop("wrong"));
            // A dropped session's engine is finalized without touching its runspace, which may be
            // gone already; an exception there would end the process.
            object engine = Activator.CreateInstance(typeof(RemoteExchange).Assembly.GetType("SyreTra.HCRemotePowerShellEngine"), true);
            // Suppressing finalization keeps the garbage collector from running Finalize on this
            // object later, so the direct call below is its only run.
            GC.SuppressFinalize(engine);
            engine.GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(engine, null);
            // Nor does a Dispose before any runspace was created fail.
            engine.GetType().GetMethod("Dispose", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Invoke(engine, null);

            // A failed connect is not kept: the next call connects again and reports its own error.
            RemoteExchange noHost = new RemoteExchange("no-such-host.invalid", DirectoryServer.Admin, DirectoryServer.Password);
            Assert.False(noHost.CheckConnectivity());
            // This call returns 0 with its own host error, so the failure from CheckConnectivity
            // was not kept as a session.
            Assert.Equal(0, noHost.ImportDistributionGroups("alpha.test", "Org1"));
            Assert.Contains("Could not resolve host", noHost.ErrorReason);
        }

        /// <summary>Checks twice (the same result both times), then drops the RemoteExchange without
        /// CommitLog; returns the second check's ErrorReason.</summary>
        private static string CheckTwiceAndDrop(string szPassword)
        {
            RemoteExchange exchange = new RemoteExchange("localhost", DirectoryServer.Admin, szPassword);
            bool bFirst = exchange.CheckConnectivity();
            Assert.Equal(bFirst, exchange.CheckConnectivity());
            // Only the second check's ErrorReason is returned; the exchange is never committed and
            // is left for the garbage collector.
            return exchange.ErrorReason;
        }

        [Fact]
        public void ImportMailboxesSetsTheOrgOnEachMailboxOfTheOU()
        {
            RemoteExchange exchange = NewExchange();
            // Moving the users first puts the domain's mailboxes into the OU that ImportMailboxes
            // works on.
            Assert.Equal(1, exchange.MoveUsersToOrgOU("alpha.test", DirectoryServer.OrgOU));
            Assert.Equal(1, exchange.ImportMailboxes("alpha.test", DirectoryServer.OrgOU, "Org1"));
            Assert.Equal("3 users imported successfully.", exchange.ErrorReason);
            Assert.Equal(new[] { "Org1" }, m_Directory.Read("CN=ann," + DirectoryServer.OrgOU, "extensionAttribute2"));
            Assert.Equal(new[] { "Org1" }, m_Directory.Read("CN=erin," + DirectoryServer.OrgOU, "extensionAttribute2"));
            // carl, still in Users, keeps an empty extensionAttribute2: only mailboxes in the
            // given OU get the org name.
            Assert.Empty(m_Directory.Read("CN=carl," + DirectoryServer.Users, "extensionAttribute2"));

            Assert.Equal(0, exchange.ImportMailboxes("alpha.test", "OU=Missing,OU=Hosting," + DirectoryServer.Base, "Org1"));
            // On a missing OU, ErrorReason starts with the error naming the OU's DN.
            Assert.StartsWith("The operation couldn't be performed because object 'OU=Missing,", exchange.ErrorReason);
        }

        [Fact]
        public void ImportDistributionGroupsTurnsOffThePolicyAndRenames()
        {
            RemoteExchange exchange = NewExchange();
            Assert.Equal(1, exchange.ImportDistributionGroups("alpha.test", "Org1"));
            Assert.Equal("1 distribution groups imported successfully.", exchange.ErrorReason);
            string group = "CN=sales@alpha.test," + DirectoryServer.Users;
            Assert.True(m_Directory.Exists(group));
            Assert.False(m_Directory.Exists("CN=Sales," + DirectoryServer.Users));
            Assert.Equal(new[] { "FALSE" }, m_Directory.Read(group, "msExchEnableEmailAddressPolicy"));
            Assert.Equal(new[] { "Org1" }, m_Directory.Read(group, "extensionAttribute2"));
            Assert.Equal(new[] { "sales_alpha.test" }, m_Directory.Read(group, "mailNickname"));
            // Ops is left without the org name.
            Assert.Empty(m_Directory.Read("CN=Ops," + DirectoryServer.Users, "extensionAttribute2"));
        }

        [Fact]
        public void SetMailboxesABPSetsThePolicyOnTheOUsMailboxes()
        {
            RemoteExchange exchange = NewExchange();
            // Checks Org1's lists first; SetMailboxesABP then links each mailbox in the OU to the
            // policy named org plus _ABP, here Org1_ABP in the Lists container.
            Assert.Equal(1, exchange.CheckVirtualOrganizationExists("Org1"));
            Assert.Equal(1, exchange.SetMailboxesABP("Org1", DirectoryServer.OrgOU));
            // The stored link is compared ignoring case, since the DN's case may differ from the
            // expected string.
            Assert.Equal(new[] { "cn=Org1_ABP," + DirectoryServer.Lists }, m_Directory.Read("CN=erin," + DirectoryServer.OrgOU, "msExchAddressBookPolicyLink"), StringComparer.OrdinalIgnoreCase);
            // ann is still in Users in this test, so no policy is set on her.
            Assert.Empty(m_Directory.Read("CN=ann," + DirectoryServer.Users, "msExchAddressBookPolicyLink"));

            // Org2 has no Org2_ABP policy, so the call returns 0 and names it.
            Assert.Equal(0, exchange.SetMailboxesABP("Org2", DirectoryServer.OrgOU));
            Assert.Contains("'Org2_ABP' couldn't be found", exchange.ErrorReason);
        }

        [Fact]
        public void CheckVirtualOrganizationExistsNeedsAllThreeLists()
        {
            // Logging is on for this test so the sub-method status can be read back.
            string log = TestEnvironment.StartHCMailLog();
            RemoteExchange exchange = NewExchange();
            Assert.Equal(1, exchange.CheckVirtualOrganizationExists("Org1"));
            // On success ErrorReason is the message for the Org1_OAB list.
            Assert.Equal("Address List: Org1_OAB exist in Exchange Server", exchange.ErrorReason);
            m_Directory.Delete("CN=Org1_AL," + DirectoryServer.Lists);
            // With Org1_AL deleted the check fails and names that list.
            Assert.Equal(0, exchange.CheckVirtualOrganizationExists("Org1"));
            Assert.Contains("'Org1_AL' couldn't be found", exchange.ErrorReason);
            exchange.CommitLog();
            TestEnvironment.SetValue("Logging", "HCMail", 0);

            XmlDocument saved = new XmlDocument();
            saved.Load(log);
            // The XPath selects only the module-method with result True, the first call, whose
            // CheckALExists sub-method must be marked finished.
            Assert.Equal("finished", saved.SelectSingleNode("//module-method[@result='True']/sub-method-list/sub-method[@name='CheckALExists']/@status").Value);
        }

        [Fact]
        public void UpdateDomainAddressListsUpdatesEachList()
        {
            RemoteExchange exchange = NewExchange();
            // Connectivity is checked first and must succeed.
            Assert.True(exchange.CheckConnectivity());
            Assert.True(exchange.UpdateDomainAddressLists("alpha.test"));
            // Each of the domain's three lists, named domain plus _AL, _OAB and _GAL, must get
            // exactly one update time.
            foreach (string list in new[] { "alpha.test_AL", "alpha.test_OAB", "alpha.test_GAL" })
                Assert.Single(m_Directory.Read("CN=" + list + "," + DirectoryServer.Lists, "msExchLastUpdateTime"));

            m_Directory.Delete("CN=alpha.test_OAB," + DirectoryServer.Lists);
            // Removing one of the three lists makes the whole call return false, naming the list
            // that is missing.
            Assert.False(exchange.UpdateDomainAddressLists("alpha.test"));
            Assert.Contains("'alpha.test_OAB' couldn't be found", exchange.ErrorReason);
        }
    }
}
