/*
 * Exercises CHCMailSender against local fakes. A dnsmasq instance answers MX queries for .test
 * names and is shared by the test class through IClassFixture. SmtpSink listeners record each
 * message's recipients and data. The tests cover relay delivery with attachments and custom
 * headers, direct delivery by MX lookup with fallback to the relay, the error when no server is
 * set, and SMTP authentication. Where delivery logging is switched on through the Logging registry
 * value, the daily XML log is deleted first, read back afterwards, and the value is set back to 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using EvriDor;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// dnsmasq on 127.0.0.1:53 with the MX records of mail.test: localhost at preference 10, and
    /// an exchanger that does not resolve at preference 20; big.test has localhost at 1000, and
    /// alias.test is a CNAME of mail.test. Other names under .test have none.
    /// </summary>
    public sealed class DnsServerFixture : IDisposable
    {
        /// <summary>
        /// Foreground dnsmasq process, killed in Dispose.
        /// </summary>
        private readonly Process m_Dnsmasq;

        public DnsServerFixture()
        {
            // --conf-file=/dev/null, --no-resolv and --no-hosts keep out system config and
            // upstream servers, and --local=/test/ answers .test names only from the records given
            // here.
            m_Dnsmasq = Process.Start(new ProcessStartInfo("dnsmasq",
                "--keep-in-foreground --conf-file=/dev/null --pid-file= --port=53 --listen-address=127.0.0.1 --bind-interfaces " +
                "--no-resolv --no-hosts --local=/test/ --mx-host=mail.test,backup.mail.test,20 --mx-host=mail.test,localhost,10 " +
                "--mx-host=big.test,localhost,1000 --cname=alias.test,mail.test")
            { UseShellExecute = false });
            // Polls every 50 ms for up to about five seconds until the UDP port is taken.
            for (int i = 0; i < 100 && !PortTaken(); i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Probes by binding the port: success means it is still free, so the probe socket is
        /// closed at once and false is returned; a SocketException means another socket holds it.
        /// </summary>
        private static bool PortTaken()
        {
            try
            {
                using (new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 53)))
                    return false;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return true;
            }
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure port 53 is released by the time Dispose returns.
            m_Dnsmasq.Kill();
            m_Dnsmasq.WaitForExit();
        }
    }

    // Job 5: CHCMailSender, relay and direct delivery.
    public class MailSenderTests : IClassFixture<DnsServerFixture>
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so Prepare runs before every test.
        /// </summary>
        public MailSenderTests()
        {
            TestEnvironment.Prepare();
        }

        private static string LogFile()
        {
            // Delivery logs are one file per day under the install path's Logs folder, with the
            // day in dd-MM-yy form in the name.
            return Path.Combine(TestEnvironment.InstallPath, "Logs", "HCMailDelivery" + DateTime.Today.ToString("dd-MM-yy") + ".xml");
        }

        private static CHCMailSender NewSender(string szTo)
        {
            CHCMailSender sender = new CHCMailSender();
            sender.m_szFrom = "panel@example.com";
            sender.m_szTo = szTo;
            sender.m_szSubject = "Report";
            sender.m_szBody = "See attached.";
            return sender;
        }

        [Fact]
        public void RelayDeliverySendsEachAddressItsMessage()
        {
            // Turning delivery logging on and deleting today's file means the log read below holds
            // only this test's sends.
            TestEnvironment.SetValue("Logging", "HCMailDelivery", 1);
            File.Delete(LogFile());
            string attachment = Path.Combine(TestEnvironment.NewFolder(), "report.txt");
            File.WriteAllText(attachment, "file attachment text");
            int attempts;
            // sender.Port is not set here, unlike in the authentication test, and the sink listens
            // on 25 at the address given as m_szSMTPServer.
            using (SmtpSink sink = new SmtpSink(25))
            {
                // Addresses are split on semicolons; the trailing one adds no empty recipient, as
                // the four-address check shows.
                CHCMailSender sender = NewSender("ann@example.com; bob@example.com;");
                sender.m_szCc = "carl@example.com";
                sender.m_szBcc = "dan@example.com";
                sender.m_szSMTPServer = "127.0.0.1";
                sender.AddAttachment(attachment);
                sender.AddAttachment("memory.bin", new byte[] { 0x41, 0x42, 0x43 });
                sender.AddHeader("X-Panel-Job", "42");
                Assert.True(sender.SendMail());
                // Each address, whether To, Cc or Bcc, arrives in its own message, so flattening
                // all recipients gives exactly the four addresses.
                Assert.Equal(new[] { "ann@example.com", "bob@example.com", "carl@example.com", "dan@example.com" }, sink.Messages.SelectMany(m => m.To).OrderBy(t => t));
                foreach (SmtpSink.Message message in sink.Messages)
                {
                    Assert.Contains("X-Panel-Job: 42", message.Data);
                    Assert.Contains("report.txt", message.Data);
                    // The file attachment is matched by its name and by its base64 text, which
                    // must appear verbatim in every message.
                    Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("file attachment text")), message.Data);
                    Assert.Contains("memory.bin", message.Data);
                    Assert.Contains("QUJD", message.Data);
                }
                Assert.Contains("Successfully sent to carl@example.com", sender.m_szErrorReason);
                // Each attempt writes "sent to" or "sending to" into m_szErrorReason, so the match
                // count equals the number of attempts; the log checks below reuse it.
                attempts = System.Text.RegularExpressions.Regex.Matches(sender.m_szErrorReason, "sent to|sending to").Count;
                // In-memory attachments go out on the first attempt, so no address is tried twice.
                Assert.Equal(4, attempts);
            }
            XmlDocument log = new XmlDocument();
            log.Load(LogFile());
            // Every attempt is logged as delivered or undelivered, so with no failures all three
            // counts agree.
            Assert.Equal(4, log.SelectNodes("/mail-log/mail[status='Delivered']").Count);
            Assert.Equal(attempts, log.SelectNodes("/mail-log/mail[status='Delivered' or status='Undelivered']").Count);
            Assert.Equal(attempts, log.SelectNodes("/mail-log/mail").Count);
            TestEnvironment.SetValue("Logging", "HCMailDelivery", 0);
        }

        [Fact]
        public void DirectDeliveryUsesTheLowestPreferenceExchanger()
        {
            CHCMailSender sender = NewSender("dora@mail.test");
            sender.m_szDNSServer = "127.0.0.1";
            // The raw query keeps the trailing root dot, and localhost at preference 10 beats the
            // unresolvable exchanger at 20; GetSMTPServer returns the name without the dot.
            Assert.Equal("localhost.", sender.GetSMTPServerThroughDNS("127.0.0.1", "mail.test"));
            Assert.Equal("localhost", sender.GetSMTPServer("mail.test"));
            // A name with no MX record gives an empty string from both calls.
            Assert.Equal("", sender.GetSMTPServerThroughDNS("127.0.0.1", "nomx.test"));
            Assert.Equal("", sender.GetSMTPServer("nomx.test"));
            // A lone exchanger at preference 1000 is still chosen, and the alias resolves through
            // its CNAME to the records of mail.test.
            Assert.Equal("localhost.", sender.GetSMTPServerThroughDNS("127.0.0.1", "big.test"));
            Assert.Equal("localhost.", sender.GetSMTPServerThroughDNS("127.0.0.1", "alias.test"));

            TestEnvironment.SetValue("Logging", "HCMailDelivery", 1);
            File.Delete(LogFile());
            // One recipient has an MX and goes straight to localhost; the other has none and falls
            // back to the relay at 127.0.0.2.
            sender = NewSender("dora@mail.test; jon@nomx.test");
            sender.m_szDNSServer = "127.0.0.1";
            sender.m_szSMTPServer = "127.0.0.2";
            using (SmtpSink sink = new SmtpSink(25))
            using (SmtpSink relay = new SmtpSink(25, null, null, "127.0.0.2"))
            {
                sender.DeliveryMethod = "direct_delivery";
                Assert.True(sender.SendMail());
                // After using the relay as a fallback, direct delivery leaves m_szSMTPServer as
                // configured.
                Assert.Equal("127.0.0.2", sender.m_szSMTPServer);
                Assert.Equal(new[] { "dora@mail.test" }, sink.Messages.Single().To);
                Assert.Equal(new[] { "jon@nomx.test" }, relay.Messages.Single().To);
            }
            XmlDocument log = new XmlDocument();
            log.Load(LogFile());
            // The log records the server used for each message in send order: the MX host first,
            // then the relay.
            Assert.Equal(new[] { "localhost", "127.0.0.2" }, log.SelectNodes("/mail-log/mail/smtp-server").Cast<XmlNode>().Select(n => n.InnerText));
            TestEnvironment.SetValue("Logging", "HCMailDelivery", 0);
        }

        [Fact]
        public void NoSmtpServerKnown()
        {
            CHCMailSender sender = NewSender("ann@example.com");
            // With neither a relay nor direct delivery configured, sending fails and the reason is
            // set.
            Assert.False(sender.SendMail());
            Assert.Equal("No default SMTP server specified", sender.m_szErrorReason);
        }

        [Fact]
        public void SmtpAuthenticationReachesTheServer()
        {
            // Port 0 gives the sink a free port, together with the user and password it accepts,
            // so sender.Port has to follow sink.Port.
            using (SmtpSink sink = new SmtpSink(0, "mailer", "s3cret"))
            {
                CHCMailSender sender = NewSender("ann@example.com");
                sender.m_szSMTPServer = "127.0.0.1";
                sender.SmtpAuth = true;
                sender.AuthUser = "mailer";
                sender.AuthPassword = "s3cret";
                sender.Port = sink.Port;
                Assert.True(sender.SendMail());
                Assert.Equal("mailer", sink.Messages.Single().AuthenticatedUser);

                // A wrong password makes SendMail fail, and the sink still holds only the first
                // message.
                sender.AuthPassword = "wrong";
                Assert.False(sender.SendMail());
                Assert.Single(sink.Messages);
            }
        }
    }
}
