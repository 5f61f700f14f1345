// Stand-in for SQL Server on the wire: a plain TDS 7.4 server on a loopback port, for the managed
// SqlClient that EvriDor uses. It answers PRELOGIN without encryption, accepts LOGIN7 for the one
// login it was started with, runs SQL batches, stored-procedure RPCs (and sp_executesql) on
// TSqlEngine, and honours begin, commit and rollback transaction-manager requests. Own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	/// <summary>
	/// Both strings compare case-sensitively here, while SQL Server matches login names under the
	/// server collation, which by default ignores case; passwords are case-sensitive in both.
	/// </summary>
	public class TdsServer : IDisposable
	{
		private const byte PacketSqlBatch = 0x01;
		private const byte PacketRpc = 0x03;
		private const byte PacketReply = 0x04;
		private const byte PacketTransaction = 0x0E;
		private const byte PacketLogin7 = 0x10;
		private const byte PacketPrelogin = 0x12;
		private const int PacketSize = 4096;

		private readonly TcpListener m_Listener;
		private readonly string m_User;
		private readonly string m_Password;
		private readonly TSqlEngine m_Engine;
		private volatile bool m_Stopped;

		public int Port
		{
			get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// Listens on 127.0.0.1:port (0 takes a free port) for the one login user/password, on the
		/// SQLite file, after running the T-SQL schema script on it.
		/// </summary>
		public TdsServer(int port, string szUser, string szPassword, string szDatabaseFile, string szSchemaScript)
		{
			m_User = szUser;
			m_Password = szPassword;
			m_Engine = new TSqlEngine(szDatabaseFile);
			if (szSchemaScript != null)
				m_Engine.RunScript(szSchemaScript);
			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_Listener.Start();
			Thread accept = new Thread(AcceptLoop);
			accept.IsBackground = true;
			accept.Start();
		}

		public void Dispose()
		{
			m_Stopped = true;
			m_Listener.Stop();
		}

		private void AcceptLoop()
		{
			while (!m_Stopped)
			{
				TcpClient client;
				try
				{
					client = m_Listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				Thread session = new Thread(() => Serve(client));
				session.IsBackground = true;
				session.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			SqliteConnection connection = null;
			SqliteTransaction transaction = null;
			long transactionId = 0;
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					byte type;
					byte[] message;
					while ((message = ReadMessage(stream, out type)) != null)
					{
						TokenWriter reply = new TokenWriter();
						switch (type)
						{
							case PacketPrelogin:
								WritePreloginReply(reply);
								break;
							case PacketLogin7:
								if (Login(message, reply))
									connection = m_Engine.OpenConnection();
								break;
							case PacketSqlBatch:
								if (connection == null)
									return;
								RunBatch(connection, message, reply);
								break;
							case PacketRpc:
								if (connection == null)
									return;
								RunRpc(connection, message, reply);
								break;
							case PacketTransaction:
								if (connection == null)
									return;
								RunTransactionRequest(connection, message, reply, ref transaction, ref transactionId);
								break;
							default:
								reply.Error(16, "Unsupported TDS packet type " + type);
								reply.Done(0xFD, 0x0002, 0, 0);
								break;
						}
						WriteMessage(stream, PacketReply, reply.ToArray());
					}
				}
			}
			catch (IOException)
			{
			}
			catch (SocketException)
			{
			}
			finally
			{
				if (transaction != null)
					transaction.Dispose();
				if (connection != null)
					connection.Dispose();
			}
		}

		#region Packets
		/// <summary>Reads packets up to the one marked end of message; null when the peer closed.</summary>
		private static byte[] ReadMessage(Stream stream, out byte type)
		{
			MemoryStream message = new MemoryStream();
			type = 0;
			while (true)
			{
				byte[] header = ReadExactly(stream, 8);
				if (header == null)
					return null;
				type = header[0];
				int length = header[2] << 8 | header[3];
				byte[] body = ReadExactly(stream, length - 8);
				if (body == null)
					return null;
				message.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private static byte[] ReadExactly(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
					return null;
				read += n;
			}
			return buffer;
		}

		private static void WriteMessage(Stream stream, byte type, byte[] data)
		{
			int offset = 0;
			byte packetId = 1;
			do
			{
				int chunk = Math.Min(PacketSize - 8, data.Length - offset);
				bool last = offset + chunk >= data.Length;
				byte[] packet = new byte[chunk + 8];
				packet[0] = type;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)(packet.Length >> 8);
				packet[3] = (byte)packet.Length;
				packet[6] = packetId++;
				Array.Copy(data, offset, packet, 8, chunk);
				stream.Write(packet, 0, packet.Length);
				offset += chunk;
			} while (offset < data.Length);
			stream.Flush();
		}
		#endregion

		#region Login
		private static void WritePreloginReply(TokenWriter reply)
		{
			// Options: VERSION (6 bytes), ENCRYPTION (1: not supported), INSTOPT (1), THREADID (0), MARS (1).
			byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			byte[] tokens = { 0, 1, 2, 3, 4 };
			int offset = tokens.Length * 5 + 1;
			for (int i = 0; i < tokens.Length; i++)
			{
				reply.Byte(tokens[i]);
				reply.UShortBE(offset);
				reply.UShortBE(values[i].Length);
				offset += values[i].Length;
			}
			reply.Byte(0xFF);
			foreach (byte[] value in values)
				reply.Bytes(value);
		}

		private bool Login(byte[] message, TokenWriter reply)
		{
			string user = LoginString(message, 40);
			string password = LoginPassword(message, 44);
			string database = LoginString(message, 68);
			if (user != m_User || password != m_Password)
			{
				reply.Error(18456, "Login failed for user '" + user + "'.", 14);
				reply.Done(0xFD, 0x0002, 0, 0);
				return false;
			}
			// The database the client asks for is reported as current with no check that it
			// exists, whereas SQL Server refuses a login to a database that does not exist.
			reply.EnvChange(1, database, "master");
			reply.EnvChangeBytes(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[0]);
			reply.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
			TokenWriter ack = new TokenWriter();
			ack.Byte(1);
			ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			ack.BVarChar("Microsoft SQL Server");
			ack.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
			reply.Byte(0xAD);
			reply.UShort(ack.Length);
			reply.Bytes(ack.ToArray());
			reply.Done(0xFD, 0, 0, 0);
			return true;
		}

		private static string LoginString(byte[] message, int position)
		{
			int offset = BitConverter.ToUInt16(message, position);
			int length = BitConverter.ToUInt16(message, position + 2);
			return Encoding.Unicode.GetString(message, offset, length * 2);
		}

		/// <summary>LOGIN7 sends the password with each byte's nibbles swapped and XORed with 0xA5.</summary>
		private static string LoginPassword(byte[] message, int position)
		{
			int offset = BitConverter.ToUInt16(message, position);
			int length = BitConverter.ToUInt16(message, position + 2);
			byte[] bytes = new byte[length * 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				int b = message[offset + i] ^ 0xA5;
				bytes[i] = (byte)((b & 0x0F) << 4 | (b & 0xF0) >> 4);
			}
			return Encoding.Unicode.GetString(bytes);
		}
		#endregion

		#region Requests
		private static int SkipAllHeaders(byte[] message)
		{
			return (int)BitConverter.ToUInt32(message, 0);
		}

		private void RunBatch(SqliteConnection connection, byte[] message, TokenWriter reply)
		{
			int start = SkipAllHeaders(message);
			string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
			try
			{
				ExecutionResult result = m_Engine.ExecuteBatch(connection, sql, new Dictionary<string, object>());
				WriteItems(reply, result, 0xFD);
				reply.Done(0xFD, 0, 0, 0);
			}
			catch (Exception ex)
			{
				// Results of statements that ran before the failure are not sent, only the error,
				// whereas SQL Server streams each finished statement's results before the error of
				// the one that fails at run time.
				WriteException(reply, ex, 0xFD);
			}
		}

		private void RunRpc(SqliteConnection connection, byte[] message, TokenWriter reply)
		{
			TdsReader reader = new TdsReader(message, SkipAllHeaders(message));
			string name;
			int nameLength = reader.UShort();
			if (nameLength == 0xFFFF)
			{
				int procId = reader.UShort();
				name = procId == 10 ? "sp_executesql" : "#" + procId;
			}
			else
				name = reader.Unicode(nameLength);
			reader.UShort();

			List<RpcParameter> parameters = new List<RpcParameter>();
			while (!reader.AtEnd)
				parameters.Add(reader.Parameter());

			try
			{
				Dictionary<string, object> arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				ExecutionResult result;
				if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
				{
					for (int i = 2; i < parameters.Count; i++)
						arguments[parameters[i].Name] = parameters[i].Value;
					result = m_Engine.ExecuteBatch(connection, (string)parameters[0].Value, arguments);
					foreach (KeyValuePair<string, object> argument in arguments)
						result.Variables[argument.Key] = argument.Value;
				}
				else
				{
					for (int i = 0; i < parameters.Count; i++)
						arguments[parameters[i].Name] = parameters[i].Value;
					result = m_Engine.ExecuteProcedure(connection, name, arguments);
				}
				WriteItems(reply, result, 0xFF);
				if (result.ReturnStatus != null)
				{
					reply.Byte(0x79);
					reply.Int(result.ReturnStatus.Value);
				}
				for (int i = 0; i < parameters.Count; i++)
				{
					if (!parameters[i].IsOutput)
						continue;
					object value;
					result.Variables.TryGetValue(parameters[i].Name, out value);
					reply.Byte(0xAC);
					reply.UShort(i);
					reply.BVarChar(parameters[i].Name);
					reply.Byte(0x01);
					reply.Int(0);
					reply.UShort(0x0001);
					reply.Bytes(parameters[i].TypeInfo);
					reply.Value(parameters[i].Type, parameters[i].MaxLength, value);
				}
				reply.Done(0xFE, 0, 0, 0);
			}
			catch (Exception ex)
			{
				WriteException(reply, ex, 0xFE);
			}
		}

		private static void RunTransactionRequest(SqliteConnection connection, byte[] message, TokenWriter reply, ref SqliteTransaction transaction, ref long transactionId)
		{
			int start = SkipAllHeaders(message);
			int request = BitConverter.ToUInt16(message, start);
			byte[] descriptor = BitConverter.GetBytes(transactionId);
			try
			{
				switch (request)
				{
					case 5:
						transaction = connection.BeginTransaction();
						transactionId = DateTime.UtcNow.Ticks;
						reply.EnvChangeBytes(8, BitConverter.GetBytes(transactionId), new byte[0]);
						break;
					case 7:
					case 8:
						if (transaction == null)
							throw new TSqlException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
						if (request == 7)
							transaction.Commit();
						else
							transaction.Rollback();
						transaction.Dispose();
						transaction = null;
						reply.EnvChangeBytes((byte)(request == 7 ? 9 : 10), new byte[0], descriptor);
						break;
					default:
						throw new TSqlException(16, "Unsupported transaction request " + request);
				}
				reply.Done(0xFD, 0, 0, 0);
			}
			catch (Exception ex)
			{
				WriteException(reply, ex, 0xFD);
			}
		}

		private static void WriteException(TokenWriter reply, Exception ex, byte doneToken)
		{
			TSqlException sqlError = ex as TSqlException;
			reply.Error(sqlError != null ? sqlError.Number : 50000, ex.Message);
			reply.Done(doneToken, 0x0002, 0, 0);
		}

		/// <summary>Result sets as COLMETADATA and ROW tokens, each statement closed by a DONE.</summary>
		private static void WriteItems(TokenWriter reply, ExecutionResult result, byte doneToken)
		{
			foreach (object item in result.Items)
			{
				ResultSet set = item as ResultSet;
				if (set == null)
				{
					reply.Done(doneToken == 0xFD ? (byte)0xFD : (byte)0xFF, 0x0011, 0xC3, (int)item);
					continue;
				}
				byte[] types = new byte[set.Names.Count];
				reply.Byte(0x81);
				reply.UShort(set.Names.Count);
				for (int i = 0; i < set.Names.Count; i++)
				{
					types[i] = ColumnType(set, i);
					reply.Int(0);
					reply.UShort(0x0001);
					reply.TypeInfo(types[i]);
					reply.BVarChar(set.Names[i]);
				}
				foreach (object[] row in set.Rows)
				{
					reply.Byte(0xD1);
					for (int i = 0; i < row.Length; i++)
						reply.Value(types[i], 0xFFFF, row[i]);
				}
				reply.Done(doneToken == 0xFD ? (byte)0xFD : (byte)0xFF, 0x0011, 0xC1, set.Rows.Count);
			}
		}

		/// <summary>
		/// The TDS type of a column: from its declared type where it has one, else from its values.
		/// </summary>
		private static byte ColumnType(ResultSet set, int column)
		{
			string declared = set.DeclaredTypes[column].ToUpperInvariant();
			if (declared.Contains("NTEXT"))
				return TdsType.NText;
			if (declared.Contains("XML"))
				return TdsType.Xml;
			if (declared.Contains("BIGINT"))
				return TdsType.BigIntN;
			// A BIT column goes out as an integer here, so the client reads a number where SQL
			// Server would send bit and the client would read a bool; an INT column whose values
			// pass the int range goes out as bigint, while SQL Server types a column by its
			// declaration alone.
			if (declared.Contains("INT") || declared == "BIT")
				return FitsInt(set, column) ? TdsType.IntN : TdsType.BigIntN;
			if (declared.Contains("BINARY") || declared.Contains("BLOB") || declared.Contains("IMAGE"))
				return TdsType.VarBinary;
			if (declared.Contains("FLOAT") || declared.Contains("REAL") || declared.Contains("DOUBLE"))
				return TdsType.FloatN;
			// Any other declared type, such as DATETIME or DECIMAL, reaches the client as nvarchar
			// text, unlike SQL Server, which sends the column's own type.
			if (declared.Length > 0)
				return TdsType.NVarChar;
			byte type = 0;
			foreach (object[] row in set.Rows)
			{
				object value = row[column];
				if (value == null)
					continue;
				byte valueType = value is long || value is int ? TdsType.IntN : value is double ? TdsType.FloatN : value is byte[] ? TdsType.VarBinary : TdsType.NVarChar;
				if (type != 0 && type != valueType)
					return TdsType.NVarChar;
				type = valueType;
			}
			if (type == TdsType.IntN && !FitsInt(set, column))
				return TdsType.BigIntN;
			return type == 0 ? TdsType.NVarChar : type;
		}

		private static bool FitsInt(ResultSet set, int column)
		{
			foreach (object[] row in set.Rows)
			{
				object value = row[column];
				if ((value is long || value is int) && (Convert.ToInt64(value) > int.MaxValue || Convert.ToInt64(value) < int.MinValue))
					return false;
			}
			return true;
		}
		#endregion
	}
}
