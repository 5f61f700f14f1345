using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using EvriDor;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests
{
    // Jobs 1, 2, 3, 6 and 12 against the SQL Server stand-in.
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            // Reading the static field runs Database's static constructor, which starts the server
            // and writes the General registry settings before any handler here reads them.
            Database.Server.ToString();
            // Some tests store a wrong or coded password and leave it in the registry, so each
            // test puts the real one back first.
            Database.UsePassword(Database.Password);
            Database.Run("CREATE TABLE IF NOT EXISTS tblNotes (NoteID INT IDENTITY(1,1) PRIMARY KEY, Title NVARCHAR(100), Body NTEXT, UserName NVARCHAR(50))");
            Database.Run("DELETE FROM tblNotes");
            Database.Run("INSERT INTO tblNotes (Title, Body, UserName) VALUES (N'first', '<note>one</note>', 'ann'), ('second', '<note>two</note>', 'bob_4_DELETED')");
            Database.Run("CREATE PROCEDURE tsTitles @TotalRecords INT OUTPUT AS BEGIN SELECT Title FROM tblNotes ORDER BY NoteID; SET @TotalRecords = 42; END");
        }

        private static XmlDocument Xml(string szXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(szXml);
            return doc;
        }

        [Fact]
        public void TextQueriesAndReaders()
        {
            CHCDBHandler db = new CHCDBHandler();
            // Only the 'second' row matches, so one row is affected and it becomes 'third'.
            Assert.Equal(1, db.ExecuteNonQuery("UPDATE tblNotes SET Title = 'third' WHERE Title = 'second'"));
            // ExecuteScalar returns the value as a string; a NULL result gives an empty string
            // rather than null.
            Assert.Equal("2", db.ExecuteScalar("SELECT COUNT(*) FROM tblNotes"));
            Assert.Equal("", db.ExecuteScalar("SELECT NULL"));
            // Ordered by NoteID, index 1 is the renamed second note.
            Assert.Equal("third", db.GetDataSet("SELECT Title FROM tblNotes ORDER BY NoteID").Tables[0].Rows[1]["Title"]);

            using (SqlDataReader reader = db.GetDataReader("SELECT NoteID, Title FROM tblNotes ORDER BY NoteID"))
            {
                Assert.True(reader.Read());
                Assert.Equal("first", reader.GetString(1));
                Assert.IsType<int>(reader.GetValue(0));
            }
            // GetTable with a column list and a filter yields ann's row alone, so a second Read
            // finds nothing.
            using (SqlDataReader reader = db.GetTable("tblNotes", new[] { "Title" }, "UserName = 'ann'"))
            {
                Assert.True(reader.Read());
                Assert.Equal("first", reader["Title"]);
                Assert.False(reader.Read());
            }
            // Without a column list every column comes back: NoteID, Title, Body and UserName.
            using (SqlDataReader reader = db.GetTable("tblNotes", null))
                Assert.Equal(4, reader.FieldCount);

            DataTable table = new DataTable();
            db.CreateAdapter("SELECT Title FROM tblNotes").Fill(table);
            Assert.Equal(2, table.Rows.Count);
            Assert.Throws<SqlException>(() => db.ExecuteNonQuery("SELECT * FROM tblMissing"));
            db.Dispose();
        }

        [Fact]
        public void StoredProceduresWithOutputAndReturnValues()
        {
            // tsAddNote returns 7 and hands back the new row's identity through @NoteID.
            Database.Run("CREATE PROCEDURE tsAddNote @Title NVARCHAR(100), @NoteID INT OUTPUT AS BEGIN INSERT INTO tblNotes (Title) VALUES (@Title); SET @NoteID = SCOPE_IDENTITY(); RETURN 7; END");
            Database.Run("CREATE PROCEDURE tsPage @From INT, @TotalRecords INT OUTPUT AS BEGIN SELECT Title FROM tblNotes WHERE NoteID >= @From ORDER BY NoteID; SET @TotalRecords = (SELECT COUNT(*) FROM tblNotes); END");
            Database.Run("CREATE PROCEDURE tsNoteXml @Title NVARCHAR(100) AS BEGIN SELECT Body FROM tblNotes WHERE Title = @Title; END");
            CHCDBHandler db = new CHCDBHandler();

            CHCCollections outParams;
            int status = db.RunProc("tsAddNote", new[] { db.MakeInParam("@Title", SqlDbType.NVarChar, 100, "added"), db.MakeOutParam("@NoteID", SqlDbType.Int, 0) }, out outParams);
            Assert.Equal(7, status);
            // Output values are read from outParams by parameter name; the return status is kept
            // there as well, under ReturnValue.
            int noteId = (int)outParams["@NoteID"].Value;
            Assert.Equal("added", db.ExecuteScalar("SELECT Title FROM tblNotes WHERE NoteID = " + noteId));
            Assert.Equal(7, (int)outParams["ReturnValue"].Value);

            string firstId = db.ExecuteScalar("SELECT MIN(NoteID) FROM tblNotes");
            // @From is the first id plus one, so the page skips 'first' and holds 'second' and
            // 'added', 2 rows, while @TotalRecords counts all 3 notes.
            DataSet page = db.GetDataSetProc("tsPage", new[] { db.MakeInParam("@From", SqlDbType.Int, 0, int.Parse(firstId) + 1), db.MakeOutParam("@TotalRecords", SqlDbType.Int, 0) }, out outParams);
            Assert.Equal(2, page.Tables[0].Rows.Count);
            Assert.Equal(3, (int)outParams["@TotalRecords"].Value);

            // ProcToXML takes recordcount from @TotalRecords, 3, not from the 2 rows it writes,
            // and names each row notes-recordrow with one notes-column element per column, the
            // first row being 'second'.
            XmlDocument paged = Xml(db.ProcToXML("notes", "tsPage", new[] { db.MakeInParam("@From", SqlDbType.Int, 0, int.Parse(firstId) + 1), db.MakeOutParam("@TotalRecords", SqlDbType.Int, 0) }, out outParams));
            Assert.Equal("3", paged.SelectSingleNode("/notes/recordcount").InnerText);
            Assert.Equal("second", paged.SelectSingleNode("/notes/notes-recordrow/notes-Title").InnerText);

            // Output values arrive when the reader is closed, and outParams still shows them.
            SqlDataReader pageReader;
            // @From is the first id here, so the reader returns all three titles.
            db.RunProc("tsPage", new[] { db.MakeInParam("@From", SqlDbType.Int, 0, int.Parse(firstId)), db.MakeOutParam("@TotalRecords", SqlDbType.Int, 0) }, out pageReader, out outParams);
            while (pageReader.Read()) { }
            pageReader.Close();
            Assert.Equal(3, (int)outParams["@TotalRecords"].Value);

            XmlReader xmlReader;
            // tsNoteXml returns the Body text of 'first', which the XmlReader parses as markup, so
            // its first node is the note element.
            db.RunProc("tsNoteXml", new[] { db.MakeInParam("@Title", SqlDbType.NVarChar, 100, "first") }, out xmlReader);
            Assert.True(xmlReader.Read());
            Assert.Equal("note", xmlReader.Name);
            Assert.Equal("one", xmlReader.ReadElementContentAsString());
            db.Dispose();

            db = new CHCDBHandler();
            Assert.Throws<SqlException>(() => db.RunProc("tsMissing"));
            db.Dispose();
        }

        [Fact]
        public void ResultsAsXml()
        {
            CHCDBHandler db = new CHCDBHandler();
            XmlDocument notes = Xml(db.QueryToXML("notes", "SELECT Title, UserName FROM tblNotes ORDER BY NoteID"));
            Assert.Equal("2", notes.SelectSingleNode("/notes/recordcount").InnerText);
            // A plain query keeps the stored user name, suffix included, and recordcount is the
            // row count, 2.
            Assert.Equal("bob_4_DELETED", notes.SelectSingleNode("/notes/notes-recordrow[2]/notes-UserName").InnerText);

            // A batch of two SELECTs fills two tables: the notes with ResourceId, then the same
            // notes with ResId and their Body.
            DataSet ds = db.GetDataSet("SELECT NoteID AS ResourceId, UserName, Title FROM tblNotes ORDER BY NoteID; SELECT NoteID AS ResId, UserName, Body FROM tblNotes");
            // Passing true cuts the _4_DELETED suffix, leaving bob, the same result TruncateAtWord
            // gives.
            Assert.Equal("bob", Xml(db.QueryToXML("notes", ds, true)).SelectSingleNode("/notes/notes-recordrow[2]/notes-UserName").InnerText);
            // AdvanceXML nests the second table's rows as details and reports their count, 2, in
            // detail-recordcount.
            XmlDocument advanced = Xml(db.AdvanceXML("notes", ds, 2));
            Assert.Equal("2", advanced.SelectSingleNode("/notes/detail-recordcount").InnerText);
            // The Body markup arrives as the element's text, escaped rather than parsed.
            Assert.Equal("<note>two</note>", advanced.SelectSingleNode("/notes/notes-recordrow[2]/notes-detail-recordrow/notes-detail-Body").InnerText);
            // The first note carries one detail row, not both.
            Assert.Single(advanced.SelectNodes("/notes/notes-recordrow[1]/notes-detail-recordrow"));
            db.Dispose();
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            // Passing true opens a transaction that the handler's later commands run in until
            // CommitTransaction or RollBackTransaction.
            CHCDBHandler committed = new CHCDBHandler(true);
            committed.ExecuteNonQuery("INSERT INTO tblNotes (Title) VALUES ('kept')");
            // Table reads and adapters join the transaction, and closing a reader leaves it open.
            using (SqlDataReader reader = committed.GetTable("tblNotes", new[] { "Title" }, "Title = 'kept'"))
                Assert.True(reader.Read());
            DataTable table = new DataTable();
            committed.CreateAdapter("SELECT Title FROM tblNotes").Fill(table);
            // 3 rows: the two set-up notes plus the uncommitted 'kept', which the adapter sees
            // only because it joins the transaction.
            Assert.Equal(3, table.Rows.Count);
            committed.CommitTransaction();
            CHCDBHandler rolledBack = new CHCDBHandler(true);
            rolledBack.ExecuteNonQuery("INSERT INTO tblNotes (Title) VALUES ('dropped')");
            rolledBack.RollBackTransaction();
            // After commit or rollback the same handler runs its next command on its own.
            Assert.Equal("1", committed.ExecuteScalar("SELECT COUNT(*) FROM tblNotes WHERE Title = 'kept'"));
            Assert.Equal("0", rolledBack.ExecuteScalar("SELECT COUNT(*) FROM tblNotes WHERE Title = 'dropped'"));

            // A fresh handler outside both transactions sees 'kept' committed and 'dropped' gone.
            CHCDBHandler db = new CHCDBHandler();
            Assert.Equal("1", db.ExecuteScalar("SELECT COUNT(*) FROM tblNotes WHERE Title = 'kept'"));
            Assert.Equal("0", db.ExecuteScalar("SELECT COUNT(*) FROM tblNotes WHERE Title = 'dropped'"));
            db.Dispose();
        }

        [Fact]
        public void ConnectionComesFromTheRegistry()
        {
            CHCDBHandler db = new CHCDBHandler();
            // The string is built from the General values the fixture wrote, DatabaseServer,
            // DatabaseName, DBUserID and DBUserPassword, in that order, each part ending in a
            // semicolon.
            Assert.Equal("server=127.0.0.1," + Database.Server.Port + ";database=panel;uid=" + Database.User + ";pwd=" + Database.Password + ";", db.getConnectionString());
            // A password of 44 characters or more is taken as coded, and no coder is available.
            Database.UsePassword(new string('x', 44));
            Assert.EndsWith(";pwd=;", db.getConnectionString());
            // The failed login itself reaches the caller.
            Assert.Throws<SqlException>(() => db.ExecuteScalar("SELECT 1"));
        }

        [Fact]
        public void NamedServerWithCheckConnection()
        {
            CHCMSSql sql = new CHCMSSql();
            sql.Server = "127.0.0.1," + Database.Server.Port;
            sql.AdminUser = Database.User;
            sql.AdminPass = Database.Password;
            sql.Database = "panel";
            Assert.True(sql.CheckConnection());
            Assert.Equal("first", sql.ExecuteScalar("SELECT Title FROM tblNotes WHERE UserName = 'ann'"));
            CHCCollections outParams;
            Database.Run("CREATE PROCEDURE tsCount AS BEGIN RETURN (SELECT COUNT(*) FROM tblNotes); END");
            // tsCount's RETURN of a subquery becomes the status: the 2 notes.
            Assert.Equal(2, sql.RunProc("tsCount", new SqlParameter[0], out outParams));
            Database.Run("CREATE PROCEDURE tsUncounted @TotalRecords INT OUTPUT AS BEGIN SELECT Title FROM tblNotes; END");
            SqlDataReader reader;
            // tsTitles, defined by the constructor, sets its output to 42, which outParams shows
            // once the reader is closed.
            sql.RunProc("tsTitles", new[] { sql.MakeOutParam("@TotalRecords", SqlDbType.Int, 0) }, out reader, out outParams);
            while (reader.Read()) { }
            reader.Close();
            Assert.Equal(42, (int)outParams["@TotalRecords"].Value);
            // An output left unset counts the rows; a DataSet without a detail table counts 0 details.
            Assert.Equal("2", Xml(sql.ProcToXML("notes", "tsUncounted", new[] { sql.MakeOutParam("@TotalRecords", SqlDbType.Int, 0) }, out outParams)).SelectSingleNode("/notes/recordcount").InnerText);
            Assert.Equal("0", Xml(sql.AdvanceXML("notes", sql.GetDataSet("SELECT NoteID AS ResourceId, UserName FROM tblNotes"), 1)).SelectSingleNode("/notes/detail-recordcount").InnerText);
            sql.Dispose();

            // The same object, after Dispose, takes the wrong password: CheckConnection reports
            // false while a query throws SqlException.
            sql.AdminPass = "wrong";
            Assert.False(sql.CheckConnection());
            Assert.Throws<SqlException>(() => sql.ExecuteScalar("SELECT 1"));
            sql.Dispose();
            sql.AdminPass = Database.Password;
            Assert.True(sql.CheckConnection());

            CHCMSSql rolledBack = new CHCMSSql(true);
            rolledBack.Server = "127.0.0.1," + Database.Server.Port;
            rolledBack.AdminUser = Database.User;
            rolledBack.AdminPass = Database.Password;
            rolledBack.Database = "panel";
            // Inside the transaction the insert affects 1 row; after rollback a handler outside it
            // still counts the 2 set-up notes.
            Assert.Equal(1, rolledBack.ExecuteNonQuery("INSERT INTO tblNotes (Title) VALUES ('dropped')"));
            rolledBack.RollBackTransaction();
            Assert.Equal("2", sql.ExecuteScalar("SELECT COUNT(*) FROM tblNotes"));
        }

        [Fact]
        public void UpgradeHandlersUnderBothRegistryRoots()
        {
            // The upgrade handler reads its registry settings under the root set in
            // szRegisteryKey, which is assigned before its first query.
            EvriDor.Upgrade.CHCSQLHandler handler = new EvriDor.Upgrade.CHCSQLHandler();
            handler.szRegisteryKey = @"SOFTWARE\EvriDor\";
            // ExecuteScalar gives the value from the batch's final SELECT: the 2 set-up notes plus
            // 'once' make 3.
            Assert.Equal("3", handler.ExecuteScalar("INSERT INTO tblNotes (Title) VALUES ('once'); SELECT COUNT(*) FROM tblNotes"));
            handler.Dispose();
            EvriDor.Upgrade.CHCSQLHandler committed = new EvriDor.Upgrade.CHCSQLHandler(true);
            committed.szRegisteryKey = @"SOFTWARE\EvriDor\";
            committed.ExecuteNonQuery("INSERT INTO tblNotes (Title) VALUES ('kept')");
            // Table commands, adapters and readers join the transaction; closing a reader keeps it.
            using (SqlDataReader reader = committed.GetTable("tblNotes", new[] { "Title" }, "Title = 'kept'"))
                Assert.True(reader.Read());
            // 4 is the 2 set-up notes, 'once' and the still-uncommitted 'kept'; CreateCommand runs
            // inside the transaction to see it.
            Assert.Equal(4, Convert.ToInt32(committed.CreateCommand("tblNotes", new[] { "COUNT(*)" }).ExecuteScalar()));
            committed.GetDataReader("SELECT Title FROM tblNotes").Close();
            DataTable table = new DataTable();
            committed.CreateAdapter("SELECT Title FROM tblNotes").Fill(table);
            Assert.Equal(4, table.Rows.Count);
            committed.CommitTransaction();
            // After commit, the first handler, reused after Dispose, also counts 4.
            Assert.Equal("4", handler.ExecuteScalar("SELECT COUNT(*) FROM tblNotes"));

            CHCCollections outParams;
            SqlDataReader titles;
            handler.RunProc("tsTitles", new[] { handler.MakeOutParam("@TotalRecords", SqlDbType.Int, 0) }, out titles, out outParams);
            while (titles.Read()) { }
            titles.Close();
            Assert.Equal(42, (int)outParams["@TotalRecords"].Value);
            Assert.Equal("0", Xml(handler.AdvanceXML("notes", handler.GetDataSet("SELECT NoteID AS ResourceId, UserName FROM tblNotes"), 1)).SelectSingleNode("/notes/detail-recordcount").InnerText);

            // The older root keeps a single ConnString in ODBC form instead of separate values.
            const string oldRoot = @"SOFTWARE\Advanced Communications\Nt Web EvriDor\";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(oldRoot + "General"))
                key.SetValue("ConnString", "DSN=panel;Server=127.0.0.1," + Database.Server.Port + ";Database=panel;uid=" + Database.User + ";pwd=" + Database.Password);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(oldRoot + @"Servers\web01")) { }
            EvriDor.Upgrade.CHCSQLHandler old = new EvriDor.Upgrade.CHCSQLHandler();
            old.szRegisteryKey = oldRoot;
            // getConnectionString drops the DSN part, so the string begins at Server=.
            Assert.StartsWith("Server=127.0.0.1,", old.getConnectionString());
            Assert.Equal("first", old.GetDataSet("SELECT Title FROM tblNotes WHERE UserName = 'ann'").Tables[0].Rows[0][0]);
            // GetSubKeyNames lists the keys under the given child of the root, here the one server
            // web01.
            Assert.Equal(new[] { "web01" }, old.GetSubKeyNames("Servers"));
            old.Dispose();

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(oldRoot + "General"))
                key.SetValue("ConnString", "DSN=panel;uid=x");
            // A ConnString with no Server part makes getConnectionString throw
            // ArgumentOutOfRangeException instead of returning a string.
            Assert.Throws<ArgumentOutOfRangeException>(() => old.getConnectionString());

            // No Jet engine can be had here: the OLE DB handler's own part is its connection string.
            EvriDor.Upgrade.CHCOLEDBHandler oledb = new EvriDor.Upgrade.CHCOLEDBHandler();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(oldRoot + "General"))
                key.SetValue("ConnString", @"Driver={Microsoft Access Driver (*.mdb)};DBQ=c:\panel\panel.mdb;User ID=admin;Password=secret");
            // The ODBC driver string is rewritten for the OLE DB provider: DBQ becomes Data
            // Source, padded by a space on each side, and User ID and Password are carried over.
            Assert.Equal(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source= c:\panel\panel.mdb ;Persist Security Info=False;User ID=admin; Password=secret;", oledb.getConnectionString());
            Assert.Equal(new[] { "web01" }, oledb.GetSubKeyNames("Servers"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(oldRoot + "General"))
                key.SetValue("ConnString", @"DBQ=c:\panel\panel.mdb;User ID=admin;Password");
            // A Password key with no value gives an empty string rather than an exception.
            Assert.Equal("", oledb.getConnectionString());
        }

        [Fact]
        public void MailQueueStoresTheMailAndItsAttachment()
        {
            // With the table emptied, the single template's MailTemplateID can be read back
            // without a filter.
            Database.Run("DELETE FROM tblMailTemplates");
            Database.Run("INSERT INTO tblMailTemplates (LangName, MailName, UserID) VALUES ('English', 'Welcome', 0)");
            string templateId = new CHCDBHandler().ExecuteScalar("SELECT MailTemplateID FROM tblMailTemplates");

            CHCMail mail = new CHCMail();
            mail.m_szMailType = "Welcome";
            mail.m_szTo = "ann@example.com";
            mail.m_szFrom = "panel@example.com";
            mail.m_szSubject = "Hello";
            mail.m_szBody = "Body text";
            mail.m_nOwnerID = 12;
            mail.AddAttachment("a.txt", new byte[] { 1, 2, 3 });
            mail.AddAttachment("empty.txt", new byte[0]);
            // SendMail returns true here, and the mail lands in tblEmails with the template's id
            // as Type.
            Assert.True(mail.SendMail());

            CHCDBHandler db = new CHCDBHandler();
            DataRow row = db.GetDataSet("SELECT EmailID, ToAdd, Body, Type, UserID FROM tblEmails ORDER BY EmailID DESC").Tables[0].Rows[0];
            Assert.Equal("ann@example.com", row["ToAdd"]);
            Assert.Equal("Body text", row["Body"]);
            // Type holds the MailTemplateID of the template whose MailName equals the mail type,
            // Welcome.
            Assert.Equal(templateId, row["Type"].ToString());
            Assert.Equal(12, row["UserID"]);
            DataTable attachments = db.GetDataSet("SELECT AName, AData FROM tblEmailAttachments WHERE EmailID = " + row["EmailID"]).Tables[0];
            // Only a.txt is stored: the attachment with no bytes leaves no row.
            Assert.Single(attachments.Rows);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])attachments.Rows[0]["AData"]);

            CHCMail unknown = new CHCMail();
            unknown.m_szMailType = "NoSuchType";
            unknown.m_szTo = "bob@example.com";
            // A mail type with no template is still stored, with Type 0.
            Assert.True(unknown.SendMail());
            Assert.Equal("0", db.ExecuteScalar("SELECT Type FROM tblEmails WHERE ToAdd = 'bob@example.com'"));
            db.Dispose();
        }

        [Fact]
        public void PanelLookups()
        {
            // Clears every table the lookups read, so only the rows below are seen.
            Database.Run("DELETE FROM tblServers; DELETE FROM tblRoles; DELETE FROM tblServerRoles; DELETE FROM tblHost; DELETE FROM tblUserProps");
            // Both servers carry this machine's name; the one marked isdeleted is passed over, so
            // GetLocalServerInfo gives the id and IP of 10.1.1.2.
            Database.Run("INSERT INTO tblServers (ServerName, ServerIP, isdeleted) VALUES ('" + Environment.MachineName + "', '10.1.1.1', 1), ('" + Environment.MachineName + "', '10.1.1.2', 0)");
            string serverId = new CHCDBHandler().ExecuteScalar("SELECT ServerID FROM tblServers WHERE ServerIP = '10.1.1.2'");
            Database.Run("INSERT INTO tblRoles (Role) VALUES ('Mail'), ('DNS'); INSERT INTO tblServerRoles (ServerID, RoleID) SELECT " + serverId + ", RoleID FROM tblRoles");
            Database.Run("INSERT INTO tblHost (HostID) VALUES (4711); INSERT INTO tblUserProps (UserID, PropName, PropValue) VALUES (3, 'Theme', 'Blue')");

            int id = -1;
            string ip = "";
            CEvvoFenFunctions.GetLocalServerInfo(ref id, ref ip);
            Assert.Equal(serverId, id.ToString());
            Assert.Equal("10.1.1.2", ip);

            ArrayList roles = new ArrayList();
            Assert.True(CEvvoFenFunctions.GetServerRoles(int.Parse(serverId), ref roles));
            // Role names come back lower-cased, in the order they were inserted.
            Assert.Equal(new object[] { "mail", "dns" }, roles.ToArray());
            Assert.False(CEvvoFenFunctions.GetServerRoles(0, ref roles));

            CEvvoFenFunctions functions = new CEvvoFenFunctions();
            Assert.Equal(4711, functions.GetHostId());
            Assert.Equal("Blue", functions.getUserPropValue(3, "Theme"));
            // A property that is not set gives an empty string, as does one just deleted.
            Assert.Equal("", functions.getUserPropValue(3, "Missing"));
            Assert.True(functions.DeleteUserProp(3, "Theme"));
            Assert.Equal("", functions.getUserPropValue(3, "Theme"));

            // With a wrong stored password the lookups fail quietly: GetHostId gives 0 and
            // DeleteUserProp false, with no exception.
            Database.UsePassword("wrong");
            Assert.Equal(0, functions.GetHostId());
            Assert.False(functions.DeleteUserProp(3, "Theme"));
        }
    }
}
