// Part of the SQL Server stand-in (stubs/SqlServer): its command line, to run it as a process of
// its own. Own code.
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
	public static class Program
	{
		/// <summary>
		/// SqlServer.exe PORT USER PASSWORD DATABASE-FILE [SCHEMA-SQL]; runs until stopped.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length < 4)
			{
				Console.Error.WriteLine("usage: SqlServer.exe PORT USER PASSWORD DATABASE-FILE [SCHEMA-SQL]");
				return 2;
			}
			string schema = args.Length > 4 ? File.ReadAllText(args[4]) : null;
			using (TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args[2], args[3], schema))
			{
				Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
