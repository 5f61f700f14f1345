using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.DirectoryServices;
using System.Security.Cryptography.X509Certificates;
using ImportExchangeOrganization;

namespace SyreTra
{
    /// <summary>
    /// RPS = Remote Powershell
    /// </summary>
    class HCRemotePowerShell:ExchangeBase
    {
        HCRemotePowerShellEngine m_PowerShellEngine;
        String m_szError, m_szRpsHost, m_szUser, m_szPassword;

        public string DomainController
        {
            get { return this.m_szDC; }
            set 
            { 
                this.m_szDC = value;
                if (!String.IsNullOrEmpty(this.m_szDC))
                {
                    // Appended verbatim to script strings, so the value is quote-escaped to keep
                    // it inside its single-quoted literal.
                    m_szDCParam = " -DomainController '" + EscapeSingleQuoted(this.m_szDC) + "' ";
                }
                else
                {
                    // A cleared DC is dropped from the scripts, as the cmdlet helpers drop it.
                    m_szDCParam = "";
                }
            }
        }

        /// <summary>
        /// Doubles every single-quote character so the value can be placed inside a single-quoted script string.
        /// </summary>
        /// <param name="szValue"></param>
        /// <returns></returns>
        private static String EscapeSingleQuoted(String szValue)
        {
            // PowerShell treats the typographic single quotes as quote characters too, so each one
            // is doubled just like the ASCII quote. For example, O'Brien becomes O''Brien.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char ch in szValue)
            {
                sb.Append(ch);
                if (ch == '\'' || ch == '\u2018' || ch == '\u2019' || ch == '\u201A' || ch == '\u201B')
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        public String ErrorMsg
        {
            get { return m_szError; }
        }
        /// <summary>
        /// Constructors:
        /// takes in Host information:
        /// Host: RPS Hostname
        /// Username: RPS User account
        /// Password: password for RPS user account
        /// *** Please not that function does NOT create runspace upon initialization, this is to be done next.
        /// </summary>
        /// <param name="szHost"></param>
        public HCRemotePowerShell(String szHost, String szUser, String szPwd)
        {
            m_szError = "";
            m_szRpsHost = szHost;
            m_szUser = szUser;
            m_szPassword = szPwd;
        }

        /// <summary>
        /// Uses an engine supplied by the caller. Dispose() on this object also disposes that
        /// engine.
        /// </summary>
        public HCRemotePowerShell(HCRemotePowerShellEngine pe)
        {
            m_PowerShellEngine = pe;
            m_szError = "";
        }

        //Destructor
        ~HCRemotePowerShell()
        {
            try
            {
                this.Dispose();
            }
            catch (Exception e)
            {
                m_szError = e.Message;
            }
        }

        /// <summary>
        /// used to initiate communications with the RPS server, this is used as 
        /// a helper function to trigger ssl errors and require manual intervention, prior 
        /// to importing mailboxes. 
        /// </summary>
        /// <returns>True if successful</returns>
        public Boolean CheckRpsServerConnectivity()
        {
            // Connectivity counts as proven only when at least one global address list comes back.
            // An empty result returns false even without an error.
            ICollection<PSObject> objectList;

            Boolean retVal = false;

            m_szError = "";
            Command cmd = GetCommand("Get-GlobalAddressList");
            if(InitializeRemotePowerShellEx(m_szUser, m_szPassword, m_szRpsHost))
            {
                objectList = RunCommand(cmd);
                if (objectList != null && objectList.Count > 0)
                {
                    retVal = true;
                    m_szError = "Retrieved " + objectList.Count.ToString() + " global address lists.";
                }
            }
            return retVal;
        }

        /// <summary>
        /// call Dispose() to improve run space performance
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_PowerShellEngine != null)
                {
                    m_PowerShellEngine.Dispose(); 
                    m_PowerShellEngine = null;
                }
            }
            catch (Exception e)
            {
                m_szError = e.Message;
            }
        }
        /// <summary>
        /// RunSpaces are the contex in which powershell commandlets are executed, they can be thought of
        /// as ephemeral consoles in which to execute commands and scripts. 
        /// *** This will create a runspace on a RPS host, 
        /// if successful will return true
        /// </summary>
        /// <param name="szUser"></param>
        /// <param name="szPwd"></param>
        /// <returns></returns>
        public Boolean InitializeRemotePowerShell(String szUser, String szPwd, String szHostName)
        {
            // Requires an engine to exist already; the constructor that takes a host does not
            // create one.
            if (m_PowerShellEngine.InitializeRemoteRunspace(szUser, szPwd, szHostName))
            {
                return true;
            }
            m_szError = m_PowerShellEngine.ErrorMsg;
            return false;
        }

        /// <summary>
        /// improve performance
        /// 1.	The first positively assigned Exchange server that is reachable is to be used as a target for all powershell scripts and cmdlets
		///     Except those creating runspaces.
        /// </summary>
        /// <param name="szUser"></param>
        /// <param name="szPwd"></param>
        /// <param name="szHostName">A reachable Exchange server name in target Exchange Organization</param>
        /// <returns></returns>
        public Boolean InitializeRemotePowerShellEx(String szUser, String szPwd, String szHostName)
        {
            // Creates and connects the engine once; a failed connect releases and drops it, so the
            // next call connects again. Later calls return true without checking whether the user
            // or host arguments differ from the stored ones.
            if (m_PowerShellEngine == null)
            {
                m_szUser = szUser;
                m_szPassword = szPwd;
                m_szRpsHost = szHostName;

                // The credentials are stored before connecting, so later calls made with the
                // stored fields reuse the same target.
                m_PowerShellEngine = new HCRemotePowerShellEngine();

                if (m_PowerShellEngine.InitializeRemoteRunspace(szUser, szPwd, szHostName))
                {
                    return true;
                }
                m_szError = m_PowerShellEngine.ErrorMsg;
                m_PowerShellEngine.Dispose();
                m_PowerShellEngine = null;
                return false;
            }           
            return true;
        }

        /// <summary>
        /// Variant of InitialRunspace override statement, this one takes in HCRemotePowerShellEngine object.
        /// </summary>
        /// <param name="szUser"></param>
        /// <param name="szPwd"></param>
        /// <param name="szHostName"></param>
        /// <param name="PowerShellEngine"></param>
        /// <returns></returns>
        public Boolean InitializeRemotePowerShell(String szUser, String szPwd, String szHostName, HCRemotePowerShellEngine PowerShellEngine)
        {
            if (PowerShellEngine.InitializeRemoteRunspace(szUser, szPwd, szHostName))
            {
                return true;
            }
            m_szError = PowerShellEngine.ErrorMsg;
            return false;
        }
        /// <summary>
        /// Used for initial AD account import from the Exchange server. 
        /// With the advent of Exchange 2010, these functions should no longer be used, but are 
        /// present for backwards compatibility.
        /// </summary>
        /// <returns></returns>
        public Boolean ImportAllMailboxes(String szMailDomainName, String szMailboxDatabase)
        {
            // For each mailbox whose WindowsEmailAddress ends in "@" plus the domain, this sets
            // the alias, CustomAttribute2, WindowsEmailAddress and OAB, then sets the UPN and
            // Name. Every change and its result goes to a log. It returns false only when the
            // query itself fails or the connection cannot be made.
            ICollection<PSObject> objectList;
            IList errors = null;
            PipelineReader<Object> output;
            String szPrimaryMail="", szDatabaseName="";
            String szAlias = "", szName = "";
            String szOABName = szMailDomainName + "_OAB";

            // The domain is spliced unescaped into the -filter script text. Restricting it to
            // letters, digits, '.' and '-' keeps it from breaking out of the quoted filter. An
            // empty domain skips this check.
            if (!String.IsNullOrEmpty(szMailDomainName))
            {
                foreach (char ch in szMailDomainName)
                {
                    if (!Char.IsLetterOrDigit(ch) && ch != '.' && ch != '-')
                    {
                        m_szError = "Invalid mail domain name: " + szMailDomainName;
                        return false;
                    }
                }
            }

            String szLogFilePath = EvriDor.CEvvoFenFunctions.GetHCInstallationPath();
            String szLogFile = "";
            if (!String.IsNullOrEmpty(szLogFilePath))
            {
                // A yyyyMMdd_HHmmss stamp gives each run its own log file. When the installation
                // path is empty, an empty file name is passed to the logger.
                szLogFile = szLogFilePath + @"\Logs\ImportAllMailboxes" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
            }

            TextLogger textLogger = new TextLogger(szLogFile, "Import-Exchange-Mailboxes", true);          

            // The filter is a double-quoted string holding a single-quoted pattern, so a domain of
            // contoso.com yields -like '*@contoso.com'. ResultSize Unlimited returns every mailbox
            // instead of the default page.
            String szAction = @"get-mailbox -ResultSize 'Unlimited'  -filter ""WindowsEmailAddress -like '*@" + szMailDomainName + @"'""" + this.m_szDCParam ;

            if(InitializeRemotePowerShellEx(m_szUser, m_szPassword, m_szRpsHost))
            {
                objectList = m_PowerShellEngine.RunspaceInvoke(szAction, out errors);
                m_szError = "";
                // Any error from the query aborts the whole import before any mailbox is changed.
                if (errors != null && errors.Count > 0)
                {
                    foreach (Object o in errors)
                    {
                        m_szError += o.ToString();
                    }
                    textLogger.Close();
                    return false;
                }
                m_szError = "";
                if (objectList != null && objectList.Count > 0)
                {
                    foreach (PSObject obj in objectList)
                    {
                        if (obj.Members["PrimarySmtpAddress"].Value != null)
                        {
                            szPrimaryMail = obj.Members["PrimarySmtpAddress"].Value.ToString();
                            szAlias = EvvoFenFunctions.Helper.GetIDFromEmail(szPrimaryMail);
                        }
                        if (obj.Members["Name"].Value != null)
                        {
                            szName = obj.Members["Name"].Value.ToString();
                        }
                        if (obj.Members["Database"].Value != null)
                        {
                            szDatabaseName = obj.Members["Database"].Value.ToString();
                        }
 
                        // Set the mailbox as part of the mail domain and with the associated AD group.
                        string[] arrayInputAttributes = new string[] { "Identity", "Alias", "CustomAttribute2", "WindowsEmailAddress", "OfflineAddressBook" };
                        // The logged values mirror the command parameters below, so the two lists
                        // must be kept in step. Given alias jsmith and domain contoso.com, the
                        // alias becomes jsmith_contoso.com and CustomAttribute2 becomes
                        // contoso.com.
                        string[] arrayInputValues = new string[] { szPrimaryMail, szAlias + "_" + szMailDomainName, szMailDomainName.ToLower(), szPrimaryMail, szOABName };
                        textLogger.AddAction("Set-Mailbox", arrayInputAttributes, arrayInputValues);

                        Command cmd = new Command("Set-Mailbox");
                        cmd.Parameters.Add("Identity", szPrimaryMail);
                        cmd.Parameters.Add("Alias", szAlias + "_" + szMailDomainName);
                        // Disabling the address policy keeps Exchange from regenerating the
                        // addresses set here.
                        cmd.Parameters.Add("EmailAddressPolicyEnabled", false);
                        cmd.Parameters.Add("CustomAttribute2", szMailDomainName.ToLower());
                        cmd.Parameters.Add("WindowsEmailAddress", szPrimaryMail);
                        cmd.Parameters.Add("OfflineAddressBook", szOABName);

                        // The out reader here is the pipeline's error stream, so a non-zero count
                        // means the command reported errors, not that it returned output.
                        m_szError = "";
                        if (m_PowerShellEngine.PipelineInvoke(cmd, out output) == null)
                        {
                            m_szError = m_PowerShellEngine.ErrorMsg;
                        }
                        else if (output.Count > 0)
                        {
                            foreach (Object o in output.ReadToEnd())
                            {
                                m_szError += o.ToString();
                            }
                        }
                        else
                        {
                            m_szError = "Succeeded";
                        }
                        // One result line is logged per action, matching the AddAction just before
                        // it.
                        textLogger.AddResult(m_szError);

                        string[] sArrayInputAttributes = new string[] { "UserPrincipalName", "Name" };
                        string[] sArrayInputValues = new string[] { szAlias + "@" + szMailDomainName, szAlias };
                        // Specifying UPN and Name
                        textLogger.AddAction("Set-Mailbox", sArrayInputAttributes, sArrayInputValues);

                        cmd = null;
                        output = null;

                        cmd = new Command("Set-Mailbox");
                        cmd.Parameters.Add("Identity", szPrimaryMail);

                        // With an empty alias there is no usable UPN prefix, so the UPN is left
                        // unchanged.
                        if (szAlias != "")
                        {
                            cmd.Parameters.Add("UserPrincipalName", szAlias + "@" + szMailDomainName);
                        }

                        // The rename is skipped when the names differ only in case, so mailboxes
                        // already named after the alias are not renamed.
                        if (szName.ToLower() != szAlias.ToLower())
                        {
                            cmd.Parameters.Add("Name", szAlias);
                        }
                        
                        m_szError = "";
                        if (m_PowerShellEngine.PipelineInvoke(cmd, out output) == null)
                        {
                            m_szError = m_PowerShellEngine.ErrorMsg;
                        }
                        else if (output.Count > 0)
                        {
                            foreach (Object o in output.ReadToEnd())
                            {
                                m_szError += o.ToString();
                            }
                        }
                        else
                        {
                            m_szError = "Succeeded";
                        }
                        textLogger.AddResult(m_szError);

                        cmd = null;
                        output = null;
                    }
                    textLogger.Close();
                    // This summary replaces the per-mailbox results, so ErrorMsg reports only the
                    // count once the loop completes.
                    m_szError = "Retrieved " + objectList.Count.ToString() + " users in mail domain: " + szMailDomainName;
                }
                else if (objectList == null)
                {
                    m_szError = m_PowerShellEngine.ErrorMsg;
                    textLogger.Close();
                    return false;
                }
            }
            else
            {
                textLogger.Close();
                return false;
            }

            // Closing again after the loop's close does nothing.
            textLogger.Close();
            return true;
        }


        /// <summary>
        /// Runs script text and returns true only when no errors were reported and a result
        /// collection came back. Exceptions are caught and reported through ErrorMsg.
        /// </summary>
        public Boolean ExcecutePSCommand(String szPipelinedCmd)
        {
            m_szError = "";
            ICollection<PSObject> objectList;
            PipelineReader<Object> output;
            Boolean retVal = false;
            try
            {
                if (InitializeRemotePowerShellEx(m_szUser, m_szPassword, m_szRpsHost))
                {                   
                    objectList = m_PowerShellEngine.PipelineInvokePSScript(szPipelinedCmd, out output);
                   
                    m_szError = "";
                    if (output != null && output.Count > 0)
                    {
                        foreach (Object o in output.ReadToEnd())
                        {
                            m_szError += o.ToString();
                        }
                    }
                    else if (objectList == null)
                    {
                        m_szError = m_PowerShellEngine.ErrorMsg;
                        return false;
                    }
                    else
                    {
                        retVal = true;
                        m_szError = "Command executed successfully";
                    }
                }
            }
            catch (Exception e)
            {
                m_szError = e.Message;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the results even when errors were reported. Callers must check ErrorMsg, because
        /// a non-null return alone does not mean success.
        /// </summary>
        public ICollection<PSObject> RunCommand(Command cmd)
        {
            ICollection<PSObject> objectList;
            PipelineReader<Object> output;
            objectList = m_PowerShellEngine.PipelineInvoke(cmd, out output);

            m_szError = "";
            if (output != null && output.Count > 0)
            {
                foreach (Object o in output.ReadToEnd())
                {
                    m_szError += o.ToString();
                }
                // ErrorMsg keeps the error text here instead of the "Retrieved" summary.
                return objectList;
            }

            if (objectList != null)
            {
                m_szError = "Retrieved " + objectList.Count.ToString() + " objects";
            }
            else
            {
                m_szError = m_PowerShellEngine.ErrorMsg;
            }
            return objectList;
        }
        /// <summary>
        /// Variant of RunCommand that takes an object of type HCPowerShellEngine
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="PowerShellEngine"></param>
        /// <returns></returns>
        public ICollection<PSObject> RunCommand(Command cmd, HCPowerShellEngine PowerShellEngine)
        {
            ICollection<PSObject> objectList;
            PipelineReader<Object> output;

            objectList = PowerShellEngine.PipelineInvoke(cmd, out output);

            m_szError = "";
            if (output != null && output.Count > 0)
            {
                foreach (Object o in output.ReadToEnd())
                {
                    m_szError += o.ToString();
                }
                return objectList;
            }

            if (objectList != null)
            {
                m_szError = "Retrieved " + objectList.Count.ToString() + " objects";
            }
            else
            {
                m_szError = PowerShellEngine.ErrorMsg;
            }
            return objectList;
        }

        /// <summary>
        /// Used for Exchange 10,accept a PowerCommandObject, as opposed to a PowerCommand(used inExchange2007). 
        /// Enables execution of scripts containing piped commandlets. ie ":|" is used to combine commmands.
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        public ICollection<PSObject> RunCommand(Collection<Command> commands)
        {
            ICollection<PSObject> objectList;
            PipelineReader<Object> output;
            
            objectList = m_PowerShellEngine.PipelineInvoke(commands, out output);

            m_szError = "";
            if (output != null && output.Count > 0)
            {
                foreach (Object o in output.ReadToEnd())
                {
                    m_szError += o.ToString();
                }
                return objectList;
            }

            if (objectList != null)
            {
                m_szError = "Retrieved " + objectList.Count.ToString() + " objects";
            }
            else
            {
                m_szError = m_PowerShellEngine.ErrorMsg;
            }
            return objectList;
        }

        /// <summary>
        /// RunCommandEx returns true when the command runs without errors and returns a result collection, for example Set-Mailbox.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public Boolean RunCommandEx(Command cmd)
        {
            ICollection<PSObject> objectList;
            PipelineReader<Object> output;
            Boolean retVal = false;
            try
            {
                objectList = m_PowerShellEngine.PipelineInvoke(cmd, out output);

                m_szError = "";
                if (output != null && output.Count > 0)
                {
                    foreach (Object o in output.ReadToEnd())
                    {
                        m_szError += o.ToString();
                    }
                }
                else if (objectList != null)
                {
                    m_szError = "Retrieved " + objectList.Count.ToString() + " objects";
                    retVal = true;
                }
                else
                {
                    m_szError = m_PowerShellEngine.ErrorMsg;
                }
            }
            catch (Exception e)
            {
                m_szError = EvvoFenFunctions.Helper.FormatExceptionDetails(e);
            }
            return retVal;
        }

        /// <summary>
        /// RunCommandEx variant that takes an object of type HCPowerShellEngine
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="PowerShellEngine"></param>
        /// <returns></returns>
        public Boolean RunCommandEx(Command cmd, HCPowerShellEngine PowerShellEngine)
        {
            ICollection<PSObject> objectList;
            PipelineReader<Object> output;
            Boolean retVal = false;
            try
            {
                objectList = PowerShellEngine.PipelineInvoke(cmd, out output);

                m_szError = "";
                if (output != null && output.Count > 0)
                {
                    foreach (Object o in output.ReadToEnd())
                    {
                        m_szError += o.ToString();
                    }
                }
                else if (objectList != null)
                {
                    m_szError = "Retrieved " + objectList.Count.ToString() + " objects";
                    retVal = true;
                }
                else
                {
                    m_szError = PowerShellEngine.ErrorMsg;
                }
            }
            catch (Exception e)
            {
                m_szError = EvvoFenFunctions.Helper.FormatExceptionDetails(e);
            }
            return retVal;
        }

        /// <summary>
        /// Runs a command string and collects its errors together with the command text.
        /// </summary>
        /// <param name="szCmd"></param>
        /// <returns></returns>
        public ICollection<PSObject> RunCommand(String szCmd)
        {
            m_szError = "";
            ICollection<PSObject> objectList;

            IList errors = null;
            objectList = m_PowerShellEngine.RunspaceInvoke(szCmd, out errors);

            if (errors != null && errors.Count > 0)
            {
                foreach (Object o in errors)
                {
                    m_szError += "Error: "+o.ToString();
                }
                m_szError += "\nCommand: " + szCmd;
                return null;
            }

            if (objectList != null)
            {
                m_szError = "Retrieved " + objectList.Count.ToString() + " objects";
            }
            else
            {
                m_szError = m_PowerShellEngine.ErrorMsg;
            }
            return objectList;
        }
        /// <summary>
        /// Invokes a script, for example one with parameter -DomainController, through a pipeline.
        /// </summary>
        /// <param name="szCmd"></param>
        /// <returns></returns>
        public ICollection<PSObject> RunScript(string szCmd)
        {
            m_szError = "";
            ICollection<PSObject> objectList;
            PipelineReader<Object> output;
            objectList = m_PowerShellEngine.PipelineInvokePSScript(szCmd, out output);
            if (output != null && output.Count > 0)
            {
                foreach (Object o in output.ReadToEnd())
                {
                    m_szError += o.ToString();
                }
                m_szError += "Command: " + szCmd;
                return objectList;
            }
            if (objectList != null)
            {
                m_szError = "Retrieved " + objectList.Count.ToString() + " objects";
            }
            else
            {
                m_szError = m_PowerShellEngine.ErrorMsg;
            }
            return objectList;
        }

        /// <summary>
        /// used when the expected result set is small and can be contained in a PSObject itself.
        /// ie single user object, or tasks table containing all the tasks being performed.
        /// </summary>
        /// <param name="szCmd"></param>
        /// <returns></returns>
        public PSObject GetSingleObject(String szCmd)
        {
            ICollection<PSObject> objectList;
            PipelineReader<Object> output;
            PSObject obj=null;
            String szResult=string.Empty;
            
            m_szError = "";
            // An engine another call left connected is released before this one replaces it.
            if (m_PowerShellEngine != null)
            {
                m_PowerShellEngine.Dispose();
            }
            m_PowerShellEngine = new HCRemotePowerShellEngine();
            if(InitializeRemotePowerShell(m_szUser, m_szPassword, m_szRpsHost))
            {
                objectList = m_PowerShellEngine.PipelineInvokePSScript(szCmd, out output);
                
                if (output != null && output.Count > 0)
                {
                    foreach (Object o in output.ReadToEnd())
                    {
                        m_szError += o.ToString();
                    }
                }
                // Only the first result is kept and the rest are ignored. Null is returned when
                // nothing comes back or the connection fails.
                if (objectList != null && objectList.Count > 0)
                {
                    foreach (PSObject result in objectList)
                    {
                        obj = result;
                        break;
                    }
                }
                m_PowerShellEngine.Dispose();
                m_PowerShellEngine = null;
            }
            else
            {
                // A failed connect is released too, so the next call connects again.
                m_PowerShellEngine.Dispose();
                m_PowerShellEngine = null;
            }
            return obj;
        }

        

        /// <summary>
        /// get properties from PSObject
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="szProperty"></param>
        /// <returns>PSObject's the string of the property if exists; "" otherwise</returns>
        public string GetPSObjectProperty(PSObject obj, String szProperty)
        {
            // Returns "" both for a null value and for an empty one, so callers cannot tell the
            // two apart.
            String szValue = "";
            if (obj.Members[szProperty].Value != null)
            {
                szValue = obj.Members[szProperty].Value.ToString();
            }
            return szValue;
        }
        /// <summary>
        /// generic commandlet, shouldn't be used directly. use the 
        /// specific commandlet getters below
        /// </summary>
        /// <param name="szCommandName"></param>
        /// <returns></returns>
        private Command GetCommand(String szCommandName)
        {
            Command command = new Command(szCommandName);
            // DomainController is added only when one was set, which pins the cmdlet to that
            // server's view of the directory.
            if (m_szDC != "")
            {
                command.Parameters.Add("DomainController", m_szDC);
            }
            return command;
        }
        /// <summary>
        /// generic commandlet, shouldn't be used directly. use the 
        /// specific commandlet getters below
        /// *** specifies identity
        /// </summary>
        /// <param name="szCommandName"></param>
        /// <returns></returns>
        private Command GetCommand(String szCommandName, String szIdentity)
        {
            Command command = new Command(szCommandName);
            if (szIdentity != "")
            {
                command.Parameters.Add("identity", szIdentity);
            }
            if (m_szDC != "")
            {
                command.Parameters.Add("DomainController", m_szDC);
            }
            return command;
        }

        /// <summary>
        /// generic remove commandlet, 
        /// does not prompt when confirming remove of object.
        /// *** specifies identity
        /// </summary>
        /// <param name="szCommandName"></param>
        /// <returns></returns>
        private Command GetRemoveCommand(String szCommandName, String szIdentity)
        {
            Command command = new Command(szCommandName);
            if (szIdentity != "")
            {
                command.Parameters.Add("identity", szIdentity);
            }
            if (m_szDC != "")
            {
                command.Parameters.Add("DomainController", m_szDC);
            }
            // Confirm:$false suppresses the confirmation prompt, which a hosted runspace could not
            // answer.
            command.Parameters.Add("Confirm", false);
            return command;
        }

         

        /// <summary>
        /// used to check for existence of an address list
        /// nTypes are: 1=global, 2=address, 3=offline address book
        /// </summary>
        /// <param name="szName"></param>
        /// <param name="nType"></param>
        /// <returns></returns>
        public Boolean CheckAddressListExists(String szName, int nType)
        {
            // Returns true when at least one matching list is found. ErrorMsg then names the last
            // match returned.
            ICollection<PSObject> objectList;
            Command cmd=null;
            Boolean retVal = false;
            // Type is 1 for GAL; 2 for Address List, 3 for OAB
            if (nType == 1)
            {
                cmd = GetCommand("Get-GlobalAddressList", szName);
            }
            else if (nType == 2)
            {
                cmd = GetCommand("Get-AddressList", szName);
            }
            else if (nType == 3)
            {
                cmd = GetCommand("Get-OfflineAddressBook", szName);
            }
            try
            {
                if(InitializeRemotePowerShellEx(m_szUser, m_szPassword, m_szRpsHost))
                {
                    m_szError = "";
                    objectList = RunCommand(cmd);
                    if (objectList != null && objectList.Count > 0)
                    {
                        retVal = true;
                        foreach (PSObject obj in objectList)
                        {
                            if (obj.Members["Name"].Value != null)
                            {
                                m_szError = string.Format("Address List: {0} exist in Exchange Server", obj.Members["Name"].Value.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_szError = e.Message;
            }
            return retVal;
        }
    }
}
