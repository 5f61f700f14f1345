/*
 * Runs text queries against a Jet OLE DB data source whose settings come from the local machine
 * registry. getConnectionString reads the General ConnString value and prefixes "server=".
 * ConvertToOledbConnString then takes DBQ, User ID and Password out of it to build a Jet provider
 * string. One OleDbConnection in m_con is created lazily by Open and reused by every command,
 * adapter and reader. Close keeps that object so the next Open reopens it, while Dispose drops it
 * so the next Open builds a new one from the registry.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Microsoft.Win32;


namespace EvriDor.Upgrade
{
	/// <summary>
	/// Summary description for CHCOLEDBHandler.
	/// </summary>
	public class CHCOLEDBHandler : CHCDBHandler
	{
		
		/// <summary>
		/// Prefix under HKEY_LOCAL_MACHINE for every key that ReadKey and GetSubKeyNames open. The
		/// head passed in is appended straight after its trailing backslash.
		/// </summary>
		private string m_szRegisteryKey = @"SOFTWARE\Advanced Communications\Nt Web EvriDor\";
	
		private	string m_szRndNum;
		private string m_szSNum;
		/// <summary>
		/// Shared connection. It is null until the first Open or getConnection call, and null again
		/// after Dispose.
		/// </summary>
		private System.Data.OleDb.OleDbConnection m_con;
        public CHCOLEDBHandler()
		{
		}
		
		public override string ReadKey(string szHead,string szKey)
		{
			RegistryKey Regkey = Registry.LocalMachine;
			// Opens the subkey read-only. A missing subkey or value makes this method throw
			// NullReferenceException to the caller.
			RegistryKey Regkey1 = Regkey.OpenSubKey(m_szRegisteryKey + szHead );
			string szValue= Regkey1.GetValue(szKey).ToString();
			Regkey1.Close();
			return szValue; 
		}

		public override string[] GetSubKeyNames(string szHead)
		{
			RegistryKey Regkey = Registry.LocalMachine;
			RegistryKey Regkey1 = Regkey.OpenSubKey(m_szRegisteryKey + szHead);
			string[] szValue= Regkey1.GetSubKeyNames();
			Regkey1.Close();
			return szValue;
		}

		
		public override string getConnectionString()
		{
			try
			{
				string szTempCon ="";
				string szConString ="";
				// Any error from the registry read is rethrown unchanged, so a missing ConnString
				// reaches the caller.
				szTempCon = "server=" + ReadKey("General","ConnString");
				szConString = ConvertToOledbConnString(szTempCon);
				return szConString;
			}
			catch (Exception)
			{
				throw;
			}
		}

		private string ConvertToOledbConnString(string szODBCConnstring)
		{
			string szOledbConnstring="";
			try
			{
			// Splitting on both ';' and '=' flattens the pairs into one array, so each value sits
			// right after its key name. For example, "server=x;DBQ=a.mdb;User ID=u;Password=p"
			// gives [server, x, DBQ, a.mdb, User ID, u, Password, p].
			char[] separators ={';','='};
			string[] Tokens = szODBCConnstring.Split(separators);

			if(Tokens.Length >0)
			{
				CEvvoFenFunctions objFunction = new CEvvoFenFunctions();
				// Each value is the token one place after the index that FirstIndexOf returns for
				// its key name.
				int intIndex = objFunction.FirstIndexOf(Tokens,"DBQ");
				string szDBQ = Tokens.GetValue(intIndex +1).ToString();
				intIndex = objFunction.FirstIndexOf(Tokens,"User ID");
				string szUserID = Tokens.GetValue(intIndex +1).ToString();
				intIndex = objFunction.FirstIndexOf(Tokens,"Password");
				string szPassword = Tokens.GetValue(intIndex +1).ToString();
								
				szOledbConnstring = 
					"Provider=Microsoft.Jet.OLEDB.4.0;"
					+ "Data Source= "+ szDBQ 
					+ " ;Persist Security Info=False;User ID=" + szUserID 
					+ "; Password=" + szPassword + ";"; 
			}
			}
			catch
			{
				// Any failure, such as a key at the end of the array with no token after it,
				// yields an empty string instead of an exception.
				szOledbConnstring ="";
			}
			return szOledbConnstring;
		}
		
		public OleDbConnection getConnection()
		{
			// A connection is opened only when none exists. An existing connection is returned in
			// whatever state it is in, even closed.
			if(m_con==null)
			{
				m_con = new OleDbConnection(getConnectionString());
				m_con.Open();
				return m_con;
			}
			return m_con;
	    }

		public OleDbCommand CreateCommand(string szQuery)
		{
			this.Open();
			OleDbCommand cmd = new OleDbCommand(szQuery,m_con);
			// The timeout is 1000 seconds.
			cmd.CommandTimeout = 1000;
			cmd.CommandType = CommandType.Text;
			return cmd;
		}

		public OleDbDataAdapter CreateAdapter(string szQuery)
		{
			Open();
			OleDbDataAdapter da = new OleDbDataAdapter(szQuery,m_con);
			return da;
		}
		public override int ExecuteNonQuery(string szQuery)
		{
			this.Open();
			OleDbCommand cmd = this.CreateCommand(szQuery);
			int result = cmd.ExecuteNonQuery();
			cmd.Dispose();
			return result;
		}

		public override string ExecuteScalar(string szQuery)
		{
			this.Open();
			OleDbCommand cmd = this.CreateCommand(szQuery);
			string result ="";
			object scalar =cmd.ExecuteScalar();
			// DBNull and no-row results both come back as an empty string, so callers cannot tell
			// them apart from an empty text value.
			if(scalar!= DBNull.Value)
			{
				result =Convert.ToString(scalar);
			}
			cmd.Dispose();
			return result;
		}
		
		public OleDbDataReader GetDataReader(string szQuery)
		{
			this.Open();
			OleDbDataReader re=null;
			OleDbCommand command =this.CreateCommand(szQuery);
			// CloseConnection closes m_con when the caller closes the reader, and the next Open
			// reopens it.
			re = command.ExecuteReader(CommandBehavior.CloseConnection);
			return re;
		}

		public override DataSet GetDataSet(string szQuery)
		{
			this.Open();
			OleDbDataAdapter da = new OleDbDataAdapter(szQuery,getConnection());
			DataSet ds = new DataSet();
			da.Fill(ds);
			return ds;
		}
		
		private void Open()
		{
			try
			{
					// A closed connection, for example after a CloseConnection reader or a Close
					// call, is reopened rather than recreated.
					if(m_con ==null)
					{
						m_con = new OleDbConnection(getConnectionString());
						m_con.Open();
					}
					else if(m_con.State == ConnectionState.Closed)
					{
						m_con.Open();
					}
			}
			catch(Exception)
			{
				throw;
			}
		}
		
		public void Close()
		{
			if(m_con !=null )
			{
				m_con.Close();
			}
		}
		
		public override void Dispose()
		{
			if(m_con !=null)
			{
				// Setting m_con to null makes the next Open build a fresh connection from the
				// registry.
				m_con.Dispose();
				m_con = null;
			}
		}
	}
}
