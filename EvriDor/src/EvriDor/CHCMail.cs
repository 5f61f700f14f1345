/*
 * Holds the fields of one message, named byte attachments and headers, then SendMail writes the
 * message to the database instead of sending it directly. SendMail first looks up a template ID
 * for m_szMailType, then inserts the message through mmAddEmail and each byte attachment through
 * mmAddEmailAttachments, using the email ID returned by the insert. The constructor reads a
 * logging flag and an install path from the registry and builds a daily log file path from them.
 */
using System;
using System.Net.Mail;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace EvriDor
{
    public class CHCMail
    {
        #region Members

        public string m_szSMTPServer;
        public string m_szDNSServer;
        public string m_szTo;
        public string m_szFrom;
        public string m_szSubject;
        public bool m_bIsHtml;
        public string m_szBody;
        public string m_szCc;
        public string m_szBcc;
        public int m_nOwnerID;
        ArrayList m_AttachmentFiles;
        /// <summary>
        /// Header names and values are kept in two parallel lists, so matching entries share the
        /// same index.
        /// </summary>
        ArrayList m_HeadersNameCollection;
        ArrayList m_HeadersValueCollection;
        /// <summary>
        /// Holds CHCParameters pairs of attachment name and byte array, which SendMail stores after
        /// the email row is created.
        /// </summary>
        CHCCollections m_MailAttachments;
        public string m_szErrorReason;
        bool m_bEnableLogging = false;
        string m_szLogFilePath;
        public string m_szMailType;

        enum MAILSTATUS
        {
            __DELIVERED = 1,
            __UNDELIVERED = 2,
        }
        #endregion

        #region constructor
        public CHCMail()
        {
            m_nOwnerID = 0;
            m_szMailType = "";
            m_szSMTPServer = "";
            m_szTo = "";
            m_szFrom = "";
            m_szSubject = "";
            m_szBody = "";
            m_szCc = "";
            m_szBcc = "";
            m_szDNSServer = "";
            m_bIsHtml = false;
            m_bEnableLogging = false;

            m_AttachmentFiles = new ArrayList();
            m_HeadersNameCollection = new ArrayList();
            m_HeadersValueCollection = new ArrayList();
            m_MailAttachments = new CHCCollections();

            // Both registry keys must exist, because a missing key makes OpenSubKey return null
            // and the constructor then throws. A nonzero HCMailDelivery value turns logging on.
            RegistryKey hcHKLM = Registry.LocalMachine;
            RegistryKey hcKey = hcHKLM.OpenSubKey(@"SOFTWARE\EvriDor\Logging");

            m_bEnableLogging = Convert.ToBoolean(hcKey.GetValue("HCMailDelivery", 0));

            hcKey.Close();
            hcKey = hcHKLM.OpenSubKey(@"SOFTWARE\EvriDor\General");
            m_szLogFilePath = Convert.ToString(hcKey.GetValue("InstallPath", ""));
            // Builds InstallPath\Logs\HCMailDelivery-<dd-MM-yy>.xml, so each calendar day gets its
            // own file.
            m_szLogFilePath = m_szLogFilePath + @"\Logs\HCMailDelivery-" + System.DateTime.Today.ToString("dd-MM-yy") + ".xml";

            hcKey.Close();
            hcHKLM.Close();



        }
        #endregion

        #region Public Methods
        public void AddAttachment(string filePath)
        {
            m_AttachmentFiles.Add(filePath);
        }
        /// <summary>
        /// Null or empty data is ignored without any error, so no empty attachment is ever stored.
        /// </summary>
        public void AddAttachment(string name, byte[] attachmentdata)
        {
            if (attachmentdata != null && attachmentdata.Length > 0)
            {
                m_MailAttachments.Add(new CHCParameters(name, attachmentdata));
            }
        }
        public void AddHeader(string szHeaderName, string szHeaderValue)
        {
            m_HeadersNameCollection.Add(szHeaderName);
            m_HeadersValueCollection.Add(szHeaderValue);
        }
        public bool SendMail()
        {
            bool retVal = true;

            CHCDBHandler dbHandler = new CHCDBHandler();

            int MailTypeID = 0;
            // get the mail type id from the database
            try
            {
                string szLangName = "English";

                // NVarChar sizes come from the current string lengths, so a null mail type throws
                // here. The catch below then leaves the template ID at 0.
                SqlParameter[] sqlParams =
							{
								dbHandler.MakeInParam("@LangName",SqlDbType.NVarChar,szLangName.Length,szLangName),
								dbHandler.MakeInParam("@MailName", SqlDbType.NVarChar,m_szMailType.Length,m_szMailType),
								dbHandler.MakeInParam("@UserId",SqlDbType.Int,0,0)
							};

                DataSet ds = dbHandler.GetDataSetProc("ctGetMailInfobyName", sqlParams);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // When several rows come back, the last parsable MailTemplateID wins, and rows
                    // that fail to parse are skipped.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        try
                        {
                            MailTypeID = Int32.Parse(row["MailTemplateID"].ToString());
                        }
                        catch (Exception /*e*/)
                        {
                        }
                    }
                }

            }
            catch (Exception /*e*/)
            {
                // then it has failed
            }

            try
            {
                SqlParameter[] sqlParams =
							{
								dbHandler.MakeInParam("@ToAdd",SqlDbType.NVarChar,m_szTo.Length,m_szTo),
								dbHandler.MakeInParam("@FromAdd",SqlDbType.NVarChar,m_szFrom.Length,m_szFrom),
								dbHandler.MakeInParam("@CCAdd",SqlDbType.NVarChar,m_szCc.Length,m_szCc),
								dbHandler.MakeInParam("@BCCAdd",SqlDbType.NVarChar,m_szBcc.Length,m_szBcc),
								dbHandler.MakeInParam("@Subject",SqlDbType.NVarChar,m_szSubject.Length,m_szSubject),
								dbHandler.MakeInParam("@Body", SqlDbType.NText, m_szBody.Length, m_szBody),
								dbHandler.MakeInParam("@Type", SqlDbType.Int, 0, MailTypeID),
								dbHandler.MakeInParam("@UserId",SqlDbType.Int,0,m_nOwnerID),
								dbHandler.MakeOutParam("@EmailID",SqlDbType.Int,0)
							};

                CHCCollections htParams = new CHCCollections();
                dbHandler.RunProc("mmAddEmail", sqlParams, out htParams);
                // Attachments are stored only when the returned email ID is positive; otherwise
                // the method still returns true.
                int EmailId = Int32.Parse(htParams["@EmailID"].Value.ToString());

                retVal = true;
                if (EmailId > 0)
                {
                    foreach (CHCParameters attParam in m_MailAttachments)
                    {
                        string attName = attParam.Name;
                        byte[] attBytes = (byte[])attParam.Value;

                        sqlParams = new SqlParameter[]
										{
											dbHandler.MakeInParam("@EID",SqlDbType.Int,0,EmailId),
											dbHandler.MakeInParam("@AName",SqlDbType.NVarChar,attName.Length,attName),
											dbHandler.MakeInParam("@AData",SqlDbType.VarBinary,attBytes.Length,attBytes)
										};
                        dbHandler.RunProc("mmAddEmailAttachments", sqlParams);
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure, including an attachment insert that fails after the email row was
                // added, records the reason and returns false. Rows already inserted are not
                // removed by this method.
                m_szErrorReason = "Exception occurred : " + exp.Message;
                retVal = false;
            }

            dbHandler.Dispose();
            return retVal;
        }
        #endregion
    }
}
