// Stand-in for SQL Server's query engine: runs the small T-SQL subset of EvriDor/db/schema.sql
// and of EvriDor's queries on SQLite (Mono.Data.Sqlite). Batches split at GO; CREATE TABLE with
// IDENTITY; CREATE PROCEDURE ... AS with SELECT, INSERT, UPDATE, DELETE, DECLARE, SET @x = ...,
// RETURN and SCOPE_IDENTITY(). Nothing more of T-SQL is understood. Own code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	/// <summary>One result set: column names, declared types (may be empty) and rows.</summary>
	public class ResultSet
	{
		public List<string> Names = new List<string>();
		public List<string> DeclaredTypes = new List<string>();
		public List<object[]> Rows = new List<object[]>();
	}

	/// <summary>What a batch or a procedure call gives back, in order.</summary>
	public class ExecutionResult
	{
		/// <summary>Either a ResultSet or a row count (int) for each statement, in order.</summary>
		public List<object> Items = new List<object>();
		public int? ReturnStatus;
		public Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>A T-SQL error, sent to the client as an ERROR token.</summary>
	public class TSqlException : Exception
	{
		public int Number;

		public TSqlException(int number, string message) : base(message)
		{
			Number = number;
		}
	}

	public class ProcedureParameter
	{
		public string Name;
		public bool IsOutput;
		public string Default;
	}

	public class Procedure
	{
		public string Name;
		public List<ProcedureParameter> Parameters = new List<ProcedureParameter>();
		public List<string> Statements = new List<string>();
	}

	/// <summary>
	/// The database: one SQLite file shared by all sessions, and the procedures created in it.
	/// </summary>
	public class TSqlEngine
	{
		private readonly string m_ConnectionString;
		/// <summary>
		/// Procedures live only in this dictionary, not in the SQLite file, so they are gone once
		/// the process ends, whereas SQL Server keeps them in the database itself.
		/// </summary>
		private readonly Dictionary<string, Procedure> m_Procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

		public TSqlEngine(string szDatabaseFile)
		{
			m_ConnectionString = "Data Source=" + szDatabaseFile + ";Version=3;Default Timeout=30";
		}

		public SqliteConnection OpenConnection()
		{
			SqliteConnection connection = new SqliteConnection(m_ConnectionString);
			connection.Open();
			return connection;
		}

		/// <summary>Runs a script of batches separated by lines holding only GO.</summary>
		public void RunScript(string szScript)
		{
			using (SqliteConnection connection = OpenConnection())
			{
				foreach (string batch in Regex.Split(szScript, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
				{
					if (batch.Trim().Length > 0)
						ExecuteBatch(connection, batch, new Dictionary<string, object>());
				}
			}
		}

		/// <summary>
		/// Runs a batch. A batch that is a CREATE PROCEDURE stores the procedure. Parameters (from
		/// sp_executesql) are bound by name.
		/// </summary>
		public ExecutionResult ExecuteBatch(SqliteConnection connection, string szBatch, Dictionary<string, object> parameters)
		{
			ExecutionResult result = new ExecutionResult();
			string text = StripComments(szBatch).Trim();
			Match create = Regex.Match(text, @"^CREATE\s+PROC(EDURE)?\s+", RegexOptions.IgnoreCase);
			if (create.Success)
			{
				Procedure procedure = ParseProcedure(text.Substring(create.Length));
				lock (m_Procedures)
					m_Procedures[procedure.Name] = procedure;
				return result;
			}
			foreach (string statement in SplitStatements(text))
				RunStatement(connection, statement, parameters, result);
			return result;
		}

		/// <summary>
		/// Runs a stored procedure with the call's parameters (names with their @). Output
		/// parameters come back in Variables; RETURN sets ReturnStatus (0 when none ran).
		/// </summary>
		public ExecutionResult ExecuteProcedure(SqliteConnection connection, string szName, Dictionary<string, object> arguments)
		{
			string name = Regex.Replace(szName, @"^(\[?dbo\]?\.)", "", RegexOptions.IgnoreCase).Trim('[', ']');
			Procedure procedure;
			lock (m_Procedures)
			{
				if (!m_Procedures.TryGetValue(name, out procedure))
					throw new TSqlException(2812, "Could not find stored procedure '" + szName + "'.");
			}
			ExecutionResult result = new ExecutionResult();
			foreach (ProcedureParameter parameter in procedure.Parameters)
			{
				object value;
				if (!arguments.TryGetValue(parameter.Name, out value))
				{
					// An OUTPUT parameter with no default may be left out here and simply starts
					// as null, whereas SQL Server raises error 201 for it just as for any other
					// parameter without a default.
					if (parameter.Default == null && !parameter.IsOutput)
						throw new TSqlException(201, "Procedure or function '" + name + "' expects parameter '" + parameter.Name + "', which was not supplied.");
					value = parameter.Default == null ? null : Evaluate(connection, parameter.Default, result.Variables);
				}
				result.Variables[parameter.Name] = value;
			}
			foreach (KeyValuePair<string, object> argument in arguments)
			{
				if (!result.Variables.ContainsKey(argument.Key))
					throw new TSqlException(8145, argument.Key + " is not a parameter for procedure " + name + ".");
			}
			foreach (string statement in procedure.Statements)
			{
				if (RunStatement(connection, statement, result.Variables, result))
					break;
			}
			if (result.ReturnStatus == null)
				result.ReturnStatus = 0;
			return result;
		}

		/// <summary>Runs one statement; true when it was a RETURN.</summary>
		private bool RunStatement(SqliteConnection connection, string szStatement, Dictionary<string, object> variables, ExecutionResult result)
		{
			string statement = szStatement.Trim();
			Match match;
			// SET NOCOUNT is accepted and ignored, so row counts still go into Items whichever way
			// it is set, whereas SQL Server with ON stops reporting them.
			if (Regex.IsMatch(statement, @"^SET\s+NOCOUNT\s+(ON|OFF)$", RegexOptions.IgnoreCase))
				return false;
			if ((match = Regex.Match(statement, @"^DECLARE\s+(@\w+)\s+[\w\s\(\),]+?(\s*=\s*(?<value>.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
			{
				variables[match.Groups[1].Value] = match.Groups["value"].Success ? Evaluate(connection, match.Groups["value"].Value, variables) : null;
				return false;
			}
			if ((match = Regex.Match(statement, @"^SET\s+(@\w+)\s*=\s*(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
			{
				variables[match.Groups[1].Value] = Evaluate(connection, match.Groups[2].Value, variables);
				return false;
			}
			if ((match = Regex.Match(statement, @"^RETURN\b\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
			{
				object value = match.Groups[1].Value.Trim().Length == 0 ? null : Evaluate(connection, match.Groups[1].Value, variables);
				result.ReturnStatus = value == null ? 0 : Convert.ToInt32(value);
				return true;
			}

			using (SqliteCommand command = MakeCommand(connection, Translate(statement), variables))
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				if (reader.FieldCount == 0)
				{
					result.Items.Add(reader.RecordsAffected < 0 ? 0 : reader.RecordsAffected);
					return false;
				}
				ResultSet set = new ResultSet();
				for (int i = 0; i < reader.FieldCount; i++)
				{
					set.Names.Add(reader.GetName(i));
					string declared = "";
					try
					{
						declared = reader.GetDataTypeName(i) ?? "";
					}
					catch (Exception)
					{
					}
					set.DeclaredTypes.Add(declared);
				}
				while (reader.Read())
				{
					object[] row = new object[reader.FieldCount];
					for (int i = 0; i < row.Length; i++)
						row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
					set.Rows.Add(row);
				}
				result.Items.Add(set);
			}
			return false;
		}

		private object Evaluate(SqliteConnection connection, string szExpression, Dictionary<string, object> variables)
		{
			string expression = szExpression.Trim();
			if (expression.StartsWith("(") && expression.EndsWith(")"))
				expression = expression.Substring(1, expression.Length - 2);
			string sql = Regex.IsMatch(expression, @"^SELECT\b", RegexOptions.IgnoreCase) ? "SELECT (" + expression + ")" : "SELECT " + expression;
			using (SqliteCommand command = MakeCommand(connection, Translate(sql), variables))
			{
				object value = command.ExecuteScalar();
				return value == DBNull.Value ? null : value;
			}
		}

		private static SqliteCommand MakeCommand(SqliteConnection connection, string szSql, Dictionary<string, object> variables)
		{
			SqliteCommand command = new SqliteCommand(szSql, connection);
			foreach (Match used in Regex.Matches(szSql, @"'[^']*'|@\w+"))
			{
				if (used.Value.StartsWith("'") || command.Parameters.Contains(used.Value))
					continue;
				object value;
				if (!variables.TryGetValue(used.Value, out value))
					throw new TSqlException(137, "Must declare the scalar variable \"" + used.Value + "\".");
				command.Parameters.Add(new SqliteParameter(used.Value, ToSqlite(value)));
			}
			return command;
		}

		private static object ToSqlite(object value)
		{
			if (value == null)
				return DBNull.Value;
			if (value is bool)
				return (bool)value ? 1 : 0;
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
			if (value is Guid || value is decimal)
				return value.ToString();
			return value;
		}

		/// <summary>The T-SQL spellings of the subset that SQLite writes otherwise.</summary>
		public static string Translate(string szSql)
		{
			string sql = szSql;
			sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "CURRENT_TIMESTAMP", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bN'", "'");
			return sql;
		}

		/// <summary>
		/// CREATE PROCEDURE name @a TYPE [= default] [OUTPUT], ... AS [BEGIN] statements; [END]
		/// </summary>
		private static Procedure ParseProcedure(string szText)
		{
			Match header = Regex.Match(szText, @"^(?<name>[\[\]\w\.]+)\s*(?<params>.*?)\bAS\b\s*(?<body>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!header.Success)
				throw new TSqlException(102, "Incorrect syntax near 'CREATE PROCEDURE'.");
			Procedure procedure = new Procedure();
			procedure.Name = Regex.Replace(header.Groups["name"].Value, @"^(\[?dbo\]?\.)", "", RegexOptions.IgnoreCase).Trim('[', ']');
			string parameters = header.Groups["params"].Value.Trim();
			if (parameters.StartsWith("(") && parameters.EndsWith(")"))
				parameters = parameters.Substring(1, parameters.Length - 2);
			foreach (Match parameter in Regex.Matches(parameters, @"(?<name>@\w+)\s+(?<type>\w+(\s*\([^\)]*\))?)(\s*=\s*(?<default>'[^']*'|[^,\s]+))?(\s+(?<output>OUTPUT|OUT)\b)?", RegexOptions.IgnoreCase))
			{
				ProcedureParameter item = new ProcedureParameter();
				item.Name = parameter.Groups["name"].Value;
				item.Default = parameter.Groups["default"].Success ? parameter.Groups["default"].Value : null;
				item.IsOutput = parameter.Groups["output"].Success;
				procedure.Parameters.Add(item);
			}
			string body = header.Groups["body"].Value.Trim();
			Match block = Regex.Match(body, @"^BEGIN\b(?<inner>.*)\bEND\s*;?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (block.Success)
				body = block.Groups["inner"].Value;
			procedure.Statements.AddRange(SplitStatements(body));
			return procedure;
		}

		/// <summary>Splits at semicolons outside quotes and brackets; empty pieces are dropped.</summary>
		public static List<string> SplitStatements(string szText)
		{
			// Only semicolons end a statement here, so two statements with no semicolon between
			// them are run as one piece, whereas SQL Server does not need the semicolons.
			List<string> statements = new List<string>();
			StringBuilder current = new StringBuilder();
			char quote = '\0';
			foreach (char c in szText)
			{
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '[')
					quote = ']';
				else if (c == ';')
				{
					if (current.ToString().Trim().Length > 0)
						statements.Add(current.ToString().Trim());
					current.Length = 0;
					continue;
				}
				current.Append(c);
			}
			if (current.ToString().Trim().Length > 0)
				statements.Add(current.ToString().Trim());
			return statements;
		}

		private static string StripComments(string szText)
		{
			return Regex.Replace(szText, @"('[^']*')|--[^\r\n]*|/\*.*?\*/", m => m.Groups[1].Success ? m.Value : " ", RegexOptions.Singleline);
		}
	}
}
