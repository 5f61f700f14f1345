/*
 * Wraps one writable HKLM subkey. Initialize opens it and must succeed before the read, write,
 * create and delete calls, all of which use the stored m_Subkey. Failures are caught and their
 * message kept in ErrorMsg: boolean methods return false, and ReadFromSubKey returns an empty
 * string.
 */
using System;
using Microsoft.Win32;

namespace EvriDor
{
	public class HCReg
	{
		private string m_szRoot;
		private string m_szError;
		private RegistryKey m_KeyLocalMachine,m_Subkey;

		public string ErrorMsg
		{
			get
			{
				return m_szError;
			}
		}

		public HCReg()
		{
			m_szRoot = string.Empty;
			m_szError = string.Empty;
		}
        /// <summary>
        /// Pass Registry Path with respect to Local Machine Only.
        /// </summary>
        /// <param name="szRoot"></param>
        /// <returns></returns>
        public bool Initialize(string szRoot)
		{
			bool bStatus = true;
			try
			{
				m_KeyLocalMachine = Registry.LocalMachine;
				m_szRoot = szRoot;
				// The key is opened writable, so the write, create and delete calls can change it.
				// A missing key makes OpenSubKey return null rather than throw.
				m_Subkey = m_KeyLocalMachine.OpenSubKey(m_szRoot,true);
				if(m_Subkey == null)
				{
					m_szError = "Registry key " + m_szRoot + " does not exist";
					bStatus = false;
				}
			}
			catch(Exception ex)
			{
				m_szError = ex.Message;
				bStatus = false;
			}
			return bStatus;
		}
		public string ReadFromSubKey(string szItem)
		{
			string szStatus = string.Empty;
			try
			{
				// A missing value makes GetValue return null, so ToString throws and the result
				// stays empty with the message recorded. Calling this before a successful
				// Initialize fails the same way.
				szStatus = m_Subkey.GetValue(szItem).ToString();
			}
			catch(Exception ex)
			{
				m_szError = ex.Message;
			}
			return szStatus;
		}

		public bool WriteToSubKey(string szItem, string szItemValue)
		{
			bool bStatus = true;
			try
			{
				m_Subkey.SetValue(szItem,szItemValue);
			}
			catch(Exception ex)
			{
				m_szError = ex.Message;
				bStatus = false;
			}
			return bStatus;
		}

		public bool CreateSubKey(string szKeyName)
		{
			bool bStatus = true;
			try
			{
				m_Subkey.CreateSubKey(szKeyName);
			}
			catch(Exception ex)
			{
				m_szError = ex.Message;
				bStatus = false;
			}
			return bStatus;
		}

		public bool DeleteSubKey(string szKeyName)
		{
			bool bStatus = true;
			try
			{
				// RegistryKey.DeleteSubKey throws when the subkey has children or does not exist.
				// Either case ends up in ErrorMsg with a false result.
				m_Subkey.DeleteSubKey(szKeyName);
			}
			catch(Exception ex)
			{
				m_szError = ex.Message;
				bStatus = false;
			}
			return bStatus;
		}

	}
}
