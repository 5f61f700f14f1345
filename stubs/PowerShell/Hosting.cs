// Stand-in for PowerShell's hosting API (System.Management.Automation), which Mono lacks: the
// members that SyreTra's PowerShell engines call. Commands run in ScriptEngine.cs; the Exchange
// cmdlets that a remote session brings are in ExchangeCmdlets.cs. Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Security;

namespace System.Management.Automation
{
	public class PSPropertyInfo
	{
		internal PSPropertyInfo(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; set; }
	}

	/// <summary>Properties by name, ignoring case; a missing name gives null, as in PowerShell.</summary>
	public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSPropertyInfo
	{
		private readonly List<T> m_Items = new List<T>();

		public T this[string name]
		{
			get { return m_Items.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		internal void Add(T item)
		{
			m_Items.Add(item);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
	}

	public class PSObject
	{
		private readonly PSMemberInfoCollection<PSPropertyInfo> m_Properties = new PSMemberInfoCollection<PSPropertyInfo>();

		/// <summary>
		/// Only a dictionary's entries become properties here, so any other object has none.
		/// PowerShell instead shows the wrapped object's own public properties, and for a Hashtable
		/// those are members such as Count and Keys, not its entries.
		/// </summary>
		public PSObject(object obj)
		{
			BaseObject = obj;
			IDictionary properties = obj as IDictionary;
			if (properties != null)
			{
				foreach (DictionaryEntry property in properties)
					m_Properties.Add(new PSPropertyInfo((string)property.Key, property.Value));
			}
		}

		public object BaseObject { get; private set; }

		public PSMemberInfoCollection<PSPropertyInfo> Properties
		{
			get { return m_Properties; }
		}

		/// <summary>
		/// This returns the same collection as Properties, so it never lists methods, whereas
		/// PowerShell's Members also includes methods and other member kinds.
		/// </summary>
		public PSMemberInfoCollection<PSPropertyInfo> Members
		{
			get { return m_Properties; }
		}

		internal static PSObject AsPSObject(object obj)
		{
			return obj as PSObject ?? new PSObject(obj);
		}

		public override string ToString()
		{
			PSPropertyInfo name = m_Properties["Name"];
			if (name != null && name.Value != null)
				return name.Value.ToString();
			return BaseObject == null ? "" : BaseObject.ToString();
		}
	}

	public sealed class PSCredential
	{
		private readonly SecureString m_Password;

		public PSCredential(string userName, SecureString password)
		{
			UserName = userName;
			m_Password = password;
		}

		public string UserName { get; private set; }

		internal string PlainPassword()
		{
			IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(m_Password);
			try
			{
				return Marshal.PtrToStringUni(text);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(text);
			}
		}
	}

	public class ErrorRecord
	{
		internal ErrorRecord(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }

		public override string ToString()
		{
			return Exception.Message;
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}

	public class CommandNotFoundException : RuntimeException
	{
		public CommandNotFoundException(string message) : base(message)
		{
		}
	}

	public class PSSnapInException : RuntimeException
	{
		public PSSnapInException(string message) : base(message)
		{
		}
	}

	public class PSSnapInInfo
	{
	}

	public class AuthorizationManager
	{
		public AuthorizationManager(string shellId)
		{
		}
	}

	public class PSDataCollection<T> : Collection<T>
	{
	}

	public sealed class PSDataStreams
	{
		private readonly PSDataCollection<ErrorRecord> m_Error = new PSDataCollection<ErrorRecord>();

		public PSDataCollection<ErrorRecord> Error
		{
			get { return m_Error; }
		}
	}

	/// <summary>Commands and scripts to run in order, each with its parameters.</summary>
	public sealed class PSCommand
	{
		internal readonly List<Command> Items = new List<Command>();

		public PSCommand AddCommand(string command)
		{
			Items.Add(new Command(command));
			return this;
		}

		public PSCommand AddScript(string script)
		{
			Items.Add(new Command(script, true));
			return this;
		}

		public PSCommand AddParameter(string parameterName, object value)
		{
			Items[Items.Count - 1].Parameters.Add(parameterName, value);
			return this;
		}

		public void Clear()
		{
			Items.Clear();
		}
	}

	/// <summary>
	/// Runs its commands in its runspace; each command or script is a pipeline of its own. Errors
	/// go to Streams.Error, where they stay until the object is disposed, as in PowerShell.
	/// </summary>
	public sealed class PowerShell : IDisposable
	{
		private readonly PSDataStreams m_Streams = new PSDataStreams();

		private PowerShell()
		{
			Commands = new PSCommand();
		}

		public static PowerShell Create()
		{
			return new PowerShell();
		}

		public Runspace Runspace { get; set; }
		public PSCommand Commands { get; set; }

		public PSDataStreams Streams
		{
			get { return m_Streams; }
		}

		public Collection<PSObject> Invoke()
		{
			Collection<PSObject> output = new Collection<PSObject>();
			// Each command here runs as a pipeline of its own, and its output is not passed to the
			// next. In PowerShell, commands added with AddCommand are piped into one another.
			foreach (Command command in Commands.Items)
			{
				List<object> errors = new List<object>();
				foreach (PSObject result in Runspace.Engine.Run(new List<Command> { command }, null, errors))
					output.Add(result);
				foreach (object error in errors)
					m_Streams.Error.Add((ErrorRecord)((PSObject)error).BaseObject);
			}
			return output;
		}

		public void Dispose()
		{
		}
	}
}

namespace System.Management.Automation.Remoting
{
	public sealed class PSSessionOption
	{
	}
}

namespace System.Management.Automation.Internal
{
	/// <summary>PowerShell's null in a pipeline.</summary>
	public static class AutomationNull
	{
		public static PSObject Value
		{
			// This stub gives plain null, while PowerShell's AutomationNull.Value is a singleton
			// PSObject distinct from null.
			get { return null; }
		}
	}
}

namespace System.Management.Automation.Runspaces
{
	public sealed class InitialSessionState
	{
		internal readonly List<string> Modules = new List<string>();

		public static InitialSessionState CreateDefault()
		{
			return new InitialSessionState();
		}

		public AuthorizationManager AuthorizationManager { get; set; }

		public void ImportPSModule(string[] name)
		{
			Modules.AddRange(name);
		}
	}

	/// <summary>
	/// Local snap-ins: the Exchange management snap-ins are not installed on this machine, so
	/// adding one gives a warning, as PowerShell does for a missing snap-in.
	/// </summary>
	public sealed class RunspaceConfiguration
	{
		public static RunspaceConfiguration Create()
		{
			return new RunspaceConfiguration();
		}

		public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
		{
			warning = new PSSnapInException("The Windows PowerShell snap-in '" + name + "' is not installed on this machine.");
			return null;
		}
	}

	public static class RunspaceFactory
	{
		public static Runspace CreateRunspace(InitialSessionState initialSessionState)
		{
			// Both overloads ignore their argument and return a bare runspace, so modules named
			// through ImportPSModule and the session state's AuthorizationManager are never
			// applied; PowerShell builds the runspace from them.
			return new Runspace();
		}

		public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
		{
			return new Runspace();
		}
	}

	/// <summary>Keeps the session's variables and which cmdlets it knows.</summary>
	public class Runspace : IDisposable
	{
		internal readonly ScriptEngine Engine;
		private bool m_Open;

		internal Runspace()
		{
			Engine = new ScriptEngine(this);
		}

		public void Open()
		{
			m_Open = true;
		}

		public void Close()
		{
			m_Open = false;
		}

		public void Dispose()
		{
			Close();
		}

		public Pipeline CreatePipeline()
		{
			if (!m_Open)
				throw new InvalidOperationException("The runspace is not opened.");
			return new Pipeline(this);
		}
	}

	public sealed class CommandParameter
	{
		public CommandParameter(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; private set; }
	}

	public sealed class CommandParameterCollection : Collection<CommandParameter>
	{
		public void Add(string name, object value)
		{
			Add(new CommandParameter(name, value));
		}

		public void Add(string name)
		{
			Add(new CommandParameter(name, true));
		}
	}

	public sealed class Command
	{
		private readonly CommandParameterCollection m_Parameters = new CommandParameterCollection();

		public Command(string command) : this(command, false)
		{
		}

		public Command(string command, bool isScript)
		{
			CommandText = command;
			IsScript = isScript;
		}

		public string CommandText { get; private set; }
		public bool IsScript { get; private set; }

		public CommandParameterCollection Parameters
		{
			get { return m_Parameters; }
		}
	}

	public sealed class CommandCollection : Collection<Command>
	{
		public void AddScript(string scriptContents)
		{
			Add(new Command(scriptContents, true));
		}
	}

	/// <summary>Objects a pipeline wrote, to be read once.</summary>
	public class PipelineReader<T>
	{
		private readonly Queue<T> m_Items;

		internal PipelineReader(IEnumerable<T> items)
		{
			m_Items = new Queue<T>(items);
		}

		public int Count
		{
			get { return m_Items.Count; }
		}

		public T Read()
		{
			return m_Items.Count == 0 ? default(T) : m_Items.Dequeue();
		}

		public Collection<T> ReadToEnd()
		{
			Collection<T> all = new Collection<T>();
			while (m_Items.Count > 0)
				all.Add(m_Items.Dequeue());
			return all;
		}
	}

	/// <summary>One pipeline: its commands run in order, each feeding the next.</summary>
	public class Pipeline : IDisposable
	{
		private readonly Runspace m_Runspace;
		private readonly CommandCollection m_Commands = new CommandCollection();
		private PipelineReader<object> m_Error = new PipelineReader<object>(new object[0]);

		internal Pipeline(Runspace runspace)
		{
			m_Runspace = runspace;
		}

		public CommandCollection Commands
		{
			get { return m_Commands; }
		}

		/// <summary>Errors written while it ran: ErrorRecord objects wrapped in PSObject.</summary>
		public PipelineReader<object> Error
		{
			get { return m_Error; }
		}

		public Collection<PSObject> Invoke()
		{
			List<object> errors = new List<object>();
			Collection<PSObject> output = new Collection<PSObject>(m_Runspace.Engine.Run(new List<Command>(m_Commands), null, errors));
			m_Error = new PipelineReader<object>(errors);
			return output;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>Runs a script in a runspace, with optional input, collecting its errors.</summary>
	public class RunspaceInvoke : IDisposable
	{
		private readonly Runspace m_Runspace;

		public RunspaceInvoke(Runspace runspace)
		{
			m_Runspace = runspace;
		}

		public Collection<PSObject> Invoke(string script)
		{
			IList errors;
			return Invoke(script, null, out errors);
		}

		public Collection<PSObject> Invoke(string script, IEnumerable input)
		{
			IList errors;
			return Invoke(script, input, out errors);
		}

		public Collection<PSObject> Invoke(string script, IEnumerable input, out IList errors)
		{
			List<object> written = new List<object>();
			Collection<PSObject> output = new Collection<PSObject>(m_Runspace.Engine.Run(new List<Command> { new Command(script, true) }, input, written));
			errors = written;
			return output;
		}

		public void Dispose()
		{
		}
	}
}
