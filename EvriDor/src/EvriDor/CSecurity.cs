/*
 * Checks a caller against two conditions. First, an optional server address must equal a ServerIP
 * value stored in one of the subkeys of SOFTWARE\EvriDor\Servers. Second, a code string must start
 * with a given name and end in seven digits that pass a modulus test. Authenticate runs both
 * checks and signals failure only by throwing.
 */
using System;
using Microsoft.Win32;

namespace EvriDor
{
	public class CSecurity
	{
		private int m_nMod;
		private int m_nResult;
		
		public CSecurity()
		{
		}
		private bool AuthenticateServer(string szServerIP)
		{
			bool bAuthenticateServerIP=false;
			try
			{
				RegistryKey KeyLocalMachine, Subkey, ServerPath;
				string[] szServerNames;

				KeyLocalMachine = Registry.LocalMachine;
				Subkey = KeyLocalMachine.OpenSubKey(@"SOFTWARE\EvriDor\Servers",true);
				szServerNames = Subkey.GetSubKeyNames();
				string szCurrentServerIP;
				for(int i=0;i<szServerNames.Length;i++)
				{
					ServerPath = Subkey.OpenSubKey(szServerNames[i]);
					szCurrentServerIP = (string)ServerPath.GetValue("ServerIP","");

					// The loop keeps scanning after a match; one matching subkey anywhere is
					// enough. Any registry failure makes the result false.
					if(szCurrentServerIP.CompareTo(szServerIP) == 0)
					{
						bAuthenticateServerIP = true;
					}
					ServerPath.Close();
				}
			
				Subkey.Close();
				KeyLocalMachine.Close();
				
			}
			catch(Exception)
			{
				bAuthenticateServerIP = false;
			}
			return bAuthenticateServerIP;
		}

		public void Authenticate(Object obj1, string szStr1 ,string szStr2)
		{
			try
			{
				if(obj1!=null)
				{
					if(!AuthenticateServer(obj1.ToString()))
					{
						throw new Exception("EvriDor components are not allowed to response outside to their scope.");
					}
				}

				if(!AuthNum(szStr1,szStr2 ))
				{
					throw new Exception("EvriDor components are not allowed to response outside to their scope.");
				}
				return;
			}
			catch
			{
				// Every failure, including the two scope exceptions thrown above, surfaces as this
				// single generic exception.
				throw new Exception("Unknown exception occurred");
			}
		}

		private bool AuthNum(string szStr1, string szStr2 )
		{
			bool bAuthStringValid = false;
			m_nMod = 343762;
			m_nResult = 376;

			// The last seven characters form the numeric part, and the remainder must equal
			// szStr1, ignoring case. A code shorter than seven characters makes Substring throw.
			int nServerIP = szStr2.Length-7;
			string szNet = szStr2.Substring(0,nServerIP);
			string szDecode = szStr2.Substring(nServerIP,7);
			if(szNet.ToLower().CompareTo(szStr1.ToLower()) == 0)
			{
				int nencrypt = Convert .ToInt32 (szDecode);
				int nstr1 = Convert .ToInt32 (szNet );

				if((nencrypt % m_nMod) == m_nResult)
				{
					bAuthStringValid =true;
				}
			}
			return bAuthStringValid;


		}
	}
}
