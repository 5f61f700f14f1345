using System.Data.SqlClient;

namespace EvriDor
{
	/// <summary>
	/// One name/value pair: an output parameter of a stored procedure, or a mail attachment
	/// (name and bytes).
	/// </summary>
	public class CHCParameters
	{
		private string m_szName;
		private object m_objValue;
		private SqlParameter m_objParameter;

		public CHCParameters(string szName, object objValue)
		{
			m_szName = szName;
			m_objValue = objValue;
		}

		/// <summary>
		/// An output parameter of a procedure whose reader is still open: SqlClient sets its value
		/// only once the reader is closed, so Value reads it from the parameter when asked.
		/// </summary>
		public CHCParameters(SqlParameter objParameter)
		{
			m_szName = objParameter.ParameterName;
			m_objParameter = objParameter;
		}

		public string Name
		{
			get{return(m_szName);}
		}

		public object Value
		{
			get{return(m_objParameter != null ? m_objParameter.Value : m_objValue);}
		}
	}
}
