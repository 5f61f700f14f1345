/*
 * Holds the state that CHCLogging shares between its calls: three strings supplied by its user and
 * seven references to nodes in the log tree being built. The properties are plain get and set
 * wrappers with no checks, so every value is null until it is assigned.
 */
using System.Xml;

namespace EvriDor
{
	/// <summary>
	/// Description of Logging.
	/// </summary>
	public class CHCLoggingDetails
	{
		// Logging
		private string m_szModuleName;
		/// <summary>
		/// Written by InitializeLog into the module-name element, while m_szModuleName names the
		/// file's root element.
		/// </summary>
		private string m_szModuleDecriptiveName;
		private string m_szLogFilePath;

		/// <summary>
		/// The node fields are repointed by CHCLogging as methods and sub-methods start. They
		/// always refer to the most recently opened node of each kind.
		/// </summary>
		private XmlNode m_Parent;
		private XmlNode m_CurrentMethod;
		private XmlNode m_CurrentMethodArgumentList;
		private XmlNode m_CurrentSubMethod;
		private XmlNode m_CurrentSubMethodArgumentList;
		private XmlNode m_CurrentProperties;
		private XmlNode m_SubMethodList;

		public string szModuleName
		{
			get{return(m_szModuleName);}
			set{m_szModuleName=value;}
		}

		public string szModuleDecriptiveName
		{
			get{return(m_szModuleDecriptiveName);}
			set{m_szModuleDecriptiveName=value;}
		}

		public string szLogFilePath
		{
			get{return(m_szLogFilePath);}
			set{m_szLogFilePath=value;}
		}

		public System.Xml.XmlNode XParent
		{
			get{return(m_Parent);}
			set{m_Parent=value;}
		}

		public System.Xml.XmlNode XCurrentMethod
		{
			get{return(m_CurrentMethod);}
			set{m_CurrentMethod=value;}
		}

		public System.Xml.XmlNode XCurrentMethodArgumentList
		{
			get{return(m_CurrentMethodArgumentList);}
			set{m_CurrentMethodArgumentList=value;}
		}

		public System.Xml.XmlNode XCurrentSubMethod
		{
			get{return(m_CurrentSubMethod);}
			set{m_CurrentSubMethod=value;}
		}

		public System.Xml.XmlNode XCurrentSubMethodArgumentList
		{
			get{return(m_CurrentSubMethodArgumentList);}
			set{m_CurrentSubMethodArgumentList=value;}
		}

		public System.Xml.XmlNode XCurrentProperties
		{
			get{return(m_CurrentProperties);}
			set{m_CurrentProperties=value;}
		}

		public System.Xml.XmlNode XSubMethodList
		{
			get{return(m_SubMethodList);}
			set{m_SubMethodList=value;}
		}

        public CHCLoggingDetails()
		{
			
		}
	}
}
