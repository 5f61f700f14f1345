using System;
using System.IO;
using SqlServerStandIn;

namespace Backend.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in once for the run, on a free loopback port with the panel
    /// schema, and points the General registry settings at it.
    /// </summary>
    public static class Database
    {
        public const string User = "paneluser";
        public const string Password = "Pa55word";
        public static readonly TdsServer Server;

        static Database()
        {
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", "schema.sql"));
            Server = new TdsServer(0, User, Password, Path.Combine(TestEnvironment.NewFolder(), "panel.db"), schema);
            UsePassword(Password);
            TestEnvironment.SetValue("General", "DatabaseServer", "127.0.0.1," + Server.Port);
            TestEnvironment.SetValue("General", "DatabaseName", "panel");
            TestEnvironment.SetValue("General", "DBUserID", User);
        }

        public static void UsePassword(string szPassword)
        {
            TestEnvironment.SetValue("General", "DBUserPassword", szPassword);
        }

        /// <summary>Runs T-SQL on the stand-in through EvriDor's own handler.</summary>
        public static void Run(string szSql)
        {
            EvriDor.CHCDBHandler handler = new EvriDor.CHCDBHandler();
            handler.ExecuteNonQuery(szSql);
            handler.Dispose();
        }
    }
}
