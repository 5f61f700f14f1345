/*
 * Parses a mail exchanger record: a 16-bit preference followed by a domain name.
 */
using System;

namespace Heijden.DNS
{
	public class RecordMX : Record, IComparable
	{
		public ushort PREFERENCE;
		public string EXCHANGE;

		public RecordMX(RecordReader rr)
		{
			PREFERENCE = rr.ReadShort();
			EXCHANGE = rr.ReadDomainName();
		}
		public override string ToString()
		{
			return String.Format("{0} {1}", PREFERENCE, EXCHANGE);
		}
		public int CompareTo(object objA)
		{
			// Records sort by ascending preference, with ties broken by case-insensitive exchange
			// name. Any non-RecordMX object compares as greater.
			RecordMX mxA = objA as RecordMX ;
			if (mxA == null)
				return -1;
			if (this.PREFERENCE > mxA.PREFERENCE)
				return 1;
			if (this.PREFERENCE < mxA.PREFERENCE)
				return -1;

			return String.Compare(this.EXCHANGE, mxA.EXCHANGE, true);
		}
	}
}
