/*
 * Collects the context of one failed call and renders it as an hc-error XML string. That context
 * is the module, method, arguments, properties, error codes and admin identity. SetAdminInfo sets
 * the identity, InitializePacket starts a packet for one method, and AddMethodArgument and
 * AddModuleProperty fill two fixed arrays of 256 slots. SetHCCode and SetOSError record codes.
 * GetErrorPacket then builds the XML from this state plus the current date, time, OS data and
 * version values read through the engine.
 */
using System;
using System.Xml;

namespace EvriDor
{
	/// <summary>
	/// Description of ErrorPacket.
	/// </summary>
	public class HCErrorPacket
	{
		/// <summary>
		/// Array elements are accessed by index, so assignments to sName and sValue change the
		/// stored struct in place rather than a copy.
		/// </summary>
		private struct ST_NAMEVALUE
		{
			public string sName;
			public string sValue;
		}

		private const int MAXLIMIT = 256;
		private string m_szModuleName;
		private string m_szMethodName;
		private string m_szAdminLevel;
		private string m_szAdminName;

		private int m_dwHCErrorCode;
			
		/// <summary>
		/// Each index is both the count of filled slots and the position of the next write.
		/// </summary>
		private int m_dwArgumentListIndex;
		private int m_dwPropertiesListIndex;

		private int m_dwOSErrorCode;
		private string m_szOSErrorDescription;

		private ST_NAMEVALUE[] m_ArgumentList = new ST_NAMEVALUE[MAXLIMIT];
		private ST_NAMEVALUE[] m_PropertiesList = new ST_NAMEVALUE[MAXLIMIT];

		private string HC_REG_GENERAL ="General";

        public HCErrorPacket()
        {
            m_dwOSErrorCode = 0;
            m_dwHCErrorCode = 0;
            m_dwArgumentListIndex = 0;
            m_dwPropertiesListIndex = 0;
        }

		public void SetAdminInfo(string szModuleName, string szAdminName, string szAdminLevel)
		{
            // Resets the HC code and both counts but keeps any pending OS error. Stale entries
            // beyond the counts are never read.
            m_dwHCErrorCode = 0;
            m_dwArgumentListIndex = 0;
            m_dwPropertiesListIndex = 0;
            m_szModuleName = szModuleName;
            m_szAdminName = szAdminName;
            m_szAdminLevel = szAdminLevel;
		}

		public void InitializePacket(string szMethodName)
		{
			int i = 0;
			
			m_dwOSErrorCode = 0;
			m_dwHCErrorCode = 0;
			m_szOSErrorDescription = "";
			m_szMethodName = szMethodName;

			// Only slots below the count were written since the last reset, so clearing those is
			// enough.
			for( i=0; i < m_dwArgumentListIndex; i++ )
			{
				m_ArgumentList[i].sName = "";
				m_ArgumentList[i].sValue = "";
			}

			for( i=0; i < m_dwPropertiesListIndex; i++ )
			{
				m_PropertiesList[i].sName = "";
				m_PropertiesList[i].sValue = "";
			}

			m_dwArgumentListIndex = 0;
			m_dwPropertiesListIndex = 0;
		}

		
		public void AddMethodArgument(string szArgumentName, string szArgumentValue)
		{
			// Entries past the 256th are dropped without error, so a 257th call leaves the count
			// at 256.
			if( m_dwArgumentListIndex < MAXLIMIT )
			{
				m_ArgumentList[m_dwArgumentListIndex].sName = szArgumentName;
				m_ArgumentList[m_dwArgumentListIndex].sValue = szArgumentValue;
				m_dwArgumentListIndex++;
			}
		}
		
		public void AddModuleProperty(string szPropertyName, string szPropertyValue)
		{
			if( m_dwPropertiesListIndex < MAXLIMIT )
			{
				m_PropertiesList[m_dwPropertiesListIndex].sName = szPropertyName;
				m_PropertiesList[m_dwPropertiesListIndex].sValue = szPropertyValue;
				m_dwPropertiesListIndex++;
			}
		}

		public void SetHCCode(int dwHCError)
		{
			m_dwHCErrorCode = dwHCError;
		}
		
		public string GetErrorPacket()
		{
			CHCXMLEngine XMLEngine = new CHCXMLEngine();
			string szData;
			string szCurrentTime;
			int i = 0;
			int dwOSErrorCode = 0;
        
			szData = CEvvoFenFunctions.GetFormattedCurrentDate();
			szCurrentTime = CEvvoFenFunctions.GetFormattedCurrentTime();
			szCurrentTime += ". GMT";
			
			// hc-error ------------
			XmlNode ErrorNode = XMLEngine.AddNode("hc-error","");

			XMLEngine.AddNode("date",szData, ErrorNode);
			XMLEngine.AddNode("time",szCurrentTime, ErrorNode);

			XMLEngine.AddNode("module-name", m_szModuleName, ErrorNode);

			XmlNode MethodNodeParent = XMLEngine.AddNode("module-method", "", ErrorNode);
			XMLEngine.AddNodeAttribute("name",m_szMethodName,MethodNodeParent);

			// MethodNodeParent is rebound here, so the arguments and the properties below both
			// become children of module-method-arguments.
			MethodNodeParent = XMLEngine.AddNode("module-method-arguments","",MethodNodeParent);
			for( i=0; i < m_dwArgumentListIndex; i++ )
			{
				XmlNode ArgumentNode = XMLEngine.AddNode("argument","",MethodNodeParent);
				XMLEngine.AddNodeAttribute("name",m_ArgumentList[i].sName,ArgumentNode);
				XMLEngine.AddNodeAttribute("value",m_ArgumentList[i].sValue,ArgumentNode);
			}
			
			for( i=0; i < m_dwPropertiesListIndex; i++ )
			{
				XmlNode PropertyNode = XMLEngine.AddNode("property", "",MethodNodeParent);
				XMLEngine.AddNodeAttribute("name",m_PropertiesList[i].sName,PropertyNode);
				XMLEngine.AddNodeAttribute("value",m_PropertiesList[i].sValue,PropertyNode);
			}

			// The HC code is not cleared after use. The same number appears in every packet until
			// SetHCCode, InitializePacket or SetAdminInfo changes it.
			szData = string.Format("{0}",m_dwHCErrorCode);
			XMLEngine.AddNode("hc-error-number", szData, ErrorNode);

			// A code set through SetOSError is used once and reset to 0. A code of 0 cannot be
			// told apart from no code, so it falls through to GetLastError.
			if( 0 != m_dwOSErrorCode )
			{
				dwOSErrorCode = m_dwOSErrorCode;
				m_dwOSErrorCode = 0;
			}
			else
			{
				dwOSErrorCode = CEvvoFenFunctions.GetLastError();
			}
			
			szData = string.Format("{0}", dwOSErrorCode);
			XMLEngine.AddNode("os-error-number", szData, ErrorNode);

			// The description goes with this packet's error only: one set through SetOSError is used
			// once, like its code, and one looked up here is not kept for the next packet.
			if( string.IsNullOrEmpty(m_szOSErrorDescription) )
			{
				m_szOSErrorDescription = CEvvoFenFunctions.GetErrorDescription(dwOSErrorCode);
			}

			XMLEngine.AddNode("os-error-description", m_szOSErrorDescription, ErrorNode);
			m_szOSErrorDescription = "";
			XMLEngine.AddNode("os-version", CEvvoFenFunctions.GetOSVersion(), ErrorNode);
			XMLEngine.AddNode("os-service-pack", CEvvoFenFunctions.GetOSServicePack(), ErrorNode);

			// Both version values are read through the engine under the "General" key.
			szData = XMLEngine.ReadKey(HC_REG_GENERAL,"Version");
			XMLEngine.AddNode("hc-version", szData, ErrorNode);

			szData = XMLEngine.ReadKey(HC_REG_GENERAL,"ServicePack");
			XMLEngine.AddNode("hc-hotfix", szData, ErrorNode);

			XMLEngine.AddNode("hc-admin-name", m_szAdminName, ErrorNode);
			XMLEngine.AddNode("hc-admin-level", m_szAdminLevel, ErrorNode);
			// Only the XML string is returned. The packet is not stored or sent here.
			string szResult = ErrorNode.OuterXml;
            return szResult;
        }

		public void SetOSError(int dwErrorCode,string szErrorDescription)
		{
			m_dwOSErrorCode = dwErrorCode;
			m_szOSErrorDescription = szErrorDescription;
		}	
	}
}
