/*
 * Opens a local runspace and connects it to the remote Exchange PowerShell endpoint on the given
 * host, so that Exchange cmdlets become available through one PowerShell object.
 * InitializeRemoteRunspace runs a fixed chain of steps: relax the process execution policy, create
 * a remote session with Basic authentication, store it in the variable $ra, then import it. Each
 * step swaps new commands into the same m_PowerShell object. After each remote-session step, any
 * error record stops the chain, and its text is appended to the base class's szError. The runspace
 * lives in the base class's myRunSpace and is released, together with m_PowerShell, by Dispose.
 */
using System;
using System.Net.Security;
using System.Xml.XPath;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management.Automation.Internal;
using System.Management.Automation.Remoting;

namespace SyreTra
{
    class HCRemotePowerShellEngine : HCPowerShellEngine, IDisposable
    {
        const string SHELL_URI = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
        /// <summary>
        /// Reused for every step and bound to myRunSpace; null before InitializeRemoteRunspace and
        /// after Dispose.
        /// </summary>
        PowerShell m_PowerShell;
        /// <summary>
        /// Holds the last object New-PSSession returned, or null if it returned none.
        /// </summary>
        private PSObject psSession;

        /// <summary>
        /// The finalizer calls Dispose(false), so no managed object is touched during finalization.
        /// </summary>
        ~HCRemotePowerShellEngine()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns true only if no step leaves an error record or throws; on failure the reason is
        /// in szError.
        /// </summary>
        public bool InitializeRemoteRunspace(string szUser, string szPwd, string szHostName)
        {
            bool Result = false;
            Console.WriteLine("Host Name " + szHostName);
            Uri connectionUri = new Uri(string.Format("https://{0}/PowerShell", szHostName));

            System.Security.SecureString secureString = EvvoFenFunctions.Helper.stringToSecureString(szPwd);
            PSCredential credential = new System.Management.Automation.PSCredential(szUser, secureString);
            try
            {

                // create default InitialSessionState to create Runspace from
                InitialSessionState iss = InitialSessionState.CreateDefault();

                iss.AuthorizationManager = new System.Management.Automation.AuthorizationManager("MyShellId");

                // create Runspace from sessionstate for powershell to use
                myRunSpace = RunspaceFactory.CreateRunspace(iss);
                // The runspace must be open before any command is invoked on it.
                myRunSpace.Open();

                // create powershell from runspace
                m_PowerShell = PowerShell.Create();
                m_PowerShell.Runspace = myRunSpace;

                // enable running scripts
                PSCommand cmdEnableScripts = new PSCommand();
                // Scope Process limits the policy change to the current process.
                cmdEnableScripts.AddScript("Set-ExecutionPolicy Unrestricted -Scope Process");
                m_PowerShell.Commands = cmdEnableScripts;
                m_PowerShell.Invoke();
                // A policy set by group policy makes this change write an error record although
                // scripts can run; it is cleared so the session checks below count only their own.
                m_PowerShell.Streams.Error.Clear();


                PSCommand cmdEstablishNewPSSession = new PSCommand();
                cmdEstablishNewPSSession.AddCommand("New-PSSession");
                cmdEstablishNewPSSession.AddParameter("ConfigurationName", "Microsoft.Exchange");
                cmdEstablishNewPSSession.AddParameter("ConnectionUri", connectionUri);
                cmdEstablishNewPSSession.AddParameter("Credential", credential);
                cmdEstablishNewPSSession.AddParameter("Authentication", "Basic");
                // Lets the connection follow a redirect from the server to another URI.
                cmdEstablishNewPSSession.AddParameter("AllowRedirection", true);
                PSSessionOption sessionOptions = new PSSessionOption();
                cmdEstablishNewPSSession.AddParameter("SessionOption", sessionOptions);
                m_PowerShell.Commands = cmdEstablishNewPSSession;
                m_PowerShell.Runspace = myRunSpace;

                psSession = null;

                // If several objects come back, only the last is kept; if none do, psSession stays
                // null and the later steps run with a null value.
                foreach (PSObject psSessionResult in m_PowerShell.Invoke())
                {
                    psSession = psSessionResult;
                }
                if (m_PowerShell.Streams.Error != null && m_PowerShell.Streams.Error.Count > 0)
                {

                    foreach (ErrorRecord err in m_PowerShell.Streams.Error)
                    {
                        // Messages from all error records are concatenated onto szError with no
                        // separator; InnerException may be null and then prints as empty.
                        szError += string.Format("The following Error happen when opening the remote Runspace: {0} | InnerException: {1}", err.Exception, err.Exception.InnerException);
                    }
                    return Result;
                }

                PSCommand cmdSetExchangeSession = new PSCommand();
                cmdSetExchangeSession.AddCommand("Set-Variable");
                cmdSetExchangeSession.AddParameter("Name", "ra");
                // Storing the session as $ra lets the script in the next step refer to it by name.
                cmdSetExchangeSession.AddParameter("Value", psSession);
                m_PowerShell.Commands = cmdSetExchangeSession;
                m_PowerShell.Runspace = myRunSpace;
                m_PowerShell.Invoke();

                if (m_PowerShell.Streams.Error != null && m_PowerShell.Streams.Error.Count > 0)
                {

                    foreach (ErrorRecord err in m_PowerShell.Streams.Error)
                    {
                        szError += string.Format("The following Error happen when opening the remote Runspace: {0} | InnerException: {1}", err.Exception, err.Exception.InnerException);
                    }
                    return Result;
                }

                PSCommand cmdImportExchangeSession = new PSCommand();

                // Import-PSSession creates local proxy commands for the remote Exchange cmdlets,
                // so later commands on m_PowerShell can call them in this runspace; it is a script
                // because it reads $ra.
                cmdImportExchangeSession.AddScript("Import-PSSession  -Session $ra");
                m_PowerShell.Commands = cmdImportExchangeSession;
                m_PowerShell.Runspace = myRunSpace;
                m_PowerShell.Invoke();

                if (m_PowerShell.Streams.Error != null && m_PowerShell.Streams.Error.Count > 0)
                {

                    foreach (ErrorRecord err in m_PowerShell.Streams.Error)
                    {
                        szError += string.Format("The following Error happen when opening the remote Runspace: {0} | InnerException: {1}", err.Exception, err.Exception.InnerException);
                    }
                    return Result;
                }
                // Leaves m_PowerShell with an empty command list for the next caller.
                m_PowerShell.Commands.Clear();

                Result = true;
            }
            catch (Exception e)
            {
                // An exception replaces szError instead of being appended to it.
                szError = e.Message;
            }
            return Result;

        }


        /// <summary>
        /// public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because Dispose(true) has already released everything it
            // would handle.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing">
        ///     Whether being called from Dispose() (true), or from the finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path (disposing false) nothing is released.
            if (disposing)
            {
                // Free other state (managed objects). Either may be gone already: after an earlier
                // Dispose, or before InitializeRemoteRunspace created them.
                if (myRunSpace != null)
                {
                    // The runspace is closed before it is disposed; setting the field to null
                    // makes a second Dispose skip this block.
                    myRunSpace.Close();
                    myRunSpace.Dispose();
                    myRunSpace = null;
                }
                if (m_PowerShell != null)
                {
                    m_PowerShell.Dispose();
                    m_PowerShell = null;
                }
            }
        }

    }
}
