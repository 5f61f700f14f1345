/*
 * Records a method-call trace as an XML tree and appends it to a per-module log file.
 * InitializeLog creates a log-session node holding the module name, date and time. AddMainMethod
 * then opens a module-method child with argument, property and sub-method lists, and the later Add
 * and End calls fill whichever nodes CHCLoggingDetails currently points at. CommitLogging, called
 * last, copies the session under the file's root element and saves the file. Every public method
 * other than InitializeLog returns true at once when m_bLogEnabled is false. Every method catches
 * exceptions, and InitializeLog swallows them without any result.
 */
using System;
using System.IO;
using System.Xml;

namespace EvriDor
{
	/// <summary>
	/// Description of Logging.
	/// </summary>
	public class CHCLogging
	{
		/// <summary>
		/// Builds every node of the session. CommitLogging later deep-copies them with ImportNode,
		/// so these nodes need not belong to the log file's document.
		/// </summary>
		private CHCXMLEngine m_XMLEngine;
		/// <summary>
		/// The caller must fill szModuleDecriptiveName before InitializeLog, and szLogFilePath and
		/// szModuleName before CommitLogging.
		/// </summary>
		public CHCLoggingDetails LoggingDetails;

		private string m_szRndNum;
		private string m_szSNum;

		/// <summary>
		/// When this is false, the Add, End and Commit calls write nothing and report success. It
		/// does not stop InitializeLog.
		/// </summary>
		public bool m_bLogEnabled = true;

		public CHCLogging(string szStr1,string szStr2)
		{
			m_XMLEngine = new CHCXMLEngine();
			LoggingDetails = new CHCLoggingDetails();
			m_szRndNum = szStr1;
			m_szSNum = szStr2;
		}

		public void InitializeLog()
		{
			try
			{
                // The custom format gives a two-digit day, month and year joined by hyphens, while
                // the time below follows the current culture's short time pattern.
                string Date = string.Format("{0:dd-MM-yy}", DateTime.Now);


                string Time = DateTime.Now.ToShortTimeString();
				
				// Must run before AddMainMethod, which hangs each module-method node under
				// XParent.
				LoggingDetails.XParent = m_XMLEngine.AddNode("log-session", "");
				m_XMLEngine.AddCDataNode("module-name", LoggingDetails.szModuleDecriptiveName,LoggingDetails.XParent);
				m_XMLEngine.AddCDataNode("date", Date,LoggingDetails.XParent);
				m_XMLEngine.AddCDataNode("time", Time,LoggingDetails.XParent);
			}
			catch
			{
				// Unable to initialize logging
			}
		}

		public bool AddMainMethod(string szMethodName)
		{
			bool bReturn = true;

			if(m_bLogEnabled == false)
				return(bReturn);

			try {
				// Starting a main method repoints every current-node reference. Earlier method
				// nodes stay in the session, so one session can hold several methods.
				LoggingDetails.XCurrentMethod = m_XMLEngine.AddNode("module-method", "", LoggingDetails.XParent);
				LoggingDetails.XCurrentMethod.Attributes.Append(m_XMLEngine.XmlAttribute("name", szMethodName));
				// A later status attribute with the same name replaces this one, since
				// XmlAttributeCollection.Append removes an existing attribute of that name.
				LoggingDetails.XCurrentMethod.Attributes.Append(m_XMLEngine.XmlAttribute("status", "started"));

				LoggingDetails.XCurrentMethodArgumentList = m_XMLEngine.AddNode("argument-list", "", LoggingDetails.XCurrentMethod);
				LoggingDetails.XCurrentProperties = m_XMLEngine.AddNode("property-list", "", LoggingDetails.XCurrentMethod);
				LoggingDetails.XSubMethodList = m_XMLEngine.AddNode("sub-method-list", "", LoggingDetails.XCurrentMethod);
				// Until AddSubMethod runs for this method, EndSubMethod dereferences null. The
				// resulting exception is caught, so EndSubMethod returns false.
				LoggingDetails.XCurrentSubMethod = null;
			}
			catch (Exception)
			{
				bReturn = false;
			}
			
			return(bReturn);
		}

		public bool AddMainMethodArgument(string szArgumentName, string szArgumentValue)
		{
			bool bReturn = true;
		
			if(m_bLogEnabled == false)
				return(bReturn);

			try {
				// The argument goes to the list of the most recent AddMainMethod call.
				XmlNode ArgumentNode = m_XMLEngine.AddNode("argument", "", LoggingDetails.XCurrentMethodArgumentList);
				ArgumentNode.Attributes.Append(m_XMLEngine.XmlAttribute("name", szArgumentName));
				ArgumentNode.Attributes.Append(m_XMLEngine.XmlAttribute("value", szArgumentValue));
			}
			catch (Exception)
			{
				bReturn = false;
			}
			
			return(bReturn);
		}

		public bool EndMainMethod(string szReturnValue, string szErrorCode, string szErrorDescription)
		{
			bool bReturn = true;

			if(m_bLogEnabled == false)
				return(bReturn);

			try {
				// Appending status "finished" replaces the "started" attribute set by
				// AddMainMethod.
				LoggingDetails.XCurrentMethod.Attributes.Append(m_XMLEngine.XmlAttribute("result", szReturnValue));
				LoggingDetails.XCurrentMethod.Attributes.Append(m_XMLEngine.XmlAttribute("status", "finished"));
				m_XMLEngine.AddCDataNode("os-error-code", szErrorCode, LoggingDetails.XCurrentMethod);
				m_XMLEngine.AddCDataNode("error-description", szErrorDescription, LoggingDetails.XCurrentMethod);
			}
			catch (Exception)
			{
				bReturn = false;
			}
			
			return(bReturn);
		}
		
		/// <summary>
		/// Same as the three-argument overload, but it also writes an hc-error-code element between
		/// the OS code and the description.
		/// </summary>
		public bool EndMainMethod(string szReturnValue, string szOSErrorCode,  string szHCErrorCode, string szErrorDescription)
		{
			bool bReturn = true;

			if(m_bLogEnabled == false)
				return(bReturn);

			try {
				LoggingDetails.XCurrentMethod.Attributes.Append(m_XMLEngine.XmlAttribute("result", szReturnValue));
				LoggingDetails.XCurrentMethod.Attributes.Append(m_XMLEngine.XmlAttribute("status", "finished"));
				m_XMLEngine.AddCDataNode("os-error-code", szOSErrorCode, LoggingDetails.XCurrentMethod);
				m_XMLEngine.AddCDataNode("hc-error-code", szHCErrorCode, LoggingDetails.XCurrentMethod);
				m_XMLEngine.AddCDataNode("error-description", szErrorDescription, LoggingDetails.XCurrentMethod);
			}
			catch (Exception)
			{
				bReturn = false;
			}
			
			return(bReturn);
		}
		
		public bool AddSubMethod(string szMethodName)
		{
			bool bReturn = true;

			if(m_bLogEnabled == false)
				return(bReturn);

			try{
				// Sub-method nodes collect under the current main method's sub-method-list.
				// XCurrentSubMethodArgumentList is repointed only here, so AddSubMethod must run
				// for this main method before AddSubMethodArgument.
				LoggingDetails.XCurrentSubMethod = m_XMLEngine.AddNode("sub-method", "", LoggingDetails.XSubMethodList);
				LoggingDetails.XCurrentSubMethodArgumentList = m_XMLEngine.AddNode("argument-list", "", LoggingDetails.XCurrentSubMethod);

				LoggingDetails.XCurrentSubMethod.Attributes.Append(m_XMLEngine.XmlAttribute("name", szMethodName));
				LoggingDetails.XCurrentSubMethod.Attributes.Append(m_XMLEngine.XmlAttribute("status", "started"));
			}
			catch (Exception)
			{
				bReturn = false;
			}
			
			return(bReturn);
		}

		public bool AddSubMethodArgument(string szArgumentName, string szArgumentValue)
		{
			bool bReturn = true;

			if(m_bLogEnabled == false)
				return(bReturn);
			
			try {
				XmlNode ArgumentNode = m_XMLEngine.AddNode("argument", "", LoggingDetails.XCurrentSubMethodArgumentList);
				ArgumentNode.Attributes.Append(m_XMLEngine.XmlAttribute("name", szArgumentName));
				ArgumentNode.Attributes.Append(m_XMLEngine.XmlAttribute("value", szArgumentValue));
			}
			catch (Exception)
			{
				bReturn = false;
			}
			
			return(bReturn);
		}
		
		public bool EndSubMethod(string szReturnValue, string szErrorCode, string szErrorDescription)
		{
			bool bReturn = true;

			if(m_bLogEnabled == false)
				return(bReturn);
			
			try {
				LoggingDetails.XCurrentSubMethod.Attributes.Append(m_XMLEngine.XmlAttribute("result", szReturnValue));
				LoggingDetails.XCurrentSubMethod.Attributes.Append(m_XMLEngine.XmlAttribute("status", "finished"));
				m_XMLEngine.AddCDataNode("os-error-code", szErrorCode, LoggingDetails.XCurrentSubMethod);
				m_XMLEngine.AddCDataNode("error-description", szErrorDescription, LoggingDetails.XCurrentSubMethod);
			}
			catch (Exception)
			{
				bReturn = false;
			}
			
			return(bReturn);
		}

		/// <summary>
		/// Creates the file with an empty root element named after the module plus "-logging" when
		/// it is missing, then appends the session. Returns false when that root is not found or
		/// the file cannot be written.
		/// </summary>
		public bool CommitLogging()
		{
			bool bReturn = true;

			if(m_bLogEnabled == false)
				return(bReturn);

			try
			{	
				// The whole file is loaded and saved on every commit, so the cost of each call
				// grows with the file.
				string szFilePath = LoggingDetails.szLogFilePath;
				
				if(File.Exists(szFilePath) == false)
				{
					FileInfo finfo = new FileInfo(LoggingDetails.szLogFilePath);
					StreamWriter SWriter = finfo.CreateText();
					SWriter.Write("<" + LoggingDetails.szModuleName + "-logging/>");
					SWriter.Close();
					finfo = null;
				}
				
				XmlDocument LogDocument = new XmlDocument();
				LogDocument.Load(szFilePath);
				
				// The path is evaluated from the document, so it finds the root only when the root
				// is named after the current szModuleName. For module "Mail" that root is
				// "Mail-logging".
				XmlNode rootNode = LogDocument.SelectSingleNode(LoggingDetails.szModuleName + "-logging");
				
				// ImportNode with deep set to true copies the whole session. Each call appends
				// another copy, so committing twice writes the session twice.
				if(rootNode != null)
				{
					//Commit The Logging
					rootNode.AppendChild(LogDocument.ImportNode(LoggingDetails.XParent,true));
					
					//Save To A File
					LogDocument.Save(szFilePath);
				}
				else 
				{
					if(LogDocument != null)
						LogDocument = null;
					
					return(false);
				}
			}
			catch
			{
				//Unable To Commit
				bReturn = false;
			}
			return(bReturn);
		}

		/// <summary>
		/// The property is added to the property-list of the main method started most recently.
		/// </summary>
		public bool AddProperty(string szPropertyName, string szPropertyValue)
		{
			bool bReturn = true;

			if(m_bLogEnabled == false)
				return(bReturn);
			
			try {
				XmlNode PropertyNode = m_XMLEngine.AddNode("property", "", LoggingDetails.XCurrentProperties);
				PropertyNode.Attributes.Append(m_XMLEngine.XmlAttribute("name", szPropertyName));
				PropertyNode.Attributes.Append(m_XMLEngine.XmlAttribute("value", szPropertyValue));
			}
			catch (Exception)
			{
				bReturn = false;
			}
			
			return(bReturn);
		}

	}
}
