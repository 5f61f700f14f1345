/*
 * Parses an IPv6 address record from eight 16-bit values, each formatted in lowercase hex.
 */
using System;

namespace Heijden.DNS
{
	/// <summary>
	/// IP6 Record - RFC 3596 http://www.ietf.org/rfc/rfc3596.txt
	/// </summary>
	public class RecordAAAA : Record
	{
		public System.Net.IPAddress Address;

		public RecordAAAA(RecordReader rr)
		{
			// For example, values 0x2001, 0xDB8, 0, 0, 0, 0, 0, 1 give the text
			// "2001:db8:0:0:0:0:0:1", which is then parsed into Address.
			System.Net.IPAddress.TryParse( String.Format("{0:x}:{1:x}:{2:x}:{3:x}:{4:x}:{5:x}:{6:x}:{7:x}", 
			    rr.ReadShort(),
			    rr.ReadShort(),
			    rr.ReadShort(),
			    rr.ReadShort(), 
			    rr.ReadShort(),
			    rr.ReadShort(),
			    rr.ReadShort(),
			    rr.ReadShort()), out Address);
		}
		public override string ToString()
		{
			return Address.ToString();
		}
	}	
}
