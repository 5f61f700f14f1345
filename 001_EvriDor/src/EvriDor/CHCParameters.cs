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

		public CHCParameters(string szName, object objValue)
		{
			m_szName = szName;
			m_objValue = objValue;
		}

		public string Name
		{
			get{return(m_szName);}
		}

		public object Value
		{
			get{return(m_objValue);}
		}
	}
}
