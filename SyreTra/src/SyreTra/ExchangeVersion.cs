/*
 * Lists the Exchange Server releases and service packs as ordered integer values, with zero kept
 * for an error or unknown result.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SyreTra
{
    public enum ExchangeVersion
    {
        Error = 0,
        Exchange2007 = 1,
        Exchange2007SP1 = 2,
        Exchange2007SP2 = 3,
        Exchange2007SP3 = 4,
        Exchange2007SP4 = 5,
        Exchange2010 = 6,
        Exchange2010SP1 = 7,
        Exchange2010SP2 = 8,
        Exchange2010SP3 = 9
    }
}
