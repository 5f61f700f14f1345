/*
 * Extends SmtpClient so that, on construction, its private localHostName field is set through
 * reflection to this machine's fully qualified name, built from the host and domain names. When
 * either name is empty, the default is kept.
 */
using System;
using System.Net.Mail;
using System.Reflection;
using System.Net.NetworkInformation;

namespace EvriDor
{
	/// <summary>
	/// Description of SMTPHelper.
	/// </summary>
	public class SmtpClientEx : SmtpClient
	{
		public SmtpClientEx(string host, int port)
			: base(host, port)
		{
			Initialize();
		}

		public SmtpClientEx(string host)
			: base(host)
		{
			Initialize();
		}

		public SmtpClientEx()
		{
			Initialize();
		}

		private void Initialize()
		{
			IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

			if (false == String.IsNullOrEmpty(properties.HostName)
			 && false == String.IsNullOrEmpty(properties.DomainName))
			{
				if (properties.HostName.Contains(properties.DomainName))
				{
					// This part is for windows 2008 (windows 2003 host name itself contain domain name)
					LocalHostName = properties.HostName;
				}
				else
				{
					// For host "mail01" and domain "example.org" the result is
					// "mail01.example.org". Contains is a substring test, not a suffix test.
					LocalHostName = properties.HostName + "." + properties.DomainName;
				}
			}
		}

		/// <summary>
		/// This is looked up once for the type. When SmtpClient has no such instance field, it is
		/// null, so the getter returns null and the setter only validates.
		/// </summary>
		private static readonly FieldInfo localHostName = GetLocalHostNameField();

		public string LocalHostName
		{
			get
			{
				if (null == localHostName)
				{
					return (null);
				}
				return ((string)localHostName.GetValue(this));
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("value");
				}
				if (null != localHostName)
				{
					localHostName.SetValue(this, value);
				}
			}
		}

		private static FieldInfo GetLocalHostNameField()
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			return (typeof(SmtpClient).GetField("localHostName", flags));
		}
	}
}
