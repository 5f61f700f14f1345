/*
 * Runs Exchange administration for one organization over a remote PowerShell session, mixing
 * command text built from strings with directory changes made through an organizational-unit
 * helper. Most public operations open a main log entry, run logged sub-steps, leave a message in a
 * shared error field and return 1/true or 0/false. On failure they close the log entries with the
 * description of the last Win32 error. The domain controller set through the property becomes a
 * shared parameter suffix for every command, and user input is escaped before it goes inside
 * quoted command text. CommitLog writes the log and releases the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections;
using System.Security;
using SyreTra;
using EvriDor;
using EvvoFenFunctions;
using HCActiveDirectory;

namespace SyreTra
{
    /// <summary>
    /// Keeps the host and credentials from construction and reuses them for every operation, so one
    /// instance serves one remote host and one account.
    /// </summary>
    public class RemoteExchange
    {
        private HCRemotePowerShell m_PowerShell;
        private HCRemotePowerShellEngine m_PSEngine;
        private CHCLogging m_Logger;
        private string m_szDC;
        /// <summary>
        /// Either empty or a suffix such as " -DomainController 'dc1' " with a space on each side,
        /// so it can be appended to any command; while empty, commands run without a domain
        /// controller argument.
        /// </summary>
        private string m_szDCParam;
        /// <summary>
        /// Returned by ErrorReason. After a success it can hold a result text, such as an imported
        /// count, not only an error.
        /// </summary>
        private string m_szErrorMsg;
        private string m_szRpsHost;
        private string m_szUser;  
        /// <summary>
        /// Kept as given and passed again to each session initialisation and to the UPN suffix
        /// update.
        /// </summary>
        private string m_szPassword;

        /// <summary>
        /// Back Office API logging 
        /// </summary>
        private const string HC_MODULE_NAME = "HCMail";
        bool m_bLogEnabled;
        private string m_szHCPath;
        private const string HC_LOG_DIR = "Logs";
        private const string PUBLICFOLDER_LISTNAME = "PublicFolderDistList";


        public RemoteExchange(string szHost, string szUser, string szPwd)
        {
            m_szUser = szUser;
            m_szRpsHost = szHost;
            m_szPassword = szPwd;

            // Import methods still call InitializeRemotePowerShellEx with these same values before
            // they run their first command.
            m_PowerShell = new HCRemotePowerShell(m_szRpsHost, m_szUser, m_szPassword);
            m_Logger = new CHCLogging("", "");
            m_szDC = "";

            // Day-month-two-digit-year, so each day gets its own log file name.
            string szDate = String.Format("{0:dd-MM-yy}", DateTime.Now);
            // Logging
            m_szHCPath = CEvvoFenFunctions.GetHCInstallationPath();
            m_bLogEnabled = CEvvoFenFunctions.IsHCLogEnabled(HC_MODULE_NAME);

            // The chained assignment overwrites m_szHCPath with the full log file path, "<install
            // path>\Logs\HCMail-dd-MM-yy.xml", so after this line the field no longer holds the
            // install folder.
            m_Logger.LoggingDetails.szLogFilePath = m_szHCPath = m_szHCPath + "\\" + HC_LOG_DIR + "\\" + HC_MODULE_NAME + "-" + szDate + ".xml";
            m_Logger.LoggingDetails.szModuleName = HC_MODULE_NAME;
            m_Logger.LoggingDetails.szModuleDecriptiveName = "HCMail.RemoteExchange";
            m_Logger.m_bLogEnabled = m_bLogEnabled;
            // Runs only after the path, module names and enabled flag are set, because the log
            // setup reads those details.
            m_Logger.InitializeLog();

            // m_szDC is still empty here, so the session starts with no domain controller;
            // assigning the property later updates both this object and the session.
            m_PowerShell.DomainController = this.DomainController;
        }


        // Destructor
        ~RemoteExchange()
        {
            // Runs as a finalizer, where no caller can receive an exception, so any failure during
            // dispose is only kept in the error field.
            try
            {
                if (m_PowerShell != null)
                    m_PowerShell.Dispose();
 
            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }
        }   

        /// <summary>
        /// Error msg if you get false from any method
        /// </summary>
        public string ErrorReason
        {
            get
            {
                return m_szErrorMsg;
            }
        }

        /// <summary>
        /// Set this property befor calling any methood to
        /// work o that DC.
        /// </summary>
        public string DomainController
        {
            get
            {
                return m_szDC;
            }
            set
            {
                // Null or empty values are ignored, so once a domain controller is set it cannot
                // be cleared through this property.
                if (!string.IsNullOrEmpty(value))
                {
                    m_szDC = value;
                    // For example, "dc'1" becomes " -DomainController 'dc''1' ", keeping the quote
                    // inside the PowerShell literal.
                    m_szDCParam = " -DomainController '" + EscapePSString(m_szDC) + "' ";
                    m_PowerShell.DomainController = m_szDC;
                }
            }
        }

        /// <summary>
        /// Escapes a value to be placed inside a single quoted PowerShell string
        /// </summary>
        /// <param name="szValue"></param>
        /// <returns></returns>
        private static string EscapePSString(string szValue)
        {
            // Null and empty input come back unchanged, so callers may pass either.
            if (string.IsNullOrEmpty(szValue))
                return szValue;
            // Inside a single-quoted PowerShell string only a doubled quote stands for a quote,
            // e.g. O'Neil becomes O''Neil.
            return szValue.Replace("'", "''");
        }

        /// <summary>
        /// Escapes a value to be placed inside a single quoted filter value
        /// which itself is inside a double quoted PowerShell string
        /// </summary>
        /// <param name="szValue"></param>
        /// <returns></returns>
        private static string EscapePSFilterValue(string szValue)
        {
            if (string.IsNullOrEmpty(szValue))
                return szValue;
            // Two quoting layers are handled: backtick, $ and " are escaped for the outer
            // double-quoted string, and ' is doubled for the inner single-quoted filter value.
            // Backticks are escaped first so the backticks added for $ and " are not doubled
            // again; "a$b" becomes "a`$b".
            return szValue.Replace("`", "``").Replace("$", "`$").Replace("\"", "`\"").Replace("'", "''");
        }


        /// <summary>
        /// To check whether the rpsHost is accessible or not
        /// </summary>
        /// <returns></returns>
        public Boolean CheckConnectivity()
        {
            Boolean bReturn = false;
            int nLastError = 0;
            string szErrorDescription = "";
            // The "0000000" format pads to at least seven digits, so this eight-digit code prints
            // unchanged as 72300090.
            int nActionStatus = 72300090;
            try
            {
                m_Logger.AddMainMethod("CheckConnectivity");
                m_Logger.AddMainMethodArgument("AdminUser", m_szUser);
                m_Logger.AddMainMethodArgument("RpsHost", m_szRpsHost);
                m_Logger.AddProperty("DC", m_szDC);                
                //
                m_Logger.AddSubMethod("ChecRpsServerConnectivity");
                // Success ends both the sub-method and main method entries here; every other path
                // ends them in the failure block below.
                if (m_PowerShell.CheckRpsServerConnectivity() == true)
                {
                    bReturn = true;
                    m_Logger.EndSubMethod("True", "0", "Action successfully performed");                 
                    m_Logger.EndMainMethod("True", "0", "72300001", "Operation Completed Succesfully");
                }
                // Taken from the session on success and failure alike, so ErrorReason mirrors the
                // session's own message.
                m_szErrorMsg = m_PowerShell.ErrorMsg;
            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }
            if (bReturn == false)
            {
                // Reads the last Win32 error of the calling thread, set by the most recent
                // platform call that records it, and turns it into text for the log.
                nLastError = Helper.GetLastError();
                szErrorDescription = Helper.GetErrorDescription(nLastError);
                m_Logger.EndSubMethod("False", "0", m_szErrorMsg);
                m_Logger.EndMainMethod("False", nLastError.ToString(), nActionStatus.ToString("0000000"), szErrorDescription);
            }
            return bReturn;
        }

        /// <summary>
        /// Writes the collected log and then disposes the session, so it belongs after the last
        /// remote operation on this instance.
        /// </summary>
        public void CommitLog()
        {
            try
            {
                m_Logger.CommitLogging();
                if (m_PowerShell != null)
                    m_PowerShell.Dispose();
                
            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }
         }   

        /// <summary>
        /// When you create a new Org, to bring the mailboxes
        /// of its OU to that Org
        /// </summary>
        /// <param name="szMailDomainName"></param>
        /// <param name="szOrgOU"></param>
        /// <param name="szOrgName"></param>
        /// <returns></returns>
        public short ImportMailboxes(string szMailDomainName, string szOrgOU, string szOrgName)
        {
            short sReturn = 0;
            int nLastError = 0;
            string szErrorDescription = "";

            
            ICollection<PSObject> PSObjxCollection = null;
            string szName = string.Empty;
            string szeMailID = string.Empty;
            string szDN = string.Empty;

            m_szErrorMsg = "";
            // The helper is bound to the organization name and the current domain controller; a
            // domain controller set after this point does not reach it.
            HCOrgUnit AD = new HCOrgUnit(szOrgName, m_szDC);


            m_Logger.AddMainMethod("ImportMailboxes");

            m_Logger.AddMainMethodArgument("MailDomain", szMailDomainName);
            m_Logger.AddMainMethodArgument("OrgOU", szOrgOU);
            m_Logger.AddProperty("DC", m_szDC);

            try
            {
                // The OU is escaped for single quotes, and the DC suffix is empty when no domain
                // controller was set.
                string szCmd = @"get-mailbox -ResultSize 'Unlimited'  -OrganizationalUnit '" + EscapePSString(szOrgOU) + "'" + m_szDCParam;
                if (m_PowerShell.InitializeRemotePowerShellEx(m_szUser, m_szPassword, m_szRpsHost) == true)
                {
                    PSObjxCollection = m_PowerShell.RunScript(szCmd);

                    // A null result skips the loop and leaves the return value at 0.
                    if ((PSObjxCollection != null) && (PSObjxCollection.Count >= 0))
                    {                        
                        foreach (PSObject obj in PSObjxCollection)
                        {
                            szName = ((obj.Properties["Name"]).Value).ToString();
                            szeMailID = ((obj.Properties["PrimarySmtpAddress"]).Value).ToString();
                            szDN = ((obj.Properties["DistinguishedName"]).Value).ToString();                          

                            // Set the Exchange Attributes using ADSI
                            m_Logger.AddSubMethod("SetHCExchangeAttributes");
                            m_Logger.AddSubMethodArgument("Name", szeMailID);
                            // sReturn is overwritten for each mailbox, so the result reflects only
                            // the last mailbox processed; an empty list leaves it at 0 and the
                            // method reports failure.
                            if (AD.SetHCExchangeMailboxAttributes(szDN, szOrgName, szeMailID) == true)
                            {
                                m_Logger.EndSubMethod("True", "0", "Completed successfully");
                                sReturn = 1; // true
                            }
                            else
                            {                                
                                m_szErrorMsg = AD.ErrorAD;
                                m_Logger.EndSubMethod("False", "0", m_szErrorMsg);
                                sReturn = 0; // false
                            }
                        }
                        if (sReturn == 1)
                        {
                            // The count is of all mailboxes returned by the query, including any
                            // whose attribute update failed earlier in the loop.
                            m_szErrorMsg = PSObjxCollection.Count.ToString() + " users imported successfully.";
                            m_Logger.EndMainMethod("True", "0", "72300001", m_szErrorMsg);
                        }
                    }

                }
                // Only an empty message is replaced by the session message, so the count text or a
                // directory error set above is kept.
                if (m_szErrorMsg == "")
                {
                    m_szErrorMsg = m_PowerShell.ErrorMsg;
                }
            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }

            // Closes a sub-method entry on every failure path; when the directory step failed, the
            // entry for the last mailbox was already ended in the loop.
            if (sReturn == 0)
            {
                nLastError = Helper.GetLastError();
                szErrorDescription = Helper.GetErrorDescription(nLastError);
                m_Logger.EndSubMethod("False", nLastError.ToString(), m_szErrorMsg);
                m_Logger.EndMainMethod("False", "0", "72300020", szErrorDescription);
            }
            return sReturn;
        }


        /// <summary>
        /// When you create a new Org, to bring the DistributionGroups
        /// of the mail domain to that Org
        /// </summary>
        /// <param name="szMailDomainName"></param>
        /// <param name="szOrgName"></param>
        /// <returns></returns>
        public short ImportDistributionGroups(string szMailDomainName, string szOrgName)
        {
            short sReturn = 0;
            int nLastError = 0;
            string szErrorDescription = "";

            ICollection<PSObject> PSObjxCollection = null;
            string szName = string.Empty;
            string szeMailID = string.Empty;
            string szDN = string.Empty;

            HCOrgUnit AD = new HCOrgUnit(szOrgName, m_szDC);

            m_Logger.AddMainMethod("ImportDistributionGroups");

            m_Logger.AddMainMethodArgument("MailDomain", szMailDomainName);
            m_Logger.AddProperty("DC", m_szDC);
            
            try
            {
                // For the domain example.com this yields get-DistributionGroup -ResultSize
                // 'Unlimited' -filter "WindowsEmailAddress -like '*@example.com'" followed by the
                // DC suffix.
                string szCmd = @"get-DistributionGroup -ResultSize 'Unlimited'  -filter ""WindowsEmailAddress -like '*@" + EscapePSFilterValue(szMailDomainName) + @"'""" + m_szDCParam;
                if (m_PowerShell.InitializeRemotePowerShellEx(m_szUser, m_szPassword, m_szRpsHost) == true)
                {
                    PSObjxCollection = m_PowerShell.RunScript(szCmd);
                    // Cleared after the query so that the session message is only picked up below
                    // when the import fails.
                    m_szErrorMsg = "";
                    if ((PSObjxCollection != null) && (PSObjxCollection.Count >= 0))
                    {
                        
                        foreach (PSObject obj in PSObjxCollection)
                        {
                            szName = ((obj.Properties["Name"]).Value).ToString();
                            szeMailID = ((obj.Properties["PrimarySmtpAddress"]).Value).ToString();
                            szDN = ((obj.Properties["DistinguishedName"]).Value).ToString();

                            // Turns off the address policy for each group before its directory
                            // attributes are written; the return value of this command does not
                            // affect the loop or the result.
                            szCmd = "Set-DistributionGroup '" + EscapePSString(szeMailID) + "' -EmailAddressPolicyEnabled $false " + m_szDCParam;

                            m_PowerShell.ExcecutePSCommand(szCmd);

                            m_Logger.AddSubMethod("SetHCExchangeDGAttributes");
                            m_Logger.AddSubMethodArgument("Name", szeMailID);

                            if (AD.SetHCExchangeDGAttributes(szDN, szOrgName, szeMailID) == true)
                            {
                                m_Logger.EndSubMethod("True", "0", "Completed successfully");

                                m_Logger.AddSubMethod("RenameList"); 
                                m_Logger.AddSubMethodArgument("Name", szName);
                                m_Logger.AddSubMethodArgument("NewName", szeMailID);

                                // The rename runs only after the attributes were set, and gives
                                // the group its primary SMTP address as the new name.
                                if (AD.RenameList(szName, szDN, szeMailID) == true)
                                    m_Logger.EndSubMethod("True", "0", "Completed successfully");
                                else
                                    m_Logger.EndSubMethod("False", "0", AD.ErrorAD);
                            }
                            else
                            {
                                m_Logger.EndSubMethod("False", "0", AD.ErrorAD);
                            }
                            
                        }
                        // Success depends only on the query returning a collection; failures of
                        // single groups are logged but do not change the result.
                        sReturn = 1; // true
                         m_szErrorMsg = PSObjxCollection.Count.ToString() + " distribution groups imported successfully.";
                        m_Logger.EndMainMethod("True", "0", "72300001", m_szErrorMsg);
                    }
                }
                // The PowerShell message is taken only when the import failed; a success keeps
                // the count message set above.
                if (sReturn == 0)
                {
                    m_szErrorMsg = m_PowerShell.ErrorMsg;
                }
            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }
            if (sReturn == 0)
            {
                nLastError = Helper.GetLastError();
                szErrorDescription = Helper.GetErrorDescription(nLastError);
                m_Logger.EndSubMethod("False", nLastError.ToString(), m_szErrorMsg);
                m_Logger.EndMainMethod("False", "0", "72300020", szErrorDescription);
            }
            
            return sReturn;
        }

        /// <summary>
        /// Does not log or set the error field, and any exception from the helper reaches the
        /// caller. The helper is built from the OU here, where the import methods pass the
        /// organization name.
        /// </summary>
        public void SetUPNSuffix(string szMailDomainName, string szOrgOU)
        {
            HCOrgUnit AD = new HCOrgUnit(szOrgOU, m_szDC);
            AD.SetUPNSuffix(szMailDomainName, szOrgOU, m_szUser, m_szPassword);
        }

       /// <summary>
        /// Move users to org organizational unit
       /// </summary>
       /// <param name="szMailDomainName"></param>
       /// <param name="szOrgOU"></param>
       /// <returns></returns>
        public short MoveUsersToOrgOU(string szMailDomainName, string szOrgOU)
        {
            short sReturn = 0;
            int nLastError = 0;
            string szErrorDescription = "";

             HCOrgUnit AD = new HCOrgUnit(szOrgOU, m_szDC);

            // The log entry name differs from the method name; anything reading the log sees
            // "MoveUsersToDomainOU".
            m_Logger.AddMainMethod("MoveUsersToDomainOU");
            m_Logger.AddMainMethodArgument("MailDomain", szMailDomainName);
            m_Logger.AddProperty("DC", m_szDC);

            m_Logger.AddSubMethod("MoveExchangeUsers");
            m_Logger.AddSubMethodArgument("MailDomain", szMailDomainName);
           try
            {
                if (AD.MoveExchangeUsers(szMailDomainName, szOrgOU))
                {
                    sReturn = 1;
                    m_Logger.EndSubMethod("True", "0", AD.ErrorAD);
                    m_Logger.EndMainMethod("True", "0", "72300001", "Operation Completed Succesfully");
                }
                // The helper's message is copied on success and failure, so ErrorReason may hold
                // text even when 1 is returned.
                m_szErrorMsg = AD.ErrorAD;

            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }
            if (sReturn == 0)
            {
                nLastError = Helper.GetLastError();
                szErrorDescription = Helper.GetErrorDescription(nLastError);
                m_Logger.EndSubMethod("False", nLastError.ToString(), m_szErrorMsg);
                m_Logger.EndMainMethod("False", "0", "72300020", szErrorDescription);
            }
            return sReturn;           
        }

        /// <summary>
        /// Move groups to org organizational unit
        /// </summary>
        /// <param name="szMailDomainName"></param>
        /// <param name="szOrgOU"></param>
        /// <returns></returns>
        public short MoveGroupsToOrgOU(string szMailDomainName, string szOrgOU)
        {
            short sReturn = 0;
            int nLastError = 0;
            string szErrorDescription = "";

            HCOrgUnit AD = new HCOrgUnit(szOrgOU, m_szDC);

            m_Logger.AddMainMethod("MoveGroupsToDomainOU");
            m_Logger.AddMainMethodArgument("MailDomain", szMailDomainName);
            m_Logger.AddProperty("DC", m_szDC);

            m_Logger.AddSubMethod("MoveExchangeGroups");
            m_Logger.AddSubMethodArgument("MailDomain", szMailDomainName);
            try
            {
                // Same pattern as moving users: the helper does the work and its message becomes
                // ErrorReason.
                if (AD.MoveExchangeGroups(szMailDomainName, szOrgOU))
                {
                    sReturn = 1;
                    m_Logger.EndSubMethod("True", "0", AD.ErrorAD);
                    m_Logger.EndMainMethod("True", "0", "72300001", "Operation Completed Succesfully");
                }
                m_szErrorMsg = AD.ErrorAD;

            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }
            if (sReturn == 0)
            {
                nLastError = Helper.GetLastError();
                szErrorDescription = Helper.GetErrorDescription(nLastError);
                m_Logger.EndSubMethod("False", nLastError.ToString(), m_szErrorMsg);
                m_Logger.EndMainMethod("False", "0", "72300020", szErrorDescription);
            }
            return sReturn;
        }


        /// <summary>
        /// Add the users to the default security group of the Organization
        /// </summary>
        /// <param name="szMailDomainName"></param>
        /// <param name="szOrgName"></param>
        /// <param name="szOrgOU"></param>
        /// <returns></returns>
        public short AddUsersToOrgGroup(string szMailDomainName, string szOrgName, string szOrgOU)
        {
            short sReturn = 0;
            int nLastError = 0;
            string szErrorDescription = "";

            HCOrgUnit AD = new HCOrgUnit(szOrgOU, m_szDC);

            m_Logger.AddMainMethod("AddUsersToDomainGroup");
            m_Logger.AddMainMethodArgument("MailDomain", szMailDomainName);
            m_Logger.AddProperty("DC", m_szDC);

            m_Logger.AddSubMethod("AddUsersToDefaultSecGroup");
            m_Logger.AddSubMethodArgument("MailDomain", szMailDomainName);
            try
            {
                // The helper gets the mail domain, organization name and OU to find the users and
                // the organization's default security group.
                if (AD.AddUsersToDefaultSecGroup(szMailDomainName, szOrgName, szOrgOU))
                {
                    sReturn = 1;
                    m_Logger.EndSubMethod("True", "0", AD.ErrorAD);
                    m_Logger.EndMainMethod("True", "0", "72300001", "Operation Completed Succesfully");

                }
                m_szErrorMsg = AD.ErrorAD;

            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
             }
            if (sReturn == 0)
            {
                nLastError = Helper.GetLastError();
                szErrorDescription = Helper.GetErrorDescription(nLastError);
                m_Logger.EndSubMethod("False", nLastError.ToString(), m_szErrorMsg);
                m_Logger.EndMainMethod("False", "0", "72300020", szErrorDescription);
            }
            return sReturn;
        }
        

        /// <summary>
        /// Set Mailboxes to org ABP
        /// </summary>
        /// <param name="szOrgName"></param>
        /// <param name="szOrgOU"></param>
        /// <returns></returns>
        public short SetMailboxesABP(string szOrgName, string szOrgOU)
        {
            short sReturn = 0;
            int nLastError = 0;
            string szErrorDescription = "";
            // One pipeline gives every mailbox in the OU the policy named after the organization,
            // e.g. Org1 gives 'Org1_ABP', and sets its offline address book to $null; the DC
            // suffix is added to both cmdlets.
            String szCmd = "Get-mailbox -ResultSize 'Unlimited'  -OrganizationalUnit '" + EscapePSString(szOrgOU) + "' "
                                + m_szDCParam + @"| Set-Mailbox -AddressBookPolicy '" + EscapePSString(szOrgName) + "_ABP' -OfflineAddressBook $null " + m_szDCParam;


            m_Logger.AddMainMethod("SetMailboxesABP");
            m_Logger.AddMainMethodArgument("OrgName", szOrgName);
            m_Logger.AddProperty("DC", m_szDC);

            m_Logger.AddSubMethod("ExcecutePSCommand");
            m_Logger.AddSubMethodArgument("Cmd", szCmd);
            try
            {
                // Unlike the import methods, this does not call InitializeRemotePowerShellEx first
                // and relies on the session's command call alone.
                if (m_PowerShell.ExcecutePSCommand(szCmd) == true)
                {
                    sReturn = 1;
                    m_Logger.EndSubMethod("True", "0", m_PowerShell.ErrorMsg);
                    m_Logger.EndMainMethod("True", "0", "72300001", "Operation Completed Succesfully");
                }
                m_szErrorMsg = m_PowerShell.ErrorMsg;
            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }

            if (sReturn == 0)
            {
                nLastError = Helper.GetLastError();
                szErrorDescription = Helper.GetErrorDescription(nLastError);
                m_Logger.EndSubMethod("False", nLastError.ToString(), m_szErrorMsg);
                m_Logger.EndMainMethod("False", "0", "72300020", szErrorDescription);
            }
            return sReturn;
        }

        /// <summary>
        /// To Check whether the Virtual Organization exists as a part of the Default Organization
        /// </summary>
        /// <param name="szOrgName"></param>
        /// <returns></returns>
        public short CheckVirtualOrganizationExists(string szOrgName)
        {
            short sReturn = 0;
            string szErrorDescription = string.Empty;
            // Names are derived by suffix, e.g. Org1 gives Org1_GAL, Org1_AL and Org1_OAB.
            string szGALName = szOrgName + "_GAL";
            string szALName = szOrgName + "_AL";
            string szOABName = szOrgName + "_OAB";

            m_Logger.AddMainMethod("CheckVirtualOrganizationExists");
            m_Logger.AddMainMethodArgument("OrgName", szOrgName);
            m_Logger.AddProperty("DC", m_szDC);

            try
            {
                m_Logger.AddSubMethod("CheckGALExists");
                m_Logger.AddSubMethodArgument("Name", szGALName);
                // The checks are nested, so a missing GAL skips the other two; all three must
                // exist for a return of 1, and the numeric argument differs for each list.
                if (m_PowerShell.CheckAddressListExists(szGALName, 1) == true)
                {
                    m_Logger.EndSubMethod("True", "0", "Action successfully performed");

                    m_Logger.AddSubMethod("CheckALExists");
                    m_Logger.AddSubMethodArgument("Name", szALName);
                    if (m_PowerShell.CheckAddressListExists(szALName, 2) == true)
                    {
                        m_Logger.EndSubMethod("True", "0", "Action successfully performed");

                        m_Logger.AddSubMethod("CheckOABExists");
                        m_Logger.AddSubMethodArgument("Name", szOABName);
                        if (m_PowerShell.CheckAddressListExists(szOABName, 3) == true)
                        {
                            sReturn = 1;
                            m_Logger.EndSubMethod("True", "0", "Action successfully performed");

                            m_Logger.EndMainMethod("True", "0", "72300111", "Operation Completed Succesfully");
                        }
                    }
                    // Set whether or not the AL and OAB checks passed, so the message reflects the
                    // last check run.
                    m_szErrorMsg = m_PowerShell.ErrorMsg;
                }
                else
                {
                    m_szErrorMsg = m_PowerShell.ErrorMsg;
                }                  
            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }

            // This method's success and failure status codes, 72300111 and 72300121, differ from
            // the 72300001 and 72300020 used elsewhere.
            if (sReturn == 0)
            {
                szErrorDescription = Helper.GetErrorDescription(Helper.GetLastError());
                m_Logger.EndSubMethod("False", "0", m_szErrorMsg);
                m_Logger.EndMainMethod("False", "0", "72300121", szErrorDescription);
            }

            return sReturn;
        }
        /// <summary>
        /// Updates the domain specific offline address lists
        /// </summary>
        /// <param name="szMailDomainName">Name of the domain lists need to be updated</param>
        /// <returns>bool - true/false</returns>
        public bool UpdateDomainAddressLists(string szMailDomainName)
        {
            string szCmd = "";
            bool bReturn = false;
            m_szErrorMsg = "";

            // Rebuilt from the property so the suffix matches the current domain controller, in
            // the same form the property setter writes.
            if ( !string.IsNullOrEmpty(DomainController))
                m_szDCParam = " -DomainController '" + EscapePSString(DomainController) + "' ";
            
            try
            {
                // The lists are refreshed in the order AL, OAB, GAL; for domain d this updates
                // d_AL, then d_OAB, then d_GAL.
                szCmd = @"Update-AddressList '" + EscapePSString(szMailDomainName) + "_AL'" + m_szDCParam;

                bReturn = m_PowerShell.ExcecutePSCommand(szCmd);
                m_szErrorMsg = m_PowerShell.ErrorMsg;
                // Stops at the first failed update so later lists are not refreshed, and the
                // session message of that step stays in ErrorReason.
                if (bReturn == false)
                    return bReturn;

                szCmd = "Update-OfflineAddressBook '" + EscapePSString(szMailDomainName) + "_OAB'" + m_szDCParam;

                bReturn = m_PowerShell.ExcecutePSCommand(szCmd);
                m_szErrorMsg = m_PowerShell.ErrorMsg;

                if (bReturn == false)
                    return bReturn;

                szCmd = "Update-GlobalAddressList '" + EscapePSString(szMailDomainName) + "_GAL'" + m_szDCParam;

                bReturn = m_PowerShell.ExcecutePSCommand(szCmd);
                m_szErrorMsg = m_PowerShell.ErrorMsg;
            }
            catch (Exception e)
            {
                m_szErrorMsg = e.Message;
            }

            // Returns the result of the last command run; after an exception it is the value from
            // the last command that finished, or false if none did. This method writes no log
            // entries.
            return bReturn;
        }
    }
}
