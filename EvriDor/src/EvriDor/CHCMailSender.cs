using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Heijden.DNS;
using EvriDor;
using Microsoft.Win32;
#pragma warning disable 618

namespace EvriDor
{
    /// <summary>
    /// Summary description for CHCMailSender.
    /// </summary>
    public class CHCMailSender
    {

        #region Nested types

        /// <summary>
        /// Holds one IPv4 address in dotted form, as built by ParseARecord from the first four
        /// bytes of the record data.
        /// </summary>
        public class A_Record
        {
            private string m_IP = "";
            public A_Record(string IP)
            {
                m_IP = IP;
            }
            public string IP
            {
                get { return m_IP; }
            }
        }
        /// <summary>
        /// Holds the host name that a PTR answer points to, as read by GetQName.
        /// </summary>
        public class PTR_Record
        {
            private string m_DomainName = "";
            public PTR_Record(string domainName)
            {
                m_DomainName = domainName;
            }
            public string DomainName
            {
                get { return m_DomainName; }
            }
        }

        /// <summary>
        /// Represents MX record.
        /// </summary>
        public class MX_Record
        {
            /// <summary>
            /// A lower preference means a more preferred exchanger, so the lookups below keep the
            /// smallest value seen.
            /// </summary>
            private int m_Preference = 0;
            private string m_Host = "";
            public MX_Record(int preference, string host)
            {
                m_Preference = preference;
                m_Host = host;
            }
            public int Preference
            {
                get { return m_Preference; }
            }
            public string Host
            {
                get { return m_Host; }
            }
        }

        /// <summary>
        /// Values are the DNS response codes carried in the low four bits of the fourth header
        /// byte.
        /// </summary>
        internal enum RCODE
        {
            NO_ERROR = 0,
            FORMAT_ERRROR = 1,
            SERVER_FAILURE = 2,
            NAME_ERROR = 3,
            NOT_IMPLEMENTED = 4,
            REFUSED = 5
        }
        /// <summary>
        /// Values are the DNS header opcodes; CreateQuery always writes zero, a standard query.
        /// </summary>
        internal enum OPCODE
        {
            QUERY = 0,
            IQUERY = 1,
            STATUS = 2,
        }
		/// <summary>
		/// Values are the DNS record type codes; CreateQuery writes one into the question, and
		/// ParseAnswers casts each answer's type code to this enum to choose a parser.
		/// </summary>
		internal enum QTYPE
        {
            A = 1,
            NS = 2,
            CNAME = 5,
            SOA = 6,
            WKS = 11,
            PTR = 12,
            HINFO = 13,
            MINFO = 14,
            MX = 15,
            TXT = 16,
            /// <summary>
            /// Lies outside the 16-bit type range carried in a reply, so no answer ever matches it.
            /// </summary>
            UnKnown = 9999,
        }
        private enum MAILSTATUS
        {
            __DELIVERED = 1,
            __UNDELIVERED = 2,
        }

        #endregion

        #region Fields
        private string _deliveryMethod;
        private bool _smtpAuth;
        private string _authUser;
        private string _authPassword;
        private bool _enableSsl;
        /// <summary>
        /// Only positive values are applied, and only when SmtpAuth is on; zero leaves the port
        /// chosen by the mail client.
        /// </summary>
        private int _port;
        /// <summary>
        /// Shared by all instances through iQueryID; starts at 100 and never goes above 65535, so
        /// it fits the 16-bit DNS id field.
        /// </summary>
        private static int iID = 100;
        #endregion

        #region Public Function/Operation


        #region Properties
        /// <summary>
        /// Gets or sets the mail deliveryUrl method.
        /// </summary>
        /// <value>
        /// The deliveryUrl method.
        /// </value>
        public string DeliveryMethod
        {
            get { return _deliveryMethod; }
            set { _deliveryMethod = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [SMTP auth].
        /// </summary>
        /// <value><c>true</c> if [SMTP auth]; otherwise, <c>false</c>.</value>
        public bool SmtpAuth
        {
            get { return _smtpAuth; }
            set { _smtpAuth = value; }
        }

        /// <summary>
        /// Gets or sets the authentication user.
        /// </summary>
        /// <value>The auth user.</value>
        public string AuthUser
        {
            get { return _authUser; }
            set { _authUser = value; }
        }

        /// <summary>
        /// Gets or sets the authentication password.
        /// </summary>
        /// <value>The auth password.</value>
        public string AuthPassword
        {
            get { return _authPassword; }
            set { _authPassword = value; }
        }

        public bool EnableSSL
        {
            get { return _enableSsl; }
            set { _enableSsl = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Gets the next DNS query id, wrapping back to 100.
        /// </summary>
        internal static int iQueryID
        {
            // Returns the current value, then increments it. After 65534 is returned the field
            // holds 65535, so the next call resets it and returns 100 again.
            get
            {
                if (iID >= 65535)
                {
                    iID = 100;
                }
                return iID++;
            }
        }
        #endregion


        //************************************************************************
        /// <summary>Constructor
        /// Usage : CHCMailSender objCHCMailSender = new CHCMailSender();
        /// </summary>
        /// <returns>
        /// Returns nothing
        /// </returns>
        //************************************************************************
        public CHCMailSender()
        {
            // Zero means "no explicit port" and false means "no SSL" for both send paths.
            _port = 0;
            _enableSsl = false;
            // Initialize all values to blank
            m_szErrorReason = "";
            m_sMailType = 0;
            m_szMailType = "";
            m_szSMTPServer = "";
            _deliveryMethod = "";
            m_szTo = "";
            m_szFrom = "";
            m_szSubject = "";
            m_szBody = "";
            m_szCc = "";
            m_szBcc = "";
            m_szDNSServer = "";
            m_bIsHtml = false;
            m_bEnableLogging = false;
            // Create the collections
            m_AttachmentFiles = new ArrayList();
            m_HeadersNameCollection = new ArrayList();
            m_HeadersValueCollection = new ArrayList();
            m_MailAttachments = new CHCCollections();
            // Get the registry values restated to mail logging
            RegistryKey objRKey = Registry.LocalMachine;
            RegistryKey objSKey;
            // This key and the General key below must exist: OpenSubKey returns null for a missing
            // key, and the following GetValue call would then throw.
            objSKey = objRKey.OpenSubKey("SOFTWARE\\EvriDor\\Logging");
            // Defaults not to store the message logs 
            m_bEnableLogging = Convert.ToBoolean(objSKey.GetValue("HCMailDelivery", 0));
            objSKey.Close();
            objSKey = objRKey.OpenSubKey("SOFTWARE\\EvriDor\\General");
            m_szLogFilePath = System.Convert.ToString(objSKey.GetValue("InstallPath", ""));
            // The log file name carries the day the object was built, so one long-lived instance
            // keeps writing to that day's file after midnight.
            m_szLogFilePath = m_szLogFilePath + "\\Logs\\HCMailDelivery" + DateTime.Today.ToString("dd-MM-yy") + ".xml";
            objSKey.Close();
            objRKey.Close();
        }


        //************************************************************************
        /// <summary>AddAttachment : to add attachment by file name 
        /// Usage : object.AddAttachment(szFileName);
        /// </summary>
        /// <param name="szFileName">
        /// szFileName : Represents file name to be added
        /// </param>
        /// <returns>
        /// Returns nothing
        /// </returns>
        //************************************************************************
        #region Mail related functions
        public void AddAttachment(string szFileName)
        {
            m_AttachmentFiles.Add(szFileName);
        }


        //************************************************************************
        /// <summary>
        /// AddAttachment
        /// </summary>
        /// <param name="name"></param>
        /// <param name="attachmentdata"></param>
        //************************************************************************
        public void AddAttachment(string name, Byte[] attachmentdata)
        {
            // Null or empty data is dropped here without error, so an empty attachment never
            // reaches either send path.
            if (attachmentdata != null && attachmentdata.Length > 0)
            {
                m_MailAttachments.Add(new CHCParameters(name, attachmentdata));
            }
        }
        //************************************************************************
        /// <summary>AddHeader : to add header type while mailing
        /// Usage : object.AddHeader(szHeaderName,szHeaderValue);
        /// </summary>
        /// <param name="szHeaderName">
        /// szHeaderName : Represents header name of e-mail
        /// </param>
        /// <param name="szHeaderValue">
        /// szHeaderValue : Represents header value of e-mail
        /// </param>
        /// <returns>
        /// Returns nothing
        /// </returns>
        //************************************************************************
        public void AddHeader(string szHeaderName,string szHeaderValue)
        {
            // Names and values go in as a pair so both lists stay the same length; the send paths
            // walk them side by side.
            m_HeadersNameCollection.Add(szHeaderName);
            m_HeadersValueCollection.Add(szHeaderValue);                        
        }


        //************************************************************************
        /// <summary>SendMail : For sending e-mails
        /// Usage : object.SendMail();
        /// </summary>
        /// <returns>
        /// Returns true if at least one mail was sent
        /// </returns>
        //************************************************************************
        public bool SendMail()
        {
            // Initialize
            bool bRet = false;
            // Copies are taken so the splitting below can consume them while the m_ fields keep
            // the full lists for logging.
            string szTo = m_szTo;
            string szCc = m_szCc;
            // To mail 
            m_szErrorReason = "";
            // Each address in the ';'-separated list gets its own message and its own delivery
            // attempt.
            while (szTo.Length > 0)
            {
                int nPos = 0;
                nPos = szTo.IndexOf(";", 0, szTo.Length);
                string szSingleTo = "";
                if (nPos != -1)
                {
                    szSingleTo = szTo.Substring(0, nPos);
                    szTo = szTo.Substring(nPos + 1);
                }
                else
                {
                    szSingleTo = szTo;
                    szTo = "";
                }
                // Trim it
                szSingleTo = szSingleTo.Trim();
                // Empty pieces from doubled or trailing ';' produce no send attempt.
                if (szSingleTo.Length > 0)
                {
                    // Send Mail
                    bool bVal = false;
                    // Call this function only if it is not windows 2008 server
                    String szOS = CEvvoFenFunctions.GetOSVersion();
                    // On the two named server versions only the System.Net.Mail path is used;
                    // elsewhere the System.Web.Mail path goes first.
                    if (szOS != "Windows 2008 Server" && szOS != "Windows 2008 Server R2")
                    {
                        // A failed first attempt is retried once through SendSingleMailEx, so one
                        // address can be tried twice and logged twice.
                        bVal = SendSingleMail(szSingleTo, m_szFrom, "");
                        if (bVal == false)
                        {
                            bVal = SendSingleMailEx(szSingleTo, m_szFrom, "");
                        }
                    }
                    else
                    {
                        // Call the ex version for windows 2008s server
                        bVal = SendSingleMailEx(szSingleTo, m_szFrom, "");
                    }
                    // Set the return value
                    bRet = bRet | bVal;
                }
            }

            // Cc Mail
            szTo = m_szTo;
            // Copies and blind copies go out the same way as the To addresses, one message per
            // address, each with that copy address as its only To recipient.
            szCc = m_szCc + ";" + m_szBcc; // Copy the Cc and Bcc Mail Addresses
            while (szCc.Length > 0)
            {
                int nPos = 0;
                nPos = szCc.IndexOf(";", 0, szCc.Length);
                string szSingleTo = "";
                if (nPos != -1)
                {
                    szSingleTo = szCc.Substring(0, nPos);
                    szCc = szCc.Substring(nPos + 1);
                }
                else
                {
                    szSingleTo = szCc;
                    szCc = "";
                }
                // Trim it
                szSingleTo = szSingleTo.Trim();
                if (szSingleTo.Length > 0)
                {
                    // Send Mail
                    bool bVal = false;
                    // Call this function only if it is not windows 2008 server
                    String szOS = CEvvoFenFunctions.GetOSVersion();
                    if (szOS != "Windows 2008 Server" && szOS != "Windows 2008 Server R2")
                    {
                        bVal = SendSingleMail(szSingleTo, m_szFrom, "");
                        if (bVal == false)
                        {
                            bVal = SendSingleMailEx(szSingleTo, m_szFrom, "");
                        }
                    }
                    else
                    {
                        // Call the ex version for windows 2008s server
                        bVal = SendSingleMailEx(szSingleTo, m_szFrom, "");
                    }
                    // Set the return value
                    bRet = bRet | bVal;
                }
            }
            // True when at least one To, Cc or Bcc delivery succeeded; a single failure among several
            // addresses does not make this false.
            return (bRet);
        }
        #endregion
        #endregion

        #region Private functions/Operation
        //************************************************************************
        /// <summary>AddToLog : For logging purpose only, writes error messages
        /// Usage : private CHCMailSender.AddToLog(szKey,szValue);
        /// </summary>
        /// <param name="szKey">
        /// szKey : Represents key for logging
        /// </param>
        /// <param name="szValue">
        /// szValue : Respents value to be logged
        /// </param>
        /// <returns>
        /// Returns nothing
        /// </returns>
        //************************************************************************
        private void AddToLog(string szKey,string szValue)
		{
            // Writes to a fixed text file; every I/O error is swallowed, so logging here never
            // affects the caller.
            try
            {
                // Initilaize
                string szLogFile = "c:\\maillog.txt";
                if (System.IO.File.Exists(szLogFile) == false)
                {
                    System.IO.FileInfo objFileInfo = new System.IO.FileInfo(szLogFile);
                    System.IO.StreamWriter objSWriter = objFileInfo.CreateText();
                    objSWriter.WriteLine("--------------------------");
                    objSWriter.Close();
                }
                // Append mode keeps earlier entries; the separator line written on first creation
                // comes before the first entry.
                System.IO.FileStream objFStream = new System.IO.FileStream(szLogFile, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                System.IO.StreamWriter objStreamWriter = new System.IO.StreamWriter(objFStream);
                // Write to log
                objStreamWriter.WriteLine(szKey + " :: " + szValue);
                objStreamWriter.WriteLine("--------------------------");
                objStreamWriter.Close();
                objFStream.Close();                
            }
            catch (System.Exception )
            {
            }

        }  
        //************************************************************************
        /// <summary>SendSingleMailEx : extended function to send mail using .net 2.0 framework
        /// Usage : SendSingleMailEx(szTo,szFrom,szName);
        /// </summary>
        /// <param name="szTo">
        /// szTo : Mail-To Address
        /// </param>
        /// <param name="szFrom">
        /// szFrom : Mail From Address
        /// </param>
        /// <param name="szName">
        /// szName : Display name of the To address(if any)
        /// </param>
        /// <returns>
        /// Returns true : if mail can be delivered else false
        /// </returns>
        //************************************************************************
        private bool SendSingleMailEx(string szTo, string szFrom, string szName)
        {
            // Initialize
            var bRet = false;
            // Establish the MailMessage data
            var objMessage = new MailMessage {From = new MailAddress(szFrom)};
            // With a display name the address is built as a name/address pair; otherwise the bare
            // address is used.
            if (szName.Length > 0)
            {
                objMessage.To.Add(new MailAddress(szTo, szName));
            }
            else
            {
                objMessage.To.Add(new MailAddress(szTo));
            }
            // Get domain name
            string szDomain = GetDomainFromEmail(szTo);
            objMessage.Subject = m_szSubject;
            objMessage.IsBodyHtml = m_bIsHtml;
            objMessage.Body = m_szBody;
            // UTF-8 lets non-ASCII body text pass through unchanged.
            objMessage.BodyEncoding = Encoding.UTF8; // Global language support

            // In-memory attachments go first, in the order they were added, then the file
            // attachments.
            foreach (var writerAttachment in m_MailAttachments)
            {
                var attachmentName = ((CHCParameters)writerAttachment).Name;
                var attachmentData = (byte[])(((CHCParameters)writerAttachment).Value);
                if (attachmentData != null && attachmentData.Length > 0)
                {
                    var memoryAttachment = new MemoryStream(attachmentData);
                	var mailAttachment = new Attachment(memoryAttachment, attachmentName);
                	// Attachments are marked inline and Base64-encoded, the same as in
                	// SendSingleMail.
                	mailAttachment.ContentDisposition.Inline = true;
                	mailAttachment.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                	objMessage.Attachments.Add(mailAttachment);
				}
            }
            // The file is named only here, so a path that does not exist is found only when this
            // message is built.
            foreach (var fileAttachment in m_AttachmentFiles)
            {
                var attachment = new Attachment((string)fileAttachment);
                attachment.ContentDisposition.Inline = true;
                attachment.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                objMessage.Attachments.Add(attachment);
            }

            // Add the headers
            IEnumerator headerNameEnumerator = m_HeadersNameCollection.GetEnumerator();
            IEnumerator headerValueEnumerator = m_HeadersValueCollection.GetEnumerator();
            // Stops at the end of the shorter list; AddHeader keeps both lists equal, so every
            // pair is added.
            while (headerNameEnumerator.MoveNext() && headerValueEnumerator.MoveNext())
            {
                objMessage.Headers.Add((string)headerNameEnumerator.Current, (string)headerValueEnumerator.Current);
            }
            // The exchanger found below serves this attempt only; the caller's relay is put back
            // after logging.
            string szRelay = m_szSMTPServer;
            // DNS Mapping for finding out maileservers : Only if smarthost option is disabled or false...
            if (_deliveryMethod.ToUpper() == @"DIRECT_DELIVERY")
            {
                // Direct delivery needs a DNS server; with none set, the relay in m_szSMTPServer
                // is used as is.
                if (m_szDNSServer.Length != 0)
                {
                    // The Heijden resolver is tried first; GetSMTPServerEx is the fallback only
                    // when it returns nothing.
                    string szSMTPServer = GetSMTPServerThroughDNS(m_szDNSServer, szDomain);
                    // Check if we should the MX record lookup
                    if (szSMTPServer.Length == 0)
                    {
                        // Get the SMTP Server based on MX record
                        szSMTPServer = GetSMTPServerEx(szDomain);
                    }
                    // Check if any SMTP server can be used
                    if (szSMTPServer.Length != 0)
                    {
                        // Use this as SMTP Gateway for outbound mails
                        m_szSMTPServer = szSMTPServer;
                    }
                }
            }
            // Check whether the SMTP Server is available
            if (m_szSMTPServer.Length == 0)
            {
                // Quit 
                m_szErrorReason = "No default SMTP server specified";
                // The message above replaces any reasons gathered for earlier recipients rather
                // than adding to them.
                bRet = false;
            }
            else
            {
                // remove all the "."  from the end of SMTP server name
                m_szSMTPServer = m_szSMTPServer.TrimEnd(".".ToCharArray());
                // Any send failure is caught here and turned into a false return plus an entry in
                // m_szErrorReason.
                try
                {
                    var sendmail = new SmtpClientEx();

                    // Credentials, port and SSL are applied only inside this branch; without
                    // SmtpAuth all three keep the client's own settings.
                    if (_smtpAuth)
                    {
                        var credential = new NetworkCredential(_authUser, _authPassword);

                        sendmail.Credentials = credential;
                        sendmail.DeliveryMethod = SmtpDeliveryMethod.Network;

                        if (_port > 0)
                        {
                            sendmail.Port = _port;
                        }

                        if (_enableSsl == true)
                        {
                            sendmail.EnableSsl = _enableSsl;
                        }
                    }
                    //setup Relay SMTP server
                    sendmail.Host = m_szSMTPServer;
                    //send your email as usual
                    sendmail.Send(objMessage);

                    // Reasons are appended per recipient, so after SendMail this field lists every
                    // address tried, in send order.
                    m_szErrorReason += "Successfully sent to " + szTo + ", ";
                    bRet = true;
                }
                catch (System.Exception ex)
                {
                    m_szErrorReason += "Exception occurred sending to " + szTo + ":" + ex.Message + ", ";
                    bRet = false;
                }
                //******************************************************************
                // Added for logging purpose
                //******************************************************************
            }
            // Runs on both success and failure, so every attempt, including a failed first try
            // before the fallback, gets its own log entry.
            DoLogging(bRet);
            m_szSMTPServer = szRelay;
            // Releases the attachments, so their files are not held open.
            objMessage.Dispose();
            return (bRet);
        }
        //************************************************************************
        /// <summary>SendSingleMail : sends a single mail to the specified TO Address
        /// Usage : object.SendSingleMail(szTo,szFrom,szName);
        /// </summary>
        /// <param name="szTo">
        /// szTo : Contains mail address to wher the mail is going to be sent
        /// </param>
        /// <param name="szFrom">
        /// szFrom : Contains mail address from wher the mail is going to be sent
        /// </param>
        /// <param name="szName">
        /// szName : Contains name of the To address(if any)    
        /// </param>
        /// <returns>
        /// Returns true : if mail sent successfully else false; 
        /// </returns>
        //************************************************************************
#pragma warning disable 612
        private bool SendSingleMail(string szTo,string szFrom,string szName)
        {
            // Initialize
            bool bRet = false;
            // Establish the MailMessage data
            System.Web.Mail.MailMessage objMessage = new System.Web.Mail.MailMessage();
            // System.Web.Mail takes addresses as plain strings; no format check happens until
            // Send.
            objMessage.From = szFrom;
            if (szName.Length > 0)
            {
                objMessage.To = "\"" + szName + "\"<" + szTo + ">";
            }
            else
            {
                objMessage.To = szTo;
            }
            // Get domain name
            string szDomain = GetDomainFromEmail(szTo);
            objMessage.Subject = m_szSubject;
            if (m_bIsHtml == true)
            {
                objMessage.BodyFormat = System.Web.Mail.MailFormat.Html;
            }
            else
            {
                objMessage.BodyFormat = System.Web.Mail.MailFormat.Text;
            }
            objMessage.Body = m_szBody;
            objMessage.BodyEncoding = System.Text.Encoding.UTF8; // Global language support
            // Add the attachments
            // System.Web.Mail attaches files only, so each in-memory attachment is written under its
            // own name into a folder of this message's, which is removed once the message is sent.
            string szAttachmentFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach(CHCParameters writerAttachment in m_MailAttachments) {
                string attachmentName = writerAttachment.Name;
                byte[] attachmentData = (byte[]) writerAttachment.Value;
                if(attachmentData != null && attachmentData.Length > 0) {
                    //If attachment data is not null and Length is greater than Zero
                    //than it will be added as MailAttachment in message
                    // The file takes the attachment's name, each character that a file name cannot
                    // hold replaced by '_'.
                    string szFileName = string.Join("_", attachmentName.Split(Path.GetInvalidFileNameChars()));
                    string szAttachmentFile = Path.Combine(szAttachmentFolder, objMessage.Attachments.Count.ToString(), szFileName.Length > 0 ? szFileName : "attachment");
                    Directory.CreateDirectory(Path.GetDirectoryName(szAttachmentFile));
                    File.WriteAllBytes(szAttachmentFile, attachmentData);
                    objMessage.Attachments.Add(new System.Web.Mail.MailAttachment(szAttachmentFile, System.Web.Mail.MailEncoding.Base64));
                }
            }
            foreach(object fileattachment in m_AttachmentFiles) {
                // File attachments here are also Base64-encoded, matching the in-memory
                // attachments above.
                objMessage.Attachments.Add(new System.Web.Mail.MailAttachment((string) fileattachment, System.Web.Mail.MailEncoding.Base64));
            }
            
            
            // Add the headers
            IEnumerator HeaderNameEnumerator = m_HeadersNameCollection.GetEnumerator();
            IEnumerator HeaderValueEnumerator = m_HeadersValueCollection.GetEnumerator();
            // Same pairing rule as in SendSingleMailEx: the walk ends with the shorter list.
            while ((HeaderNameEnumerator.MoveNext() == true) && (HeaderValueEnumerator.MoveNext() == true))
            {
                objMessage.Headers.Add(HeaderNameEnumerator.Current, HeaderValueEnumerator.Current);
            }
            // The exchanger found below serves this attempt only; the caller's relay is put back
            // after logging.
            string szRelay = m_szSMTPServer;
            // DNS Mapping for finding out maileservers : Only if smarthost option is disabled or false...
            if (_deliveryMethod.ToUpper() == @"DIRECT_DELIVERY")
            {
                if (m_szDNSServer.Length != 0)
                {
                    string szSMTPServer = GetSMTPServerThroughDNS(m_szDNSServer, szDomain);
                    // Check if we should the MX record lookup
                    if (szSMTPServer.Length == 0)
                    {
                        // Get the SMTP Server based on MX record
                        szSMTPServer = GetSMTPServerEx(szDomain);
                    }
                    // Check if any SMTP server can be used
                    if (szSMTPServer.Length != 0)
                    {
                        // Use this as SMTP Gateway for outbound mails
                        m_szSMTPServer = szSMTPServer;
                    }
                }
            }
            // Check whether the SMTP Server is available
            if (m_szSMTPServer.Length == 0)
            {
                // Quit 
                m_szErrorReason = "No default SMTP server specified";
                bRet = false;
            }
            else
            {
                // remove all the "."  from the end of SMTP server name
                m_szSMTPServer = m_szSMTPServer.TrimEnd(".".ToCharArray());
                // Send the mail 
                //******************************************************************
                // NOTE : Workawound for authentication in case of .NET 1.1 Framework
                //******************************************************************
                if(_smtpAuth)
                {
                    // These CDO configuration fields carry the login; the value 1 selects basic
                    // authentication.
                    objMessage.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
                    objMessage.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = _authUser;  
                    objMessage.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = _authPassword; 
                    // With SSL set the message goes over SSL, as SendSingleMailEx sends it, so the
                    // login is not sent in the clear.
                    if (_enableSsl == true)
                    {
                        objMessage.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"] = true;
                    }

                    if (_port > 0)
                    {
                        // Only positive ports are written; otherwise the default SMTP port stays
                        // in use.
                        objMessage.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = _port;
                    }
                }
                //******************************************************************
                // Call the actual code 
                //******************************************************************
                if (bRet != true)
                {
                    try
                    {
                        // SmtpMail.SmtpServer is static, so this host applies to every
                        // System.Web.Mail send in the process, not just this instance.
                        System.Web.Mail.SmtpMail.SmtpServer = m_szSMTPServer;
                        System.Web.Mail.SmtpMail.Send(objMessage);
                        m_szErrorReason += "Successfully sent to " + szTo + ", ";
                        bRet = true;
                    }
                    catch (System.Exception ex)
                    {
                        m_szErrorReason += "Exception occurred sending to " + szTo + ":" + ex.Message + ", ";
                        bRet = false;
                    }
                }
                //******************************************************************
                // Added for logging purpose
                //******************************************************************
            }
            if (Directory.Exists(szAttachmentFolder))
            {
                Directory.Delete(szAttachmentFolder, true);
            }
            DoLogging(bRet);
            m_szSMTPServer = szRelay;
            return(bRet);
        }
#pragma warning restore 612
        //************************************************************************
        /// <summary>GetDomainFromEmail : retuns the domain from the e-mail address
        /// Usage : object.GetDomainFromEmail(szEmail)
        /// </summary>
        /// <param name="szEmail">  
        /// szEmail : contains email address 
        /// </param>
        /// <returns>  
        /// Returns domain name from the email adderss
        /// </returns>
        //************************************************************************
        private string GetDomainFromEmail(string szEmail)
        {
            // Initialize
            int nPos = 0;
            // Remove the distribution group part after the first ';'
            nPos = szEmail.IndexOf(";");
            // Only the first address counts when several are joined by ';'.
            if (nPos != -1)
            {
                szEmail = szEmail.Substring(0, nPos);
            }
            // Get domain part
            nPos = szEmail.IndexOf("@");
            if (nPos != -1)
            {
                return (szEmail.Substring(nPos + 1));
            }
            return("");
        }
        //************************************************************************
        /// <summary>GetSMTPServer : gets the SMTP address
        /// Usage : object.GetSMTPServer(szMailDomain);
        /// </summary>
        /// <param name="szMailDomain">
        /// szMailDomain : mail domain name2 to be resolved
        /// </param>
        /// <returns>  
        ///   Retuns a string.
        /// </returns>
        //************************************************************************
        public string GetSMTPServer(string szMailDomain)
        {
            // Setup Locals
            var szRet = "";
            // Use the following port for resolving the DNS entry
            const int nPort = 53;
            // Create an IPEndpoint class to establish the connection
            System.Net.IPHostEntry oHostEntry = System.Net.Dns.Resolve(m_szDNSServer);
            // Connect to each address in turn.
            System.Net.IPAddress oIPAdress = oHostEntry.AddressList[0];
            // DNS queries go to UDP port 53 on the first address that m_szDNSServer resolves to.
            System.Net.IPEndPoint oEndpoint = new System.Net.IPEndPoint(oIPAdress, nPort);
            // Connect
            Socket sRemote = new Socket(oEndpoint.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            // With UDP, Connect only fixes the remote end for Send and Receive; no packet is
            // exchanged.
            try
            {
                // Connect
                sRemote.Connect(oEndpoint);
                // Check whether connected
                if (sRemote.Connected == true)
                {
                    // Create a query ID
                    int nQueryID = 100;
                    // Contains the query message
                    byte[] szQueryMessage;
                    // Create a mail query message for MX domain
                    szQueryMessage = CreateQuery(nQueryID, szMailDomain, QTYPE.MX, 1);
                    // Sending query message
                    sRemote.Send(szQueryMessage);
                    byte[] szReceivedData = null;
                    // The timeout is in microseconds: 5,000,000 means up to five seconds of
                    // waiting for a reply.
                    bool bRet = sRemote.Poll(5000000, SelectMode.SelectRead);
                    // Check the response is correctly generated
                    if (bRet == true)
                    {
                        // Replies longer than 4096 bytes are cut off at this size.
                        szReceivedData = new byte[4096];
                        sRemote.Receive(szReceivedData);
                        // Parse the data
                        System.Collections.ArrayList dnsAnswers = ParseAnswers(szReceivedData, nQueryID);
                        // Get the DNS answer and look only for MX records
                        MX_Record mxRecord = null;
                        // The first MX answer seeds the minimum; later answers replace it only
                        // with a strictly lower preference, so on a tie the earlier answer wins.
                        int lowestPref = 0;
                        foreach (object objAnswer in dnsAnswers)
                        {
                            // If the answer is MX record
                            if (objAnswer is MX_Record)
                            {
                                if (mxRecord == null)
                                {
                                    // Initialize
                                    mxRecord = (MX_Record) objAnswer;
                                    lowestPref = mxRecord.Preference;
                                    continue;
                                }
                                // ELse
                                MX_Record tmp = (MX_Record) objAnswer;
                                if (tmp.Preference < lowestPref)
                                {
                                    lowestPref = tmp.Preference;
                                    mxRecord = tmp;
                                }
                            }
                        }
                        // Assign to return value
                        if (mxRecord != null)
                        {
                            szRet = mxRecord.Host;
                        }
                    }
                    // Close the communication
                    sRemote.Close();
                }
                else
                {
                    // An empty string stands for "no exchanger found" in every exit path, and
                    // callers test for length zero.
                    return("");
                }
            }
            catch(System.Net.Sockets.SocketException )
            {
                // Network and parse failures both come back as an empty string, never as an
                // exception.
                return("");  
            }
            catch(System.Exception )
            {
                return ("");
            }
            finally
            {
                // Closing again after the close above does nothing.
                sRemote.Close();
            }
            return(szRet);
        }
        //************************************************************************
        /// <summary>GetSMTPServerThroughDNS : another method to get the SMTP address
        /// Usage : object.GetSMTPServerThroughDNS(szDnsServer,szMailDomain)
        /// </summary>
        /// <param name="szDnsServer">
        /// szDnsServer : Mail dns server in DNS
        /// </param>
        /// <param name="szMailDomain">
        /// szMailDomain     : Mail domain name to be resolved
        /// </param>
        /// <returns>  
        ///   Retuns a string.
        /// </returns>
        //************************************************************************
        public string GetSMTPServerThroughDNS(string szDnsServer, string szMailDomain)
        {
            var szRet = "";
            try
            {
                // UDP with three retries; any resolver failure is caught below and reported as an
                // empty string.
                var resolver = new Resolver(szDnsServer)
                                   {
                                       Recursion = true,
                                       UseCache = true,
                                       DnsServer = szDnsServer,
                                       TimeOut = 10000,
                                       Retries = 3,
                                       TransportType = TransportType.Udp
                                   };
                Response response = resolver.Query(szMailDomain, QType.MX, QClass.IN);
                // Only a reply with no error text and at least one answer is examined.
                if (response.Error == "" && response.header.ANCOUNT > 0)
                {
                    // Starts above every preference, so the lowest is always found; on a tie the
                    // earlier answer is kept.
                    int lowest = int.MaxValue; // Get the lowest preference  
                    foreach (AnswerRR answerRr in response.Answers)
                    {
                        // Convert the record to MX
                        var mxrecord = answerRr.RECORD as RecordMX;
                        // An answer that is not an MX record is skipped.
                        if (mxrecord != null)
                        {
                            // Since we need to get the lowest preference, we should search for all the MX records before using it                            
                            if (mxrecord.PREFERENCE < lowest)
                            {
                                lowest = mxrecord.PREFERENCE;
                                szRet = mxrecord.EXCHANGE;
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                return ("");
            }
            return (szRet);
        }
        //************************************************************************
        /// <summary>GetSMTPServerEx : gets the SMTP address
        /// Usage : object.GetSMTPServerEx(szMailDomain);
        /// </summary>
        /// <param name="szMailDomain">
        /// szMailDomain     : Mail domain name2 to be resolved
        /// </param>
        /// <returns>  
        ///   Retuns a string.
        /// </returns>
        //************************************************************************
        public string GetSMTPServerEx(string szMailDomain)
        {
            // Setup Locals
            var szRet = "";
            // Setup Locals
            string[] MXRecords = DnsMx.GetMXRecords(szMailDomain);
            // Check for record
            if (MXRecords.Length > 0)
            {
                // The first element of the returned array is taken as the host; an empty array
                // leaves the result empty.
                szRet = MXRecords[0];
            }
            return (szRet);
        }
        //************************************************************************
        /// <summary>CreateQuery : creates a query to be send to DNS
        /// Usage : object.CreateQuery(ID,qname,qtype,qclass);
        /// </summary>
        /// <param name="ID">
        /// ID : id to be given to DNS Server
        /// </param>
        /// <param name="qname">
        /// qname : Contains the query name
        /// </param>
        /// <param name="qtype">
        /// qtype : Contains type of query to DNS
        /// </param>
        /// <param name="qclass">
        /// qclass : Contains class of query to be send t DNS
        /// </param>
        /// <returns>  
        ///   Retuns a byte[].
        /// </returns>
        //************************************************************************
        private byte[] CreateQuery(int ID, string qname, QTYPE qtype, int qclass)
        {
            // The whole 521-byte array is returned and sent, so zero bytes follow the question on
            // the wire.
            var b = new byte[521]; // Query message can have as much as 512 bytes
            // The id is written big-endian: 100 gives 0x00 then 0x64.
            b[0] = (byte) (ID >> 8); // First half of 16 bit ID
            b[1] = (byte) (ID); // Last half of 16 bit ID

            // Buil header
            // A standard query with only the recursion-desired bit set, so a recursive resolver
            // looks the domain up.
            b[2] = 1; // gathers info about packet, read as 00000001
            b[3] = 0; // gathers info about packet, read as 00000000

            b[4] = 0; // Number of questions asked, read as 0000001
            // Question count is 1; the answer, authority and additional counts that follow are 0.
            b[5] = 1; // Number of questions asked, read as 0000001

            b[6] = 0; // Number of answers to the query: 0
            b[7] = 0; // Number of answers to the query: 0

            b[8] = 0; // Number of nameserver resource records: 0
            b[9] = 0; // Number of nameserver resource records : 0

            b[10] = 0; // Recourse records: 0
            b[11] = 0; // Recourse records: 0

            // Encode the domain name
            var qparts = qname.Split('.');
            // The name starts right after the 12-byte header.
            var c = 12;
            foreach (string qpart in qparts)
            {
                // Each label is written as its length byte followed by its ASCII bytes. Example:
                // "example.com" becomes 7,"example",3,"com",0, which is 13 bytes, so c reaches 25.
                b[c++] = (byte) qpart.Length;
                var tmp = Encoding.ASCII.GetBytes(qpart.ToCharArray());
                tmp.CopyTo(b, c);
                c += tmp.Length;
            }
            // The zero byte ends the name; the next two bytes hold the 16-bit type, high byte
            // zero.
            b[c++] = 0;
            b[c++] = 0;
            b[c++] = (byte) qtype;

            b[c++] = 0;
            // Class is written as 0 then qclass; 1 is the Internet class. For "example.com" with
            // MX the question ends at offset 29.
            b[c++] = (byte) qclass;
            return b;
        }
        //************************************************************************
        /// <summary>ParseARecord : creates an ArecordMessage
        /// 
        /// Usage : object.ParseARecord(reply,ref offset,rdLength);
        /// </summary>
        /// <param name="reply">
        /// reply : Contains recor message
        /// </param>
        /// <param name="offset">
        /// offset : specifies the messgae offset
        /// </param>
        /// <param name="rdLength">
        /// rdLength : rd contains length to be parsed
        /// </param>
        /// <returns>  
        ///   Retuns a ArecordMessage.
        /// </returns>
        //************************************************************************
        private A_Record ParseARecord(byte[] reply, ref int offset, int rdLength)
        {
            // Only the first four bytes are used, so this reads an IPv4 address; the caller
            // advances the offset by rdLength.
            var b = new byte[rdLength]; // Length of resource data
            System.Array.Copy(reply, offset, b, 0, rdLength);

            return new A_Record(b[0] + "." + b[1] + "." + b[2] + "." + b[3]);
        }
        //************************************************************************
        /// <summary>ParsePTRRecord : creates an PTRrecordMessage
        /// 
        /// Usage : object.ParsePTRRecord(reply,ref offset,rdLength);
        /// </summary>
        /// <param name="reply">
        /// reply : Contains recor message
        /// </param>
        /// <param name="offset">
        /// offset : specifies the messgae offset
        /// </param>
        /// <param name="rdLength">
        /// rdLength : rd contains length to be parsed
        /// </param>
        /// <returns>  
        ///   Retuns a PTR_Record.
        /// </returns>
        //************************************************************************
        private PTR_Record ParsePTRRecord(byte[] reply, ref int offset, int rdLength)
        {
            string name = "";
            // GetQName moves the offset past the name, so the caller adds nothing for this record.
            GetQName(reply, ref offset, ref name);
            return new PTR_Record(name);
        }
        //************************************************************************
        /// <summary>ParsemxRecord : creates an MXrecordMessage
        /// 
        /// Usage : object.ParseMxRecord(reply,ref offset);
        /// </summary>
        /// <param name="reply">
        /// reply : Contains recor message
        /// </param>
        /// <param name="offset">
        /// offset : specifies the messgae offset
        /// </param>        
        /// <returns>  
        ///   Retuns a MXrecordMessage.
        /// </returns>
        //************************************************************************
        private MX_Record ParseMxRecord(byte[] reply, ref int offset)
        {
            try
            {
                // Preference is a 16-bit big-endian number, followed by the exchanger name.
                int preference = reply[offset++] << 8 | reply[offset++];
                string name = "";
                if (GetQName(reply, ref offset, ref name) == true)
                {
                    return new MX_Record(preference, name);
                }
            }
            catch
            {
            }
            return null;
        }
        //************************************************************************
        /// <summary>GetQName : Gets Qname
        /// 
        /// Usage : object.GetQName(reply,ref offset,ref name);
        /// </summary>
        /// <param name="reply">
        /// reply : Contains name associate with resource
        /// </param>
        /// <param name="offset">
        /// offset : specifies the messgae offset
        /// </param>        
        /// <param name="name">
        /// name : Returns the qname
        /// </param>        
        /// <returns>  
        ///   Returns true incase qname is parsed else returns false
        /// </returns>
        //************************************************************************
        private bool GetQName(byte[] reply, ref int offset, ref string name)
        {
            try
            {
                // A name is a run of length-prefixed labels ended by a zero byte, or ended early
                // by a compression pointer.
                while (reply[offset] != 0)
                {
                    //See if first byte is a label or a pointer
                    bool IsPointer = ((reply[offset] & 192) == 192);
                    // Both top bits set mark a two-byte pointer to a name elsewhere in the reply.
                    if (IsPointer == true)
                    {
                        // The low 14 bits are the target offset. Example: bytes 0xC0,0x0C point to
                        // offset 12, the first name after the header.
                        var pointer = ((reply[offset] & 63) << 8 | reply[++offset]);
                        ++offset;
                        // The recursion works on a copy, so the caller's offset stays just past
                        // the two pointer bytes. Labels read before the pointer are kept: "mail"
                        // followed by a pointer to "example.com" gives "mail.example.com".
                        return (GetQName(reply, ref pointer, ref name));
                    }
                    // Labels are at most 63 bytes, so the low six bits hold the length.
                    var length = (reply[offset] & 63);
                    ++offset;
                    name += Encoding.ASCII.GetString(reply, offset, length);
                    offset += length;
                    // A dot is added only when another label or a pointer follows.
                    if (reply[offset] != 0)
                    {
                        name += ".";
                    }
                }
                // Only the plain-label path reaches here; a pointer returns above, having already
                // stepped past its two bytes.
                ++offset; // To step off the last 0 byte
                return true;
            }
            catch
            {
                // Reading past the end of the reply lands here and reports the name as unreadable.
                return false;
            }
        }


        //************************************************************************
        /// <summary>createlist : Creates a linlkedlist for parsing answer
        /// 
        /// Usage : object.ParseAnswers(reply,queryID);
        /// </summary>
        /// <param name="reply">
        /// reply : Contains dns reply
        /// </param>
        /// <param name="queryID">
        /// queryID : specifies the query ID
        /// </param>                
        /// <returns>  
        ///   Returns arraylist containing all the parse answers.
        /// </returns>
        //************************************************************************
        private ArrayList ParseAnswers(byte[] reply, int queryID)
        {
            try
            {
                // Initialize the values
                int id = (reply[0] << 8 | reply[1]);
                int rc = reply[3] << 7 >> 7;
                int qrcount = (reply[4] << 8 | reply[5]);
                // All header counts are 16-bit big-endian values.
                int ancount = (reply[6] << 8 | reply[7]); // Answer count
                int nscount = (reply[8] << 8 | reply[9]);
                int arcount = (reply[10] << 8 | reply[11]);

                // Validate
                if (queryID != id)
                {
                   // A reply with a different id is rejected; GetSMTPServer always sends and
                   // expects id 100.
                   return (null);
                }
                // Ignore question part and skip
                int nOffset = 12;
                int nCtr = 0;

                // Each question is skipped as its name plus four bytes of type and class.
                for (nCtr = 0; nCtr < qrcount; nCtr ++)
                {
                    string szQuestionName = "";
                    GetQName(reply, ref nOffset, ref szQuestionName);
                    // Two bytes of type and two of class.
                    nOffset += 4;
                }
                //
                var answers = new ArrayList();
                for (nCtr = 0; nCtr < ancount; nCtr ++)
                {
                    // Get the qname
                    string szName = "";
                    // An unreadable name stops parsing of the whole reply.
                    if (GetQName(reply,ref nOffset,ref szName) == false)
                    {
                        return (null);  
                    }
                    // query-type
                    var qtype = reply[nOffset++] << 8 | reply[nOffset++];
                    //  A class type =       1  -- Internet
                    var qclass = reply[nOffset++] << 8 | reply[nOffset++];
                    // After the name each answer has a fixed ten bytes: type 2, class 2, TTL 4,
                    // data length 2. The TTL is read only to move past it.
                    var ttl = reply[nOffset++]; // a 32 bit unsigned integer = 2.1 billion seconds => 24855 days 
                    ttl = reply[nOffset++];
                    ttl = reply[nOffset++];
                    ttl  = reply[nOffset++];
                    // Length of RDATA field indicating the length of the data field that follows
                    int rdLength = reply[nOffset++] << 8 | reply[nOffset++];
                    // Parse query and add it
                    object answer = null;
                    // Only A, PTR and MX data are parsed; the authority and additional sections
                    // after the answers are never read.
                    switch ((QTYPE) qtype)
                    {
                        case QTYPE.A:
                            // append new answer
                            answer = ParseARecord(reply, ref nOffset, rdLength);
                            // ParseARecord leaves the offset unchanged, so it is advanced here;
                            // PTR and MX move it while reading their names.
                            nOffset += rdLength;
                            break;
                        case QTYPE.PTR:
                            // append new answer
                            answer = ParsePTRRecord(reply, ref nOffset, rdLength);
                            break;
                        case QTYPE.MX:
                            // append new answer
                            answer = ParseMxRecord(reply, ref nOffset);
                            // A null from a failed MX parse is left out of the list below.
                            break;
                        // Other record types add a placeholder string and skip their data, so
                        // later answers still start at the right offset.
                        default:
                            // Dummy reading, need to read so we can bypass 
                            answer = "dummy";
                            nOffset += rdLength;
                            break;
                    }
                    if (answer != null)
                    {
                        answers.Add(answer);
                    }
                }
                // The list can hold A_Record, PTR_Record, MX_Record and placeholder strings;
                // GetSMTPServer keeps only the MX_Record entries.
                return answers;
            }
            catch
            {
                return null;
            }
        }

        //************************************************************************
        /// <summary>DoLogging : for logging purpose
        /// 
        /// Usage : private CHCMailSender.DoLogging(bStatus);
        /// </summary>
        /// <param name="bStatus">
        /// status of the e-mail Sent to Defined Address
        /// </param>               
        /// <returns>  
        ///   Returns true incase of no exception to XML Schema value of o false!
        /// </returns>
        //************************************************************************
        private bool DoLogging(bool bStatus) 
		{   
            // Returns true when logging is off; with logging on, false means the entry could not
            // be written. It never throws.
            bool bRet = true;
            // Initialize
            if (m_bEnableLogging == true)
            {
                try
                {
                    CHCXMLEngine objEngine = new CHCXMLEngine();
                    XmlNode objXmlNode;
                    // A new day's file starts with an empty root element, so the Load below has a
                    // document to append to.
                    if (File.Exists(m_szLogFilePath) == false)
                    {
                        objEngine.WriteXMLFileEx(m_szLogFilePath, "<mail-log></mail-log>");
                    }
                    // Create the XML Element
                    objXmlNode = objEngine.AddNode("mail", "");
                    // The "d" and "T" formats follow the current culture, so log dates look
                    // different on differently configured servers.
                    DateTime objDateTime = DateTime.Now;
                    // Add the date and time node
                    objEngine.AddCDataNode("date", objDateTime.ToString("d"), ref objXmlNode);
                    objEngine.AddCDataNode("time", objDateTime.ToString("T"), ref objXmlNode);
                    objEngine.AddCDataNode("mailtype", m_szMailType, ref objXmlNode);
                    // To, From , Cc and Bcc
                    objEngine.AddCDataNode("to", m_szTo, ref objXmlNode);
                    // The full To, Cc and Bcc lists are logged on every attempt, not only the
                    // single address being sent to.
                    objEngine.AddCDataNode("from", m_szFrom, ref objXmlNode);
                    objEngine.AddCDataNode("Cc", m_szCc, ref objXmlNode);
                    objEngine.AddCDataNode("Bcc", m_szBcc, ref objXmlNode);
                    objEngine.AddCDataNode("subject", m_szSubject, ref objXmlNode);
                    objEngine.AddCDataNode("body", m_szBody, ref objXmlNode);
                    // Holds all reasons gathered so far in this SendMail call, so later entries
                    // repeat earlier ones.
                    objEngine.AddCDataNode("error", m_szErrorReason, ref objXmlNode);
                    objEngine.AddCDataNode("dns-server", m_szDNSServer, ref objXmlNode);
                    objEngine.AddCDataNode("smtp-server", m_szSMTPServer, ref objXmlNode);
                    // Add the Success/Failure status node
                    if (bStatus == true)
                    {
                        objEngine.AddCDataNode("status", "Delivered", ref objXmlNode);
                    }
                    else
                    {
                        objEngine.AddCDataNode("status", "Undelivered", ref objXmlNode);
                    }
                    // Load into document
                    objEngine.Load(m_szLogFilePath);				
                    // The new entry goes under the root element, after any entries already in the
                    // file.
                    objEngine.DocumentElement.AppendChild(objXmlNode);                    
                    // Save the entire tree to XML File
                    objEngine.Save(m_szLogFilePath);
                }
                catch (System.InvalidOperationException )
                {
                    bRet = false;
                }
                catch (System.ArgumentException )
                {
                    bRet = false;
                }
                catch (System.Exception )
                {
                    // Every failure ends as a false return, so a logging problem never stops a
                    // mail send.
                    bRet = false;
                }
            }		
            return(bRet);
        }
        #endregion

        #region Public Variables
        /// <summary>
        /// Relay host for non-direct delivery; direct delivery sends each recipient through the
        /// exchanger its lookup finds, and through this relay when it finds none.
        /// </summary>
        public string m_szSMTPServer;
        /// <summary>
        /// Needed for direct delivery; an empty value turns off MX lookup altogether.
        /// </summary>
        public string m_szDNSServer; // DNS Server to be used
        public string m_szTo;
        public string m_szFrom;
        public string m_szSubject;
        public bool m_bIsHtml;
        public string m_szBody;
        public string m_szCc;
        public string m_szBcc;
        // File attachments
        private ArrayList m_AttachmentFiles;
        // Mail headers name
        private ArrayList m_HeadersNameCollection;
        // Mail headers value
        private ArrayList m_HeadersValueCollection;
        // Collections for mail attachments
        private CHCCollections m_MailAttachments;
        /// <summary>
        /// Cleared at the start of each SendMail call and then appended to per recipient.
        /// </summary>
        public string m_szErrorReason;  
        private bool m_bEnableLogging;
        private string m_szLogFilePath;

        // Mail type 
        public string m_szMailType;
        public Int16 m_sMailType;
        #endregion
    }
}
