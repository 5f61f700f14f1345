// Stand-in for WMI (System.Management), which Mono does not implement. It answers the one query
// EvriDor sends, "SELECT IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'",
// from this machine's network interfaces that are up (the loopback left out, as WMI does).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace System.Management
{
	internal class ManagementObjectSearcher : IDisposable
	{
		private const string IPAddressQuery = "SELECT IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'";
		private string m_szQuery;

		public ManagementObjectSearcher(string szQuery)
		{
			m_szQuery = szQuery;
		}

		public ManagementObjectCollection Get()
		{
			// Any other WQL query throws here, where System.Management runs it.
			if (string.Compare(m_szQuery.Trim(), IPAddressQuery, StringComparison.OrdinalIgnoreCase) != 0)
			{
				throw new NotSupportedException("Only the network adapter address query is served: " + m_szQuery);
			}
			List<ManagementObject> adapters = new List<ManagementObject>();
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
				{
					continue;
				}
				List<string> addresses = new List<string>();
				foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
				{
					addresses.Add(address.Address.ToString());
				}
				if (addresses.Count > 0)
				{
					adapters.Add(new ManagementObject(addresses.ToArray()));
				}
			}
			return new ManagementObjectCollection(adapters);
		}

		public void Dispose()
		{
		}
	}

	internal class ManagementObjectCollection : IEnumerable, IDisposable
	{
		private List<ManagementObject> m_Objects;

		public ManagementObjectCollection(List<ManagementObject> objects)
		{
			m_Objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return m_Objects.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	internal class ManagementObject
	{
		private string[] m_IPAddress;

		public ManagementObject(string[] ipAddress)
		{
			m_IPAddress = ipAddress;
		}

		public object this[string szProperty]
		{
			get
			{
				if (szProperty != "IPAddress")
				{
					// Other property names throw here, where a real WMI object serves every
					// property of its class.
					throw new NotSupportedException("Only IPAddress is served: " + szProperty);
				}
				return m_IPAddress;
			}
		}
	}
}
