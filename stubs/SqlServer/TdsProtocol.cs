// Part of the SQL Server stand-in (stubs/SqlServer): reading and writing TDS 7.4 tokens, data
// types and RPC parameters. Own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>TDS data type codes, plus BigIntN, this server's name for an 8-byte INTN.</summary>
	public static class TdsType
	{
		public const byte Image = 0x22;
		public const byte Text = 0x23;
		public const byte Guid = 0x24;
		public const byte IntN = 0x26;
		public const byte TinyInt = 0x30;
		public const byte Bit = 0x32;
		public const byte SmallInt = 0x34;
		public const byte Int = 0x38;
		public const byte DateTime = 0x3D;
		public const byte Float = 0x3E;
		public const byte NText = 0x63;
		public const byte BitN = 0x68;
		public const byte DecimalN = 0x6A;
		public const byte NumericN = 0x6C;
		public const byte FloatN = 0x6D;
		public const byte DateTimeN = 0x6F;
		public const byte BigInt = 0x7F;
		public const byte VarBinary = 0xA5;
		public const byte VarChar = 0xA7;
		public const byte Binary = 0xAD;
		public const byte Char = 0xAF;
		public const byte NVarChar = 0xE7;
		public const byte NChar = 0xEF;
		public const byte Xml = 0xF1;
		public const byte BigIntN = 0x01;

		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		public static readonly DateTime Epoch = new DateTime(1900, 1, 1);

		public static Encoding CodePage()
		{
			try
			{
				return Encoding.GetEncoding(1252);
			}
			catch (Exception)
			{
				return Encoding.UTF8;
			}
		}
	}

	public class RpcParameter
	{
		public string Name;
		public bool IsOutput;
		public byte Type;
		public int MaxLength;
		public byte Scale;
		public byte[] TypeInfo;
		public object Value;
	}

	/// <summary>Reads the little-endian fields of a request message.</summary>
	public class TdsReader
	{
		private readonly byte[] m_Data;
		private int m_Position;

		public TdsReader(byte[] data, int position)
		{
			m_Data = data;
			m_Position = position;
		}

		public bool AtEnd
		{
			get { return m_Position >= m_Data.Length; }
		}

		public byte Byte()
		{
			return m_Data[m_Position++];
		}

		public int UShort()
		{
			int value = BitConverter.ToUInt16(m_Data, m_Position);
			m_Position += 2;
			return value;
		}

		public uint UInt()
		{
			uint value = BitConverter.ToUInt32(m_Data, m_Position);
			m_Position += 4;
			return value;
		}

		public byte[] Bytes(int count)
		{
			byte[] bytes = new byte[count];
			Array.Copy(m_Data, m_Position, bytes, 0, count);
			m_Position += count;
			return bytes;
		}

		public string Unicode(int chars)
		{
			return Encoding.Unicode.GetString(Bytes(chars * 2));
		}

		/// <summary>One RPC parameter: name, status, TYPE_INFO and value.</summary>
		public RpcParameter Parameter()
		{
			RpcParameter parameter = new RpcParameter();
			parameter.Name = Unicode(Byte());
			parameter.IsOutput = (Byte() & 0x01) != 0;
			int typeStart = m_Position;
			parameter.Type = Byte();
			switch (parameter.Type)
			{
				case TdsType.IntN:
				case TdsType.BitN:
				case TdsType.FloatN:
				case TdsType.DateTimeN:
				case TdsType.Guid:
					parameter.MaxLength = Byte();
					break;
				case TdsType.DecimalN:
				case TdsType.NumericN:
					parameter.MaxLength = Byte();
					Byte();
					parameter.Scale = Byte();
					break;
				case TdsType.NVarChar:
				case TdsType.NChar:
				case TdsType.VarChar:
				case TdsType.Char:
					parameter.MaxLength = UShort();
					// The collation bytes are skipped, and VarChar and Char text is later decoded
					// as code page 1252 (or UTF-8 where the runtime lacks it) whatever the client
					// sent, whereas SQL Server decodes by that collation.
					Bytes(5);
					break;
				case TdsType.VarBinary:
				case TdsType.Binary:
					parameter.MaxLength = UShort();
					break;
				case TdsType.NText:
				case TdsType.Text:
					parameter.MaxLength = (int)UInt();
					Bytes(5);
					break;
				case TdsType.Image:
					parameter.MaxLength = (int)UInt();
					break;
				case TdsType.Xml:
					// Any XML schema collection names are read and thrown away, whereas SQL Server
					// would check the value against that schema.
					if (Byte() != 0)
					{
						Unicode(Byte());
						Unicode(Byte());
						Unicode(UShort());
					}
					parameter.MaxLength = 0xFFFF;
					break;
				case TdsType.TinyInt:
				case TdsType.Bit:
					parameter.MaxLength = 1;
					break;
				case TdsType.SmallInt:
					parameter.MaxLength = 2;
					break;
				case TdsType.Int:
					parameter.MaxLength = 4;
					break;
				case TdsType.BigInt:
				case TdsType.Float:
				case TdsType.DateTime:
					parameter.MaxLength = 8;
					break;
				default:
					// Types outside this list, such as date, time, datetime2 or money, are refused
					// with this error, whereas SQL Server takes them as parameters.
					throw new TSqlException(8016, "Parameter " + parameter.Name + " has a type this server does not take: 0x" + parameter.Type.ToString("X2"));
			}
			parameter.TypeInfo = new byte[m_Position - typeStart];
			Array.Copy(m_Data, typeStart, parameter.TypeInfo, 0, parameter.TypeInfo.Length);
			parameter.Value = Value(parameter);
			byte nullable = NullableType(parameter.Type);
			if (nullable != parameter.Type)
			{
				// An output value is sent back with this TYPE_INFO; the nullable form carries a length.
				parameter.Type = nullable;
				parameter.TypeInfo = new byte[] { nullable, (byte)parameter.MaxLength };
			}
			return parameter;
		}

		private object Value(RpcParameter parameter)
		{
			int length;
			switch (parameter.Type)
			{
				case TdsType.TinyInt:
				case TdsType.Bit:
				case TdsType.SmallInt:
				case TdsType.Int:
				case TdsType.BigInt:
				case TdsType.Float:
				case TdsType.DateTime:
					return Fixed(NullableType(parameter.Type), parameter.MaxLength, 0);
				case TdsType.IntN:
				case TdsType.BitN:
				case TdsType.FloatN:
				case TdsType.DateTimeN:
				case TdsType.Guid:
				case TdsType.DecimalN:
				case TdsType.NumericN:
					length = Byte();
					return length == 0 ? null : Fixed(parameter.Type, length, parameter.Scale);
				case TdsType.NText:
				case TdsType.Text:
				case TdsType.Image:
					uint longLength = UInt();
					return longLength == 0xFFFFFFFF ? null : Decode(parameter.Type, Bytes((int)longLength));
				case TdsType.Xml:
					return Decode(TdsType.NVarChar, Plp());
				default:
					if (parameter.MaxLength == 0xFFFF)
						return Decode(parameter.Type, Plp());
					length = UShort();
					return length == 0xFFFF ? null : Decode(parameter.Type, Bytes(length));
			}
		}

		/// <summary>The nullable (length-prefixed) form of a fixed-length type; other types as they are.</summary>
		private static byte NullableType(byte type)
		{
			switch (type)
			{
				case TdsType.TinyInt:
				case TdsType.SmallInt:
				case TdsType.Int:
				case TdsType.BigInt:
					return TdsType.IntN;
				case TdsType.Bit:
					return TdsType.BitN;
				case TdsType.Float:
					return TdsType.FloatN;
				case TdsType.DateTime:
					return TdsType.DateTimeN;
				default:
					return type;
			}
		}

		private object Fixed(byte type, int length, byte scale)
		{
			byte[] bytes = Bytes(length);
			switch (type)
			{
				case TdsType.BitN:
					return bytes[0] != 0;
				case TdsType.FloatN:
					return length == 4 ? (double)BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
				case TdsType.DateTimeN:
					if (length == 4)
						return TdsType.Epoch.AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2));
					return TdsType.Epoch.AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0);
				case TdsType.Guid:
					return new Guid(bytes);
				case TdsType.DecimalN:
				case TdsType.NumericN:
					int[] bits = new int[4];
					for (int i = 0; i < 3 && 1 + i * 4 < length; i++)
						bits[i] = BitConverter.ToInt32(bytes, 1 + i * 4);
					return new decimal(bits[0], bits[1], bits[2], bytes[0] == 0, scale);
				default:
					long value = 0;
					for (int i = length - 1; i >= 0; i--)
						value = value << 8 | bytes[i];
					if (length == 2)
						return (long)(short)value;
					if (length == 4)
						return (long)(int)value;
					return value;
			}
		}

		private byte[] Plp()
		{
			ulong total = BitConverter.ToUInt64(m_Data, m_Position);
			m_Position += 8;
			if (total == ulong.MaxValue)
				return null;
			MemoryStream data = new MemoryStream();
			uint chunk;
			while ((chunk = UInt()) != 0)
				data.Write(Bytes((int)chunk), 0, (int)chunk);
			return data.ToArray();
		}

		private static object Decode(byte type, byte[] bytes)
		{
			if (bytes == null)
				return null;
			switch (type)
			{
				case TdsType.NVarChar:
				case TdsType.NChar:
				case TdsType.NText:
					return Encoding.Unicode.GetString(bytes);
				case TdsType.VarChar:
				case TdsType.Char:
				case TdsType.Text:
					return TdsType.CodePage().GetString(bytes);
				default:
					return bytes;
			}
		}
	}

	/// <summary>Builds a reply: tokens with little-endian fields.</summary>
	public class TokenWriter
	{
		private readonly MemoryStream m_Data = new MemoryStream();

		public int Length
		{
			get { return (int)m_Data.Length; }
		}

		public byte[] ToArray()
		{
			return m_Data.ToArray();
		}

		public void Byte(byte value)
		{
			m_Data.WriteByte(value);
		}

		public void Bytes(byte[] bytes)
		{
			m_Data.Write(bytes, 0, bytes.Length);
		}

		public void UShort(int value)
		{
			Bytes(BitConverter.GetBytes((ushort)value));
		}

		public void UShortBE(int value)
		{
			Byte((byte)(value >> 8));
			Byte((byte)value);
		}

		public void Int(int value)
		{
			Bytes(BitConverter.GetBytes(value));
		}

		public void BVarChar(string text)
		{
			Byte((byte)text.Length);
			Bytes(Encoding.Unicode.GetBytes(text));
		}

		public void UsVarChar(string text)
		{
			UShort(text.Length);
			Bytes(Encoding.Unicode.GetBytes(text));
		}

		public void Done(byte token, int status, int command, long rows)
		{
			Byte(token);
			UShort(status);
			UShort(command);
			Bytes(BitConverter.GetBytes(rows));
		}

		public void Error(int number, string message, byte severity = 16)
		{
			TokenWriter error = new TokenWriter();
			error.Int(number);
			error.Byte(1);
			error.Byte(severity);
			error.UsVarChar(message);
			error.BVarChar("SqlServerStandIn");
			error.BVarChar("");
			error.Int(1);
			Byte(0xAA);
			UShort(error.Length);
			Bytes(error.ToArray());
		}

		public void EnvChange(byte type, string newValue, string oldValue)
		{
			TokenWriter change = new TokenWriter();
			change.Byte(type);
			change.BVarChar(newValue);
			change.BVarChar(oldValue);
			Byte(0xE3);
			UShort(change.Length);
			Bytes(change.ToArray());
		}

		public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
		{
			Byte(0xE3);
			UShort(3 + newValue.Length + oldValue.Length);
			Byte(type);
			Byte((byte)newValue.Length);
			Bytes(newValue);
			Byte((byte)oldValue.Length);
			Bytes(oldValue);
		}

		/// <summary>The TYPE_INFO this server uses for a result column of the type.</summary>
		public void TypeInfo(byte type)
		{
			switch (type)
			{
				case TdsType.BigIntN:
					Byte(TdsType.IntN);
					Byte(8);
					break;
				case TdsType.IntN:
					Byte(TdsType.IntN);
					Byte(4);
					break;
				case TdsType.FloatN:
					Byte(TdsType.FloatN);
					Byte(8);
					break;
				case TdsType.VarBinary:
					Byte(TdsType.VarBinary);
					UShort(0xFFFF);
					break;
				case TdsType.NText:
					Byte(TdsType.NText);
					Int(int.MaxValue);
					Bytes(TdsType.Collation);
					Byte(1);
					UsVarChar("result");
					break;
				case TdsType.Xml:
					Byte(TdsType.Xml);
					Byte(0);
					break;
				// Any other type, including dates, bits and the fixed-length integer codes, is
				// declared as nvarchar(max), unlike SQL Server, which describes each column by its
				// real type.
				default:
					Byte(TdsType.NVarChar);
					UShort(0xFFFF);
					Bytes(TdsType.Collation);
					break;
			}
		}

		/// <summary>A value of the type; maxLength is the declared size (0xFFFF for MAX).</summary>
		public void Value(byte type, int maxLength, object value)
		{
			bool lengthPrefixed = type == TdsType.IntN || type == TdsType.BigIntN || type == TdsType.BitN || type == TdsType.FloatN
				|| type == TdsType.DateTimeN || type == TdsType.NText || type == TdsType.Text || type == TdsType.Image;
			if (lengthPrefixed && value == null)
			{
				Byte(0);
				return;
			}
			switch (type)
			{
				case TdsType.IntN:
				case TdsType.BigIntN:
					int size = type == TdsType.BigIntN ? 8 : maxLength == 0xFFFF ? 4 : maxLength;
					long number = Convert.ToInt64(value);
					Byte((byte)size);
					for (int i = 0; i < size; i++)
						Byte((byte)(number >> (8 * i)));
					return;
				case TdsType.BitN:
					Byte(1);
					Byte((byte)(Convert.ToBoolean(value) ? 1 : 0));
					return;
				case TdsType.FloatN:
					Byte(8);
					Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
					return;
				case TdsType.DateTimeN:
					TimeSpan since = Convert.ToDateTime(value) - TdsType.Epoch;
					Byte(8);
					Int(since.Days);
					Int((int)Math.Round((since - TimeSpan.FromDays(since.Days)).TotalMilliseconds * 0.3));
					return;
				case TdsType.NText:
				case TdsType.Text:
				case TdsType.Image:
					byte[] text = Encode(type, value);
					// A text, ntext or image value goes out with an all-zero text pointer and
					// timestamp, where SQL Server sends real ones.
					Byte(16);
					Bytes(new byte[16]);
					Bytes(new byte[8]);
					Int(text.Length);
					Bytes(text);
					return;
				case TdsType.Xml:
					Plp(value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value)));
					return;
				case TdsType.NVarChar:
				case TdsType.NChar:
				case TdsType.VarChar:
				case TdsType.Char:
				case TdsType.VarBinary:
				case TdsType.Binary:
					byte[] bytes = value == null ? null : Encode(type, value);
					if (maxLength == 0xFFFF)
					{
						Plp(bytes);
						return;
					}
					if (bytes == null)
					{
						UShort(0xFFFF);
						return;
					}
					UShort(bytes.Length);
					Bytes(bytes);
					return;
				default:
					throw new TSqlException(8016, "This server cannot send a value of type 0x" + type.ToString("X2"));
			}
		}

		private static byte[] Encode(byte type, object value)
		{
			if (value is byte[])
				return (byte[])value;
			string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			if (type == TdsType.VarChar || type == TdsType.Char || type == TdsType.Text)
				return TdsType.CodePage().GetBytes(text);
			return Encoding.Unicode.GetBytes(text);
		}

		private void Plp(byte[] bytes)
		{
			if (bytes == null)
			{
				Bytes(BitConverter.GetBytes(ulong.MaxValue));
				return;
			}
			Bytes(BitConverter.GetBytes((ulong)bytes.Length));
			if (bytes.Length > 0)
			{
				Int(bytes.Length);
				Bytes(bytes);
			}
			Int(0);
		}
	}
}
