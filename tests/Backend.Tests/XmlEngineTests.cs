/*
 * Exercises CHCXMLEngine's node building, XPath lookups, XSLT transforms and file writing against
 * TestEnvironment's install folder. Packet builds a request with a template id, an include file
 * name and an include folder. WriteTemplates lays out a main stylesheet, whose include is a
 * placeholder, and a body template under folder, template id, Templates, file name, where
 * TransformData finds it. Transforms save the input packet under SavedXML only while the
 * HCXMLEngine logging value is 1, which the constructor resets to 0 for each test.
 */
using System.IO;
using System.Xml;
using EvriDor;
using Xunit;

namespace Backend.Tests
{
    // Job 7: CHCXMLEngine against the temporary InstallPath.
    public class XmlEngineTests
    {
        /// <summary>
        /// The href INCLUDEPATH1 names no real file, so the body template is found only through the
        /// packet's include values. The three params receive the paging arguments, and the asp
        /// namespace must not appear in the result.
        /// </summary>
        private const string Stylesheet =
            "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:asp='remove'>" +
            "<xsl:include href='INCLUDEPATH1'/>" +
            "<xsl:param name='recordsPerPage'/><xsl:param name='pageNumber'/><xsl:param name='recordCount'/>" +
            "<xsl:output method='xml' omit-xml-declaration='yes'/>" +
            "<xsl:template match='/'><page size='{$recordsPerPage}' number='{$pageNumber}' of='{$recordCount}'><xsl:call-template name='body'/></page></xsl:template>" +
            "</xsl:stylesheet>";

        private readonly CHCXMLEngine m_Engine = new CHCXMLEngine();

        public XmlEngineTests()
        {
            // One test sets logging to 1, and all tests share the one registry, so each starts
            // with it at 0.
            TestEnvironment.SetValue("Logging", "HCXMLEngine", "0");
        }

        private XmlNode Packet(string szTemplateFolder)
        {
            XmlNode root = m_Engine.AddNode("request", "");
            m_Engine.AddNode("selected-template-id", "Blue", ref root);
            m_Engine.AddNode("include-template-id", "body.xsl", ref root);
            m_Engine.AddNode("include-path-info", szTemplateFolder + "/", ref root);
            // CDATA keeps the angle brackets as text; the transform later outputs them escaped.
            m_Engine.AddCDataNode("user", "ann <admin>", ref root);
            return root;
        }

        private static string WriteTemplates(string szFolder)
        {
            // The included file goes to folder/Blue/Templates/body.xsl, matching the packet's
            // template id Blue and file name body.xsl.
            Directory.CreateDirectory(Path.Combine(szFolder, "Blue", "Templates"));
            File.WriteAllText(Path.Combine(szFolder, "Blue", "Templates", "body.xsl"),
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:template name='body'><user><xsl:value-of select='//user'/></user></xsl:template></xsl:stylesheet>");
            string szMain = Path.Combine(szFolder, "main.xsl");
            File.WriteAllText(szMain, Stylesheet);
            return szMain;
        }

        [Fact]
        public void NodesAndLookups()
        {
            XmlNode root = Packet("/tmp");
            m_Engine.AddNodeAttribute("id", "7", root);
            string xml = root.OuterXml;
            Assert.Contains("<user><![CDATA[ann <admin>]]></user>", xml);
            Assert.Equal("Blue", m_Engine.GetNodeData(xml, "//selected-template-id"));
            // A missing node and unparsable XML both give an empty string rather than an
            // exception.
            Assert.Equal("", m_Engine.GetNodeData(xml, "//missing"));
            Assert.Equal("", m_Engine.GetNodeData("<broken", "//x"));
            Assert.StartsWith("<selected-template-id>Blue</selected-template-id>", m_Engine.GetInnerXML(xml));
            // For the CDATA node the result is the raw text, without the CDATA wrapper.
            Assert.Equal("ann <admin>", m_Engine.GetInnerXML(xml, "/request/user"));
            Assert.Equal("", m_Engine.GetInnerXML("<broken"));
            // A registry value that doesn't exist reads as 0, not as an empty string.
            Assert.Equal("0", m_Engine.ReadKey("General", "NoSuchValue"));
        }

        [Fact]
        public void TransformDataRewritesTheIncludeAndPassesPaging()
        {
            string szFolder = TestEnvironment.NewFolder();
            string szMain = WriteTemplates(szFolder);

            string content = m_Engine.TransformData(Packet(szFolder), szMain, "t1.xml");
            Assert.Contains("<user>ann &lt;admin&gt;</user>", content);
            Assert.DoesNotContain("xmlns:asp=\"remove\"", content);

            TestEnvironment.SetValue("Logging", "HCXMLEngine", "1");
            // The paging values 10, 2 and 35 come out as the page's size, number and of
            // attributes; with logging at 1 the packet is saved as t2.xml.
            string paged = m_Engine.TransformData(Packet(szFolder), szMain, "t2.xml", "10", "2", "35");
            Assert.Contains("size=\"10\" number=\"2\" of=\"35\"", paged);
            Assert.Contains("<include-path-info>", File.ReadAllText(Path.Combine(TestEnvironment.InstallPath, "SavedXML", "t2.xml")));
            // t1.xml was transformed while logging was 0, so it was not saved.
            Assert.False(File.Exists(Path.Combine(TestEnvironment.InstallPath, "SavedXML", "t1.xml")));

            XmlNode noInclude = m_Engine.AddNode("request", "");
            // A packet without the include values makes the transform throw.
            Assert.ThrowsAny<System.Exception>(() => m_Engine.TransformData(noInclude, szMain, "t3.xml"));
        }

        [Fact]
        public void TransformDataExUsesTheStylesheetAsItIs()
        {
            string szFolder = TestEnvironment.NewFolder();
            string szXsl = Path.Combine(szFolder, "plain.xsl");
            File.WriteAllText(szXsl, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:output method='xml' omit-xml-declaration='yes'/><xsl:template match='/'><t><xsl:value-of select='//selected-template-id'/></t></xsl:template></xsl:stylesheet>");
            // The stylesheet is applied with no include, so the output is just the t element
            // holding the template id.
            Assert.Equal("<t>Blue</t>", m_Engine.TransformDataEx(Packet(szFolder), szXsl, "t4.xml"));
        }

        [Fact]
        public void WriteXMLFileCreatesSavedXmlAndWriteXMLFileExReportsIOErrors()
        {
            string szSaved = Path.Combine(TestEnvironment.InstallPath, "SavedXML");
            // SavedXML is deleted first; WriteXMLFile creates it again and returns true.
            Directory.Delete(szSaved, true);
            Assert.True(m_Engine.WriteXMLFile("w.xml", "<w/>"));
            Assert.Equal("<w/>", File.ReadAllText(Path.Combine(szSaved, "w.xml")));

            string szFile = Path.Combine(TestEnvironment.NewFolder(), "x.xml");
            Assert.True(m_Engine.WriteXMLFileEx(szFile, "<x/>"));
            Assert.Equal("<x/>", File.ReadAllText(szFile));
            // A path under an existing file can't be created, so WriteXMLFileEx returns false
            // instead of throwing.
            Assert.False(m_Engine.WriteXMLFileEx(Path.Combine(szFile, "under-a-file.xml"), "<x/>"));
        }

        [Fact]
        public void AppendXMLFileAddsNodesUnderThePosition()
        {
            string szFile = Path.Combine(TestEnvironment.InstallPath, "ini", "Servers.xml");
            File.WriteAllText(szFile, "<config><servers/></config>");
            XmlNode server = m_Engine.AddNode("server", "web01");
            Assert.True(m_Engine.AppendXMLFile("Servers.xml", "/config/servers", server));

            XmlDocument list = new XmlDocument();
            list.LoadXml("<l><server>web02</server><server>web03</server></l>");
            // One node and then a list of two are appended under the same position, giving three
            // servers.
            Assert.True(m_Engine.AppendXMLFile("Servers.xml", "/config/servers", list.DocumentElement.ChildNodes));

            XmlDocument saved = new XmlDocument();
            saved.Load(szFile);
            Assert.Equal(3, saved.SelectNodes("/config/servers/server").Count);
            // A position with no matching node, or a missing file, returns false.
            Assert.False(m_Engine.AppendXMLFile("Servers.xml", "/config/missing", server));
            Assert.False(m_Engine.AppendXMLFile("NoSuchFile.xml", "/config/servers", server));
        }

        [Fact]
        public void GetErrorDescriptionReadsTheShippedErrorCodes()
        {
            // Looks up the code under the given section in the ErrorCodes.xml copied into the
            // install folder's ini folder; an unknown code or section gives an empty string.
            Assert.Equal("The remote PowerShell server could not be reached.", m_Engine.GetErrorDescription("Admin", "72300090"));
            Assert.Equal("", m_Engine.GetErrorDescription("Admin", "999"));
            Assert.Equal("", m_Engine.GetErrorDescription("Nobody", "72300090"));
        }
    }
}
