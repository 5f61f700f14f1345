// Stand-in for the outside Heijden DNS resolver: the members CHCMailSender and DnsMx call,
// asking a DNS server over UDP for real. Own code.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Heijden.DNS
{
	public enum QType : ushort
	{
		A = 1,
		MX = 15,
		AAAA = 28
	}

	public enum QClass : ushort
	{
		IN = 1
	}

	/// <summary>
	/// The twelve header bytes of a DNS message.
	/// </summary>
	public class Header
	{
		public ushort ID;
		public ushort Flags;
		public ushort QDCOUNT;
		public ushort ANCOUNT;
		public ushort NSCOUNT;
		public ushort ARCOUNT;

		public Header(RecordReader rr)
		{
			ID = rr.ReadShort();
			Flags = rr.ReadShort();
			QDCOUNT = rr.ReadShort();
			ANCOUNT = rr.ReadShort();
			NSCOUNT = rr.ReadShort();
			ARCOUNT = rr.ReadShort();
		}

		/// <summary>The response code, in the low four bits of the flags.</summary>
		public int RCODE
		{
			get { return Flags & 0x0F; }
		}
	}

	/// <summary>
	/// A reply: its header and answer records. Error is empty for a
	/// usable reply, else it says what went wrong.
	/// </summary>
	public class Response
	{
		private static readonly string[] RCodeNames = { "", "Format error", "Server failure", "Name error", "Not implemented", "Refused" };

		public Header header;
		public List<AnswerRR> Answers = new List<AnswerRR>();
		public string Error = "";

		public Response(byte[] data)
		{
			RecordReader rr = new RecordReader(data);
			header = new Header(rr);
			for (int i = 0; i < header.QDCOUNT; i++)
			{
				rr.ReadDomainName();
				rr.ReadInt();
			}
			for (int i = 0; i < header.ANCOUNT; i++)
				Answers.Add(new AnswerRR(rr));
			if (header.RCODE != 0)
				Error = header.RCODE < RCodeNames.Length ? RCodeNames[header.RCODE] : "Error " + header.RCODE;
		}

		public Response(string szError)
		{
			Error = szError;
		}
	}

	/// <summary>
	/// Asks one DNS server (TransportType is System.Net's; only Udp is served): each query is sent up to Retries times, each try waiting TimeOut
	/// milliseconds for the reply with the query's id.
	/// </summary>
	public class Resolver
	{
		private IPEndPoint m_DnsServer;
		private Dictionary<string, Response> m_Cache = new Dictionary<string, Response>();
		private static readonly Random m_Random = new Random();

		public bool Recursion = true;
		public bool UseCache = true;
		public int TimeOut = 1000;
		public int Retries = 3;
		public TransportType TransportType = TransportType.Udp;

		public Resolver(string szDnsServer)
		{
			DnsServer = szDnsServer;
		}

		/// <summary>
		/// An address or a host name, with an optional ":port" (53 when none is given).
		/// </summary>
		public string DnsServer
		{
			get { return m_DnsServer.ToString(); }
			set
			{
				int port = 53;
				string host = value;
				int colon = value.LastIndexOf(':');
				if (colon > 0 && value.IndexOf(':') == colon)
				{
					host = value.Substring(0, colon);
					port = int.Parse(value.Substring(colon + 1));
				}
				IPAddress address;
				if (!IPAddress.TryParse(host, out address))
					address = Dns.GetHostAddresses(host)[0];
				m_DnsServer = new IPEndPoint(address, port);
				m_Cache.Clear();
			}
		}

		public Response Query(string name, QType qtype, QClass qclass)
		{
			string key = name.TrimEnd('.').ToLowerInvariant() + "/" + qtype + "/" + qclass;
			Response cached;
			if (UseCache && m_Cache.TryGetValue(key, out cached))
				return cached;
			if (TransportType != TransportType.Udp)
				return new Response("Only UDP transport is served");

			ushort id;
			lock (m_Random)
				id = (ushort)m_Random.Next(1, 65535);
			byte[] request = MakeQuery(id, name, qtype, qclass);
			string error = "Timeout Error";
			using (Socket socket = new Socket(m_DnsServer.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
			{
				socket.ReceiveTimeout = TimeOut;
				for (int attempt = 0; attempt < Math.Max(1, Retries); attempt++)
				{
					try
					{
						socket.SendTo(request, m_DnsServer);
						byte[] buffer = new byte[4096];
						while (true)
						{
							EndPoint from = new IPEndPoint(m_DnsServer.Address, 0);
							int received = socket.ReceiveFrom(buffer, ref from);
							if (received < 12 || (buffer[0] << 8 | buffer[1]) != id)
								continue;
							byte[] reply = new byte[received];
							Array.Copy(buffer, reply, received);
							Response response = new Response(reply);
							if (UseCache && response.Error == "")
								m_Cache[key] = response;
							return response;
						}
					}
					catch (SocketException ex)
					{
						error = ex.SocketErrorCode == SocketError.TimedOut ? "Timeout Error" : ex.Message;
					}
				}
			}
			return new Response(error);
		}

		private byte[] MakeQuery(ushort id, string name, QType qtype, QClass qclass)
		{
			List<byte> data = new List<byte>();
			data.Add((byte)(id >> 8));
			data.Add((byte)id);
			data.Add((byte)(Recursion ? 0x01 : 0x00));
			data.Add(0);
			data.AddRange(new byte[] { 0, 1, 0, 0, 0, 0, 0, 0 });
			foreach (string label in name.TrimEnd('.').Split('.'))
			{
				byte[] bytes = Encoding.ASCII.GetBytes(label);
				data.Add((byte)bytes.Length);
				data.AddRange(bytes);
			}
			data.Add(0);
			data.Add((byte)((ushort)qtype >> 8));
			data.Add((byte)qtype);
			data.Add((byte)((ushort)qclass >> 8));
			data.Add((byte)qclass);
			return data.ToArray();
		}
	}
}
