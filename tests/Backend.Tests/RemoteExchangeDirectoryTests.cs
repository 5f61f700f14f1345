/*
 * Drives RemoteExchange's directory methods against a local DirectoryServer and checks the entries
 * afterwards through that server's Read and Exists. Each test builds a RemoteExchange with the
 * server's admin login, pointing DomainController at the server's port where the method works
 * through it. It runs the method on good input, checks the return value, ErrorReason and the moved
 * or changed entries, and then most tests repeat the call on a missing OU or group. The last test
 * turns HCMail logging on, commits the session and reads the written log XML back.
 */
using System;
using System.Xml;
using SyreTra;
using Xunit;

namespace Backend.Tests
{
    // Jobs 17 to 20 and 24: RemoteExchange's directory work, on the Active Directory stand-in.
    public class RemoteExchangeDirectoryTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new test class instance for each test, so every test gets its own
        /// DirectoryServer, released in Dispose.
        /// </summary>
        private readonly DirectoryServer m_Directory = new DirectoryServer();

        public void Dispose()
        {
            m_Directory.Dispose();
        }

        private static RemoteExchange NewExchange()
        {
            // DomainController is left unset here, so each test that needs it sets it on the
            // returned exchange.
            return new RemoteExchange("localhost", DirectoryServer.Admin, DirectoryServer.Password);
        }

        /// <summary>A second directory, made the default domain controller, that lacks the org OU:
        /// only the caller's DomainController has it.</summary>
        private static DirectoryServer DefaultWithoutOrgOU()
        {
            // Builds a second server whose org OU is gone, so a call can find the OU only through
            // the DomainController it was given.
            DirectoryServer other = new DirectoryServer();
            // The OU's group and user go first, since LDAP does not delete an entry that still has
            // children; the OU itself is removed last.
            other.Delete("CN=Org1_DL," + DirectoryServer.OrgOU);
            other.Delete("CN=erin," + DirectoryServer.OrgOU);
            other.Delete(DirectoryServer.OrgOU);
            // The caller owns the returned server; the tests wrap it in using so it lives only for
            // the one call under test.
            return other;
        }

        [Fact]
        public void SetUPNSuffixAddsTheDomainToTheOrgOU()
        {
            RemoteExchange exchange = NewExchange();
            exchange.SetUPNSuffix("alpha.test", DirectoryServer.OrgOU);
            // Adding alpha.test a second time leaves a single value, so the list read below holds
            // two values, in call order.
            exchange.SetUPNSuffix("alpha.test", DirectoryServer.OrgOU);
            exchange.SetUPNSuffix("beta.test", DirectoryServer.OrgOU);
            Assert.Equal(new[] { "alpha.test", "beta.test" }, m_Directory.Read(DirectoryServer.OrgOU, "uPNSuffixes"));

            exchange.SetUPNSuffix("alpha.test", "OU=Missing,OU=Hosting," + DirectoryServer.Base);
            // On an OU that does not exist the call creates nothing: Read of the missing entry
            // gives null, unlike a missing attribute on an existing entry, which reads as empty.
            Assert.Null(m_Directory.Read("OU=Missing,OU=Hosting," + DirectoryServer.Base, "uPNSuffixes"));
        }

        [Fact]
        public void MoveUsersToOrgOUMovesTheDomainsMailboxes()
        {
            RemoteExchange exchange = NewExchange();
            exchange.DomainController = "127.0.0.1:" + m_Directory.Port;
            // The method returns 1 on success and 0 on failure; here ann and bob move from Users
            // into the org OU.
            Assert.Equal(1, exchange.MoveUsersToOrgOU("alpha.test", DirectoryServer.OrgOU));
            Assert.True(m_Directory.Exists("CN=ann," + DirectoryServer.OrgOU));
            Assert.True(m_Directory.Exists("CN=bob," + DirectoryServer.OrgOU));
            Assert.False(m_Directory.Exists("CN=ann," + DirectoryServer.Users));
            Assert.True(m_Directory.Exists("CN=erin," + DirectoryServer.OrgOU));
            // The system mailbox, carl and dave stay in Users: only the domain's users are moved,
            // and erin was already in the OU.
            Assert.True(m_Directory.Exists("CN=SystemMailbox{1f05a927}," + DirectoryServer.Users));
            Assert.True(m_Directory.Exists("CN=carl," + DirectoryServer.Users));
            Assert.True(m_Directory.Exists("CN=dave," + DirectoryServer.Users));
            Assert.Equal("Retrieved= 4 users", exchange.ErrorReason);
            // A name holding a comma is escaped in the target DN, so its user is moved too.
            Assert.Equal(1, exchange.MoveUsersToOrgOU("gamma.test", DirectoryServer.OrgOU));
            Assert.True(m_Directory.Exists("CN=Smith\\, John," + DirectoryServer.OrgOU));

            // A missing target OU fails with 0 and a message; the method does not create the OU.
            Assert.Equal(0, exchange.MoveUsersToOrgOU("alpha.test", "OU=Missing,OU=Hosting," + DirectoryServer.Base));
            Assert.Contains("doesn't exists in AD", exchange.ErrorReason);
        }

        [Fact]
        public void MoveGroupsToOrgOUMovesTheDomainsGroups()
        {
            RemoteExchange exchange = NewExchange();
            exchange.DomainController = "127.0.0.1:" + m_Directory.Port;
            // The second server is disposed right after the call, so it only affects this one
            // move, which must still succeed through DomainController.
            using (DefaultWithoutOrgOU())
                Assert.Equal(1, exchange.MoveGroupsToOrgOU("alpha.test", DirectoryServer.OrgOU));
            Assert.True(m_Directory.Exists("CN=Sales," + DirectoryServer.OrgOU));
            Assert.True(m_Directory.Exists("CN=Ops," + DirectoryServer.Users));
            Assert.False(m_Directory.Exists("CN=Org1_DL," + DirectoryServer.Users));

            Assert.Equal(0, exchange.MoveGroupsToOrgOU("alpha.test", "OU=Missing,OU=Hosting," + DirectoryServer.Base));
            Assert.Contains("doesn't exists in AD", exchange.ErrorReason);
        }

        [Fact]
        public void AddUsersToOrgGroupFillsTheDefaultGroup()
        {
            RemoteExchange exchange = NewExchange();
            exchange.DomainController = "127.0.0.1:" + m_Directory.Port;
            using (DefaultWithoutOrgOU())
                Assert.Equal(1, exchange.AddUsersToOrgGroup("alpha.test", "Org1", DirectoryServer.OrgOU));
            // A second call with the same arguments also returns 1 and the count stays at 4, so
            // members already in the group are neither duplicated nor an error.
            Assert.Equal(1, exchange.AddUsersToOrgGroup("alpha.test", "Org1", DirectoryServer.OrgOU));
            string[] members = m_Directory.Read("CN=Org1_DL," + DirectoryServer.OrgOU, "member");
            Assert.Equal(4, members.Length);
            // Member DNs are matched without regard to case; ann of the domain is in, carl is not.
            Assert.Contains(members, m => m.StartsWith("cn=ann,", StringComparison.OrdinalIgnoreCase));
            Assert.DoesNotContain(members, m => m.StartsWith("cn=carl,", StringComparison.OrdinalIgnoreCase));

            m_Directory.Delete("CN=Org1_DL," + DirectoryServer.OrgOU);
            // With the org's group gone the call returns 0, and ErrorReason names the group, built
            // as org name plus _DL: Org1 gives Org1_DL.
            Assert.Equal(0, exchange.AddUsersToOrgGroup("alpha.test", "Org1", DirectoryServer.OrgOU));
            Assert.Contains("Org1_DL", exchange.ErrorReason);
        }

        [Fact]
        public void CommitLogWritesTheSessionToTheHCMailLog()
        {
            // Turns logging on and deletes today's log file, so the file loaded below was written
            // after this point.
            string log = TestEnvironment.StartHCMailLog();
            RemoteExchange exchange = NewExchange();
            // The missing OU makes this call fail, giving a logged method with result False.
            exchange.MoveGroupsToOrgOU("alpha.test", "OU=Missing,OU=Hosting," + DirectoryServer.Base);
            exchange.CommitLog();
            // Logging is turned off again at once so later tests do not append sessions to this
            // file.
            TestEnvironment.SetValue("Logging", "HCMail", 0);

            XmlDocument saved = new XmlDocument();
            saved.Load(log);
            XmlNode method = saved.SelectSingleNode("/HCMail-logging/log-session[module-name='HCMail.RemoteExchange']/module-method");
            // The method is logged as MoveGroupsToDomainOU rather than under the public name, with
            // the error code in its hc-error-code child.
            Assert.Equal("MoveGroupsToDomainOU", method.Attributes["name"].Value);
            Assert.Equal("False", method.Attributes["result"].Value);
            Assert.Equal("72300020", method.SelectSingleNode("hc-error-code").InnerText);
        }
    }
}
