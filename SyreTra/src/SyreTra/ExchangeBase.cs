using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.DirectoryServices;
using System.Security;
using SyreTra;

namespace SyreTra
{
    /// <summary>
    /// Base class holding the domain controller settings.
    /// </summary>
    public class ExchangeBase
    {
        // Protected members
        protected string m_szDC;
        protected string m_szDCParam;

        /// <summary>
        /// Constructor
        /// </summary>
        public ExchangeBase()
        {
            m_szDC = string.Empty;
            m_szDCParam = string.Empty;
        }

        /// <summary>
        /// DC you want to register with
        /// </summary>
        public string DomainController
        {
            get
            {
                return m_szDC;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    m_szDC = value;
                    // The single quote is doubled so the DC name stays inside the quoted argument.
                    // Null or empty keeps the earlier value.
                    m_szDCParam = " -DomainController '" + m_szDC.Replace("'", "''") + "' ";
                }
            }
        }
    }
}
