/*
 * Extends XmlDocument with helpers that build elements, attributes and CDATA nodes owned by this
 * document, read values out of XML strings, run XSLT transforms and save or append XML to files
 * under an install folder read from HKLM. Settings come from ReadKey, which looks under
 * SOFTWARE\EvriDor\<Head> and returns "0" on any failure, so the Logging and General values decide
 * whether inputs are saved and where files go. The transform methods copy the caller's node into a
 * fresh document and may log it through WriteXMLFile. They load an XSLT file and, in two of them,
 * point an xsl:include placeholder at a template path taken from the data before transforming to a
 * string. The parsing and append helpers catch exceptions and return "" or false, while the
 * transforms and WriteXMLFile let exceptions reach the caller.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.Xsl ;
using System.Xml.XPath;
using Microsoft.Win32 ;
using System.IO ;

namespace EvriDor
{
    public class CHCXMLEngine :XmlDocument
    {
        /// <summary>
        /// Same value as CommonInclude.HC_REGPATH_EX. The trailing backslash lets ReadKey append a
        /// head name directly, so "Logging" gives SOFTWARE\EvriDor\Logging.
        /// </summary>
        private string szRegisteryKey = "SOFTWARE\\EvriDor\\";

        public CHCXMLEngine()
        {
        }

        public string ReadKey(String Head, String Key)
        {
            try
            {
                RegistryKey keyPlatform = Registry.LocalMachine;
                // OpenSubKey returns null for a missing head, so GetValue then throws and the
                // catch returns "0". A missing value name under an existing head yields the "0"
                // default instead.
                RegistryKey skeyHead = keyPlatform.OpenSubKey(this.szRegisteryKey + Head);
                String szValue = skeyHead.GetValue(Key, "0").ToString();
                skeyHead.Close();
                keyPlatform.Close();
                return szValue;
            }
            catch
            {
                // Any failure, including lack of registry access, gives the same "0" as a missing
                // value, so callers cannot tell these cases apart.
                return "0";
            }
        }
        /// <summary>
		/// Extract a node value from a valid XML
		/// </summary>
		/// <param name="szXMLPacket"></param>
		/// <param name="szNodeName"></param>
		/// <returns></returns>
        public string GetNodeData(string szXMLPacket, string szNodeName)
        {
            try
            {
                System.Xml.XmlDocument objXMLDOM = new System.Xml.XmlDocument();
                // A null resolver stops LoadXml from fetching external DTDs or entities while
                // parsing the packet.
                objXMLDOM.XmlResolver = null;
                objXMLDOM.LoadXml(szXMLPacket);
                // szNodeName is an XPath expression evaluated against the whole document. If
                // nothing matches, SelectSingleNode returns null and reading InnerText throws. The
                // catch turns that into "", the same result as malformed XML.
                return objXMLDOM.SelectSingleNode(szNodeName).InnerText;
            }
            catch (System.Exception)
            {
                return "";
            }

        }
		/// <summary>
		/// Create a new empty node
		/// </summary>
		/// <param name="szNodeName"></param>
		/// <param name="szNodeValue"></param>
		/// <returns></returns>
        public System.Xml.XmlNode AddNode(string szNodeName, string szNodeValue)
        {
            // CreateElement is called on this document, so the node belongs to this CHCXMLEngine.
            // This overload leaves it unattached, and the caller must append it somewhere in this
            // document.
            System.Xml.XmlNode xNewNode = CreateElement(szNodeName);
            // An empty value adds no text child, so the element serialises as a self-closing tag.
            if (szNodeValue != "")
            {
                xNewNode.InnerText = szNodeValue;
            }
            return xNewNode;
        }
		/// <summary>
		/// Add a new node to existing node
		/// </summary>
		/// <param name="szNodeName"></param>
		/// <param name="szNodeValue"></param>
		/// <param name="ParentNode"></param>
		/// <returns></returns>
        public System.Xml.XmlNode AddNode(string szNodeName, string szNodeValue, ref System.Xml.XmlNode ParentNode)
        {
            // The ref parameter is never reassigned, so this overload behaves like the one below.
            // ParentNode must be non-null and belong to this document, or AppendChild throws.
            System.Xml.XmlNode xNewNode = CreateElement(szNodeName);
            if (szNodeValue != "")
            {
                xNewNode.InnerText = szNodeValue;
            }
            ParentNode.AppendChild(xNewNode);
            return xNewNode;
        }
		/// <summary>
		/// Add a new node to existing node
		/// </summary>
		/// <param name="szNodeName"></param>
		/// <param name="szNodeValue"></param>
		/// <param name="ParentNode"></param>
		/// <returns></returns>
		public System.Xml.XmlNode AddNode(string szNodeName, string szNodeValue, System.Xml.XmlNode ParentNode)
		{
			System.Xml.XmlNode xNewNode = CreateElement(szNodeName);
			if (szNodeValue != "")
			{
				xNewNode.InnerText = szNodeValue;
			}
			ParentNode.AppendChild(xNewNode);
			return xNewNode;
		}
		/// <summary>
		/// Add a new node to existing XML — useful for CDATA nodes
		/// </summary>
		/// <param name="szNodeName"></param>
		/// <param name="szNodeValue"></param>
		/// <param name="ParentNode"></param>
		/// <returns></returns>
        public System.Xml.XmlNode AddCDataNode(string szNodeName, string szNodeValue, ref System.Xml.XmlNode ParentNode)
        {
            System.Xml.XmlNode xNewNode = CreateElement(szNodeName);
            if (szNodeValue != "")
            {
                // The value goes into a CDATA section, so characters such as < and & stay verbatim
                // instead of being escaped. An empty value adds no section at all.
                xNewNode.AppendChild(CreateCDataSection(szNodeValue));
            }
            ParentNode.AppendChild(xNewNode);
            return xNewNode;
        }

        public System.Xml.XmlNode AddCDataNode(string szNodeName, string szNodeValue, System.Xml.XmlNode ParentNode)
        {
            System.Xml.XmlNode xNewNode = CreateElement(szNodeName);
            if (szNodeValue != "")
            {
                xNewNode.AppendChild(CreateCDataSection(szNodeValue));
            }
            ParentNode.AppendChild(xNewNode);
            return xNewNode;
        }

        public System.Xml.XmlNode AddCDataNode(string szNodeName, string szNodeValue)
        {
            System.Xml.XmlNode xNewNode = CreateElement(szNodeName);
            if (szNodeValue != "")
            {
                xNewNode.AppendChild(CreateCDataSection(szNodeValue));
            }
            return xNewNode;
        }

		/// <summary>
		/// Creates an attribute owned by this document but attaches it nowhere. The caller must
		/// append it to an element's Attributes.
		/// </summary>
		public System.Xml.XmlAttribute XmlAttribute(string szAttributeName, string szAttributeValue)
		{
			System.Xml.XmlAttribute xAttribute = CreateAttribute(szAttributeName);
			xAttribute.Value = szAttributeValue;
			return xAttribute;
		}

        public System.Xml.XmlNode AddNodeAttribute(string szAttributeName, string szAttributeValue, System.Xml.XmlNode ParentNode)
        {
            // A null parent is handed straight back, so the call does nothing and returns null.
            if (ParentNode == null )
            {
                return ParentNode;
            }
            System.Xml.XmlAttribute xAttribute = this.CreateAttribute(szAttributeName);
            xAttribute.Value = szAttributeValue;
            // Attributes.Append replaces any existing attribute of the same name, so repeating a
            // name overwrites its value rather than duplicating it. A parent that is not an
            // element has null Attributes, and the resulting exception is not caught here.
            ParentNode.Attributes.Append(xAttribute);
            return ParentNode;
        }

        public string GetInnerXML(string szXMLPacket)
        {
            try
            {
                System.Xml.XmlDocument objXMLDOM = new System.Xml.XmlDocument();
                objXMLDOM.XmlResolver = null;
                objXMLDOM.LoadXml(szXMLPacket);
                // Returns the markup inside the root element without the root's own tags. For
                // example, "<a><b>1</b></a>" gives "<b>1</b>". Empty or malformed input yields "".
                szXMLPacket = objXMLDOM.DocumentElement.InnerXml;
                objXMLDOM = null;
                return szXMLPacket;
            }
            catch (System.Exception)
            {
                return "";
            }

        }
		/// <summary>
		/// use a 'path-expression' to extract a node from an XML. Example: "/HSResponse/Data/Account";
		/// </summary>
		/// <param name="szXMLPacket"></param>
		/// <param name="szXPathExpression"></param>
		/// <returns></returns>
        public string GetInnerXML(string szXMLPacket ,string szXPathExpression )
        {
            try
            {
                System.Xml.XmlDocument objXMLDOM=new System.Xml.XmlDocument();
                objXMLDOM.XmlResolver = null;
                objXMLDOM.LoadXml(szXMLPacket);
                XmlNode xNode  = objXMLDOM.SelectSingleNode(szXPathExpression);
                // When the XPath matches nothing, szXMLPacket still holds the whole input, so the
                // caller gets the full packet back rather than "".
                if(xNode!=null)
                {
                    szXMLPacket = xNode.InnerXml;
                }
                objXMLDOM = null;
                // Removes CDATA markers as plain text, so wrapped content comes back bare. For
                // example, "<x><![CDATA[a<b]]></x>" selected at /x gives "a<b".
                return(szXMLPacket.Replace("<![CDATA[","").Replace("]]>",""));
            }
            catch (System.Exception)
            {
                return "";
            }

        }
		/// <summary>
		/// Transform a Xml with an XSLT style sheet
		/// </summary>
		/// <param name="xXML"></param>
		/// <param name="szSrcXSL"></param>
		/// <param name="szFileName"></param>
		/// <returns></returns>
        public string TransformData(System.Xml.XmlNode xXML, string szSrcXSL, string szFileName)
        {
            // Logging is on only when SOFTWARE\EvriDor\Logging has HCXMLEngine set to "1". In that
            // case the input is saved as szFileName before transforming, and any write error stops
            // the transform.
            string szLogging = ReadKey("Logging", "HCXMLEngine");
            if (szLogging == "1")
            {
                WriteXMLFile(szFileName, xXML.OuterXml);
            }
			System.Xml.XmlDocument xDocument = new System.Xml.XmlDocument();
            // Reloading OuterXml gives the data its own document, so it becomes the transform root
            // and the // lookups below search only this data.
            xDocument.LoadXml(xXML.OuterXml);
            XmlElement root = xDocument.DocumentElement;

            //****************************************************************************
            // Fetch the Selected Template ID and Fetch the Template Info
            //****************************************************************************
            XmlNode sltTemplateID = root.SelectSingleNode("//selected-template-id");
            XmlNode incTemplateID = root.SelectSingleNode("//include-template-id");
            XmlNode pathInfo = root.SelectSingleNode("//include-path-info");
            // All three nodes must exist, or InnerText throws. For example, path "C:/T/", selected
            // "Blue" and include "main.xsl" give "C:/T/Blue/Templates/main.xsl". The path text
            // therefore needs its own trailing separator.
            string szTemplatePathInfo = pathInfo.InnerText + sltTemplateID.InnerText + "/Templates/" + incTemplateID.InnerText;
            XmlDocument xsltDoc = new XmlDocument();
            // The stylesheet is loaded as an editable DOM rather than directly into the transform,
            // so its include can be rewritten first.
            xsltDoc.Load(szSrcXSL);

            //****************************************************************************
            // create an XmlNamespaceManager for resolving namespaces.
            //****************************************************************************
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xsltDoc.NameTable);
            nsmgr.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");

            //****************************************************************************
            // select the xsl:include ELEMENT 
            //****************************************************************************
            XmlNode stylesheetNode = xsltDoc.DocumentElement;

            // Finds the xsl:include whose href is the literal placeholder INCLUDEPATH1, directly
            // under an xsl:stylesheet root. The xsl prefix must be bound in nsmgr for the XPath to
            // match. If the placeholder is absent, the result is null and SetAttribute throws.
            XmlElement  includeElem = (XmlElement)stylesheetNode.SelectSingleNode("/xsl:stylesheet/xsl:include[@href='INCLUDEPATH1']", nsmgr);
            //****************************************************************************
            // Modify the INCLUDEPATH1 to Selected Template & Include Template Path
            //****************************************************************************
            includeElem.SetAttribute("href", szTemplatePathInfo);

            // Includes are resolved when Load compiles the stylesheet, so the href must be
            // rewritten before this point.
            XslTransform xframe = new XslTransform();
            xframe.Load(xsltDoc);
            //****************************************************************************
            // Prepare for the transformation 
            //****************************************************************************
            StringWriter s = new StringWriter();
            
            // A null argument list means every xsl:param keeps its default value from the
            // stylesheet.
            xframe.Transform(xDocument, null, s);
            string content = s.ToString();
            // Removes each literal xmlns:asp="remove" declaration from the serialised output. Any
            // asp: prefixed tags in the returned string are left without that declaration.
            content = content.Replace ("xmlns:asp=\"remove\"","");

            return (content);
        }
        /// <summary>
        /// Works like the first TransformData but with no include rewrite. The stylesheet is used
        /// as loaded, and the input needs none of the template-id nodes.
        /// </summary>
        public string TransformDataEx(System.Xml.XmlNode xXML, string szSrcXSL, string szFileName)
        {
            string szLogging = ReadKey("Logging", "HCXMLEngine");
            if (szLogging == "1")
            {
                WriteXMLFile(szFileName, xXML.OuterXml);
            }
            System.Xml.XmlDocument xDocument = new System.Xml.XmlDocument();
            xDocument.LoadXml(xXML.OuterXml);

            XmlDocument xsltDoc = new XmlDocument();
            xsltDoc.Load(szSrcXSL);

            //****************************************************************************
            // create an XmlNamespaceManager for resolving namespaces.
            //****************************************************************************
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xsltDoc.NameTable);
            nsmgr.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");

            XslTransform xframe = new XslTransform();
            xframe.Load(xsltDoc);
            //****************************************************************************
            // Prepare for the transformation 
            //****************************************************************************
            StringWriter s = new StringWriter();
            
            xframe.Transform(xDocument, null, s);
            string content = s.ToString();
            content = content.Replace("xmlns:asp=\"remove\"", "");

            return (content);
        }

		/// <summary>
		/// Performs the same include rewrite as the three-argument overload and also passes paging
		/// values into the stylesheet.
		/// </summary>
		public string TransformData(System.Xml.XmlNode xXML, string szSrcXSL, string szFileName, string szRecordsPerPage, string szPageNumber, string szTotalRecords)
        {
            string szLogging = ReadKey("Logging", "HCXMLEngine");
            if (szLogging == "1")
            {
                WriteXMLFile(szFileName, xXML.OuterXml);
            }
            System.Xml.XmlDocument xDocument = new System.Xml.XmlDocument();
            xDocument.LoadXml(xXML.OuterXml);
            XmlElement root = xDocument.DocumentElement;

            //****************************************************************************
            // Fetch the Selected Template ID and Fetch the Template Info
            //****************************************************************************
            XmlNode sltTemplateID = root.SelectSingleNode("//selected-template-id");
            XmlNode incTemplateID = root.SelectSingleNode("//include-template-id");
            XmlNode pathInfo = root.SelectSingleNode("//include-path-info");
            string szTemplatePathInfo = pathInfo.InnerText + sltTemplateID.InnerText + "/Templates/" + incTemplateID.InnerText;
            XmlDocument xsltDoc = new XmlDocument();
            xsltDoc.Load(szSrcXSL);

            //****************************************************************************
            // create an XmlNamespaceManager for resolving namespaces.
            //****************************************************************************
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xsltDoc.NameTable);
            nsmgr.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");

            //****************************************************************************
            // select the xsl:include ELEMENT 
            //****************************************************************************
            XmlNode stylesheetNode = xsltDoc.DocumentElement;

            XmlElement  includeElem = (XmlElement)stylesheetNode.SelectSingleNode("/xsl:stylesheet/xsl:include[@href='INCLUDEPATH1']", nsmgr);
            //****************************************************************************
            // Modify the INCLUDEPATH1 to Selected Template & Include Template Path
            //****************************************************************************
            includeElem.SetAttribute("href", szTemplatePathInfo);

            XslTransform xframe = new XslTransform();
            xframe.Load(xsltDoc);
            //****************************************************************************
            // Prepare for the transformation 
            //****************************************************************************
			XsltArgumentList mArgs = new XsltArgumentList();
			// Parameters use the empty namespace URI and must match xsl:param names
			// recordsPerPage, pageNumber and recordCount. They are passed as strings, and a name
			// the stylesheet does not declare is ignored.
			mArgs.AddParam("recordsPerPage", "", szRecordsPerPage);
			mArgs.AddParam("pageNumber", "", szPageNumber);
			mArgs.AddParam("recordCount", "", szTotalRecords);
            StringWriter s = new StringWriter();
            xframe.Transform (xDocument,mArgs,s);
            
            string content = s.ToString();
            content = content.Replace ("xmlns:asp=\"remove\"","");
            
            return (content);
        }

        public bool WriteXMLFile(string szFileName, string szXmlText)
        {
            bool bStatus = false;

            // InstallPath comes from the General head. If it is missing, ReadKey gives "0", so
            // files land in a relative "0\SavedXML" folder resolved against the current directory.
            string szLocation = ReadKey("General", "InstallPath");
            DirectoryInfo objDirectory = new DirectoryInfo(szLocation + "\\SavedXML");

            // Both branches write the file the same way; the else branch first creates the folder.
            // CreateText overwrites any existing file with the same name.
            if (objDirectory.Exists)
            {
                FileInfo newFile = new FileInfo(objDirectory.FullName + "\\" + szFileName);
                StreamWriter objSwriter = newFile.CreateText();
                objSwriter.Write(szXmlText);
                objSwriter.Close();
                newFile = null;
            }
            else
            {
                objDirectory.Create();
                FileInfo newFile = new FileInfo(objDirectory.FullName + "\\" + szFileName);
                StreamWriter objSwriter = newFile.CreateText();
                objSwriter.Write(szXmlText);
                objSwriter.Close();
                newFile = null;
            }
            objDirectory = null;
            // The method returns true whenever it returns at all; failures throw instead of
            // yielding false.
            bStatus = true;
            return (bStatus);
        }
        public bool WriteXMLFileEx(string szFilePath, string szXmlText)
        {
            bool bStatus = false;
            // Writes to the exact path given, with no install-folder prefix. Only IOException maps
            // to false, so errors such as UnauthorizedAccessException still reach the caller.
            FileInfo objXmlFile = new FileInfo(szFilePath);
            try
            {
                StreamWriter objSwriter = objXmlFile.CreateText();
                objSwriter.Write(szXmlText);
                objSwriter.Close();
                bStatus = true;
            }
            catch (IOException)
            {
                bStatus = false;
            }
            return (bStatus);
        }

        public bool AppendXMLFile(string szFileName, string szPosition, System.Xml.XmlNode xXmlNode)
        {
            try
            {

                string szLocation = ReadKey("General", "InstallPath");
                // Target files live in <InstallPath>\ini\. For example, InstallPath C:\App and
                // Servers.xml give C:\App\ini\Servers.xml.
                string szXmlFile = szLocation + "\\ini\\" + szFileName;
                System.Xml.XmlDocument xPersDoc = new System.Xml.XmlDocument();
                xPersDoc.Load(szXmlFile);
                // szPosition is an XPath expression. If it matches nothing, the result is null and
                // AppendChild throws, which the catch reports as false, leaving the file
                // unchanged.
                System.Xml.XmlNode rootPersServer = xPersDoc.SelectSingleNode(szPosition);
               
                // ImportNode deep-copies the caller's node into this file's document, since a node
                // from another document cannot be appended directly.
                rootPersServer.AppendChild (xPersDoc.ImportNode(xXmlNode,true));
                // Save rewrites the whole file in place, not just the appended part.
                xPersDoc.Save(szXmlFile);
                return (true);

            }
            catch (System.Exception)
            {
                return false;
            }
        }
        public bool AppendXMLFile(string szFileName, string szPosition, System.Xml.XmlNodeList xXmlNode)
        {
            try
            {

                string szLocation = ReadKey("General", "InstallPath");
                string szXmlFile = szLocation + "\\ini\\" + szFileName;
                System.Xml.XmlDocument xPersDoc = new System.Xml.XmlDocument();
                xPersDoc.Load(szXmlFile);
                System.Xml.XmlNode rootPersServer = xPersDoc.SelectSingleNode(szPosition);

                // Each node in the list is imported and appended in order. The file is saved only
                // after all of them succeed, so a failure partway through saves nothing.
                foreach (XmlNode node in xXmlNode)
                {


                    rootPersServer.AppendChild(xPersDoc.ImportNode(node, true));
                }
                xPersDoc.Save(szXmlFile);
                return (true);

            }
            catch (System.Exception)
            {
                return false;
            }
        }
        public string GetErrorDescription(string szUserLevel,string szErrorCode)
        {
            try
            {

                string szLocation = ReadKey("General", "InstallPath");
                string szXmlFile = szLocation + "\\ini\\" + "ErrorCodes.xml";
                System.Xml.XmlDocument xPersDoc = new System.Xml.XmlDocument();
                xPersDoc.Load(szXmlFile);
                // The XPath is built by concatenation; for example, level 2 and code 105 give
                // //UserLevel[@Level='2']/Section/Error[@Error-Code=105]. The code is unquoted, so
                // it compares as a number, and the first match in document order wins.
                XmlNode errXMLNode  = xPersDoc.SelectSingleNode("//UserLevel[@Level='" + szUserLevel + "']/Section/Error[@Error-Code=" + szErrorCode + "]");
                // If no Error matches, errXMLNode is null. InnerText then throws, and the catch
                // returns "". A missing ErrorCodes.xml has the same result.
                string szErrorMsg = errXMLNode.InnerText;
                return (szErrorMsg);

            }
            catch (System.Exception)
            {
                return ("");
            }
        }
    }
}
