// Stand-in for the outside Heijden DNS resolver (only part of it ships in EvriDor/src/Heijden):
// the record reader and resource record that those files build on. Own code.
using System;
using System.Text;

namespace Heijden.DNS
{
	/// <summary>
	/// Reads a DNS message (RFC 1035): big-endian numbers, names with compression pointers, and
	/// the record data of each resource record.
	/// </summary>
	public class RecordReader
	{
		private byte[] m_Data;
		public int Position;

		public RecordReader(byte[] data)
		{
			m_Data = data;
			Position = 0;
		}

		public byte ReadByte()
		{
			if (Position >= m_Data.Length)
				throw new IndexOutOfRangeException("DNS message ends early");
			return m_Data[Position++];
		}

		public ushort ReadShort()
		{
			return (ushort)(ReadByte() << 8 | ReadByte());
		}

		public uint ReadInt()
		{
			return (uint)ReadShort() << 16 | ReadShort();
		}

		public byte[] ReadBytes(int length)
		{
			byte[] bytes = new byte[length];
			for (int i = 0; i < length; i++)
				bytes[i] = ReadByte();
			return bytes;
		}

		/// <summary>
		/// Reads a name of length-prefixed labels; a label byte with its two top bits set is a
		/// pointer to the rest of the name elsewhere in the message. The name ends with a dot.
		/// </summary>
		public string ReadDomainName()
		{
			StringBuilder name = new StringBuilder();
			int length;
			while ((length = ReadByte()) != 0)
			{
				if ((length & 0xC0) == 0xC0)
				{
					RecordReader pointer = new RecordReader(m_Data);
					pointer.Position = (length & 0x3F) << 8 | ReadByte();
					name.Append(pointer.ReadDomainName());
					return name.ToString();
				}
				name.Append(Encoding.ASCII.GetString(ReadBytes(length))).Append('.');
			}
			if (name.Length == 0)
				name.Append('.');
			return name.ToString();
		}

		/// <summary>
		/// Reads the record data that starts here, just after its two length bytes. Types without
		/// a class of their own are read as RecordNULL, which takes them as raw bytes.
		/// </summary>
		public Record ReadRecord(QType type)
		{
			switch (type)
			{
				case QType.A:
					return new RecordA(this);
				case QType.AAAA:
					return new RecordAAAA(this);
				case QType.MX:
					return new RecordMX(this);
				default:
					return new RecordNULL(this);
			}
		}
	}

	/// <summary>
	/// A resource record: owner name, type, class, time to live and the typed record data.
	/// </summary>
	public abstract class RR
	{
		public string NAME;
		public QType Type;
		public QClass Class;
		public uint TTL;
		public ushort RDLENGTH;
		public Record RECORD;

		protected RR(RecordReader rr)
		{
			NAME = rr.ReadDomainName();
			Type = (QType)rr.ReadShort();
			Class = (QClass)rr.ReadShort();
			TTL = rr.ReadInt();
			RDLENGTH = rr.ReadShort();
			int end = rr.Position + RDLENGTH;
			RECORD = rr.ReadRecord(Type);
			RECORD.RR = this;
			// The next record starts after this one's data, whatever its reader took.
			rr.Position = end;
		}
	}
}
