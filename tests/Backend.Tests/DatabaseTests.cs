using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using EvriDor;
using Xunit;

namespace Backend.Tests
{
    // Job 1: CHCDBHandler against the SQL Server stand-in.
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            Database.Server.ToString();
            Database.UsePassword(Database.Password);
        }

        [Fact]
        public void TextQueries()
        {
            CHCDBHandler db = new CHCDBHandler();
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS tblNotes (NoteID INT IDENTITY(1,1) PRIMARY KEY, Title NVARCHAR(100), Body NTEXT)");
            db.ExecuteNonQuery("DELETE FROM tblNotes");
            Assert.Equal(2, db.ExecuteNonQuery("INSERT INTO tblNotes (Title, Body) VALUES (N'first', 'one'), ('second', 'two')"));
            Assert.Equal("2", db.ExecuteScalar("SELECT COUNT(*) FROM tblNotes"));
            DataSet ds = db.GetDataSet("SELECT Title FROM tblNotes ORDER BY NoteID");
            Assert.Equal("second", ds.Tables[0].Rows[1]["Title"]);
            db.Dispose();
        }
    }
}
