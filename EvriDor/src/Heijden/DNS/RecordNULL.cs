/*
 * Keeps a NULL resource record's data as raw bytes.
 */
using System;

namespace Heijden.DNS
{
    /// <summary>
    /// NULL is anything
    /// </summary>
    public class RecordNULL : Record
    {
        public Byte[] ANYTHING;
        public RecordNULL(RecordReader rr)
        {
            // Steps back two bytes to reread the 16-bit length that precedes the data, then reads
            // exactly that many bytes.
            rr.Position -= 2;
            UInt16 len = rr.ReadShort();
            ANYTHING = new Byte[len];
            ANYTHING = rr.ReadBytes(len);
        }

        public override string ToString()
        {
            return String.Format("...binary data... ({0}) bytes", ANYTHING.Length);
        }
    }
}
