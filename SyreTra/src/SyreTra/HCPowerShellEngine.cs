using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Reflection;
using EvvoFenFunctions;


namespace SyreTra
{
    /// <summary>
    /// Wraps one local PowerShell runspace. The runspace is opened lazily by the first invoke call
    /// and reopened after Dispose() has cleared it.
    /// </summary>
    class HCPowerShellEngine
    {
        //Fields
        public RunspaceConfiguration rc;
        /// <summary>
        /// Set by AddPSSnapIn. Any non-null value stops initialization and is reported through
        /// ErrorMsg.
        /// </summary>
        public PSSnapInException warning;
        public PSSnapInInfo info;
        public Runspace myRunSpace;
        public RunspaceInvoke ri;
        /// <summary>
        /// Holds the last failure text. Callers read it through ErrorMsg whenever an invoke method
        /// returns null.
        /// </summary>
        public String szError;

        // Properties
        private string m_szVersion;

        private string m_szModule = "";

        /// <summary>
        /// Only the exact value "2010" selects the E2010 snap-in. Any other value, including null,
        /// selects the Admin snap-in.
        /// </summary>
        public string ExchangeVersion
        {
            get { return m_szVersion; }
            set { m_szVersion = value; }
        }

        /// <summary>
        /// Empty selects the Exchange snap-in path. "lync", compared case-insensitively, imports
        /// the Lync module instead.
        /// </summary>
        public string Module
        {
            get { return m_szModule; }
            set { m_szModule = value; }
        }
        
        public String ErrorMsg
        {
            get { return szError; }
        }
        
        //Constructors
        public HCPowerShellEngine()
        {
            // Starts empty so that ErrorMsg never returns null before the first call.
            szError = "";
        }

        //Destructor
        ~HCPowerShellEngine()
        {
            
        }

        /// <summary>
        /// Builds and opens the runspace, returning false only when the Exchange snap-in reports a
        /// warning. The snap-in or module is chosen once, here, from ExchangeVersion and Module, so
        /// changing either later has no effect until Dispose() clears the runspace.
        /// </summary>
        private Boolean InitializeRunspace()
        {

            //when referencing Microsoft.Exchange.Data or Microsoft.Exchange.Management.Powershell.Support.dll
            //from a GAC'd assembly, the CLR is unable to find said assembly, so we update the AppDomain, with
            //this method.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver);

            if (String.IsNullOrEmpty(m_szModule))
            {
                rc = RunspaceConfiguration.Create();
                warning = null;

                // Initialize Exchange runspace, executing scripts in it will load all necessary Exchange cmdlets.
                if (m_szVersion == "2010")
                {
                    info = rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.E2010", out warning);
                }
                else
                {
                    info = rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out warning);
                }
                // Cleared here so that a stale message from an earlier attempt is not reported
                // after a successful snap-in load.
                szError = "";
                if (warning != null)
                {
                    szError = "Exchange snap-in could not be added:" + "\n" + "Exception: " + warning.Message;
                    return false;
                }
                // The runspace is created from the configuration that already holds the snap-in,
                // so Exchange cmdlets resolve without an explicit import.
                myRunSpace = RunspaceFactory.CreateRunspace(rc);
            }
            else if (Module.ToLower() == "lync")
            {
                // Create the initial session state
                InitialSessionState state = InitialSessionState.CreateDefault();
                state.ImportPSModule(new string[] { "Lync" });

                // Create the runspace from the InitialSessionState
                myRunSpace = RunspaceFactory.CreateRunspace(state);
            }
        
            // Opening happens after either branch, so both the snap-in runspace and the module
            // runspace are ready before any pipeline is created.
            myRunSpace.Open();
            return true;
        }
        /// <summary>
        /// Call Dispose() to improve RunSpace performance
        /// </summary>
        public void Dispose()
        {
            // Close() may throw; the message is kept in szError instead of being propagated to the
            // caller.
            try
            {
                if (myRunSpace != null)
                {
                    myRunSpace.Close();
                    // Clearing these fields makes the next invoke call run InitializeRunspace()
                    // again with the current version and module settings, and build a new
                    // RunspaceInvoke over the new runspace.
                    rc = null;
                    myRunSpace = null;
                    ri = null;
                }

            }
            catch (Exception e)
            {
                szError = e.Message;
            }
        }

        /// <summary>
        /// Runs the commands as one pipeline, each feeding the next. Returns null only when the
        /// runspace could not be initialized, and in that case Errors is null too.
        /// </summary>
        public ICollection<PSObject> PipelineInvoke(Collection<Command> PSCommands, out PipelineReader<Object> Errors)
        {
            if (myRunSpace == null && InitializeRunspace() == false)
            {
                Errors = null;
                return null;
            }
            Pipeline invokePipeline = myRunSpace.CreatePipeline();
            foreach (Command command in PSCommands)
            {
                invokePipeline.Commands.Add(command);
            }
            Collection<PSObject> CmdOutput = invokePipeline.Invoke();
            // The error reader is taken before Dispose so that callers can still read the
            // non-terminating errors the pipeline collected.
            Errors = invokePipeline.Error;
            invokePipeline.Dispose();
            invokePipeline = null;
            return CmdOutput;
        }
        /// <summary>
        /// Run Powershell command.
        /// Called by class member functions.
        /// </summary>
        /// <param name="PSCommands"></param>
        /// <returns></returns>
        public ICollection<PSObject> PipelineInvoke(Collection<Command> PSCommands)
        {
            // Same as the overload above, but without an error reader. Non-terminating errors stay
            // on the pipeline and are not returned.
            if (myRunSpace == null && InitializeRunspace() == false)
            {
                return null;
            }
            Pipeline invokePipeline = myRunSpace.CreatePipeline();
            foreach (Command command in PSCommands)
            {
                invokePipeline.Commands.Add(command);
            }
            Collection<PSObject> CmdOutput = invokePipeline.Invoke();
            invokePipeline.Dispose();
            return CmdOutput;
        }

        /// <summary>
        /// creates a runspace then pipeline to execute the command
        /// </summary>
        /// <param name="PSCommand">Command</param>
        /// <returns>Collection object of PSObjects</returns>
        public ICollection<PSObject> PipelineInvoke(Command PSCommand)
        {
            // Single-command form. A terminating cmdlet error surfaces as an exception from
            // Invoke, not as a null return.
            if (myRunSpace == null && InitializeRunspace() == false)
            {
                return null;
            }

            Pipeline invokePipeline = myRunSpace.CreatePipeline();
            invokePipeline.Commands.Add(PSCommand);

            Collection<PSObject> CmdOutput = invokePipeline.Invoke();
            invokePipeline.Dispose();
            return CmdOutput;
        }

        /// <summary>
        /// creates a runspace then pipeline to execute the command, with error output
        /// </summary>
        /// <param name="PSCommand"></param>
        /// <param name="Errors"></param>
        /// <returns></returns>
        public ICollection<PSObject> PipelineInvoke(Command PSCommand, out PipelineReader<Object> Errors)
        {
            // Single-command form that also hands back the pipeline's error reader, so callers can
            // tell a failure from an empty result.
            if (myRunSpace == null && InitializeRunspace() == false)
            {
                Errors = null;
                return null;
            }

            Pipeline invokePipeline = myRunSpace.CreatePipeline();
            invokePipeline.Commands.Add(PSCommand);

            Collection<PSObject> CmdOutput = invokePipeline.Invoke();
            Errors = invokePipeline.Error;
            invokePipeline.Dispose();
            invokePipeline = null;
            return CmdOutput;
        }

        /// <summary>
        /// invokes PS cmdlet script with collecting errors(if any) returned from invoking
        /// </summary>
        /// <param name="szPSCommand">PS Cmdlet script that to executed</param>
        /// <param name="Errors">collecting errors(if any) returned from invoking</param>
        /// <returns>colleciton of PSObject returned from invoking</returns>
        public ICollection<PSObject> PipelineInvokePSScript(string szPSCommand, out PipelineReader<Object> Errors)
        {
            // Runs the text as a script, so it may hold pipes, variables and several statements.
            // Any value spliced into it must already be quoted or escaped by the caller.
            if (myRunSpace == null && InitializeRunspace() == false)
            {
                Errors = null;
                return null;
            }
            Pipeline invokePipeline = myRunSpace.CreatePipeline();
            invokePipeline.Commands.AddScript(szPSCommand);
            Collection<PSObject> CmdOutput = invokePipeline.Invoke();
            Errors = invokePipeline.Error;
            invokePipeline.Dispose();
            invokePipeline = null;
            return CmdOutput;
        }

        /// <summary>
        /// Used to initialize a RunspaceInvoke instance if one does not already exist. This instance is only created if needed.
        /// Much simpler then using regular Runspaces
        /// </summary>
        private void InitializeRunspaceInvoke()
        {
            // Creates the runspace on demand. If that fails, no RunspaceInvoke is built, and the
            // callers return null with the reason in ErrorMsg.
            if (myRunSpace == null && InitializeRunspace() == false)
            {
                return;
            }
            // The RunspaceInvoke is bound to whichever runspace exists at this moment; Dispose()
            // clears it with the runspace.
            ri = new RunspaceInvoke(myRunSpace);
        }

        // Invokes or runs a PowerShell command
        public ICollection<PSObject> RunspaceInvoke(string PSCommand)
        {
            if (ri == null)
            {
                InitializeRunspaceInvoke();
            }
            if (ri == null)
            {
                return null;
            }
            return (ri.Invoke(PSCommand));
        }

        public ICollection<PSObject> RunspaceInvoke(string PSCommand, IEnumerable input)
        {
            if (ri == null)
            {
                InitializeRunspaceInvoke();
            }
            if (ri == null)
            {
                return null;
            }
            return (ri.Invoke(PSCommand, input));
        }

        /// <summary>
        /// Passes null input, so the script runs with no pipeline input.
        /// </summary>
        public ICollection<PSObject> RunspaceInvoke(string PSCommand, out IList errors)
        {
            return (RunspaceInvoke(PSCommand, null, out errors));
        }

        public ICollection<PSObject> RunspaceInvoke(string PSCommand, IEnumerable input, out IList errors)
        {
            if (ri == null)
            {
                InitializeRunspaceInvoke();
            }
            if (ri == null)
            {
                errors = null;
                return null;
            }
            // Non-terminating errors come back in errors, while terminating errors are thrown.
            return (ri.Invoke(PSCommand, input, out errors));
        }

        /// <summary>
        /// This sets up an AppDomain assembly resolver for loading and referencing the exchange support assemblies, Microsoft.Exchange.Data.dll,
        /// and Microsoft.Exchange.Management.Powershell.Support.dll in the GAC. Called from initializerunspace() to be loaded externally
        /// from the GAC, not the module path.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Assembly AssemblyResolver(object p, ResolveEventArgs args)
        {
            // Only Exchange assemblies are redirected. Returning null for every other name lets
            // the normal load failure continue.
            if (args.Name.Contains("Microsoft.Exchange"))
            {
                String szExchPath = EvvoFenFunctions.Helper.GetExchangeInstallationPath(EvvoFenFunctions.Helper.GetExchangeVersion());
                szExchPath = Path.GetFullPath(szExchPath);

                // Uses the simple name before the first comma of the full assembly name. For
                // example, "Microsoft.Exchange.Data, Version=…, Culture=…" becomes
                // "Microsoft.Exchange.Data.dll" under the bin folder.
                string szExchAssembly = Path.Combine((szExchPath + "\\bin\\"), (args.Name.Split(',')[0] + ".dll"));
                if (File.Exists(szExchAssembly) == false)
                {
                    // Falls back to the Public folder when bin has no such file. LoadFrom throws
                    // if the file is missing there as well.
                    szExchAssembly = Path.Combine((szExchPath + "\\Public\\"), (args.Name.Split(',')[0] + ".dll"));
                }

                //returns Microsoft Exchange assembly
                return Assembly.LoadFrom(szExchAssembly);
            }

            return null;
        }
    }
}
