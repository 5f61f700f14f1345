/*
 * Wraps a single SQL Server connection and an optional transaction, and builds ad hoc SELECT text,
 * stored procedure commands, readers, DataSets and XML packets on top of them. Connection settings
 * arrive through write-only properties and become a connection string only when the private Open
 * creates the connection. The command, reader and DataSet methods call Open first, which lazily
 * opens or reopens m_con. Transaction mode is driven by m_bisTransDependent and m_transState:
 * BeginTransaction or the bool constructor sets the Begin state, the next Open starts a
 * ReadUncommitted transaction that later commands join, and CommitTransaction or
 * RollBackTransaction ends it and closes the connection. Outside a transaction, readers are opened
 * with CloseConnection, so closing the reader closes m_con and the next call reopens it. The XML
 * methods flatten the first result table, optionally nesting matching rows of a second table, into
 * element trees built with CHCXMLEngine.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using EvriDor.Upgrade;
using System.Xml;


namespace EvriDor
{
    public class CHCMSSql
	{
		/// <summary>
		/// The one connection shared by every command this object creates; Open creates it lazily,
		/// Close, commit, rollback or a CloseConnection reader close it, and only Dispose sets it
		/// back to null.
		/// </summary>
		private SqlConnection m_con;
		/// <summary>
		/// Transaction started by Open when m_transState is Begin; commands created while
		/// m_bisTransDependent is true are enlisted in it.
		/// </summary>
		private SqlTransaction m_trans;
		/// <summary>
		/// When true, commands join m_trans and readers leave the connection open; when false, Open
		/// just keeps m_con open and readers close it when they close.
		/// </summary>
		private bool m_bisTransDependent;
		/// <summary>
		/// Begin means a transaction is wanted but not yet started; Open moves it to Started, and
		/// commit or rollback move it to Commited or RolledBack.
		/// </summary>
		private Enum_TransState m_transState;
        private string _server = "";
        private string _adminUser = "";
        private string _adminPass = "";
        private string _targetDatabase = "";
        private int _serverPort = 443;

        /// <summary>
        /// Runs an authentication step against the live site address looked up for this machine's
        /// name, passing both strings through; connection settings must still be supplied through
        /// the properties.
        /// </summary>
        public CHCMSSql(string szStr1 ,string szStr2)
		{
            CEvvoFenFunctions cevvoFen = new CEvvoFenFunctions();
            CSecurity secure = new CSecurity();
            string strHostUrlLive = cevvoFen.GetSiteLiveIP(Environment.MachineName);
            secure.Authenticate(strHostUrlLive, szStr1, szStr2);
			m_bisTransDependent = false;
			m_transState = Enum_TransState.NotTransaction;
        }//End CMSSql
		
		public CHCMSSql()
		{
			m_bisTransDependent = false;
			m_transState = Enum_TransState.NotTransaction;
		}//End CMSSql
		
		
		/// <summary>
		/// With true, the first call that reaches Open starts a transaction, and the caller must
		/// then finish with CommitTransaction or RollBackTransaction.
		/// </summary>
		public CHCMSSql(bool isTransDependent)
		{
			if(isTransDependent == true)
			{
				m_bisTransDependent = true;
				m_transState = Enum_TransState.Begin;
			}//End -- if
			else
			{
				m_bisTransDependent = false;
				m_transState = Enum_TransState.NotTransaction;
			}//End -- else
		}//End CMSSql

        /// <summary>
        /// These settings are read by getConnectionString only when Open creates a new connection;
        /// changing them after m_con exists has no effect until Dispose clears it.
        /// </summary>
        public string Server
        {
            set { _server = value; }
        }

        public string AdminUser
        {
            set { _adminUser = value; }
        }

        public string AdminPass
        {
            set { _adminPass = value; }
        }

        public string Database
        {
            set { _targetDatabase = value; }
        }

        public int ServerPort
        {
            set { _serverPort = value; }
        }

        /// <summary>
		/// begin the transaction 
		/// </summary>
		/// 
		public void BeginTransaction()
		{
			// Guarded on Started so a second call during a running transaction does not open
			// another one; after a commit or rollback the state is no longer Started, so a new
			// transaction can begin.
			if(m_transState !=Enum_TransState.Started)
			{
				m_bisTransDependent = true;
				m_transState = Enum_TransState.Begin;
				// Open sees the Begin state and starts the transaction at once, so the connection
				// is opened here rather than by the first command.
				this.Open();
			}//End -- if
		}//End BeginTransaction

		
		public void RollBackTransaction()
		{
			// Must follow BeginTransaction, because m_trans is assigned only in Open.
			m_trans.Rollback();
			m_trans.Dispose();
			m_transState = Enum_TransState.RolledBack;
			// Clearing the flag returns the object to plain mode, so the next Open reopens the
			// closed connection without starting a transaction.
			m_bisTransDependent = false;
			this.Close();
		}//End RollBackTransaction

        public void CommitTransaction()
        {
            // Same order as the rollback: finish, dispose, reset the mode, then close; the
            // connection object itself is kept for reuse.
            m_trans.Commit();
            m_trans.Dispose();
            m_transState = Enum_TransState.Commited;
            m_bisTransDependent = false;
            this.Close();
        }//End CommitTransaction


        /// <summary>
        /// Built fresh from the property fields on each call. InitialCatalog is set only for a
        /// non-empty Database, so otherwise the login's default database is used. For example,
        /// Server S and Database D give Data Source=S and Initial Catalog=D plus the user and
        /// password. Any exception from the builder is swallowed and "" is returned, and opening a
        /// connection with that empty string then fails in Open instead.
        /// </summary>
        public string getConnectionString()
        {
            string strConn;

            try
            {
                strConn = "";
                SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder();
                connBuilder.DataSource = _server;
                if (_targetDatabase != "")
                {
                    connBuilder.InitialCatalog = _targetDatabase;
                }//End -- if
                connBuilder.UserID = _adminUser;
                connBuilder.Password = _adminPass;
                strConn = connBuilder.ConnectionString;

                return strConn;
            }
            catch (Exception)
            {
                return "";
            }
        }//End getConnectionString

		/// <summary>
		/// get sqlconnection object
		/// </summary>
		/// 
		public SqlConnection getConnection()
		{
			// Only a null connection triggers Open; a connection that exists but was closed, for
			// example by a reader opened with CloseConnection, is returned closed.
			if (m_con == null)
			{
                this.Open();
                return m_con;
			}//End -- if
            else
            {
                return m_con;
            }//End -- else
		}//
		
		/// <summary>
		/// create sqlcommand object
		/// </summary>
		
		public SqlCommand CreateCommand(string szQuery)
		{
			SqlCommand cmd;
			
			// Opens or reopens m_con, and starts a pending transaction, before the command is
			// bound to the connection.
			this.Open();

            cmd = new SqlCommand(szQuery, m_con);

            // Without this the command would run outside the open transaction, and SqlClient
            // refuses to execute a command on a connection with a pending local transaction unless
            // that transaction is assigned.
            if (this.m_bisTransDependent)
            {
                cmd.Transaction = m_trans;
            }//End -- if
            // CommandTimeout is in seconds, so a statement may run for 1000 seconds before timing
            // out.
            cmd.CommandTimeout = 1000;
            cmd.CommandType = CommandType.Text;

            return cmd;
		}//End CreateCommand
		
		/// <summary>
		/// The caller's SqlParameter objects are added to this command's collection. A SqlParameter
		/// can belong to only one collection at a time, so the same array cannot be passed to a
		/// second command while the first still holds it.
		/// </summary>
		public SqlCommand CreateCommand(string szProcName, SqlParameter[] pramsSql)
		{
			SqlCommand cmd;
			
			this.Open();
			
			cmd = new SqlCommand(szProcName,m_con);
			cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1000;
			
			if(this.m_bisTransDependent == true)
			{
				cmd.Transaction = m_trans;
			}//End -- if
			
			cmd.Parameters.Clear();
			
			if(pramsSql != null)
			{
				foreach(SqlParameter sp in pramsSql)
				{
					cmd.Parameters.Add(sp);
				}//End -- foreach
			}//End -- if
			
			// Every stored procedure command gets a trailing Int return-value parameter named
			// ReturnValue; RunProc casts its Value to int, and the out-parameter methods pick it
			// up because its direction is not Input.
			cmd.Parameters.Add(new SqlParameter("ReturnValue",SqlDbType.Int,4,ParameterDirection.ReturnValue,false,0,0,string.Empty, DataRowVersion.Default,null));
			
			
			return cmd;
		}//End CreateCommand

        /// <summary>
        /// Uses the caller's transaction instead of m_trans, whatever m_bisTransDependent says;
        /// that transaction must belong to m_con for the command to run.
        /// </summary>
        public SqlCommand CreateCommand(string szProcName, SqlParameter[] pramsSql, SqlTransaction sqlTrans)
        {
            SqlCommand cmd;

            this.Open();

            cmd = new SqlCommand(szProcName, m_con, sqlTrans);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1000;

            cmd.Parameters.Clear();

            if (pramsSql != null)
            {
                foreach (SqlParameter sp in pramsSql)
                {
                    cmd.Parameters.Add(sp);
                }//End -- foreach
            }//End -- if

            cmd.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));


            return cmd;
        }//End CreateCommand

		
		public SqlCommand CreateCommand(string tableName, string[] fieldsName, string Clause)
		{
			string fields = "";
			SqlCommand cmd;
			this.Open();
			
			// The constructor briefly gets the table name as command text; CommandText is replaced
			// below with the built SELECT.
			cmd = new SqlCommand(tableName,m_con);
			if(this.m_bisTransDependent == true)
			{
				cmd.Transaction = m_trans;
			}//End -- if
			cmd.CommandType = CommandType.Text;
			
			// Joins the names with ", " and puts none after the last; a null or empty array leaves
			// fields empty, which becomes *. Example: { "Id", "Name" } with table Users and clause
			// Id = 5 yields SELECT Id, Name FROM Users Where Id = 5.
			if(fieldsName != null)
			{
				for (int i= 0 ; i<= fieldsName.Length - 1  ; i++)
				{
					fields = fields + fieldsName[i];
					if ( i != fieldsName.Length - 1)
					{
						fields = fields + ", ";
					}//End -- if	
				}//End -- for
			}//End -- if
			
			if(fields == "")
			{
				fields = "*" ;
			}//End -- if

            // Table, field and clause text go into the statement exactly as given. Clause must be
            // a non-empty condition because Where is always emitted; GetTable passes 1=1 when it
            // wants every row.
            cmd.CommandText = "SELECT " + fields + " FROM " + tableName + " Where " + Clause;

			return cmd;
		}//End CreateCommand
		
		
		/// <summary>
		/// Same field-list rules as the overload above, but with no WHERE clause, so every row of
		/// the table is selected.
		/// </summary>
		public SqlCommand CreateCommand(string tableName, string[] fieldsName)
		{
			string fields = "";
			SqlCommand cmd;
			this.Open();
			
			cmd = new SqlCommand(tableName, m_con);
			if(this.m_bisTransDependent == true)
			{
				cmd.Transaction = m_trans;
			}//End -- if
			cmd.CommandType = CommandType.Text;

			if(fieldsName != null)
			{
				for (int i= 0 ; i<= fieldsName.Length - 1  ; i++)
				{
					fields = fields + fieldsName[i];
					if ( i != fieldsName.Length - 1)
					{
						fields = fields + ", ";
					}//End -- if	
				}//End -- for
			}//End -- if
			
			if(fields == "")
			{
				fields = "*" ;
			}//End -- if

            cmd.CommandText = "SELECT " + fields + " FROM " + tableName;

			return cmd;
		}//End CreateCommand
		
		public SqlDataAdapter CreateAdapter(string Query)
		{
			SqlDataAdapter sqlAdapter;
			this.Open();
			

            sqlAdapter = new SqlDataAdapter(Query, m_con);
            // The SelectCommand is enlisted in the transaction so Fill can run while one is
            // pending on m_con.
            if (this.m_bisTransDependent == true)
            {
                sqlAdapter.SelectCommand.Transaction = m_trans;
            }//End -- if

			return sqlAdapter;
		}//End CreateAdapter
		
		/// <summary>
		/// Returns the affected-row count from SqlClient, or -1 for statements that do not report
		/// one; the command is disposed but the connection stays open.
		/// </summary>
		public int ExecuteNonQuery(string strSQL)
		{
			int intResult;
			this.Open();
			SqlCommand sqlCommand = this.CreateCommand(strSQL);
			
			intResult = sqlCommand.ExecuteNonQuery();

            sqlCommand.Dispose();

			return intResult;
		}//End ExecuteNonQuery
		
		public string ExecuteScalar(string strSQL)
		{
			string Result;
			this.Open();
			SqlCommand sqlCommand = this.CreateCommand(strSQL);
			
            Result = "";
            // A query with no rows gives null, which Convert.ToString turns into "", and a NULL
            // column gives DBNull, which is skipped; both end as the empty string, the same as an
            // empty string value.
            object scalarValue = sqlCommand.ExecuteScalar();
            if (scalarValue != System.DBNull.Value)
            {
                Result = Convert.ToString(scalarValue);
            }//End -- if

            sqlCommand.Dispose();

			return Result;
		}//End ExecuteScalar
		
		public SqlDataReader GetDataReader(string Query)
		{
			this.Open();
			
			SqlDataReader sqlReader = null;
			SqlCommand cmd = this.CreateCommand(Query);

            // Outside a transaction the reader owns closing the connection: closing it closes
            // m_con, and the next call reopens it. Inside a transaction the connection must stay
            // open, so m_con is left alone. The caller has to close the reader before the next
            // command on this connection.
            sqlReader = cmd.ExecuteReader(this.m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
			
			return sqlReader;
		}//End GetDataReader
		
		public SqlDataReader GetTable(string tableName, string[] fieldsName)
		{
			this.Open();
			
			// The 1=1 condition fills the always-emitted Where so that all rows are returned.
			SqlCommand cmd = this.CreateCommand(tableName, fieldsName," 1=1 ");

            return cmd.ExecuteReader(this.m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}//End GetTable
		
		
		public SqlDataReader GetTable(string tableName, string[] fieldsName, string Clause)
		{
			this.Open();
			
			SqlCommand cmd = this.CreateCommand(tableName, fieldsName, Clause);

            return cmd.ExecuteReader(this.m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}//End GetTable


        /// <summary>
        /// Fill leaves the connection in the state it found it, so m_con stays open after this call
        /// until Close or Dispose.
        /// </summary>
        public DataSet GetDataSet(string strSql)
        {
            this.Open();

            SqlCommand cmd = this.CreateCommand(strSql);
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);

            return ds;
        }//End GetDataSet

		public DataSet GetDataSetProc(string procName)
		{
			this.Open();

            // A typed null array picks the stored procedure overload of CreateCommand, since a
            // bare null would also match the string[] overload, and attaches only the ReturnValue
            // parameter.
            SqlParameter[] prams = null;

            SqlCommand cmd = this.CreateCommand(procName, prams);

            SqlDataAdapter adapter = new SqlDataAdapter(cmd);

			DataSet ds = new DataSet();
			adapter.Fill(ds);

			return ds;
		}//End GetDataSetProc

		public DataSet GetDataSetProc(string procName, SqlParameter[] prams)
		{
			this.Open();
			SqlCommand cmd = this.CreateCommand(procName, prams);
			SqlDataAdapter adapter = new SqlDataAdapter(cmd);
			DataSet ds = new DataSet();
			adapter.Fill(ds);
			
			return ds;
		}//End GetDataSetProc


        /// <summary>
        /// Output values are read after Fill has consumed the results, when SqlClient has populated
        /// them; every non-Input parameter, including the added ReturnValue, is copied by name and
        /// value into outParams.
        /// </summary>
        public DataSet GetDataSetProc(string procName, SqlParameter[] prams, out CHCCollections outParams)
        {
            this.Open();
            SqlCommand cmd = this.CreateCommand(procName, prams);
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            CHCParameters objParams;
            outParams = new CHCCollections();

            foreach (SqlParameter sqlP in cmd.Parameters)
            {
                if (sqlP.Direction != ParameterDirection.Input)
                {
                    objParams = new CHCParameters(sqlP.ParameterName, sqlP.Value);
                    outParams.Add(objParams);
                }//End -- if
            }//End -- foreach

            return ds;
        }//End GetDataSetProc

		/// <summary>
		/// In plain mode it creates m_con on first use and reopens it when Closed. In transaction
		/// mode it acts only in the Begin state: it opens the connection, marks Started and begins
		/// the transaction, so later calls while Started do nothing and rely on the connection
		/// staying open. The catch rethrows unchanged, so open failures reach the caller.
		/// </summary>
		private void Open()
		{
			try
			{
				if( this.m_bisTransDependent == false)
				{
                    if (m_con == null)
                    {
                        m_con = new SqlConnection(this.getConnectionString());
                        m_con.Open();
                    }//End -- if
                    else if (m_con.State == ConnectionState.Closed)
                    {
                        m_con.Open();
                    }//End -- if
				}//End -- if
				else
				{
					if (Enum_TransState.Begin == this.m_transState)
					{
                        if (m_con == null)
                        {
                            m_con = new SqlConnection(this.getConnectionString());
                            m_con.Open();
                        }//End -- if
                        else if (m_con.State == ConnectionState.Closed)
                        {
                            m_con.Open();
                        }//End -- if

                        m_transState = Enum_TransState.Started;
                        // ReadUncommitted lets statements in this transaction read rows that other
                        // sessions have changed but not committed.
                        m_trans = m_con.BeginTransaction(IsolationLevel.ReadUncommitted);
					}//End -- if
				}//End -- else
			}
			catch (Exception)
			{
                throw;
            }//End -- catch
        }//End Open

        /// <summary>
        /// Closes but keeps the connection object, so a later Open reopens it with the same
        /// connection string; closing also rolls back any transaction still pending on it.
        /// </summary>
        public void Close()
        {
            if (m_con != null)
            {
                m_con.Close();
            }//End -- if
        }//End Close

        /// <summary>
        /// Disposing a still-pending transaction rolls it back. m_con is set to null so the next
        /// Open builds a new connection from the current property values, while m_transState and
        /// m_bisTransDependent keep their values.
        /// </summary>
        public void Dispose()
        {
            if (m_bisTransDependent == true && m_trans != null)
            {
                m_trans.Dispose();
                m_trans = null;
            }//End -- if

            if (m_con != null)
            {
                m_con.Close();
                m_con.Dispose();

                m_con = null;
            }//End -- if

        }//End Dispose


        public bool CheckConnection()
        {
            bool bIsConnected = false;

            // A connection that cannot be opened is reported as false, not thrown.
            try
            {
                this.Open();
            }
            catch (Exception)
            {
            }//End -- catch

            if (m_con != null && m_con.State == ConnectionState.Open)
            {
                bIsConnected = true;
            }//End -- if

            // Dispose runs whether or not the open worked, so the connection used for the test is
            // never kept and later calls open a new one.
            this.Dispose();

            return bIsConnected;
        }//End CheckConnection


        /// <summary>
        /// Runs the query through GetDataSet and reads only Tables[0]; a statement that returns no
        /// result set leaves the DataSet without tables, and Tables[0] then throws. Example: packet
        /// users over two rows with columns Id and Name adds a users node holding recordcount 2 and
        /// two users-recordrow nodes, each with users-Id and users-Name CDATA children.
        /// </summary>
        public string QueryToXML(string PacketName, string query)
        {
            CHCXMLEngine chcXMLE = new CHCXMLEngine();

            DataSet ds = GetDataSet(query);

            XmlNode nodeData = chcXMLE.AddNode(PacketName, "");
            chcXMLE.AddNode("recordcount", ds.Tables[0].Rows.Count.ToString(), ref nodeData);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                XmlNode nodeRow = chcXMLE.AddNode(PacketName + "-recordrow", "", ref nodeData);
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    // Values go through ToString, so DBNull becomes an empty string and numbers
                    // and dates use the current culture's format.
                    chcXMLE.AddCDataNode(PacketName + "-" + dc.ColumnName, dr[dc].ToString(), ref nodeRow);
                }//End -- foreach
            }//End -- foreach

            return nodeData.OuterXml;
        }//End QueryToXML


        /// <summary>
        /// Same layout as the query overload, applied to a DataSet the caller already filled, so no
        /// database call is made here.
        /// </summary>
        public string QueryToXML(string PacketName, DataSet ds)
        {
            CHCXMLEngine chcXMLE = new CHCXMLEngine();

            XmlNode nodeData = chcXMLE.AddNode(PacketName, "");
            chcXMLE.AddNode("recordcount", ds.Tables[0].Rows.Count.ToString(), ref nodeData);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                XmlNode nodeRow = chcXMLE.AddNode(PacketName + "-recordrow", "", ref nodeData);
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    chcXMLE.AddCDataNode(PacketName + "-" + dc.ColumnName, dr[dc].ToString(), ref nodeRow);
                }//End -- foreach
            }//End -- foreach

            return nodeData.OuterXml;
        }//End QueryToXML


        /// <summary>
        /// Rows of Tables[1] are nested under each master row whose LinkId text matches, so both
        /// tables need a LinkId column. Example: master LinkId 7 with detail rows of LinkId 7, 7
        /// and 9 gets two detail-recordrow children. The detail table is scanned once per master
        /// row, and recordcount counts master rows only.
        /// </summary>
        public string QueryToXML(string PacketName, DataSet ds,int Tables)
        {
            CHCXMLEngine chcXMLE = new CHCXMLEngine();

            XmlNode nodeData = chcXMLE.AddNode(PacketName, "");
            chcXMLE.AddNode("recordcount", ds.Tables[0].Rows.Count.ToString(), ref nodeData);
            

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                XmlNode nodeRow = chcXMLE.AddNode(PacketName + "-recordrow", "", ref nodeData);
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    chcXMLE.AddCDataNode(PacketName + "-" + dc.ColumnName, dr[dc].ToString(), ref nodeRow);
                }//End -- foreach

                if (ds.Tables.Count > 1)
                {
                    foreach (DataRow drDetail in ds.Tables[1].Rows)
                    {
                        if (drDetail["LinkId"].ToString() == dr["LinkId"].ToString())
                        {
                            XmlNode detailNodeRow = chcXMLE.AddNode(PacketName + "-detail-recordrow", "", ref nodeRow);
                            foreach (DataColumn dc in ds.Tables[1].Columns)
                            {
                                chcXMLE.AddCDataNode(PacketName + "-detail-" + dc.ColumnName, drDetail[dc].ToString(), ref detailNodeRow);
                            }//End -- foreach
                        }//End -- if
                    }//End -- foreach
                }//End -- if
            }//End -- foreach

            return nodeData.OuterXml;
        }//End QueryToXML


		public string ProcToXML(string PacketName, string ProName,SqlParameter[] prams)
		{
            CHCXMLEngine chcXMLE = new CHCXMLEngine();


            DataSet ds = GetDataSetProc(ProName, prams);

			XmlNode nodeData = chcXMLE.AddNode(PacketName, "");
			chcXMLE.AddNode("recordcount", ds.Tables[0].Rows.Count.ToString(),ref nodeData);

			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				XmlNode nodeRow = chcXMLE.AddNode(PacketName + "-recordrow", "", ref nodeData);
				foreach (DataColumn dc in ds.Tables[0].Columns)
				{
					chcXMLE.AddCDataNode(PacketName + "-" + dc.ColumnName,dr[dc].ToString(),ref nodeRow);
				}//End -- foreach
			}//End -- foreach

			return nodeData.OuterXml;
		}//End ProcToXML

        public string ProcToXML(string PacketName, string ProName, SqlParameter[] prams, out CHCCollections outParams)
        {
            CHCXMLEngine chcXMLE = new CHCXMLEngine();


            DataSet ds = GetDataSetProc(ProName, prams, out outParams);

            XmlNode nodeData = chcXMLE.AddNode(PacketName, "");
            // recordcount takes the @TotalRecords output parameter when it has a value, else the
            // rows returned; Convert.ToString maps DBNull and null to "", which selects the
            // fallback. Example: a page of 20 rows with @TotalRecords 135 reports 135. The
            // procedure's parameters must include @TotalRecords for this lookup.
            chcXMLE.AddNode("recordcount", Convert.ToString(outParams["@TotalRecords"].Value) == "" ? ds.Tables[0].Rows.Count.ToString() : outParams["@TotalRecords"].Value.ToString(), ref nodeData);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                XmlNode nodeRow = chcXMLE.AddNode(PacketName + "-recordrow", "", ref nodeData);
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    chcXMLE.AddCDataNode(PacketName + "-" + dc.ColumnName, dr[dc].ToString(), ref nodeRow);
                }//End -- foreach
            }//End -- foreach

            return nodeData.OuterXml;
        }//End ProcToXML

		public string ProcToXML(string PacketName, string ProName)
		{
            CHCXMLEngine chcXMLE = new CHCXMLEngine();

            
			// Calls the procedure with no input parameters; only the ReturnValue parameter is
			// attached.
			DataSet ds =  GetDataSetProc(ProName);
			
			XmlNode nodeData = chcXMLE.AddNode(PacketName, "");
			chcXMLE.AddNode("recordcount", ds.Tables[0].Rows.Count.ToString(),ref nodeData);

			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				XmlNode nodeRow = chcXMLE.AddNode(PacketName + "-recordrow", "", ref nodeData);
				foreach (DataColumn dc in ds.Tables[0].Columns)
				{
					chcXMLE.AddCDataNode(PacketName + "-" + dc.ColumnName,dr[dc].ToString(),ref nodeRow);
				}//End -- foreach
			}//End -- foreach
			
			return nodeData.OuterXml;
		}//End ProcToXML

        /// <summary>
        /// Like the LinkId overload of QueryToXML, but matches detail rows on ResId equal to the
        /// master's ResourceId and on equal UserName, compared as text. detail-recordcount is the
        /// size of the whole second table, not of the rows nested under any one master, and is 0
        /// when there is no second table.
        /// </summary>
        public string AdvanceXML(string PacketName, DataSet ds, int Tables)
        {
            CHCXMLEngine chcXMLE = new CHCXMLEngine();

            XmlNode nodeData = chcXMLE.AddNode(PacketName, "");
            chcXMLE.AddNode("recordcount", ds.Tables[0].Rows.Count.ToString(), ref nodeData);
            chcXMLE.AddNode("detail-recordcount", ds.Tables.Count > 1 ? ds.Tables[1].Rows.Count.ToString() : "0", ref nodeData);
            
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                XmlNode nodeRow = chcXMLE.AddNode(PacketName + "-recordrow", "", ref nodeData);
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    chcXMLE.AddCDataNode(PacketName + "-" + dc.ColumnName, dr[dc].ToString(), ref nodeRow);
                }//End -- foreach

                if (ds.Tables.Count > 1)
                {
                    foreach (DataRow drDetail in ds.Tables[1].Rows)
                    {
                        if (drDetail["ResId"].ToString() == dr["ResourceId"].ToString() 
                            && drDetail["UserName"].ToString() == dr["UserName"].ToString()
                            )
                        {
                            XmlNode detailNodeRow = chcXMLE.AddNode(PacketName + "-detail-recordrow", "", ref nodeRow);
                            foreach (DataColumn dc in ds.Tables[1].Columns)
                            {
                                chcXMLE.AddCDataNode(PacketName + "-detail-" + dc.ColumnName, drDetail[dc].ToString(), ref detailNodeRow);
                            }//End -- foreach
                        }//End -- if
                    }//End -- foreach
                }//End -- if
            }//End -- foreach

            return nodeData.OuterXml;
        }//End AdvanceXML
		
        
        //=============================================================
		public int RunProc(string procName)
		{
			// Returns the procedure's integer return code; SQL Server procedures return 0 when
			// they end without a RETURN value, so the cast below finds an int.
			this.Open();

            SqlParameter[] prams = null;

            SqlCommand cmd = this.CreateCommand(procName, prams);
			
			cmd.ExecuteNonQuery();
			return (int)cmd.Parameters["ReturnValue"].Value;
		}//End RunProc

		public int RunProc(string procName, SqlParameter[] prams)
		{
			this.Open();
			SqlCommand cmd = this.CreateCommand(procName, prams);
	
			cmd.ExecuteNonQuery();
			return (int)cmd.Parameters["ReturnValue"].Value;
		}//End RunProc


        public int RunProc(string procName, SqlParameter[] prams, SqlTransaction sqlTrans)
        {
            this.Open();
            // Joins the caller's transaction rather than m_trans; ReturnValue is ready as soon as
            // ExecuteNonQuery returns.
            SqlCommand cmd = this.CreateCommand(procName, prams, sqlTrans);

            cmd.ExecuteNonQuery();
            return (int)cmd.Parameters["ReturnValue"].Value;
        }//End RunProc
		
		/// <summary>
		/// The reader's connection handling follows the same rule as GetDataReader, so the caller
		/// must close it.
		/// </summary>
		public void RunProc(string procName, out SqlDataReader dataReader)
		{
			this.Open();

            SqlParameter[] prams = null;
            SqlCommand cmd = this.CreateCommand(procName, prams);

            dataReader = cmd.ExecuteReader(this.m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}//End RunProc


        /// <summary>
        /// Copies every non-Input parameter, including ReturnValue, into outParams after execution;
        /// the same ReturnValue is also the method result.
        /// </summary>
        public int RunProc(string procName, SqlParameter[] prams, out CHCCollections outParams)
        {
            this.Open();
            SqlCommand cmd = this.CreateCommand(procName, prams);

            cmd.ExecuteNonQuery();

            outParams = new CHCCollections();
            CHCParameters objParams;

            foreach (SqlParameter sqlP in cmd.Parameters)
            {
                if (sqlP.Direction != ParameterDirection.Input)
                {
                    objParams = new CHCParameters(sqlP.ParameterName, sqlP.Value);
                    outParams.Add(objParams);
                }//End -- if
            }//End -- foreach

            return (int)cmd.Parameters["ReturnValue"].Value;
        }//End RunProc


        public int RunProc(string procName, SqlParameter[] prams, SqlTransaction sqlTrans, out CHCCollections outParams)
        {
            this.Open();
            SqlCommand cmd = this.CreateCommand(procName, prams, sqlTrans);

            cmd.ExecuteNonQuery();

            outParams = new CHCCollections();
            CHCParameters objParams;

            foreach (SqlParameter sqlP in cmd.Parameters)
            {
                if (sqlP.Direction != ParameterDirection.Input)
                {
                    objParams = new CHCParameters(sqlP.ParameterName, sqlP.Value);
                    outParams.Add(objParams);
                }//End -- if
            }//End -- foreach
            
            return (int)cmd.Parameters["ReturnValue"].Value;
        }//End RunProc

		public void RunProc(string procName, SqlParameter[] prams, out SqlDataReader dataReader)
		{
			this.Open();
			SqlCommand cmd = this.CreateCommand(procName, prams);

            dataReader = cmd.ExecuteReader(this.m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}//End RunProc


        /// <summary>
        /// ExecuteReader returns before the procedure's results are read, and SqlClient fills
        /// output and return values only once the reader is closed, so outParams is built here from
        /// each SqlParameter object itself rather than from its Value.
        /// </summary>
        public void RunProc(string procName, SqlParameter[] prams, out SqlDataReader dataReader, out CHCCollections outParams)
        {
            this.Open();

            SqlCommand cmd = this.CreateCommand(procName, prams);

            dataReader = cmd.ExecuteReader(this.m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
            outParams = new CHCCollections();
            CHCParameters objParams;

            foreach (SqlParameter sqlP in cmd.Parameters)
            {
                if (sqlP.Direction != ParameterDirection.Input)
                {
                    objParams = new CHCParameters(sqlP);
                    outParams.Add(objParams);
                }//End -- if
            }//End -- foreach
        }//End RunProc

        /// <summary>
        /// Size is passed through to MakeParam, which ignores it when zero or negative; for example
        /// size 50 with NVarChar gives a 50-character parameter.
        /// </summary>
        public SqlParameter MakeInParam(string ParamName, SqlDbType DbType, int Size, object Value)
        {
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Input, Value, 0, 0);
        }//End MakeInParam

        /// <summary>
        /// Meant for Decimal values: size 0 leaves the length to the type, and precision and scale
        /// are applied. Example: precision 18, scale 2 holds up to 16 digits before the point and 2
        /// after.
        /// </summary>
        public SqlParameter MakeInParam(string ParamName, SqlDbType DbType, object Value, byte Precision, byte Scale)
        {
            return MakeParam(ParamName, DbType, 0, ParameterDirection.Input, Value, Precision, Scale);
        }//End MakeInParam

        public SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, int Size)
        {
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Output, null, 0, 0);
        }//End MakeOutParam

        public SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, byte Precision, byte Scale)
        {
            return MakeParam(ParamName, DbType, 0, ParameterDirection.Output, null, Precision, Scale);
        }//End MakeOutParam

        /// <summary>
        /// Size reaches the constructor only when positive, and Precision and Scale are applied
        /// only for Decimal, so other types ignore them. An Output parameter built with a null
        /// value is left without a Value. Any other parameter gets Value assigned even when null,
        /// and SqlClient treats a null Value as not supplied rather than as SQL NULL, so callers
        /// pass DBNull.Value for NULL.
        /// </summary>
        public SqlParameter MakeParam(string ParamName, SqlDbType DbType, int Size, ParameterDirection Direction, object Value, byte Precision, byte Scale)
        {
            SqlParameter param;

            // No size, precision, or scale for this param.
            if (Size > 0)
                param = new SqlParameter(ParamName, DbType, Size);
            else
                param = new SqlParameter(ParamName, DbType);

            //If this is a precision type, we need to specify it.
            if (SqlDbType.Decimal == DbType)
            {
                param.Precision = Precision;
                param.Scale = Scale;

            }//End -- if

            param.Direction = Direction;

            // If it's an output datatype, we don't specify the value.
            if (!(ParameterDirection.Output == Direction && null == Value))
                param.Value = Value;

            // return the parameter
            return param;
        }//End MakeParam

        /// <summary>
        /// InputOutput parameters always get Value assigned, since MakeParam skips that only for
        /// Output; their value after execution appears in outParams from the overloads that collect
        /// non-Input parameters.
        /// </summary>
        public SqlParameter makeInputOutParam(string ParamName, SqlDbType DbType, int Size, object Value)
        {
            return MakeParam(ParamName, DbType, Size, ParameterDirection.InputOutput, Value, 0, 0);
        }//End makeInputOutParam

        public SqlParameter makeInputOutParam(string ParamName, SqlDbType DbType, object Value, byte Precision, byte Scale)
        {
            return MakeParam(ParamName, DbType, 0, ParameterDirection.InputOutput, Value, Precision, Scale);
        }//End makeInputOutParam
	}//End CHCMSSql
}//End namespace EvriDor
