/*
 * Checks three CHCDBHandler helpers on hand-built input: CSV export of a DataSet through a map
 * from column names to header names, cutting a trailing _number_DELETED suffix from a user name,
 * and the check that rejects string parameter values holding SQL fragments.
 */
using System.Collections;
using System.Data;
using System.IO;
using EvriDor;
using Xunit;

namespace Backend.Tests
{
    // Job 4: CSV export, TruncateAtWord and IsValidParamValue of CHCDBHandler.
    public class CsvExportTests
    {
        private readonly CHCDBHandler m_Handler = new CHCDBHandler();

        [Fact]
        public void QueryToCSVFileWritesTheMappedColumns()
        {
            DataTable table = new DataTable();
            table.Columns.Add("UserName");
            table.Columns.Add("Secret");
            table.Columns.Add("Notes");
            table.Rows.Add("bob_17_DELETED", "x", "a,b");
            table.Rows.Add("ann", "y", "plain");
            table.Rows.Add("eve", "z", null);
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            Hashtable columns = new Hashtable();
            columns["UserName"] = "User Name";
            columns["Notes"] = "Notes";

            string szFile = Path.Combine(TestEnvironment.NewFolder(), "users.csv");
            Assert.True(m_Handler.QueryToCSVFile(ds, szFile, columns));
            // Only mapped columns appear, under their header names, so Secret is gone; the comma
            // in 'a,b' is dropped rather than quoted, bob loses his _17_DELETED suffix and a null
            // cell gives an empty field.
            Assert.Equal(new[] { "User Name,Notes", "bob,ab", "ann,plain", "eve," }, File.ReadAllLines(szFile));

            table.Rows.Clear();
            Assert.True(m_Handler.QueryToCSVFile(ds, szFile, columns));
            Assert.Equal(new[] { "User Name,Notes" }, File.ReadAllLines(szFile));
            // A path beneath the CSV file, which is not a folder, makes the export return false
            // instead of throwing.
            Assert.False(m_Handler.QueryToCSVFile(ds, Path.Combine(szFile, "no-folder.csv"), columns));
        }

        [Fact]
        public void TruncateAtWordDropsTheDeletedSuffix()
        {
            Assert.Equal("bob", m_Handler.TruncateAtWord("bob_17_DELETED"));
            // Only the trailing number-and-DELETED part goes, so an underscore inside the name
            // itself stays.
            Assert.Equal("mail_box", m_Handler.TruncateAtWord("mail_box_3_DELETED"));
            Assert.Equal("bob_17", m_Handler.TruncateAtWord("bob_17"));
        }

        [Fact]
        public void IsValidParamValueRejectsSqlFragmentsInStrings()
        {
            Assert.True(m_Handler.IsValidParamValue("plain name"));
            Assert.False(m_Handler.IsValidParamValue("O'Brien"));
            Assert.False(m_Handler.IsValidParamValue("x; DROP TABLE users"));
            Assert.False(m_Handler.IsValidParamValue("a -- comment"));
            Assert.False(m_Handler.IsValidParamValue("Delete From users"));
            Assert.True(m_Handler.IsValidParamValue(5));
            Assert.True(m_Handler.IsValidParamValue(null));
        }
    }
}
