// Part of the PowerShell stand-in (stubs/PowerShell): the parser for the command lines SyreTra
// builds (single- and double-quoted strings with their escapes, $true, $false, $null, variables,
// named and positional parameters, pipes) and the session cmdlets: Set-ExecutionPolicy,
// Set-Variable, New-PSSession and Import-PSSession. Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Text;

namespace System.Management.Automation
{
	/// <summary>A cmdlet's non-terminating error.</summary>
	internal class CmdletError : Exception
	{
		public readonly ErrorRecord Record;

		public CmdletError(string message) : base(message)
		{
			Record = new ErrorRecord(new RuntimeException(message));
		}
	}

	/// <summary>One parameter as written: Name is null for a positional value.</summary>
	internal class Argument
	{
		public string Name;
		public object Value;
	}

	/// <summary>The remote session New-PSSession returns; its properties show as a PSObject's.</summary>
	internal class RemoteSession : Hashtable
	{
		public PSCredential Credential;
		public string DomainController;
	}

	internal class ScriptEngine
	{
		private readonly Dictionary<string, object> m_Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private RemoteSession m_Session;

		public ScriptEngine(Runspace runspace)
		{
		}

		/// <summary>
		/// Runs commands as one pipeline, each feeding the next. A script runs its statements in
		/// turn. Errors are written to errors as ErrorRecord objects wrapped in PSObject.
		/// </summary>
		public List<PSObject> Run(List<Command> commands, IEnumerable input, List<object> errors)
		{
			List<PSObject> data = new List<PSObject>();
			if (input != null)
			{
				foreach (object item in input)
					data.Add(PSObject.AsPSObject(item));
			}
			foreach (Command command in commands)
			{
				if (command.IsScript)
				{
					List<PSObject> output = new List<PSObject>();
					try
					{
						foreach (List<List<object>> statement in Parse(command.CommandText))
						{
							List<PSObject> stageData = data;
							foreach (List<object> stage in statement)
								stageData = Invoke(Name(stage[0]), Arguments(stage), stageData, errors, false);
							output.AddRange(stageData);
						}
					}
					catch (CmdletError ex)
					{
						errors.Add(new PSObject(ex.Record));
					}
					data = output;
				}
				else
				{
					List<Argument> arguments = new List<Argument>();
					foreach (CommandParameter parameter in command.Parameters)
						arguments.Add(new Argument { Name = parameter.Name, Value = parameter.Value });
					data = Invoke(command.CommandText, arguments, data, errors, true);
				}
			}
			return data;
		}

		private List<PSObject> Invoke(string name, List<Argument> arguments, List<PSObject> input, List<object> errors, bool throwWhenUnknown)
		{
			List<PSObject> output = new List<PSObject>();
			try
			{
				switch (name.ToLowerInvariant())
				{
					case "set-executionpolicy":
						// The policy is bound and then ignored, whereas PowerShell changes the
						// execution policy.
						Bind(name, arguments, "ExecutionPolicy", "Scope", "Force");
						break;
					case "set-variable":
						Dictionary<string, object> variable = Bind(name, arguments, "Name", "Value");
						m_Variables[Convert.ToString(variable["Name"])] = variable.ContainsKey("Value") ? variable["Value"] : null;
						break;
					case "new-pssession":
						output.Add(new PSObject(NewSession(Bind(name, arguments, "ConnectionUri", "ConfigurationName", "Credential", "Authentication", "AllowRedirection", "SessionOption"))));
						break;
					case "import-pssession":
						PSObject session = Bind(name, arguments, "Session")["Session"] as PSObject;
						if (session == null || !(session.BaseObject is RemoteSession))
							throw new CmdletError("Cannot validate argument on parameter 'Session'. The argument is null.");
						m_Session = (RemoteSession)session.BaseObject;
						break;
					default:
						if (m_Session == null || !ExchangeCmdlets.Knows(name))
						{
							string message = "The term '" + name + "' is not recognized as the name of a cmdlet, function, script file, or operable program.";
							if (throwWhenUnknown)
								throw new CommandNotFoundException(message);
							throw new CmdletError(message);
						}
						new ExchangeCmdlets(m_Session).Invoke(name, arguments, input, output, errors);
						break;
				}
			}
			catch (CmdletError ex)
			{
				errors.Add(new PSObject(ex.Record));
			}
			return output;
		}

		/// <summary>
		/// Matches the arguments to the named parameters (ignoring case; positional values take the
		/// parameters in order); an unknown name is an error, as in PowerShell.
		/// </summary>
		internal static Dictionary<string, object> Bind(string command, List<Argument> arguments, params string[] parameters)
		{
			Dictionary<string, object> bound = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			int position = 0;
			foreach (Argument argument in arguments)
			{
				string name = argument.Name;
				if (name == null)
				{
					while (position < parameters.Length && bound.ContainsKey(parameters[position]))
						position++;
					if (position >= parameters.Length)
						throw new CmdletError("A positional parameter cannot be found that accepts argument '" + argument.Value + "'.");
					name = parameters[position];
				}
				// A name must match in full here. PowerShell also accepts any unambiguous prefix
				// of a parameter name, such as -Ident for -Identity.
				string known = Array.Find(parameters, p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
				if (known == null)
					throw new CmdletError("A parameter cannot be found that matches parameter name '" + name + "'.");
				bound[known] = argument.Value;
			}
			return bound;
		}

		/// <summary>
		/// Opens the session: the host must resolve and the credential must bind to the directory,
		/// which stands in for Exchange's own authentication.
		/// </summary>
		private RemoteSession NewSession(Dictionary<string, object> parameters)
		{
			Uri uri = parameters["ConnectionUri"] as Uri ?? new Uri(Convert.ToString(parameters["ConnectionUri"]));
			PSCredential credential = parameters.ContainsKey("Credential") ? parameters["Credential"] as PSCredential : null;
			try
			{
				Dns.GetHostAddresses(uri.Host);
			}
			catch (Exception ex)
			{
				throw new CmdletError("Connecting to remote server " + uri.Host + " failed with the following error message : " + ex.Message);
			}
			if (credential == null)
				throw new CmdletError("Connecting to remote server " + uri.Host + " failed: Basic authentication needs a credential.");
			using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE", credential.UserName, credential.PlainPassword()))
			{
				try
				{
					rootDSE.Properties["defaultNamingContext"].Value.ToString();
				}
				catch (Exception ex)
				{
					throw new CmdletError("Connecting to remote server " + uri.Host + " failed with the following error message : Access is denied. (" + ex.Message + ")");
				}
			}
			RemoteSession session = new RemoteSession();
			session.Credential = credential;
			session["ComputerName"] = uri.Host;
			session["ConfigurationName"] = parameters.ContainsKey("ConfigurationName") ? parameters["ConfigurationName"] : "Microsoft.Exchange";
			session["State"] = "Opened";
			return session;
		}

		private static string Name(object token)
		{
			Token word = token as Token;
			if (word == null || word.Kind != TokenKind.Word)
				throw new CmdletError("Unexpected token '" + token + "' where a command name was expected.");
			return word.Text;
		}

		private List<Argument> Arguments(List<object> stage)
		{
			List<Argument> arguments = new List<Argument>();
			for (int i = 1; i < stage.Count; i++)
			{
				Token token = stage[i] as Token;
				if (token != null && token.Kind == TokenKind.Parameter)
				{
					Argument argument = new Argument { Name = token.Text, Value = true };
					if (token.Attached != null)
						argument.Value = Value(token.Attached);
					else if (i + 1 < stage.Count && !(stage[i + 1] is Token && ((Token)stage[i + 1]).Kind == TokenKind.Parameter))
						argument.Value = Value(stage[++i]);
					arguments.Add(argument);
				}
				else
					arguments.Add(new Argument { Value = Value(stage[i]) });
			}
			return arguments;
		}

		private object Value(object token)
		{
			Token word = token as Token;
			if (word == null)
				return token;
			if (word.Kind == TokenKind.Variable)
			{
				switch (word.Text.ToLowerInvariant())
				{
					case "true":
						return true;
					case "false":
						return false;
					case "null":
						return null;
				}
				object value;
				return m_Variables.TryGetValue(word.Text, out value) ? value : null;
			}
			if (word.Kind == TokenKind.Expandable)
				return Expand(word.Text);
			long number;
			// A numeric bare word becomes a long here. PowerShell gives an Int32 when the value
			// fits, so type checks on the bound value can differ.
			if (word.Kind == TokenKind.Word && long.TryParse(word.Text, out number))
				return number;
			return word.Text;
		}

		/// <summary>$name in a double-quoted string is the variable's value.</summary>
		private string Expand(string text)
		{
			return System.Text.RegularExpressions.Regex.Replace(text, @"\u0001(\w+)", m =>
			{
				object value;
				return m_Variables.TryGetValue(m.Groups[1].Value, out value) && value != null ? value.ToString() : "";
			});
		}

		internal enum TokenKind
		{
			Word,
			Parameter,
			Variable,
			Quoted,
			Expandable
		}

		internal class Token
		{
			public TokenKind Kind;
			public string Text;
			public Token Attached;

			public override string ToString()
			{
				return Text;
			}
		}

		/// <summary>Statements (split at ';' and new lines), each a list of pipe stages of tokens.</summary>
		internal static List<List<List<object>>> Parse(string script)
		{
			List<List<List<object>>> statements = new List<List<List<object>>>();
			List<List<object>> statement = new List<List<object>>();
			List<object> stage = new List<object>();
			int i = 0;
			while (true)
			{
				// Neither '#' comments nor backtick line continuations are recognised, so such
				// text is read as tokens, unlike in PowerShell.
				while (i < script.Length && (script[i] == ' ' || script[i] == '\t' || script[i] == '\r'))
					i++;
				bool end = i >= script.Length;
				if (end || script[i] == ';' || script[i] == '\n' || script[i] == '|')
				{
					if (stage.Count > 0)
						statement.Add(stage);
					else if (!end && script[i] == '|')
						throw new CmdletError("An empty pipe element is not allowed.");
					stage = new List<object>();
					if (end || script[i] != '|')
					{
						if (statement.Count > 0)
							statements.Add(statement);
						statement = new List<List<object>>();
					}
					if (end)
						return statements;
					i++;
					continue;
				}
				stage.Add(ReadToken(script, ref i));
			}
		}

		private static Token ReadToken(string script, ref int i)
		{
			char c = script[i];
			if (c == '\'')
				return new Token { Kind = TokenKind.Quoted, Text = ReadSingleQuoted(script, ref i) };
			if (c == '"')
				return new Token { Kind = TokenKind.Expandable, Text = ReadDoubleQuoted(script, ref i) };
			if (c == '$')
			{
				i++;
				return new Token { Kind = TokenKind.Variable, Text = ReadBare(script, ref i) };
			}
			if (c == '-' && i + 1 < script.Length && char.IsLetter(script[i + 1]))
			{
				i++;
				StringBuilder name = new StringBuilder();
				while (i < script.Length && (char.IsLetterOrDigit(script[i]) || script[i] == '_'))
					name.Append(script[i++]);
				Token parameter = new Token { Kind = TokenKind.Parameter, Text = name.ToString() };
				if (i < script.Length && script[i] == ':')
				{
					i++;
					parameter.Attached = ReadToken(script, ref i);
				}
				return parameter;
			}
			return new Token { Kind = TokenKind.Word, Text = ReadBare(script, ref i) };
		}

		private static string ReadBare(string script, ref int i)
		{
			StringBuilder text = new StringBuilder();
			while (i < script.Length && " \t\r\n;|'\"".IndexOf(script[i]) < 0)
				text.Append(script[i++]);
			return text.ToString();
		}

		/// <summary>'...': two single quotes (or typographic ones) stand for one.</summary>
		private static string ReadSingleQuoted(string script, ref int i)
		{
			StringBuilder text = new StringBuilder();
			i++;
			while (true)
			{
				if (i >= script.Length)
					throw new CmdletError("The string is missing the terminator: '.");
				char c = script[i++];
				if (IsSingleQuote(c))
				{
					if (i < script.Length && IsSingleQuote(script[i]))
					{
						text.Append(script[i++]);
						continue;
					}
					return text.ToString();
				}
				text.Append(c);
			}
		}

		private static bool IsSingleQuote(char c)
		{
			return c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B';
		}

		/// <summary>"...": a backtick escapes the next character, "" stands for one ", and $name
		/// is marked for expansion.</summary>
		private static string ReadDoubleQuoted(string script, ref int i)
		{
			StringBuilder text = new StringBuilder();
			i++;
			while (true)
			{
				if (i >= script.Length)
					throw new CmdletError("The string is missing the terminator: \".");
				char c = script[i++];
				if (c == '`' && i < script.Length)
				{
					char escaped = script[i++];
					// Only `n, `t and `0 are translated, and any other escaped character stands
					// for itself. PowerShell also maps `r, `a, `b, `f, `v and `e to control
					// characters.
					text.Append(escaped == 'n' ? '\n' : escaped == 't' ? '\t' : escaped == '0' ? '\0' : escaped);
				}
				else if (c == '"')
				{
					if (i < script.Length && script[i] == '"')
					{
						text.Append('"');
						i++;
						continue;
					}
					return text.ToString();
				}
				else if (c == '$' && i < script.Length && (char.IsLetter(script[i]) || script[i] == '_'))
					text.Append('\u0001');
				else
					text.Append(c);
			}
		}
	}
}
