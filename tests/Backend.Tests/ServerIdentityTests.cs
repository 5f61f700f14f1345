/*
 * Checks CEvvoFenFunctions' server-role checks and the licence check in the CHCDBHandler and
 * CHCMSSql constructors against registry values written through TestEnvironment. The constructor
 * makes sure the temporary registry is set up before any value is read or written. The role test
 * then rewrites the General values between assertions to show how each answer follows them.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using EvriDor;
using Xunit;

namespace Backend.Tests
{
    // Job 12 (server-free part): IsDatabaseServer and IsMasterServer against the registry, and the
    // licence-checked CHCDBHandler constructor.
    public class ServerIdentityTests
    {
        public ServerIdentityTests()
        {
            // Prepare has no body; calling it forces TestEnvironment's static constructor to run
            // before the first registry access.
            TestEnvironment.Prepare();
        }

        private static string LocalAddress()
        {
            // Picks the first IPv4 address of a running, non-loopback interface, so the configured
            // address belongs to this machine; First throws if there is none.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();
        }

        [Fact]
        public void DatabaseAndMasterServerFollowTheConfiguredAddresses()
        {
            // DBServerIP holds address and port separated by a comma; a local address makes this
            // machine the database server, and an empty MasterServerIP makes it the master as
            // well.
            TestEnvironment.SetValue("General", "DBServerIP", LocalAddress() + ",1433");
            TestEnvironment.SetValue("General", "MasterServerIP", "");
            Assert.True(CEvvoFenFunctions.IsDatabaseServer());
            Assert.True(CEvvoFenFunctions.IsMasterServer());

            TestEnvironment.SetValue("General", "MasterServerIP", "198.51.100.7");
            Assert.False(CEvvoFenFunctions.IsMasterServer());
            // Neither an address of another machine nor an empty value makes this the database
            // server.
            TestEnvironment.SetValue("General", "DBServerIP", "198.51.100.7,1433");
            Assert.False(CEvvoFenFunctions.IsDatabaseServer());
            TestEnvironment.SetValue("General", "DBServerIP", "");
            Assert.False(CEvvoFenFunctions.IsDatabaseServer());
        }

        [Fact]
        public void LicenceCheckedConstructorRefusesAWrongKey()
        {
            CEvvoFenFunctions functions = new CEvvoFenFunctions();
            // The web01 entry gets this machine's own resolved address; even so, the given key is
            // refused and both constructors throw a plain Exception.
            TestEnvironment.SetValue(@"Servers\web01", "ServerIP", functions.GetSiteLiveIP(Environment.MachineName));
            Exception error = Assert.Throws<Exception>(() => new CHCDBHandler("1234", "12341234567"));
            Assert.Equal("Unknown exception occurred", error.Message);
            Assert.Throws<Exception>(() => new CHCMSSql("1234", "12341234567"));
        }
    }
}
