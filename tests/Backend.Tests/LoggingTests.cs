/*
 * Tests two logging helpers. CHCLogging builds an XML tree of a main method with its arguments,
 * properties and sub-methods, and on CommitLogging appends it as a session to a per-module file.
 * HCErrorPacket renders one method's arguments and error codes as an XML string. Each test builds
 * fresh objects and reads the output back with XPath, so the assertions fix element and attribute
 * names as well as values.
 */
using System.IO;
using System.Xml;
using EvriDor;
using Xunit;

namespace Backend.Tests
{
    // Job 8: CHCLogging from AddMainMethod to CommitLogging; job 9: HCErrorPacket.
    public class LoggingTests
    {
        /// <summary>
        /// The module name and file path are set before InitializeLog; the tests expect a file
        /// written under this module to have the root element HCMail-logging.
        /// </summary>
        private static CHCLogging NewLog(string szFile)
        {
            CHCLogging log = new CHCLogging("", "");
            log.LoggingDetails.szModuleName = "HCMail";
            log.LoggingDetails.szModuleDecriptiveName = "Mail module";
            log.LoggingDetails.szLogFilePath = szFile;
            log.InitializeLog();
            return log;
        }

        [Fact]
        public void CommitLoggingWritesTheMethodTree()
        {
            string szFile = Path.Combine(TestEnvironment.NewFolder(), "HCMail.xml");
            CHCLogging log = NewLog(szFile);
            // A sub-method is refused with false while no main method is open.
            Assert.False(log.AddSubMethod("TooEarly"));
            Assert.True(log.AddMainMethod("SendMail"));
            Assert.True(log.AddMainMethodArgument("to", "a@example.com"));
            Assert.True(log.AddProperty("server", "smtp1"));
            Assert.True(log.AddSubMethod("Lookup"));
            Assert.True(log.AddSubMethodArgument("domain", "example.com"));
            Assert.True(log.EndSubMethod("ok", "0", ""));
            Assert.True(log.EndMainMethod("true", "0", "12", "none"));
            // A second, empty log committed to the same file must add a second log-session instead
            // of replacing the file, which the count of 2 checks.
            Assert.True(log.CommitLogging());
            Assert.True(NewLog(szFile).CommitLogging());

            XmlDocument saved = new XmlDocument();
            saved.Load(szFile);
            Assert.Equal(2, saved.SelectNodes("/HCMail-logging/log-session").Count);
            // SelectSingleNode takes the first session, the one holding SendMail; the empty second
            // session is not inspected.
            XmlNode method = saved.SelectSingleNode("/HCMail-logging/log-session/module-method");
            Assert.Equal("SendMail", method.Attributes["name"].Value);
            // EndMainMethod's first value becomes the result attribute, and its third value, 12
            // here, lands in hc-error-code.
            Assert.Equal("finished", method.Attributes["status"].Value);
            Assert.Equal("true", method.Attributes["result"].Value);
            Assert.Equal("12", method.SelectSingleNode("hc-error-code").InnerText);
            Assert.Equal("a@example.com", method.SelectSingleNode("argument-list/argument[@name='to']/@value").Value);
            Assert.Equal("smtp1", method.SelectSingleNode("property-list/property/@value").Value);
            XmlNode sub = method.SelectSingleNode("sub-method-list/sub-method");
            Assert.Equal("finished", sub.Attributes["status"].Value);
            Assert.Equal("example.com", sub.SelectSingleNode("argument-list/argument/@value").Value);
        }

        [Fact]
        public void CommitLoggingRefusesAFileOfAnotherModuleAndSkipsWhenDisabled()
        {
            string szFolder = TestEnvironment.NewFolder();
            string szOther = Path.Combine(szFolder, "other.xml");
            File.WriteAllText(szOther, "<Other-logging/>");
            // A file whose root names another module is refused, and so is a path whose folder
            // does not exist.
            Assert.False(NewLog(szOther).CommitLogging());
            Assert.False(NewLog(Path.Combine(szFolder, "missing", "log.xml")).CommitLogging());

            string szOff = Path.Combine(szFolder, "off.xml");
            CHCLogging off = NewLog(szOff);
            // With logging switched off, calls still report success but nothing is written, so the
            // file never appears.
            off.m_bLogEnabled = false;
            Assert.True(off.AddMainMethod("Any"));
            Assert.True(off.CommitLogging());
            Assert.False(File.Exists(szOff));
        }

        [Fact]
        public void ErrorPacketCarriesTheMethodAndErrors()
        {
            HCErrorPacket packet = new HCErrorPacket();
            packet.SetAdminInfo("HCMail", "admin", "Admin");
            packet.InitializePacket("SendMail");
            // 300 arguments go in but only 256 are expected in the packet, so the packet holds at
            // most 256 arguments.
            for (int i = 0; i < 300; i++)
                packet.AddMethodArgument("arg" + i, "v" + i);
            packet.AddModuleProperty("server", "smtp1");
            packet.SetHCCode(42);
            packet.SetOSError(5, "Access is denied.");

            XmlDocument first = new XmlDocument();
            first.LoadXml(packet.GetErrorPacket());
            Assert.Equal("HCMail", first.SelectSingleNode("/hc-error/module-name").InnerText);
            Assert.Equal("SendMail", first.SelectSingleNode("/hc-error/module-method/@name").Value);
            Assert.Equal(256, first.SelectNodes("//module-method-arguments/argument").Count);
            Assert.Equal("smtp1", first.SelectSingleNode("//module-method-arguments/property/@value").Value);
            Assert.Equal("42", first.SelectSingleNode("/hc-error/hc-error-number").InnerText);
            Assert.Equal("5", first.SelectSingleNode("/hc-error/os-error-number").InnerText);
            Assert.Equal("Access is denied.", first.SelectSingleNode("/hc-error/os-error-description").InnerText);
            // The version and hotfix values are fixed parts of the packet, while the admin level
            // echoes the third value passed to SetAdminInfo.
            Assert.Equal("7.5", first.SelectSingleNode("/hc-error/hc-version").InnerText);
            Assert.Equal("SP2", first.SelectSingleNode("/hc-error/hc-hotfix").InnerText);
            Assert.Equal("Admin", first.SelectSingleNode("/hc-error/hc-admin-level").InnerText);

            // InitializePacket starts over: arguments and properties are cleared and the HC error
            // number returns to 0.
            packet.InitializePacket("Next");
            XmlDocument second = new XmlDocument();
            second.LoadXml(packet.GetErrorPacket());
            Assert.Equal(0, second.SelectNodes("//module-method-arguments/*").Count);
            Assert.Equal("0", second.SelectSingleNode("/hc-error/hc-error-number").InnerText);
        }
    }
}
