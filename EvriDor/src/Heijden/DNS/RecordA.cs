/*
 * Parses an IPv4 address record from four bytes read from the RecordReader.
 */
using System;

namespace Heijden.DNS
{
	/// <summary>
	/// IP4 - http://www.ietf.org/rfc/rfc1035.txt
	/// </summary>
	public class RecordA : Record
	{
		public System.Net.IPAddress Address;
		public RecordA(RecordReader rr)
		{
			System.Net.IPAddress.TryParse(String.Format("{0}.{1}.{2}.{3}", rr.ReadByte(),rr.ReadByte(),rr.ReadByte(),rr.ReadByte()), out Address);
		}
		public override string ToString()
		{
			return Address.ToString();
		}
	}
	
	
}
