using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Heijden.DNS;

namespace EvriDor
{
	/// <summary>
	/// Looks up a domain's mail exchangers with the DNS servers this machine is configured with.
	/// </summary>
	public class DnsMx
	{
		/// <summary>
		/// Returns the exchanger names, lowest preference first, from the first configured DNS
		/// server that answers; an empty array when none answers or the domain has no MX records.
		/// </summary>
		public static string[] GetMXRecords(string szDomain)
		{
			List<RecordMX> records = new List<RecordMX>();
			foreach (IPAddress dnsServer in GetDnsServers())
			{
				try
				{
					Resolver resolver = new Resolver(dnsServer.ToString());
					Response response = resolver.Query(szDomain, QType.MX, QClass.IN);
					if (response.Error != "")
					{
						continue;
					}
					foreach (AnswerRR answer in response.Answers)
					{
						RecordMX mx = answer.RECORD as RecordMX;
						if (mx != null)
						{
							records.Add(mx);
						}
					}
					break;
				}
				catch (Exception)
				{
				}
			}
			records.Sort();
			return records.ConvertAll(mx => mx.EXCHANGE.TrimEnd('.')).ToArray();
		}

		private static List<IPAddress> GetDnsServers()
		{
			List<IPAddress> servers = new List<IPAddress>();
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (IPAddress address in adapter.GetIPProperties().DnsAddresses)
				{
					if (!servers.Contains(address))
					{
						servers.Add(address);
					}
				}
			}
			return servers;
		}
	}
}
