using System;
using System.Collections;

namespace EvriDor
{
	/// <summary>
	/// An ordered list of CHCParameters, enumerated in the order they were added and looked up by
	/// name. The name lookup ignores case, as SqlParameterCollection does; a name that is not in
	/// the list gives a pair with that name and a null Value.
	/// </summary>
	public class CHCCollections : IEnumerable
	{
		private ArrayList m_Items = new ArrayList();

		public void Add(CHCParameters objParameter)
		{
			m_Items.Add(objParameter);
		}

		public CHCParameters this[string szName]
		{
			get
			{
				foreach(CHCParameters objParameter in m_Items)
				{
					if(string.Compare(objParameter.Name, szName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return(objParameter);
					}
				}
				return(new CHCParameters(szName, null));
			}
		}

		public IEnumerator GetEnumerator()
		{
			return(m_Items.GetEnumerator());
		}
	}
}
