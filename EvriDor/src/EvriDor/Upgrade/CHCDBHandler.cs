/*
 * Declares a database and registry access surface: transactions, key reads, queries,
 * stored-procedure calls, XML conversion and SqlParameter builders. Every member except the
 * constructor and szRegisteryKey is virtual, and the bodies do nothing beyond returning null, 0 or
 * an empty CHCCollections. A caller holding this exact type therefore gets no data from any call.
 * Real behaviour exists only where a subclass overrides a member, so callers must be ready for
 * null results.
 */
using System;  
using System.Data;  
using System.Data.SqlClient;  
using System.Web;
using EvriDor.Upgrade;

namespace EvriDor.Upgrade
{
	/// <summary>
	/// Summary description for DBHandler.
	/// </summary>
	public class CHCDBHandler
	{
		#region Member Variables  
		/// <summary>
		/// Starts as an empty string, not null, and no member here reads it.
		/// </summary>
		public string szRegisteryKey
		{
			get{return(m_szRegisteryKey);}
			set{m_szRegisteryKey=value;}
		}

		private string m_szRegisteryKey="";
		
		#endregion 

		public CHCDBHandler()  
		{  
		}

		#region Transaction Methods  
		/// <summary>
		/// All three transaction members are empty, so no call order is enforced at this level.
		/// </summary>
		public virtual void BeginTransaction()  
		{  
		}  
		  
		public virtual void RollBackTransaction()  
		{  
		}  
		  
		public virtual void CommitTransaction()  
		{  
		}

		#endregion  
		  
		#region Registry Read Methods  
		/// <summary>
		/// Returns null for every head and key, so callers that use the value directly need a null
		/// check.
		/// </summary>
		public virtual string ReadKey(string szHead, string szKey)  
		{  
			return(null);
		}  
		  
		public virtual string[] GetSubKeyNames(string szHead)  
		{  
			return(null);
		}  
		  
		public virtual string getConnectionString()  
		{  
			return(null);
		}

		#endregion  
		  
		#region Query Methods  
		/// <summary>
		/// Reports 0 for every query, and nothing is executed.
		/// </summary>
		public virtual int ExecuteNonQuery(string szQuery)  
		{  
			return(0);
		}  
		  
		public virtual string ExecuteScalar(string szQuery)  
		{  
			return(null);
		}  
		  
		public virtual DataSet GetDataSet(string szQuery)  
		{  
			return(null);
		}

		#endregion  
		  
		#region SP Methods  
		public virtual DataSet GetDataSetProc(string procName)  
		{  
			return(null);
		}  
		  
		public virtual DataSet GetDataSetProc(string procName, SqlParameter[] prams)  
		{  
			return(null);
		}  
		  
		/// <summary>
		/// C# requires out parameters to be assigned, so these overloads hand back an empty
		/// CHCCollections rather than null.
		/// </summary>
		public virtual DataSet GetDataSetProc(string procName, SqlParameter[] prams, out CHCCollections outParams )  
		{  
			outParams = new CHCCollections();
			return(null);
		}
		
		#endregion 

		#region XML Methods  
		public virtual string QueryToXML(string PacketName, string query)  
		{  
			return(null);
		}  
		  
		public virtual string QueryToXML(string PacketName, DataSet ds)  
		{  
			return(null);
		}  
		  
		public virtual string QueryToXML(string PacketName, DataSet ds, int Tables)  
		{  
			return(null);
		}  
		  
		public virtual string ProcToXML(string PacketName, string ProName, SqlParameter[] prams)  
		{  
			return(null);
		}  
		  
		public virtual string ProcToXML(string PacketName, string ProName, SqlParameter[] prams, out CHCCollections outParams)  
		{  
			outParams = new CHCCollections();
			return(null);
		}  
		  
		public virtual string ProcToXML(string PacketName, string ProName)  
		{  
			return(null);
		}  
		  
		public virtual string AdvanceXML(string PacketName, DataSet ds, int Tables)  
		{  
			return(null);
		}

		#endregion  
		  
		#region Run Proc not returning dataset  
		public virtual int RunProc(string procName)  
		{  
			return(0);
		}  
		  
		public virtual int RunProc(string procName, SqlParameter[] prams)  
		{  
			return(0);
		}  
		  
		public virtual int RunProc(string procName, SqlParameter[] prams,SqlTransaction sqlTrans)  
		{  
			return(0);
		}  
		  
		/// <summary>
		/// The reader is null, so any Read call on it throws NullReferenceException.
		/// </summary>
		public virtual void RunProc(string procName, out SqlDataReader dataReader)  
		{  
			dataReader = null;
		}  
		  
		public virtual int RunProc(string procName, SqlParameter[] prams, out CHCCollections outParams)  
		{  
			outParams = new CHCCollections();
			return(0);
		}  
		  
		public virtual int RunProc(string procName, SqlParameter[] prams, SqlTransaction sqlTrans, out CHCCollections outParams)  
		{  
			outParams = new CHCCollections();
			return(0);
		}  
		  
		public virtual void RunProc(string procName, SqlParameter[] prams, out SqlDataReader dataReader)  
		{  
			dataReader = null;
		}  

		public virtual void RunProc(string procName, SqlParameter[] prams, out SqlDataReader dataReader, out CHCCollections outParams)  
		{  
			outParams = new CHCCollections();
			dataReader = null;
		}

		#endregion 

		#region Make Parameter Methods  
		/// <summary>
		/// Every parameter builder returns null instead of a SqlParameter.
		/// </summary>
		public virtual SqlParameter MakeInParam(string ParamName,SqlDbType DbType, int Size, object Value)  
		{  
			return(null);
		}  
		  
		public virtual SqlParameter MakeInParam(string ParamName,SqlDbType DbType,object Value, byte Precision, byte Scale)  
		{  
			return(null);
		}  
		  
		public virtual SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, int Size)  
		{  
			return(null);
		}  
		  
		public virtual SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, byte Precision, byte Scale)  
		{  
			return(null);
		}  
		  
		public virtual SqlParameter MakeParam(string ParamName, SqlDbType DbType, Int32 Size, ParameterDirection Direction, object Value, byte Precision, byte Scale)  
		{  
			return(null);
		}  
		  
		public virtual SqlParameter makeInputOutParam(string ParamName, SqlDbType DbType, int Size, object Value)  
		{  
			return(null);
		}  
		  
		public virtual SqlParameter makeInputOutParam(string ParamName, SqlDbType DbType, object Value, byte Precision, byte Scale)  
		{  
			return(null);
		}  

		#endregion  
		  
		#region Dispose resources  
		/// <summary>
		/// The class does not implement IDisposable, so this runs only when called directly, not
		/// from a using statement.
		/// </summary>
		public virtual void Dispose()  
		{  
		}

		#endregion 
	} 
}  
