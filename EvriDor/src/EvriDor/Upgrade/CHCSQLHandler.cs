/*
 * Wraps a single SqlConnection for text queries, stored procedure calls, parameter building and
 * turning result sets into XML, with an optional connection-wide transaction. Each method that
 * runs SQL goes through the private Open, which lazily builds m_con from getConnectionString. In
 * transaction mode, while the state is Begin, Open also starts m_trans and moves the state to
 * Started. The CreateCommand overloads attach m_trans to each command while m_bisTransDependent is
 * set, and CommitTransaction or RollBackTransaction end the transaction, close the connection and
 * turn the mode off. Readers opened outside a transaction close the connection when they are
 * closed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Microsoft.Win32;


namespace EvriDor.Upgrade
{

	/// <summary>
	/// TransactionState Enum
	/// </summary>
	public enum Enum_TransState
	{
		/// <summary>
		/// Transaction requested. The next Open opens the connection if needed and starts m_trans.
		/// </summary>
		Begin,
		/// <summary>
		/// m_trans is open. Open leaves the connection untouched, and BeginTransaction does
		/// nothing.
		/// </summary>
		Started,
		/// <summary>
		/// RolledBack and Commited are set when a transaction ends and transaction mode is turned
		/// off, so Open then behaves as it does in NotTransaction.
		/// </summary>
		RolledBack,
		Commited,
		/// <summary>
		/// Default state, set by the parameterless constructor.
		/// </summary>
		NotTransaction
	};

	/// <summary>
	/// Summary description for CHCSQLHandler.
	/// </summary>
	public class CHCSQLHandler : CHCDBHandler
	{
		
		private string m_szRegisteryKey="";
	
		private	string m_szRndNum;
		private string m_szSNum;
		/// <summary>
		/// Shared by every command, adapter and reader. Close keeps the object for reopening, while
		/// Dispose sets it to null.
		/// </summary>
		private SqlConnection m_con;
		/// <summary>
		/// Assigned only by Open in the Begin state. It is attached to commands while
		/// m_bisTransDependent is true.
		/// </summary>
		private SqlTransaction m_trans;
		/// <summary>
		/// This flag, not m_transState alone, decides whether Open may start a transaction and
		/// whether commands and readers join m_trans.
		/// </summary>
		private bool m_bisTransDependent;
		private Enum_TransState m_transState;
	
		public CHCSQLHandler()
		{
			m_bisTransDependent =false;
			m_transState =Enum_TransState.NotTransaction;
		}

		/// <summary>
		/// With true, the handler marks a transaction to begin: the first command's Open opens the
		/// connection and the transaction, and every command it creates afterwards joins that
		/// transaction until commit or rollback.
		/// </summary>
		public CHCSQLHandler(bool isTransDependent)
		{
			if(isTransDependent)
			{
				m_bisTransDependent =true;
				m_transState =Enum_TransState.Begin;
			}
			else
			{
				m_bisTransDependent =false;
				m_transState =Enum_TransState.NotTransaction;
			}
		}
		#region Transaction Overrides
		public override void BeginTransaction()
		{
			// A call while a transaction is Started does nothing, so calls do not nest and the
			// open transaction keeps running. Otherwise Open starts the transaction at once, not
			// on the first command.
			if(m_transState != Enum_TransState.Started)
			{
				m_bisTransDependent = true;
				m_transState =Enum_TransState.Begin;
				this.Open();
			}
		}


		/// <summary>
		/// Rolls back, then closes the connection. After this the handler leaves transaction mode:
		/// later commands reopen the connection and run on their own until BeginTransaction is
		/// called again.
		/// </summary>
		public override void RollBackTransaction()
		{
			// m_trans is assigned only by Open in the Begin state, so a transaction must have been
			// started first. If none ever was, m_trans is null and this call throws.
			m_trans.Rollback();
			m_trans.Dispose();
			m_transState= Enum_TransState.RolledBack;
			m_bisTransDependent = false;
			this.Close();
		}

		/// <summary>
		/// Commits and closes the connection. The handler leaves transaction mode, as after a
		/// rollback, so a new transaction needs another BeginTransaction call.
		/// </summary>
		public override void CommitTransaction()
		{
			// Same precondition as a rollback: m_trans must have been started by Open.
			m_trans.Commit();
			m_trans.Dispose();
			m_transState= Enum_TransState.Commited;
			m_bisTransDependent = false;
			this.Close();
		}
		#endregion

		public override string ReadKey(string szHead,string szKey)
		{
			RegistryKey Regkey = Registry.LocalMachine;
			// Opens the subkey read-only under the local machine hive. A missing subkey or value
			// throws NullReferenceException to the caller.
			RegistryKey Regkey1 = Regkey.OpenSubKey(szRegisteryKey + szHead );
			string szValue= Regkey1.GetValue(szKey).ToString();
			Regkey1.Close();
			return szValue; 
		}

		public override string[] GetSubKeyNames(string szHead)
		{
			RegistryKey Regkey = Registry.LocalMachine;
			// A missing subkey throws NullReferenceException here.
			RegistryKey Regkey1 = Regkey.OpenSubKey(szRegisteryKey + szHead);
			string[] szValue= Regkey1.GetSubKeyNames();
			Regkey1.Close();
			return szValue;
		}

		
		public override string getConnectionString()
		{
			try
			{
				string szConString ="";
				// The key text compared here includes the trailing backslash, so it must match
				// exactly. In that case the stored ConnString is cut to start at "Server=",
				// dropping any text before it. If "Server=" is absent, IndexOf returns -1,
				// Substring throws, and the error reaches the caller, as a missing key or value does.
				if(this.szRegisteryKey == @"SOFTWARE\Advanced Communications\Nt Web EvriDor\")
				{
					szConString = ReadKey("General","ConnString");
					szConString = szConString.Substring(szConString.IndexOf("Server="));
				}
				else
				{
					// This branch builds the string from four separate values. A stored password
					// of 44 or more characters is passed through DecodePassword, and a shorter one
					// is used as stored.
					string szDBPassword = ReadKey("General", "DBUserPassword");
					if (szDBPassword.Length >= 44)
					{
						CEvvoFenFunctions objHelper = new CEvvoFenFunctions();
						szDBPassword = objHelper.DecodePassword(szDBPassword, 0);
					}
					// For example, DatabaseServer "srv", DatabaseName "db", DBUserID "u" and
					// password "pw" give "server=srv;database=db;uid=u;pwd=pw;".
					szConString = "server=" + ReadKey("General", "DatabaseServer") + ";database=" + ReadKey("General", "DatabaseName") + ";uid=" + ReadKey("General", "DBUserID") + ";pwd=" + szDBPassword + ";";
				}
				return szConString;
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public SqlConnection getConnection()
		{
			// Only a null m_con triggers Open, and a non-null but closed connection is returned
			// closed. In transaction mode with state Begin, this Open also starts m_trans.
			if(m_con==null)
			{
				this.Open();
				return m_con;
			}
			return m_con;
	    }

		public SqlCommand CreateCommand(string szQuery)
		{
			// Open runs first so that m_con exists and, in transaction mode, m_trans has been
			// started before it is attached below. SqlClient rejects commands that lack the
			// pending local transaction of their connection.
			this.Open();
			SqlCommand cmd = new SqlCommand(szQuery,m_con);
			if(m_bisTransDependent)
			{
				cmd.Transaction = m_trans;
			}
			// CommandTimeout is in seconds.
			cmd.CommandTimeout = 1000;
			cmd.CommandType = CommandType.Text;
			return cmd;
		}

		public SqlCommand CreateCommand(string szProcName,SqlParameter[] pramsSql)
		{
			this.Open();
			SqlCommand cmd = new SqlCommand(szProcName,m_con);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandTimeout = 1000;
			
			if(m_bisTransDependent)
			{
				cmd.Transaction = m_trans;
			}
			cmd.Parameters.Clear();
			if(pramsSql!=null)
			{
				// Each parameter joins this command's collection. SqlClient rejects a parameter
				// already held by another command's collection, so an array cannot be passed again
				// while an earlier command still holds it.
				foreach(SqlParameter parameter in pramsSql)
				{
					cmd.Parameters.Add( parameter );
				}
			}
			// A ReturnValue parameter is always appended last. RunProc reads the procedure's
			// return status from it by this name, and it also appears among the non-Input
			// parameters that are copied to outParams.
			cmd.Parameters.Add(new SqlParameter("ReturnValue",SqlDbType.Int,4,ParameterDirection.ReturnValue,false,0,0
				,string.Empty,DataRowVersion.Default,null));
			return cmd;
		}

		public SqlCommand CreateCommand(string szProcName,SqlParameter[] pramsSql,SqlTransaction sqlTrans)
		{
			this.Open();
			// This overload binds the caller's transaction instead of m_trans, whatever the
			// transaction mode is.
			SqlCommand cmd = new SqlCommand(szProcName,m_con,sqlTrans);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandTimeout = 1000;
			cmd.Parameters.Clear();
			if(pramsSql!=null)
			{
				foreach(SqlParameter parameter in pramsSql)
				{
					cmd.Parameters.Add( parameter );
				}
			}
			cmd.Parameters.Add(new SqlParameter("ReturnValue",SqlDbType.Int,4,ParameterDirection.ReturnValue,false,0,0
				,string.Empty,DataRowVersion.Default,null));
			return cmd;
		}
		
		public SqlCommand CreateCommand(string tableName,string[] fieldsName,string Clause)
		{
			string szFieldN="";
			this.Open();
			// The table name is only a placeholder CommandText. The real SELECT statement is set
			// below.
			SqlCommand cmd = new SqlCommand(tableName,m_con);
			if(m_bisTransDependent)
			{
				cmd.Transaction = m_trans;
			}
			cmd.CommandType = CommandType.Text;
			// Field names are joined with ", ". A null or empty array, or names that join to an
			// empty string, select *.
			if(fieldsName!=null)
			{
				for(int i=0;i<=fieldsName.Length-1;i++)
				{
					szFieldN += fieldsName[i];
					if(i!=fieldsName.Length-1)
					{
						szFieldN +=", ";
					}
				}
			}
			if(szFieldN =="")
			{
				szFieldN="*";
			}
			// For example, table "Users", fields {"Id","Name"} and clause "Id=1" give "SELECT Id,
			// Name FROM Users Where Id=1". The clause is inserted as given, so it must be valid
			// SQL.
			cmd.CommandText="SELECT " +szFieldN + " FROM " + tableName + " Where " + Clause ;
			return cmd;
		}
		
		public SqlCommand CreateCommand(string tableName,string[] fieldsName)
		{
			string szFieldN="";
			this.Open();
			SqlCommand cmd = new SqlCommand(tableName,m_con);
			if(m_bisTransDependent)
			{
				cmd.Transaction = m_trans;
			}
			cmd.CommandType = CommandType.Text;
			if(fieldsName!=null)
			{
				for(int i=0;i<=fieldsName.Length-1;i++)
				{
					szFieldN += fieldsName[i];
					if(i!=fieldsName.Length-1)
					{
						szFieldN +=", ";
					}
				}
			}
			if(szFieldN =="")
			{
				szFieldN="*";
			}
			// Same as the overload above but without a WHERE part, so every row is selected.
			cmd.CommandText="SELECT " +szFieldN + " FROM " + tableName ;
			return cmd;
		}
        public SqlDataAdapter CreateAdapter(string Query)
        {
            Open();
            SqlDataAdapter da = new SqlDataAdapter(Query, m_con);
            // The SelectCommand joins m_trans as other commands do, because Fill on a connection
            // with a pending transaction needs it.
            if (m_bisTransDependent)
            {
                da.SelectCommand.Transaction = m_trans;
            }
            return da;
          
        }
        public override int ExecuteNonQuery(string szQuery)
		{
			this.Open();
			SqlCommand cmd = this.CreateCommand(szQuery);
			// Returns the affected row count. The connection stays open afterwards until Close,
			// Dispose, a commit or a rollback.
			int result = cmd.ExecuteNonQuery();
			cmd.Dispose();
			return result;
		}

		public override string ExecuteScalar(string szQuery)
		{
			this.Open();
			SqlCommand cmd = this.CreateCommand(szQuery);
			string result ="";
			// A null result (no rows) passes the DBNull test and converts to an empty string.
			object scalar =cmd.ExecuteScalar();
			if(scalar!= DBNull.Value)
			{
				result =Convert.ToString(scalar);
			}
			cmd.Dispose();
			return result;
		}
		
		public SqlDataReader GetDataReader(string szQuery)
		{
			this.Open();
			SqlDataReader re=null;
			SqlCommand command =this.CreateCommand(szQuery);
			// Outside a transaction CloseConnection closes m_con when the reader is closed. The
			// caller must close the reader, and the next Open reopens the same connection object.
			// In a transaction the connection stays open for the commands that follow.
			re = command.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
			return re;
		}

		public SqlDataReader GetTable(string tableName,string[] fieldsName)
		{
			this.Open();
			// " 1=1 " as the clause selects every row through the overload that builds a WHERE
			// part.
			SqlCommand cmd =this.CreateCommand(tableName,fieldsName," 1=1 ");
			return cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}

		public SqlDataReader GetTable(string tableName ,string[] fieldsName,string Clause)
		{
			this.Open();
			SqlCommand cmd =this.CreateCommand(tableName,fieldsName,Clause);
			return cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}

		public override DataSet GetDataSet(string strSql)
		{
			this.Open();
			// Building the adapter from CreateCommand keeps the fill inside m_trans when
			// transaction mode is on. Fill leaves the already open connection open.
			SqlCommand cmd =this.CreateCommand(strSql);
			SqlDataAdapter da = new SqlDataAdapter(cmd);
			DataSet ds = new DataSet();
			da.Fill(ds);
			return ds;
		}

		public override DataSet GetDataSetProc(string procName)
		{
			this.Open();
			// A typed null array picks the SqlParameter[] overload over the string[] one, and that
			// overload then adds only ReturnValue.
			SqlParameter[] p = null;
			SqlCommand cmd =this.CreateCommand(procName,p);
			SqlDataAdapter da = new SqlDataAdapter(cmd);
			DataSet ds = new DataSet();
			da.Fill(ds);
			return ds;
		}

		public override DataSet GetDataSetProc(string procName,SqlParameter[] prams)
		{
			this.Open();
			SqlCommand cmd =this.CreateCommand(procName,prams);
			SqlDataAdapter da = new SqlDataAdapter(cmd);
			DataSet ds = new DataSet();
			da.Fill(ds);
			return ds;
		}
		
		public override DataSet GetDataSetProc(string procName,SqlParameter[] prams,out CHCCollections outParams)
		{
			this.Open();
			SqlCommand cmd =this.CreateCommand(procName,prams);
			SqlDataAdapter da = new SqlDataAdapter(cmd);
			DataSet ds = new DataSet();
			// Fill reads every result set and closes its reader, so output and return values are
			// set by the time they are copied below.
			da.Fill(ds);
			outParams = new CHCCollections();
			foreach(SqlParameter oParam in cmd.Parameters)
			{
				// Every non-Input parameter, ReturnValue included, is copied into outParams by
				// name and value.
				if(oParam.Direction != ParameterDirection.Input)
				{
					CHCParameters oCHCParameters = new CHCParameters(oParam.ParameterName,oParam.Value);
					outParams.Add(oCHCParameters);
				}
			}
			return ds;
		}
		
		/// <summary>
		/// A failed open is thrown to the caller with its own cause. In transaction mode a
		/// connection is only opened while the state is Begin. In Started state the existing m_con
		/// is used as it is.
		/// </summary>
		private void Open()
		{
			try
			{
				// Outside transaction mode, the shared connection is created on first use and
				// reopened after a CloseConnection reader or Close has shut it.
				if(m_bisTransDependent == false)
				{
					if(m_con ==null)
					{
						m_con = new SqlConnection(getConnectionString());
						m_con.Open();
					}
					else if(m_con.State == ConnectionState.Closed)
					{
						m_con.Open();
					}
				}
				else
				{
					if(Enum_TransState.Begin == m_transState)
					{
						if(m_con ==null)
						{
							m_con = new SqlConnection(getConnectionString());
							m_con.Open();
						}
						else if(m_con.State == ConnectionState.Closed)
						{
							m_con.Open();
						}
						// Started makes later Opens skip this block, so they reuse the same
						// connection and transaction.
						m_transState = Enum_TransState.Started;
						// ReadUncommitted lets reads in this transaction see rows that other
						// transactions have not committed.
						m_trans = this.m_con.BeginTransaction(IsolationLevel.ReadUncommitted);
					}
				}
			}
			catch(Exception)
			{
				throw;
			}
		}
		
		public void Close()
		{
			// Close leaves m_con set, so the next Open reopens the same object.
			if(m_con !=null )
			{
				m_con.Close();
			}
		}
		
		public override void Dispose()
		{
			// m_trans is checked only in transaction mode. After a commit or rollback the mode is
			// off, so the transaction those already disposed is skipped. Disposing an uncommitted
			// SqlTransaction rolls it back.
			if(m_bisTransDependent && m_trans !=null)
			{
				m_trans.Dispose();
				m_trans = null;
			}
			if(m_con !=null)
			{
				m_con.Dispose();
				// Setting m_con to null makes a later Open build a new connection from
				// getConnectionString.
				m_con = null;
			}
		}
		
		public override string QueryToXML(string PacketName,string query)
		{
			CHCXMLEngine xmlObj = new CHCXMLEngine();
			DataSet ds = GetDataSet(query);
			XmlNode parentNode = xmlObj.AddNode(PacketName,"");
			// Only the first table is used. The packet node gets a recordcount child holding its
			// row count, then one PacketName-recordrow node per row.
			xmlObj.AddNode("recordcount",ds.Tables[0].Rows.Count.ToString(), ref parentNode);
			foreach(DataRow dr1 in ds.Tables[0].Rows)
			{
				XmlNode childNode=xmlObj.AddNode(PacketName + "-recordrow","",ref parentNode);
				foreach(DataColumn dc in ds.Tables[0].Columns)
				{
					// Each column becomes a CDATA node named PacketName-ColumnName, for example
					// "user-Id" for packet "user". DBNull values become empty text.
					xmlObj.AddCDataNode(PacketName + "-" + dc.ColumnName,dr1[dc].ToString(), ref childNode);
				}
			}
			return parentNode.OuterXml;
		}
		
		public override string QueryToXML(string PacketName,DataSet ds)
		{
			// Same layout as the query overload, built from a DataSet the caller already filled,
			// so no query is run.
			CHCXMLEngine xmlObj = new CHCXMLEngine();
			XmlNode parentNode = xmlObj.AddNode(PacketName,"");
			xmlObj.AddNode("recordcount",ds.Tables[0].Rows.Count.ToString(),ref parentNode);
			foreach(DataRow dr1 in ds.Tables[0].Rows)
			{
				XmlNode childNode=xmlObj.AddNode(PacketName + "-recordrow","",ref parentNode);
				foreach(DataColumn dc in ds.Tables[0].Columns)
				{
					xmlObj.AddCDataNode(PacketName + "-" + dc.ColumnName,dr1[dc].ToString(),ref childNode);
				}
			}
			return parentNode.OuterXml;
		}
		public override string QueryToXML(string PacketName,DataSet ds,int Tables)
		{
			CHCXMLEngine xmlObj = new CHCXMLEngine();
			XmlNode parentNode = xmlObj.AddNode(PacketName,"");
			xmlObj.AddNode("recordcount",ds.Tables[0].Rows.Count.ToString(),ref parentNode);
			foreach(DataRow dr1 in ds.Tables[0].Rows)
			{
				XmlNode childNode=xmlObj.AddNode(PacketName + "-recordrow","",ref parentNode);
				foreach(DataColumn dc in ds.Tables[0].Columns)
				{
					xmlObj.AddCDataNode(PacketName + "-" + dc.ColumnName,dr1[dc].ToString(),ref childNode);
				}	
				// With a second table, each detail row whose LinkId text equals the master row's
				// LinkId is nested under that row as PacketName-detail-recordrow, so both tables
				// need a LinkId column. Each master row scans every detail row, so the work grows
				// with master rows times detail rows.
				if(ds.Tables.Count >1)
				{
					foreach(DataRow dr2 in ds.Tables[1].Rows)
					{
						if(dr2["LinkId"].ToString()==dr1["LinkId"].ToString())
						{
							XmlNode DetailNode=xmlObj.AddNode(PacketName + "-detail-recordrow","",ref childNode);
							
							foreach(DataColumn dc in ds.Tables[1].Columns)
							{
								xmlObj.AddCDataNode(PacketName+"-detail-" + dc.ColumnName,dr2[dc].ToString(),ref DetailNode);
							}	
						}
					}
				}
				
			}
			return parentNode.OuterXml;
		}
		public override string ProcToXML(string PacketName,string ProName,SqlParameter[] prams)
		{
			CHCXMLEngine xmlObj = new CHCXMLEngine();
			// Runs the procedure through GetDataSetProc, so it joins m_trans in transaction mode.
			// The XML layout matches QueryToXML.
			DataSet ds = GetDataSetProc(ProName,prams);
			XmlNode parentNode = xmlObj.AddNode(PacketName,"");
			xmlObj.AddNode("recordcount",ds.Tables[0].Rows.Count.ToString(), ref parentNode);
			foreach(DataRow dr1 in ds.Tables[0].Rows)
			{
				XmlNode childNode=xmlObj.AddNode(PacketName + "-recordrow","", ref parentNode);
				foreach(DataColumn dc in ds.Tables[0].Columns)
				{
					xmlObj.AddCDataNode(PacketName + "-" + dc.ColumnName,dr1[dc].ToString(), ref childNode);
				}
			}
			return parentNode.OuterXml;
		}
		
		public override string ProcToXML(string PacketName,string ProName,SqlParameter[] prams,out CHCCollections outParams)
		{
			CHCXMLEngine xmlObj = new CHCXMLEngine();
			// GetDataSetProc fills outParams, which is handed straight back to the caller.
			DataSet ds = GetDataSetProc(ProName,prams,out outParams);
			XmlNode parentNode = xmlObj.AddNode(PacketName,"");
			// This looks up "@TotalRecords" in the output parameters. If that value is null or was
			// left unset (DBNull), the row count of the first table is used as recordcount instead.
			xmlObj.AddNode("recordcount",(Convert.ToString(outParams["@TotalRecords"].Value) == "" ?ds.Tables[0].Rows.Count.ToString() : outParams["@TotalRecords"].Value.ToString()), ref parentNode);
			foreach(DataRow dr1 in ds.Tables[0].Rows)
			{
				XmlNode childNode=xmlObj.AddNode(PacketName + "-recordrow","", ref parentNode);
				foreach(DataColumn dc in ds.Tables[0].Columns)
				{
					xmlObj.AddCDataNode(PacketName + "-" + dc.ColumnName,dr1[dc].ToString(), ref childNode);
				}
			}
			return parentNode.OuterXml;
		}

		public override string ProcToXML(string PacketName,string ProName)
		{
			CHCXMLEngine xmlObj = new CHCXMLEngine();
			// Calls the procedure with no parameters beyond ReturnValue.
			DataSet ds = GetDataSetProc(ProName);
			XmlNode parentNode = xmlObj.AddNode(PacketName,"");
			xmlObj.AddNode("recordcount",ds.Tables[0].Rows.Count.ToString(), ref parentNode);
			foreach(DataRow dr1 in ds.Tables[0].Rows)
			{
				XmlNode childNode=xmlObj.AddNode(PacketName + "-recordrow","", ref parentNode);
				foreach(DataColumn dc in ds.Tables[0].Columns)
				{
					xmlObj.AddCDataNode(PacketName + "-" + dc.ColumnName,dr1[dc].ToString(), ref childNode);
				}
			}
			return parentNode.OuterXml;
		}

		public override string AdvanceXML(string PacketName, DataSet ds, int Tables)
		{
			CHCXMLEngine xmlObj = new CHCXMLEngine();
			XmlNode parentNode = xmlObj.AddNode(PacketName,"");
			// recordcount and detail-recordcount count whole tables, not matches per master row.
			// With 3 detail rows of which 2 match one master row, detail-recordcount reads 3 while
			// that row gets 2 detail nodes.
			xmlObj.AddNode("recordcount",ds.Tables[0].Rows.Count.ToString(), ref parentNode);
			// A DataSet with only the master table has no detail rows, counted as 0.
			xmlObj.AddNode("detail-recordcount",ds.Tables.Count >1 ? ds.Tables[1].Rows.Count.ToString() : "0", ref parentNode);
			foreach(DataRow dr1 in ds.Tables[0].Rows)
			{
				XmlNode childNode=xmlObj.AddNode(PacketName + "-recordrow","", ref parentNode);
				foreach(DataColumn dc in ds.Tables[0].Columns)
				{
					xmlObj.AddCDataNode(PacketName + "-" + dc.ColumnName,dr1[dc].ToString(), ref childNode);
				}
				if(ds.Tables.Count >1)
				{
					foreach(DataRow dr2 in ds.Tables[1].Rows)
					{

						// Detail rows are linked by two keys, compared as text: the detail ResId
						// must equal the master ResourceId, and both UserName values must match.
						if(dr2["ResId"].ToString()==dr1["ResourceId"].ToString() && dr2["UserName"].ToString() == dr1["UserName"].ToString())
						{
							XmlNode DetailNode=xmlObj.AddNode(PacketName + "-detail-recordrow","", ref childNode);
							foreach(DataColumn dc in ds.Tables[1].Columns)
							{
								xmlObj.AddCDataNode(PacketName+"-detail-" + dc.ColumnName,dr2[dc].ToString(), ref DetailNode);
							}	
						}
					}
				}
			}
			return parentNode.OuterXml;
		}
		public override int RunProc(string procName)
		{
			this.Open();
			SqlParameter[] p = null;
			SqlCommand cmd =this.CreateCommand(procName,p);
			cmd.ExecuteNonQuery();
			// The cast relies on the ReturnValue parameter that CreateCommand appended. SQL Server
			// sets it to the procedure's return status, which is 0 when the procedure returns
			// none.
			return (int)cmd.Parameters["ReturnValue"].Value;
		}

		public override int RunProc(string procName,SqlParameter[] prams)
		{
			this.Open();
			SqlCommand cmd =this.CreateCommand(procName,prams);
			cmd.ExecuteNonQuery();
			return (int)cmd.Parameters["ReturnValue"].Value;
		}
		public override int RunProc(string procName,SqlParameter[] prams,System.Data.SqlClient.SqlTransaction sqlTrans)
		{
			this.Open();
			// Uses the caller's transaction rather than m_trans.
			SqlCommand cmd =this.CreateCommand(procName,prams,sqlTrans);
			cmd.ExecuteNonQuery();
			return (int)cmd.Parameters["ReturnValue"].Value;
		}
		public override void RunProc(string procName,out SqlDataReader dataReader)
		{
			this.Open();
			SqlParameter[] p = null;
			SqlCommand cmd =this.CreateCommand(procName,p);
			// The caller owns the reader. Outside a transaction, closing it also closes m_con.
			dataReader = cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}

		public override int RunProc(string procName,SqlParameter[] prams,out CHCCollections outParams)
		{
			this.Open();
			SqlCommand cmd =this.CreateCommand(procName,prams);
			cmd.ExecuteNonQuery();
			outParams = new CHCCollections();
			// ExecuteNonQuery has finished with no reader open, so output values are already set
			// when they are copied.
			foreach(SqlParameter oParam in cmd.Parameters)
			{
				if(oParam.Direction != ParameterDirection.Input)
				{
					CHCParameters oCHCParameters = new CHCParameters(oParam.ParameterName,oParam.Value);
					outParams.Add(oCHCParameters);
				}
			}
			return (int)cmd.Parameters["ReturnValue"].Value;
		}

		public override int RunProc(string procName,SqlParameter[] prams,System.Data.SqlClient.SqlTransaction sqlTrans,out CHCCollections outParams)
		{
			this.Open();
			SqlCommand cmd =this.CreateCommand(procName,prams,sqlTrans);
			cmd.ExecuteNonQuery();
			outParams = new CHCCollections();
			foreach(SqlParameter oParam in cmd.Parameters)
			{
				if(oParam.Direction != ParameterDirection.Input)
				{
					CHCParameters oCHCParameters = new CHCParameters(oParam.ParameterName,oParam.Value);
					outParams.Add(oCHCParameters);
				}
			}
			return (int)cmd.Parameters["ReturnValue"].Value;
		}

		public override void RunProc(string procName,SqlParameter[] prams,out SqlDataReader dataReader)
		{
			this.Open();
			SqlCommand cmd =this.CreateCommand(procName,prams);
			dataReader = cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
		}
		public override void RunProc(string procName, SqlParameter[] prams, out SqlDataReader dataReader, out CHCCollections outParams)
		{
			this.Open();
			SqlCommand cmd =this.CreateCommand(procName,prams);
			// The reader is still open here. SqlClient fills output parameter values only after
			// the reader is closed, so outParams reads each value from its parameter when asked.
			dataReader = cmd.ExecuteReader(m_bisTransDependent ? CommandBehavior.Default : CommandBehavior.CloseConnection);
			outParams = new CHCCollections();
			foreach(SqlParameter param in cmd.Parameters)
			{
				if(param.Direction != ParameterDirection.Input)
				{
					CHCParameters oCHCParameters = new CHCParameters(param);
					outParams.Add(oCHCParameters);
				}
			}
		}
		//------------------ for single user making params --------------------

		public override SqlParameter MakeInParam(string ParamName,SqlDbType DbType,int Size,object Value)
		{
			// For example, MakeInParam("@Id", SqlDbType.Int, 4, 5) yields an Input parameter of
			// size 4 with value 5. Precision and scale 0 are ignored for non-Decimal types.
			return MakeParam(ParamName,DbType,Size,ParameterDirection.Input,Value,0,0);

		}
		public override SqlParameter MakeInParam(string ParamName,SqlDbType DbType,object Value
			,byte Precision,byte Scale)
		{
			// Size 0 makes MakeParam leave the size unset. Precision and scale are used only when
			// DbType is Decimal.
			return MakeParam(ParamName,DbType,0,ParameterDirection.Input,Value,Precision,Scale);
		}
		
		public override SqlParameter MakeOutParam(string ParamName,SqlDbType DbType,int Size)
		{
			// With a null value, MakeParam leaves Value unset for an Output parameter.
			return MakeParam(ParamName,DbType,Size,ParameterDirection.Output,null,0,0);
		}
		public override SqlParameter MakeOutParam(string ParamName,SqlDbType DbType
			,byte Precision,byte Scale)
		{
			return MakeParam(ParamName,DbType,0,ParameterDirection.Output,null,Precision,Scale);
		}
		public override SqlParameter MakeParam(string ParamName,SqlDbType DbType
			,int Size,System.Data.ParameterDirection Direction,object Value
			,byte Precision,byte Scale)
		{
			SqlParameter param;
			// Only a positive size is passed to the constructor, so 0 or a negative size means no
			// explicit size.
			if(Size > 0)
			{
				param = new SqlParameter(ParamName,DbType,Size);
			}
			else
			{
				param = new SqlParameter(ParamName,DbType);
			}
			// Precision and scale are applied only to Decimal, so values passed for other types
			// are dropped. For example, (18, 2) on a Decimal parameter allows 18 digits, 2 of them
			// after the point.
			if(SqlDbType.Decimal == DbType)
			{
				param.Precision = Precision;
				param.Scale = Scale;
			}
			param.Direction = Direction;
			// Value is skipped only for an Output parameter given null. Input and InputOutput
			// parameters always get the passed value, null included.
			if(!(Direction == ParameterDirection.Output && Value == null))
			{
				param.Value = Value;
			}
			return param;
		}
		//------------ input outputparameter 

		public override SqlParameter makeInputOutParam(string ParamName,SqlDbType DbType,int Size,object Value)
		{
			return MakeParam(ParamName,DbType,Size,ParameterDirection.InputOutput,Value,0,0);
		}

		public override SqlParameter makeInputOutParam(string ParamName,SqlDbType DbType,object Value
			,byte Precision,byte Scale)
		{
			// InputOutput sends Value in and receives the procedure's value back in the same
			// parameter.
			return MakeParam(ParamName,DbType,0,ParameterDirection.InputOutput,Value,Precision,Scale);
		}
		
	}



}
