/*
 * Wraps one SqlConnection whose connection string comes from registry settings. It gives the
 * data-access layer helpers to run text queries and stored procedures, fill DataSets, open
 * readers, and turn results into XML packets or CSV files. Each method that builds or runs a
 * command first calls the private Open, which creates or reopens m_con on demand. In transaction
 * mode, Open instead begins one transaction, and commands built afterwards are enlisted in
 * m_trans. BeginTransaction (or the bool constructor) enters that mode, and CommitTransaction or
 * RollBackTransaction leaves it and closes the connection. Stored-procedure commands carry an
 * extra ReturnValue parameter that the RunProc overloads read back as int.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using EvriDor;
using EvriDor.Upgrade;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Collections;
using System.Web;
using System.Net.NetworkInformation;
using System.Xml.XPath;
using System.Security.Principal;

namespace EvriDor
{
    /// <summary>
    /// A command joins a transaction only through this same instance's m_trans, so every call that
    /// must be part of one transaction has to go through the same CHCDBHandler.
    /// </summary>
    public class CHCDBHandler
    {
        /// <summary>
        /// Shared by every command this instance creates; Open creates it on demand from
        /// getConnectionString, and only Dispose sets it back to null.
        /// </summary>
        SqlConnection m_con;
        /// <summary>
        /// Assigned by Open in state Begin; Commit and Rollback dispose it but keep the reference,
        /// and commands attach it only while m_bisTransDependent is true.
        /// </summary>
        SqlTransaction m_trans;
        /// <summary>
        /// True from BeginTransaction until Commit or Rollback; decides whether commands get
        /// m_trans and whether readers are opened with CommandBehavior.CloseConnection.
        /// </summary>
        bool m_bisTransDependent;
        /// <summary>
        /// Moves from NotTransaction to Begin (BeginTransaction), then to Started (Open), then to
        /// Commited or RolledBack; Open starts a transaction only in Begin.
        /// </summary>
        Enum_TransState m_transState;
        /// <summary>
        /// Prefix under HKEY_LOCAL_MACHINE; ReadKey appends the section name, so the General
        /// section is read from this path plus "General".
        /// </summary>
        string m_szRegisteryKey = "SOFTWARE\\EvriDor\\";

        /// <summary>
        /// Resolves this machine's address through GetSiteLiveIP and passes it with both arguments
        /// to CSecurity.Authenticate before setting up non-transactional mode; neither argument is
        /// stored, and the connection is still opened on first use.
        /// </summary>
        public CHCDBHandler(String szStr1, String szStr2)
        {
            CEvvoFenFunctions objEvvoFenFunctions = new CEvvoFenFunctions();
            CSecurity objSecurity = new CSecurity();
            string szMachineIP = objEvvoFenFunctions.GetSiteLiveIP(Environment.MachineName);
            objSecurity.Authenticate(szMachineIP, szStr1, szStr2);
            m_bisTransDependent = false;
            m_transState = Enum_TransState.NotTransaction;
        }
        /// <summary>
        /// Non-transactional handler; no connection is made until the first command is built.
        /// </summary>
        public CHCDBHandler()
        {
            m_bisTransDependent = false;
            m_transState = Enum_TransState.NotTransaction;
        }
        public CHCDBHandler(bool isTransDependent)
        {

            // With true, BeginTransaction is called straight away, which opens the connection and
            // the transaction here in the constructor rather than on first use.
            if (isTransDependent)
            {
                this.BeginTransaction();
            }
            else
            {
                m_bisTransDependent = false;
                m_transState = Enum_TransState.NotTransaction;
            }
        }
        public void BeginTransaction()
        {

            // A second call while a transaction is Started does nothing, so nested callers share
            // the outer transaction. After commit or rollback the state is no longer Started, so a
            // new transaction can begin on the same instance and Open reopens the closed
            // connection.
            if (m_transState != Enum_TransState.Started)
            {
                m_bisTransDependent = true;
                m_transState = Enum_TransState.Begin;
                Open();
            }
        }
        /// <summary>
        /// Requires an active transaction, because m_trans is used directly. Afterwards the handler
        /// is back in non-transactional mode with the connection closed; later calls reopen it
        /// through Open without a transaction.
        /// </summary>
        public void RollBackTransaction()
        {
            m_trans.Rollback();
            m_trans.Dispose();
            m_transState = Enum_TransState.RolledBack;
            m_bisTransDependent = false;
            Close();
        }
        /// <summary>
        /// Same sequence as the rollback: commit, dispose, leave transaction mode, close; the next
        /// command reopens the connection outside any transaction.
        /// </summary>
        public void CommitTransaction()
        {
            m_trans.Commit();
            m_trans.Dispose();
            m_transState = Enum_TransState.Commited;
            m_bisTransDependent = false;
            Close();
        }

        #region Private Members

        #region Reg-Key Handling
        /// <summary>
        /// Returns the value as text. A missing subkey, a missing value, denied access or any other
        /// exception all yield "", so an empty string stands for both a missing and an empty
        /// setting.
        /// </summary>
        public string ReadKey(string szHead, string szKey)
        {
            string strValue = "";
            try {
                Microsoft.Win32.RegistryKey obj = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey obj1 = obj.OpenSubKey(m_szRegisteryKey + szHead);
                // GetValue returns null for an absent value, and the ToString call then throws
                // into the catch.
                strValue = obj1.GetValue(szKey).ToString();
                obj1.Close();
                obj.Close();
            } catch (Exception) {
                strValue = "";
            }
            return strValue;
        }
        #endregion

        #region ConnectionString Build-Up
        /// <summary>
        /// Builds a SQL Server connection string from four General values, e.g. server db01,
        /// database Main, user app and a short password pw give
        /// "server=db01;database=Main;uid=app;pwd=pw;". Any exception yields "", and opening a
        /// SqlConnection with an empty connection string throws inside Open.
        /// </summary>
        public string getConnectionString()
        {
            try {
                string szDecDBUserPw = this.ReadKey("General", "DBUserPassword");
                // Stored passwords of 44 characters or more are passed through DecodePassword with
                // 0; shorter ones are used exactly as read.
                if (szDecDBUserPw.Length >= 44)
                {
                    CEvvoFenFunctions objCHCHF = new CEvvoFenFunctions();
                    szDecDBUserPw = objCHCHF.DecodePassword(szDecDBUserPw,0);
                }
                string szConnString = "server="
                                      + this.ReadKey("General", "DatabaseServer")
                                      + ";database="
                                      + this.ReadKey("General", "DatabaseName")
                                      + ";uid="
                                      + this.ReadKey("General", "DBUserID")
                                      + ";pwd="
                                      + szDecDBUserPw
                                      + ";";
                return szConnString;
            } catch (Exception) {
                return "";
            }
        }

        #endregion
        /// <summary>
        /// Opens a connection only when none exists yet; an existing one is returned in whatever
        /// state it is in, so after a CloseConnection reader or Close it may be closed.
        /// </summary>
        public SqlConnection getConnection()
        {
            if (m_con == null)
            {
                Open();
                return m_con;
            }
            else
                return m_con;
        }

        #region Command creation Overridden Functions
        public SqlCommand CreateCommand(string szQuery)
        {

            Open();
            SqlCommand cmd = new SqlCommand(szQuery, m_con);
            // SqlClient refuses to run a command on a connection with a pending local transaction
            // unless the command carries that transaction, which is why every overload enlists
            // m_trans in transaction mode.
            if (m_bisTransDependent)
            {
                cmd.Transaction = m_trans;
            }
            // CommandTimeout is in seconds, so a query may run 1000 s, about 16.7 minutes, before
            // it times out.
            cmd.CommandTimeout = 1000;

            cmd.CommandType = CommandType.Text;
            return cmd;
        }
        /// <summary>
        /// Stored-procedure command with the given parameters in order plus a trailing int
        /// ReturnValue parameter, which RunProc reads by name after execution. A null array gives a
        /// command holding only ReturnValue.
        /// </summary>
        public SqlCommand CreateCommand(string szProcName, SqlParameter[] pramsSql)
        {
            Open();
            SqlCommand cmd = new SqlCommand(szProcName, m_con);

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1000;
            if (m_bisTransDependent)
            {
                cmd.Transaction = m_trans;
            }
            cmd.Parameters.Clear();
            if (pramsSql != null)
            {
                // A SqlParameter can sit in only one command's collection at a time, so the same
                // array cannot be handed to a second command while the first still holds its
                // parameters.
                foreach (SqlParameter sqlPrams in pramsSql)
                {
                    cmd.Parameters.Add(sqlPrams);
                }
            }
            // The name has no @ prefix; direction ReturnValue receives the procedure's RETURN
            // status once execution finishes.
            cmd.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue,false, 0, 0,string.Empty, DataRowVersion.Default, null));
            return cmd;
        }
        /// <summary>
        /// Uses the caller's transaction instead of m_trans and ignores m_bisTransDependent;
        /// sqlTrans must belong to m_con, or SqlClient throws when the command runs.
        /// </summary>
        public SqlCommand CreateCommand(string szProcName, SqlParameter[] pramsSql,SqlTransaction sqlTrans)
        {

            Open();
            SqlCommand cmd = new SqlCommand(szProcName, m_con,sqlTrans );

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1000;
            cmd.Parameters.Clear();

            if (pramsSql != null)
            {
                foreach (SqlParameter sqlPrams in pramsSql)
                {
                    cmd.Parameters.Add(sqlPrams);
                }
            }
            cmd.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));
            return cmd;
        }
        #endregion

        /// <summary>
        /// Builds SELECT text from the field list, e.g. table Users, fields {Id, Name} and clause
        /// "Active=1" give "SELECT Id, Name FROM Users Where Active=1". A null or empty array
        /// selects *. The clause is inserted as written, so it must be a complete condition;
        /// GetTable passes " 1=1 " when there is none.
        /// </summary>
        public SqlCommand CreateCommand(string tableName, string[] fieldsName, string Clause)
        {
            string szFields = "";
            Open();

            // The table name is only a placeholder CommandText; the full SELECT text replaces it
            // below.
            SqlCommand cmd = new SqlCommand(tableName, m_con);
            if (m_bisTransDependent)
            {
                cmd.Transaction = m_trans;
            }
            cmd.CommandType = CommandType.Text;
            if (fieldsName != null)
            {
                // Joins the names with ", " and adds no separator after the last one; one name
                // gives just that name.
                for (int i = 0; i <= fieldsName.Length - 1; i += 1)
                {
                    szFields += fieldsName[i];

                    if (i != fieldsName.Length - 1)
                    {
                        szFields += ", ";
                    }
                }
            }

            if (szFields == "")
            {
                szFields = "*";
            }

            cmd.CommandText = "SELECT " + szFields + " FROM " + tableName + " Where " + Clause;
            return cmd;
        }

        //Method creates command on Table
        public SqlCommand CreateCommand(string tableName, string[] fieldsName)
        {
            // Same as the overload with a clause, but without any WHERE part, so every row of the
            // table is selected.
            string szFields = "";
            Open();
            SqlCommand cmd = new SqlCommand(tableName, m_con);
            if (m_bisTransDependent)
            {
                cmd.Transaction = m_trans;
            }
            cmd.CommandType = CommandType.Text;
            if (fieldsName != null)
            {
                for (int i = 0; i <= fieldsName.Length - 1; i += 1)
                {
                    szFields += fieldsName[i];

                    if (i != fieldsName.Length - 1)
                    {
                        szFields += ", ";
                    }
                }
            }
            if (szFields == "")
            {
                szFields = "*";
            }
            cmd.CommandText = "SELECT " + szFields + " FROM " + tableName;
            return cmd;

        }

        /// <summary>
        /// Adapter whose SelectCommand runs on m_con and, in transaction mode, inside m_trans;
        /// nothing is executed until the caller fills with it.
        /// </summary>
        public SqlDataAdapter CreateAdapter(string Query)
        {
            Open();
            SqlDataAdapter da = new SqlDataAdapter(Query, m_con);
            if (m_bisTransDependent)
            {
                da.SelectCommand.Transaction = m_trans;
            }
            return da;
        }

        public int ExecuteNonQuery(string strSQL)
        {
            Open();
            SqlCommand cmd = this.CreateCommand(strSQL);
            // Returns the affected row count, which SqlCommand reports as -1 for statements such
            // as DDL that affect no rows.
            int result = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return result;
        }

        /// <summary>
        /// Returns the first column of the first row as text. A DBNull value gives "", and so does
        /// an empty result, because Convert.ToString of a null object returns an empty string.
        /// </summary>
        public string ExecuteScalar(string strSQL)
        {
            Open();
            SqlCommand cmd = this.CreateCommand(strSQL);
            String result = "";
            object scalar = cmd.ExecuteScalar();
            if (scalar != DBNull.Value)
            {
                result = Convert.ToString(scalar);
            }
            cmd.Dispose();
            return result;
        }

        #region Get DataReader

        public SqlDataReader GetDataReader(string Query)
        {
            Open();
            SqlDataReader sqlDR = null;
            SqlCommand command = CreateCommand(Query);
            // Outside a transaction the reader uses CloseConnection, so closing it closes m_con
            // and the next call reopens it; inside one, the connection must stay open for later
            // commands, so Default is used. The connection string built here does not enable MARS,
            // so no other command can run on m_con until the reader is closed.
            sqlDR = command.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
            return sqlDR;
        }

        //
        //Overloaded methods gets Table from the Datatbase
        //
        public SqlDataReader GetTable(string tableName, string[] fieldsName)
        {
            Open();
            // Passes " 1=1 " as the clause so the shared SELECT builder always has a WHERE part
            // while every row still matches.
            SqlCommand cmd = CreateCommand(tableName, fieldsName, " 1=1 ");
            return cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
        }

        public SqlDataReader GetTable(string tableName, string[] fieldsName, string Clause)
        {
            Open();
            // Clause is placed after Where exactly as given.
            SqlCommand cmd = CreateCommand(tableName, fieldsName, Clause);
            return cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
        }

        #endregion

        #region Get DataSet

        //Executes a SQL Statement and returns a dataset
        public DataSet GetDataSet(string strSql)
        {
            Open();
            SqlCommand cmd = CreateCommand(strSql);
            SqlDataAdapter sqlDA = new SqlDataAdapter(cmd);
            DataSet dsResult = new DataSet();
            // Fill leaves an already open connection open, so m_con stays open until Close or
            // Dispose. Each result set becomes one table, named Table, Table1 and so on.
            sqlDA.Fill(dsResult);
            return dsResult;
        }

        /// <summary>
        /// Runs the procedure with no arguments; CreateCommand still adds the ReturnValue
        /// parameter.
        /// </summary>
        public DataSet GetDataSetProc(string procName)
        {
            Open();
            SqlParameter[] pramsSql = null;
            SqlCommand cmd = CreateCommand(procName, pramsSql);
            SqlDataAdapter sqlDA = new SqlDataAdapter(cmd);
            DataSet dsResult = new DataSet();
            sqlDA.Fill(dsResult);
            return dsResult;
        }
        public DataSet GetDataSetProc(string procName, SqlParameter[] prams)
        {
            Open();
            SqlCommand cmd = CreateCommand(procName, prams);
            SqlDataAdapter sqlDA = new SqlDataAdapter(cmd);
            DataSet dsResult = new DataSet();
            sqlDA.Fill(dsResult);
            return dsResult;
        }

        public DataSet GetDataSetProc(string procName, SqlParameter[] prams, out CHCCollections outParams)
        {
            Open();
            SqlCommand cmd = CreateCommand(procName, prams);
            SqlDataAdapter sqlDA = new SqlDataAdapter(cmd);
            DataSet dsResult = new DataSet();
            sqlDA.Fill(dsResult);
            // After Fill, every non-Input parameter is copied into outParams by name and value:
            // Output, InputOutput and the added ReturnValue. The return status is therefore found
            // there as "ReturnValue".
            outParams = new CHCCollections();
            foreach (SqlParameter s in cmd.Parameters)
            {
                if (s.Direction != ParameterDirection.Input)
                {
                    CHCParameters objCHCParameters = new CHCParameters(s.ParameterName, s.Value);
                    outParams.Add(objCHCParameters);
                }
            }
            return dsResult;
        }
        #endregion

        #region Open Close Connection Handling
        /// <summary>
        /// Outside a transaction, creates m_con on first use or reopens it when it was closed, e.g.
        /// after a CloseConnection reader or Close. In transaction mode it does this only in state
        /// Begin, then moves to Started and begins the transaction. Once Started it leaves the
        /// connection as it is, because transaction readers use Default and keep it open.
        /// </summary>
        private void Open()
        {
            try {
                if (!m_bisTransDependent)
                {
                    if (m_con == null)
                    {
                        m_con = new SqlConnection(getConnectionString());
                        m_con.Open();
                    }
                    else if (m_con.State == ConnectionState.Closed)// Connection Closed then open
                    {
                        m_con.Open();

                    }
                }
                else if (Enum_TransState.Begin == m_transState)
                {
                    if (m_con == null)
                    {
                        m_con = new SqlConnection(getConnectionString());
                        m_con.Open();
                    }
                    else if (m_con.State == ConnectionState.Closed)
                    {

                        m_con.Open();

                    }
                    m_transState = Enum_TransState.Started;
                    // ReadUncommitted lets reads in this transaction see other sessions'
                    // uncommitted changes; this one transaction serves every command until Commit
                    // or Rollback.
                    m_trans = m_con.BeginTransaction(IsolationLevel.ReadUncommitted);
                }
            } catch (Exception) {
                throw;
            }

        }
        /// <summary>
        /// Closes but keeps m_con, so Open can reopen the same object later.
        /// </summary>
        public void Close()
        {
            if (m_con != null)
            {
                m_con.Close();
            }
        }
        /// <summary>
        /// Disposes m_trans only in transaction mode, then closes, disposes and clears m_con, so
        /// the next Open builds a fresh connection from the registry settings.
        /// </summary>
        public void Dispose()
        {
            if (m_bisTransDependent)
            {
                if (m_trans != null)
                {
                    m_trans.Dispose();
                    m_trans = null;
                }
            }

            if (m_con != null)
            {
                m_con.Close();
                m_con.Dispose();
                m_con = null;
            }

        }

        #endregion

        #endregion

        #region XML Return Function(s)

        /// <summary>
        /// Converts Records of Query into XML Format.
        /// </summary>
        /// <param name="PacketName">Provide Name of XML Node e.g. if Query is
        ///                          Select * from HCUsers then "HCUsers" is
        ///                           the Packet name.
        /// </param>
        public string QueryToXML(string PacketName, string query)
        {
            // Lays out Tables[0] as a root named PacketName with a recordcount child and one
            // PacketName-recordrow per row. Each row holds CDATA children named
            // PacketName-ColumnName; packet HCUsers with a Name column gives HCUsers-Name
            // elements. A query that returns no result set makes ds.Tables[0] throw.
            CHCXMLEngine objXmlEngine = new CHCXMLEngine();
            DataSet ds = GetDataSet(query);
            XmlNode xmlNode = objXmlEngine.AddNode(PacketName, "");
            objXmlEngine.AddNode("recordcount", Convert.ToString(ds.Tables[0].Rows.Count),ref xmlNode); 
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                XmlNode node = objXmlEngine.AddNode(PacketName + "-recordrow", "", ref xmlNode);
                foreach (DataColumn column in ds.Tables[0].Columns)
                {
                    // Each cell is written as its ToString text, so DBNull becomes an empty CDATA
                    // section.
                    objXmlEngine.AddCDataNode(PacketName + "-" + column.ColumnName, item[column].ToString(), ref node);
                }
            }
            return xmlNode.OuterXml;
        }
        /// <summary>
        /// Converts Records of Query into XML Format.
        /// </summary>
        /// <param name="PacketName">Provide Name of XML Node e.g. if Query is
        ///                          Select * from HCUsers then "HCUsers" is
        ///                           the Packet name.
        /// </param>
        public string QueryToXML(string PacketName, DataSet ds)
        {
            // Same packet layout as the query overload, built from a DataSet the caller already
            // filled.
            CHCXMLEngine objXmlEngine = new CHCXMLEngine();
            XmlNode xmlNode = objXmlEngine.AddNode(PacketName, "");
            objXmlEngine.AddNode("recordcount", Convert.ToString(ds.Tables[0].Rows.Count),ref xmlNode);
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                XmlNode node = objXmlEngine.AddNode(PacketName + "-recordrow", "", ref xmlNode);
                foreach (DataColumn column in ds.Tables[0].Columns)
                {
                    objXmlEngine.AddCDataNode(PacketName + "-" + column.ColumnName, item[column].ToString(), ref node);
                }
            }
            return xmlNode.OuterXml;
        }
        /// <summary>
        /// Converts Records of Query into XML Format.
        /// </summary>
        /// <param name="PacketName">Provide Name of XML Node e.g. if Query is
        ///                          Select * from HCUsers then "HCUsers" is
        ///                           the Packet name.
        /// </param>
        public string QueryToXML(string PacketName, DataSet ds, bool bShowDeletedUsers)
        {
            // With false the values go out unchanged through the two-argument overload; with true,
            // every value is passed through TruncateAtWord, which cuts _DELETED suffixes.
            if (!bShowDeletedUsers)
            {
                return this.QueryToXML(PacketName, ds);
            }
            CHCXMLEngine objXmlEngine = new CHCXMLEngine();
            XmlNode xmlNode = objXmlEngine.AddNode(PacketName, "");
            objXmlEngine.AddNode("recordcount", Convert.ToString(ds.Tables[0].Rows.Count), ref xmlNode);
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                XmlNode node = objXmlEngine.AddNode(PacketName + "-recordrow", "", ref xmlNode);
                foreach (DataColumn column in ds.Tables[0].Columns)
                {
                    objXmlEngine.AddCDataNode(PacketName + "-" + column.ColumnName, this.TruncateAtWord(item[column].ToString()), ref node);
                }
            }
            return xmlNode.OuterXml;
        }
        /// <summary>
        /// Converts Records of Query into XML Format.
        /// </summary>
        /// <param name="PacketName">Provide Name of XML Node e.g. if Query is
        ///                          Select * from HCUsers then "HCUsers" is
        ///                           the Packet name.
        /// </param>
        public string QueryToXML(string PacketName,DataSet ds, int Tables)
        {
            // Master-detail packet. After each master row's columns, each Tables[1] row whose
            // LinkId text equals the master's LinkId is nested inside that master recordrow. It
            // appears as a PacketName-detail-recordrow with PacketName-detail-Column children.
            // When a second table exists, both tables need a LinkId column, and all detail rows
            // are scanned for each master row.
            CHCXMLEngine objXmlEngine = new CHCXMLEngine();
            XmlNode xmlNode = objXmlEngine.AddNode(PacketName, "");
            objXmlEngine.AddNode("recordcount", Convert.ToString(ds.Tables[0].Rows.Count), ref xmlNode);
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                XmlNode node = objXmlEngine.AddNode(PacketName + "-recordrow", "", ref xmlNode);
                foreach (DataColumn column in ds.Tables[0].Columns)
                {

                    objXmlEngine.AddCDataNode(PacketName + "-" + column.ColumnName, item[column].ToString(), ref node);
                }
                // With only one table the output equals the plain overload.
                if (ds.Tables.Count > 1)
                {

                    foreach (DataRow dr in ds.Tables[1].Rows)
                    {
                        // Compares as text, so numeric and string keys with the same digits match,
                        // and DBNull on both sides matches as two empty strings.
                        if (dr["LinkId"].ToString() == item["LinkId"].ToString())
                        {
                            XmlNode node1 = objXmlEngine.AddNode(PacketName + "-detail-recordrow", "", ref node);

                            foreach (DataColumn column in ds.Tables[1].Columns)
                                objXmlEngine.AddCDataNode(PacketName + "-detail-" + column.ColumnName, dr[column].ToString(), ref node1);
                        }
                    }
                }
            }
            return xmlNode.OuterXml;
        }
        /// <summary>
        /// Converts Records of Query into XML Format.
        /// </summary>
        /// <param name="PacketName">Provide Name of XML Node e.g. if Query is
        ///                          Select * from HCUsers then "HCUsers" is
        ///                           the Packet name.
        /// </param>
        public string ProcToXML(string PacketName, string ProName, SqlParameter[] prams)
        {
            CHCXMLEngine objXmlEngine = new CHCXMLEngine();
            // Runs the procedure through GetDataSetProc and lays out Tables[0] the same way as
            // QueryToXML.
            DataSet ds = GetDataSetProc(ProName, prams);
            XmlNode xmlNode = objXmlEngine.AddNode(PacketName, "");
            objXmlEngine.AddNode("recordcount", Convert.ToString(ds.Tables[0].Rows.Count), ref xmlNode);
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                XmlNode node = objXmlEngine.AddNode(PacketName + "-recordrow", "", ref xmlNode);
                foreach (DataColumn column in ds.Tables[0].Columns)
                {
                    objXmlEngine.AddCDataNode(PacketName + "-" + column.ColumnName, item[column].ToString(), ref node);
                }
            }
            return xmlNode.OuterXml;
        }
        /// <summary>
        /// Converts Records of Query into XML Format.
        /// </summary>
        /// <param name="PacketName">Provide Name of XML Node e.g. if Query is
        ///                          Select * from HCUsers then "HCUsers" is
        ///                           the Packet name.
        /// </param>
        public string ProcToXML(string PacketName, string ProName, SqlParameter[] prams, out CHCCollections outParams)
        {
            CHCXMLEngine objXmlEngine = new CHCXMLEngine();
            DataSet ds = GetDataSetProc(ProName, prams, out outParams);
            XmlNode xmlNode = objXmlEngine.AddNode(PacketName, "");
            // recordcount takes the procedure's @TotalRecords output when its text is non-empty,
            // so it may differ from the rows returned, e.g. "250" with 25 rows. When that output
            // is NULL, Convert.ToString gives "" and the row count is used instead.
            objXmlEngine.AddNode("recordcount", Convert.ToString(outParams["@TotalRecords"].Value) == ""?Convert.ToString(ds.Tables[0].Rows.Count):Convert.ToString(outParams["@TotalRecords"].Value), ref xmlNode);
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                XmlNode node = objXmlEngine.AddNode(PacketName + "-recordrow", "", ref xmlNode);
                foreach (DataColumn column in ds.Tables[0].Columns)
                {
                    objXmlEngine.AddCDataNode(PacketName + "-" + column.ColumnName, item[column].ToString(), ref node);
                }
            }
            return xmlNode.OuterXml;
        }
        /// <summary>
        /// Converts Records of Query into XML Format.
        /// </summary>
        /// <param name="PacketName">Provide Name of XML Node e.g. if Query is
        ///                          Select * from HCUsers then "HCUsers" is
        ///                           the Packet name.
        /// </param>
        public string ProcToXML(string PacketName, string ProName)
        {
            CHCXMLEngine objXmlEngine = new CHCXMLEngine();
            // Parameterless procedure version with the same layout.
            DataSet ds = GetDataSetProc(ProName);
            XmlNode xmlNode = objXmlEngine.AddNode(PacketName, "");
            objXmlEngine.AddNode("recordcount", Convert.ToString(ds.Tables[0].Rows.Count), ref xmlNode);
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                XmlNode node = objXmlEngine.AddNode(PacketName + "-recordrow", "", ref xmlNode);
                foreach (DataColumn column in ds.Tables[0].Columns)
                {
                    objXmlEngine.AddCDataNode(PacketName + "-" + column.ColumnName, item[column].ToString(), ref node);
                }
            }
            return xmlNode.OuterXml;
        }
        /// <summary>
        /// Converts Records of Query into XML Format.
        /// </summary>
        /// <param name="PacketName">Provide Name of XML Node e.g. if Query is
        ///                          Select * from HCUsers then "HCUsers" is
        ///                           the Packet name.
        /// </param>
        public string AdvanceXML(string PacketName, DataSet ds, int Tables)
        {
            // Like the master-detail QueryToXML, but it also adds detail-recordcount: the row
            // count of Tables[1], or "0" when there is no second table. Detail rows match on two
            // keys: detail ResId equal to master ResourceId, and equal UserName. Both column pairs
            // must exist when a second table is present.
            CHCXMLEngine objXmlEngine = new CHCXMLEngine();
            XmlNode xmlNode = objXmlEngine.AddNode(PacketName, "");
            objXmlEngine.AddNode("recordcount", Convert.ToString(ds.Tables[0].Rows.Count), ref xmlNode);
            objXmlEngine.AddNode("detail-recordcount", ds.Tables.Count > 1 ? Convert.ToString(ds.Tables[1].Rows.Count) : "0", ref xmlNode);
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                XmlNode node = objXmlEngine.AddNode(PacketName + "-recordrow", "", ref xmlNode);
                foreach (DataColumn column in ds.Tables[0].Columns)
                {

                    objXmlEngine.AddCDataNode(PacketName + "-" + column.ColumnName, item[column].ToString(), ref node);
                }
                if (ds.Tables.Count > 1)
                {

                    foreach (DataRow dr in ds.Tables[1].Rows)
                    {
                        if (dr["ResId"].ToString() == item["ResourceId"].ToString() && dr["UserName"].ToString() == item["UserName"].ToString())
                        {
                            XmlNode node1 = objXmlEngine.AddNode(PacketName + "-detail-recordrow", "", ref node);

                            foreach (DataColumn column in ds.Tables[1].Columns)
                                objXmlEngine.AddCDataNode(PacketName + "-detail-" + column.ColumnName, dr[column].ToString(), ref node1);
                        }
                    }
                }
            }
            return xmlNode.OuterXml;
        }
        #endregion

        #region Common Service functions - Used in Massive usage across DA-Layer        

        /// <summary>
        /// Writes Tables[0] to szFileName as comma-separated text and returns true, or false on any
        /// exception. The hashtable maps column names to header text and selects the columns
        /// written, in the DataTable's column order. E.g. map {Id to "User Id", Name to "Name"} and
        /// a row (5, "Smith, J") give the header "User Id,Name" and the line "5,Smith J".
        /// </summary>
        public Boolean QueryToCSVFile(DataSet ds, string szFileName, Hashtable hsColumnsNamesWriteInFile)
        {
            Boolean bRetValue = false;
            string szColumnName = string.Empty;
            string szColumnValues = string.Empty;
            string szColumnNames = string.Empty;
            char[] splitchar = { ',', ' ' };
            // Read before the try, so a DataSet without tables throws to the caller instead of
            // returning false.
            int iRowCount = ds.Tables[0].Rows.Count;
            StreamWriter sw = null;
            bool isExist = false;

            try
            {
                // StreamWriter creates the file or overwrites an existing one, so the file exists
                // once this succeeds.
                sw = new StreamWriter(szFileName);
                if (File.Exists(szFileName))
                {
                    // Write the heading...
                    foreach (DataColumn column in ds.Tables[0].Columns)
                    {
                        // A column whose mapped header text is empty is left out of the header
                        // line.
                        szColumnName = (hsColumnsNamesWriteInFile.ContainsKey(column.ColumnName)) ? hsColumnsNamesWriteInFile[column.ColumnName].ToString() : "";

                        if (szColumnName != "")
                            szColumnNames = szColumnNames + szColumnName + ",";
                    }
                    // TrimEnd removes every trailing comma and space, not only the final comma.
                    szColumnNames = szColumnNames.EndsWith(",") ? szColumnNames.TrimEnd(splitchar) : szColumnNames;
                    sw.WriteLine(szColumnNames);
                    szColumnNames = string.Empty;
                    if (iRowCount > 0)
                    {
                        foreach (DataRow item in ds.Tables[0].Rows)
                        {
                            foreach (DataColumn column in ds.Tables[0].Columns)
                            {

                                // Values have all commas removed rather than being quoted, so a
                                // value can never split into two fields; _DELETED suffixes are cut
                                // by TruncateAtWord.
                                isExist = (hsColumnsNamesWriteInFile.ContainsKey(column.ColumnName)) ? true : false;
                                if (isExist)
                                    szColumnValues = szColumnValues + TruncateAtWord(item[column].ToString().Replace(",", "")) + ",";
                            }
                            szColumnValues = szColumnValues.EndsWith(",") ? szColumnValues.Substring(0, szColumnValues.Length - 1) : szColumnValues;
                            sw.WriteLine(szColumnValues);
                            szColumnValues = string.Empty;
                        }
                        // Flushed and closed on both the filled and the empty-table paths; an
                        // empty table still yields a file with only the header and returns true.
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                        sw = null;
                        bRetValue = true;
                    }
                    else
                    {
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                        sw = null;
                        bRetValue = true;
                    }
                }
                else
                {
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                    bRetValue = false;
                }
            }
            catch
            {
                // On failure the writer is closed so the file handle is released; whatever was
                // already written stays on disk.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
                bRetValue = false;
            }
            return bRetValue;
        }
        /// <summary>
        /// If the text ends with _DELETED, cuts it at the last underscore, then once more at the
        /// next underscore to the left if one exists. E.g. "jsmith_42_DELETED" becomes "jsmith_42",
        /// then "jsmith"; "jsmith_DELETED" becomes "jsmith" with no second cut. Other text is
        /// returned unchanged.
        /// </summary>
        public string TruncateAtWord(string value)
        {
            int index = 0;
            index = value.Length;
            if (!string.IsNullOrEmpty(value) && value.EndsWith("_DELETED"))
            {
                value = value.Substring(0, value.LastIndexOf("_", index));
                index = value.Length;
                if (value.LastIndexOf("_", index) != -1)
                    value = value.Substring(0, value.LastIndexOf("_", index));
                return value;
            }
            else return value;
        }
        /// <summary>
        /// Returns false when a string value, lower-cased, contains any listed fragment;
        /// non-strings and null return true. E.g. "O'Brien" fails on its apostrophe and "Drop
        /// Table" fails regardless of case, while "drop" alone passes because that entry needs a
        /// trailing space.
        /// </summary>
        public Boolean IsValidParamValue(object value)
        {
            string[] blackList = { "drop ", ";", "--", "'", "insert into", "delete from" };
            if (value != null && value.GetType().Name.ToLower() == "string")
            {
                for (int index = 0; index < blackList.Length; index++)
                {
                    if (value.ToString().ToLower().IndexOf(blackList[index]) != -1)
                    {
                        return false;

                    }
                }
            }
            return true;
        }
        #endregion

        #region SQL Stored Procedures specific functions

        //Method runs Stored Procedure
        public int RunProc(string procName)
        {
            // Runs the procedure without arguments and returns its RETURN status from the
            // ReturnValue parameter; SQL Server returns 0 when the procedure has no RETURN.
            Open();
            SqlParameter[] pramsSql = null;
            SqlCommand cmd = this.CreateCommand(procName, pramsSql);
            cmd.ExecuteNonQuery();
            return (int)cmd.Parameters["ReturnValue"].Value;
        }
        //Method runs Stored Procedure with parameter(s).
        public int RunProc(string procName, SqlParameter[] prams)
        {
            // Same, with caller parameters; output values remain on those SqlParameter objects
            // after the call.
            Open();
            SqlCommand cmd = this.CreateCommand(procName, prams);
            cmd.ExecuteNonQuery();
            return (int)cmd.Parameters["ReturnValue"].Value;
        }
        public int RunProc(string procName, SqlParameter[] prams, SqlTransaction sqlTrans)
        {
            // Runs under the caller's sqlTrans rather than m_trans, then returns the RETURN
            // status.
            Open();
            SqlCommand cmd = this.CreateCommand(procName, prams, sqlTrans);
            cmd.ExecuteNonQuery();
            return (int)cmd.Parameters["ReturnValue"].Value;
        }
        //Method runs Stored Procedure returning SQLDataReader
        public void RunProc(string procName, out SqlDataReader dataReader)
        {
            // Returns an open reader; outside a transaction, closing it closes m_con. Return and
            // output parameters are only filled by SqlClient once the reader is closed.
            Open();
            SqlParameter[] pramsSql = null;
            SqlCommand cmd = this.CreateCommand(procName, pramsSql);
            dataReader = cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
        }
        //Method runs Stored Procedure
        public int RunProc(string procName, SqlParameter[] prams, out CHCCollections outParams)
        {
            // Copies every non-Input parameter, including ReturnValue, into outParams after
            // execution, and also returns the RETURN status.
            Open();
            SqlCommand cmd = this.CreateCommand(procName, prams);
            cmd.ExecuteNonQuery();
            outParams = new CHCCollections();
            foreach (SqlParameter s in cmd.Parameters)
            {
                if (s.Direction != ParameterDirection.Input)
                {
                    CHCParameters objCHCParameters = new CHCParameters(s.ParameterName, s.Value);
                    outParams.Add(objCHCParameters);
                }
            }
            return (int)cmd.Parameters["ReturnValue"].Value;
        }
        //Method runs Stored Procedure with parameter(s).
        public int RunProc(string procName, SqlParameter[] prams, SqlTransaction sqlTrans, out CHCCollections outParams)
        {
            // Combines the caller's transaction with the output collection of the overload above.
            Open();
            SqlCommand cmd = this.CreateCommand(procName, prams, sqlTrans);
            cmd.ExecuteNonQuery();
            outParams = new CHCCollections();
            foreach (SqlParameter s in cmd.Parameters)
            {
                if (s.Direction != ParameterDirection.Input)
                {
                    CHCParameters objCHCParameters = new CHCParameters(s.ParameterName, s.Value);
                    outParams.Add(objCHCParameters);
                }
            }
            return (int)cmd.Parameters["ReturnValue"].Value;
        }
        //Method runs Stored Procedure with parameter(s) and returns SQLDataReader object.
        public void RunProc(string procName, SqlParameter[] prams, out SqlDataReader dataReader)
        {
            // Open reader over the procedure's results; the caller must close it before m_con can
            // run another command.
            Open();
            SqlCommand cmd = this.CreateCommand(procName, prams);
            dataReader = cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
        }
        //Method runs Stored Procedure with parameter(s) and returns XML reader object.
        public void RunProc(string procName, SqlParameter[] prams, out XmlReader xmlDataReader)
        {
            // ExecuteXmlReader expects the procedure to return XML, such as a FOR XML result; the
            // connection stays busy until the XmlReader is closed.
            Open();
            SqlCommand cmd = this.CreateCommand(procName, prams);
            xmlDataReader = cmd.ExecuteXmlReader();
        }
        //Method runs Stored Procedure with parameter(s) and returns SQLDataReader object & out value.
        public void RunProc(string procName, SqlParameter[] prams, out SqlDataReader dataReader, out CHCCollections outParams)
        {
            // Collects non-Input parameters right after ExecuteReader, passing each SqlParameter
            // object itself to CHCParameters rather than its name and value.
            Open();
            SqlCommand cmd = this.CreateCommand(procName, prams);
            dataReader = cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
            outParams = new CHCCollections();
            foreach (SqlParameter s in cmd.Parameters)
            {
                if (s.Direction != ParameterDirection.Input)
                {
                    CHCParameters objCHCParameters = new CHCParameters(s);
                    outParams.Add(objCHCParameters);
                }
            }
        }
        //Make input param
        public SqlParameter MakeInParam(string ParamName, SqlDbType DbType, Int32 Size, Object Value)
        {
            // Size is passed on; MakeParam applies it only when it is greater than 0.
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Input, Value, 0, 0);
        }
        /// <summary>
        /// Size 0 leaves sizing to SqlClient; Precision and Scale take effect only for
        /// SqlDbType.Decimal.
        /// </summary>
        public SqlParameter MakeInParam(string ParamName, SqlDbType DbType, Object Value, Byte Precision, Byte Scale)
        {
            return MakeParam(ParamName, DbType, 0, ParameterDirection.Input, Value, Precision, Scale);
        }
        //Make output param
        public SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, Int32 Size)
        {
            // Output parameter with no value; MakeParam leaves Value unset for it.
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Output, null, 0, 0);
        }
        public SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, Byte Precision, Byte Scale)
        {
            return MakeParam(ParamName, DbType, 0, ParameterDirection.Output, null, Precision, Scale);
        }
        //Make stored procedure param
        public SqlParameter MakeParam(string ParamName, SqlDbType DbType, Int32 Size, ParameterDirection Direction, Object Value, byte Precision, byte Scale)
        {
            // Size is set only when positive, e.g. NVarChar with 50 gives a 50-character
            // parameter. Precision and Scale apply only to Decimal, e.g. 18 and 2 for values like
            // 1234.56. Value is assigned except for an Output parameter with a null value.
            SqlParameter param;
            if (Size > 0)
            {
                param = new SqlParameter(ParamName, DbType, Size);
            }
            else
            {
                param = new SqlParameter(ParamName, DbType);
            }
            if (SqlDbType.Decimal == DbType)
            {
                param.Precision = Precision;
                param.Scale = Scale;
            }
            param.Direction = Direction;
            if (!(Direction == ParameterDirection.Output && Value == null))
            {
                param.Value = Value;
            }
            return param;
        }

        //Special case make input output param 
        public SqlParameter makeInputOutParam(string ParamName, SqlDbType DbType, Int32 Size, Object Value)
        {
            // InputOutput sends Value to the procedure and reads the changed value back into the
            // same parameter after execution.
            return this.MakeParam(ParamName, DbType, Size, ParameterDirection.InputOutput, Value, 0, 0);
        }
        public SqlParameter makeInputOutParam(string ParamName, SqlDbType DbType, Object Value, Byte Precision, Byte Scale)
        {
            // Decimal variant of the input-output parameter; Size stays 0, and Precision and Scale
            // are applied by MakeParam.
            return this.MakeParam(ParamName, DbType, 0, ParameterDirection.InputOutput, Value, Precision, Scale);
        }
        #endregion
	}
}
