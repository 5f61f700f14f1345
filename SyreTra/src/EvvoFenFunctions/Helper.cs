using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace EvvoFenFunctions
{
    /// <summary>
    /// Static helpers for registry lookups, unit conversions, string parsing and error text.
    /// Failures are caught and their message is kept in ErrorMsg.
    /// </summary>
    class Helper
    {
        /// <summary>
        /// Shared by every helper and overwritten by whichever call fails last, so read it right
        /// after the call it belongs to.
        /// </summary>
        public static string ErrorMsg = "";
        const string szHCRegPath = "SOFTWARE\\EvriDor";
        const string szHCRegGen = "General";
        const string szHCRegLogging = "Logging";

        const string szWin2008 = "Windows 2008 Server";
        const string szWin2008R2 = "Windows 2008 Server R2";
        const string szWin2003 = "Windows 2003 Server";
        const string szWin2000 = "Windows 2000";
        const string szWinXP = "Windows XP";

        [DllImport("kernel32.dll", EntryPoint = "SetVolumeLabel", SetLastError = true)]
        private static extern bool SetVolumeLabel(string lpRootPathName, string lpVolumeName);

        /// <summary>
        /// Function to convert a string into Secure string
        /// </summary>
        /// <param name="str">string</param>
        /// <returns>SecureString</returns>
        public static SecureString stringToSecureString(string str)
        {
            SecureString secStr = new SecureString();

            char[] arr = str.ToCharArray();

            foreach (char ch in arr)
                secStr.AppendChar(ch);

            return secStr;
        }
        /// <summary>
        /// Function to extract the relative domainname from the fully qualified domain name.
        /// </summary>
        /// <param name="domainName">Fully qualified domain name</param>
        /// <returns>Relative domain name</returns>
        public static string GetFriendlyDomainName(string domainName)
        {
            // Drops the last dot and everything after it, e.g. "corp.example.local" gives
            // "corp.example". A name with no dot comes back unchanged.
            char[] szDomain = domainName.ToCharArray();
            int nLen = domainName.Length;
            string szFriendlyName = "";
            int i = nLen - 1;
            int x = 0;

            for (; i >= 0; i--)
            {
                if (szDomain[i] == '.')
                {
                    // x counts the characters after the dot, so nLen - x - 1 is the index of the
                    // dot itself.
                    szFriendlyName = domainName.Substring(0, nLen - x - 1);
                    break;
                }
                ++x;
            }
            // The loop ran out without finding a dot.
            if (i < 0)
                return domainName;
            return szFriendlyName;
        }

        /// <summary>
        /// To retrieve the Description of error from the error number
        /// </summary>
        /// <example>
        /// system error 50 has occured.
        /// This function is to return => The request is not supported.
        /// </example>
        /// <param name="errorCode">Error code number returned by GetLastError() Windows Function</param>
        /// <returns>Description of the error in string form</returns>
        public static string GetErrorDescription(int errorCode)
        {
            // Win32Exception looks up the system message text for the code, so an unknown code
            // still yields a generic message rather than an exception.
            Win32Exception Ex = new Win32Exception(errorCode);
            return Ex.Message;
        }
        /// <summary>
        /// Returns the last error number 
        /// </summary>
        /// <returns>Error number</returns>
        public static int GetLastError()
        {
            // Reports the last error recorded by a P/Invoke declared with SetLastError, which is
            // not necessarily one from the current operation.
            return Marshal.GetLastWin32Error();
        }
        /// <summary>
        /// Get the Exchange OWA Path.
        /// </summary>
        /// <returns>string</returns>
        public static string GetExchangeOWAPath()
        {
            String szExchSetupPath = "Software\\Microsoft\\Exchange\\v8.0\\Setup";
            String szExchPath = "";
            String szExchOWAPath = "";
            try
            {
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey SetupKey = RK.OpenSubKey(szExchSetupPath);
                // A missing key or value makes this throw, the error goes to ErrorMsg and the
                // caller gets an empty string.
                szExchPath = SetupKey.GetValue("MsiInstallPath").ToString();
                SetupKey.Close();
                RK.Close();
                // The install path is expected to end with a backslash, because none is inserted
                // before "ClientAccess".
                szExchOWAPath = szExchPath + "ClientAccess\\owa";
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }
            return szExchOWAPath;
        }

        /// <summary>
        /// Get the Exchange installation Path for the Exchange already installed on the machine.
        /// </summary>
        /// <returns>string</returns>
        public static string GetExchangeInstallationPath()
        {
            String szExchSetupPath = "Software\\Microsoft\\Exchange\\Setup";
            String szExchPath = "";

            try
            {
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey SetupKey = RK.OpenSubKey(szExchSetupPath);
                // If the key is missing, ValueCount throws on null and the path comes back empty.
                if (SetupKey.ValueCount != 0)
                {
                    szExchPath = Convert.ToString(SetupKey.GetValue("MsiInstallPath"));
                }
                SetupKey.Close();
                RK.Close();
            }
            catch (Exception e)
            {
                szExchPath = "";
                ErrorMsg = e.Message;
            }
            return szExchPath;
        }

        /// <summary>
        /// Get the Exchange installation Path for the provided Exchange System version.
        /// </summary>
        /// <param name="szVersion"></param>
        /// <returns>string</returns>
        public static string GetExchangeInstallationPath(string szVersion)
        {
            String szExchSetupPath = "Software\\Microsoft\\Exchange\\Setup";

            // Any version other than "2010" reads the generic Setup key.
            if (szVersion == "2010")
            {
                szExchSetupPath = "Software\\Microsoft\\ExchangeServer\\v14\\Setup";
            }
            String szExchPath = "";

            try
            {
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey SetupKey = RK.OpenSubKey(szExchSetupPath);
                if (SetupKey.ValueCount != 0)
                {
                    szExchPath = Convert.ToString(SetupKey.GetValue("MsiInstallPath"));
                }
                SetupKey.Close();
                RK.Close();
            }
            catch (Exception e)
            {
                szExchPath = "";
                ErrorMsg = e.Message;
            }
            return szExchPath;
        }

        /// <summary>
        /// Get the installed Exchange Version in the machine the we are connected
        /// </summary>
        /// <returns>string - 2007, 2010.</returns>
        public static string GetExchangeVersion()
        {
            String szExchSetupPath2007 = "Software\\Microsoft\\Exchange\\v8.0";
            String szExchSetupPath2010 = "Software\\Microsoft\\ExchangeServer\\v14";
            String szExchVersionStatus = "";
            try
            {
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey Exch2007Key = RK.OpenSubKey(szExchSetupPath2007);
                // The 2007 key only counts when it has subkeys. The 2010 key below only counts
                // when it has values.
                // With no 2007 key the 2010 check below runs, because the status is still empty.
                if (Exch2007Key != null)
                {
                 if (Exch2007Key.SubKeyCount != 0)
                        szExchVersionStatus = "2007";
                 Exch2007Key.Close();
                }
                RK.Close();
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }
            try
            {
                // 2007 takes precedence, so the 2010 key is read only when 2007 was not found.
                if (szExchVersionStatus == String.Empty)
                {
                    Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
                    Microsoft.Win32.RegistryKey Exch2010Key = RK.OpenSubKey(szExchSetupPath2010);
                    if (Exch2010Key != null)
                    {
                        if (Exch2010Key.ValueCount != 0)
                            szExchVersionStatus = "2010";
                        Exch2010Key.Close();
                    }
                    RK.Close();
                }
            }
            catch (Exception e)
            {
                // Appends to the earlier message so that both lookups' failures are kept.
                ErrorMsg = ErrorMsg + "\n" + e.Message;
            }
            return szExchVersionStatus;
        }
        /// <summary>
        /// Overloaded fucntion to write to XML file
        /// </summary>
        /// <param name="szFileName">file name</param>
        /// <param name="szXmlText">XML Text</param>
        /// <param name="szDirectoryPath">Dir path</param>
        /// <returns>true/false</returns>
        public static bool WriteXMLFile(string szFileName, string szXmlText, string szDirectoryPath)
        {
            System.IO.DirectoryInfo DirInfo = new System.IO.DirectoryInfo(szDirectoryPath);
            // The file is created or overwritten in both branches. The directory is created first
            // when missing, and the method returns true unless an exception escapes.
            if (DirInfo.Exists)
            {
                System.IO.FileInfo FileInfo = new System.IO.FileInfo(DirInfo.FullName + "\\" + szFileName);
                System.IO.StreamWriter Sw = FileInfo.CreateText();
                Sw.Write(szXmlText);
                Sw.Close();
            }
            else
            {
                DirInfo.Create();
                System.IO.FileInfo FileInfo = new System.IO.FileInfo(DirInfo.FullName + "\\" + szFileName);
                System.IO.StreamWriter Sw = FileInfo.CreateText();
                Sw.Write(szXmlText);
                Sw.Close();
            }
            DirInfo = null;
            return true;
        }

        /// <summary>
        /// Converts MBs into KBs.
        /// </summary>
        /// <param name="szValueInMBs">string - Value in MBs to be converted</param>
        /// <returns>string - Converted MBs into KBs</returns>
        public static long ConvertMBtoKB(long nValueInMBs)
        {
            long nValueInKBs = 0;
            // No overflow check, so very large values wrap around silently.
            nValueInKBs = nValueInMBs * 1024;
            return nValueInKBs;
        }


        /// <summary>
        /// Converts MBs into KBs.
        /// </summary>
        /// <param name="szValueInMBs">string - Value in MBs to be converted</param>
        /// <returns>string - Converted MBs into KBs</returns>
        public static string ConvertMBtoKB(string szValueInMBs)
        {
            string szValueInKBs = "";
            Int64 nValueInMBs = 0;
            // A non-numeric string throws to the caller, because this overload has no catch.
            nValueInMBs = Convert.ToInt64(szValueInMBs);
            nValueInMBs = nValueInMBs * 1024;
            szValueInKBs = nValueInMBs.ToString();
            return szValueInKBs;
        }

        /// <summary>
        ///Converts any Unit value into KBs.
        /// </summary>
        /// <param name="szValueInAnyUnit">string- Value in Any Unit with Unit string</param>
        /// <returns>string- Converted Unit value into KBs</returns>
        public static string ConvertToKB(string szValueInAnyUnit)
        {
            Int64 nMultiple = 1;
            try
            {

                // The last two characters are the unit, e.g. "5GB" gives 5 * 1048576 = 5242880 KB,
                // as ConvertToMB reads MB, GB and TB. Other units, "KB" included, multiply by 1.
                string szUnit = szValueInAnyUnit.Substring(szValueInAnyUnit.Length - 2, 2);
                Int64 nValue = Convert.ToInt64(szValueInAnyUnit.Substring(0, szValueInAnyUnit.Length - 2));
                switch (szUnit)
                {
                    case "MB":
                        {
                            nMultiple = 1024;
                        } 
                    break;
                    case "GB":
                        {
                            nMultiple = 1048576;
                        }
                    break;
                    case "TB":
                        {
                            nMultiple = 1073741824;
                        }
                    break;
                }
                nValue = nValue * nMultiple;
                szValueInAnyUnit = nValue.ToString();
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }

            // On a parse failure the input comes back unchanged, unit suffix included.
            return szValueInAnyUnit;

        }
        /// <summary>
        /// Converts anyUnit value to MB
        /// </summary>
        /// <param name="szValueInAnyUnit">string - value in any unit to be converted to MB</param>
        /// <returns>string - converted any unit value to MB</returns>
        public static string ConvertToMB(string szValueInAnyUnit)
        {
            double nMultiple = 1;
            try
            {
                string szUnit = szValueInAnyUnit.Substring(szValueInAnyUnit.Length - 2, 2);
                // Only whole numbers parse, so "1.5GB" throws and is returned as given.
                double nValue = Convert.ToInt64(szValueInAnyUnit.Substring(0, szValueInAnyUnit.Length - 2));
                switch (szUnit)
                {
                    case "MB":
                        {
                            nMultiple = 1;
                        } 
                        break;

                    case "GB":
                        {
                            nMultiple = 1024;
                        }
                        break;
                    case "TB":
                        {
                            nMultiple = 1048576;
                        }
                        break;
                    default:
                        {
                            nMultiple = 1;
                        } 
                        break;
                }
                
                // KB is divided rather than multiplied, e.g. "512KB" gives 0.5 MB.
                if (szUnit == "KB")
                    nValue = nValue / 1024;
                else
                    nValue = nValue * nMultiple;
               

                long ntemp = (long)(Math.Round(nValue));

               
                // Any value above 0 and below 1 MB rounds up to "1" so it does not report as zero,
                // e.g. "512KB" gives "1" and "2048KB" gives "2".
                szValueInAnyUnit = ((nValue > 0) && (nValue < 1)) ? "1" : ntemp.ToString();
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }
            return szValueInAnyUnit;
        }

        /// <summary>
        /// Converts Bytes into KBs.
        /// </summary>
        /// <param name="szValueInBytes">string - Value in Bytes to be converted</param>
        /// <returns>string - Converted Bytes into KBs</returns>
        public static string ConvertBytesToKB(string szValueInBytes)
        {
            Int64 nValueInBytes = 0;

            Int64 nMultiple = 1024;
            try
            {
                // Strips one trailing character, assumed to be the unit, then divides by 1024 with
                // integer truncation, e.g. "2047B" gives "1".
                string szUnit = szValueInBytes.Substring(szValueInBytes.Length - 1);
                nValueInBytes = Convert.ToInt64(szValueInBytes.Substring(0, szValueInBytes.Length - 1));

                
                nValueInBytes = nValueInBytes / nMultiple;
                szValueInBytes = nValueInBytes.ToString();
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }
            return szValueInBytes;
        }
        /// <summary>
        /// Converts specified ID - [ID@Domain] to ID
        /// </summary>
        /// <param name="szEmailID">string - Email ID</param>
        /// <returns>string - Pure ID</returns>
        public static string GetIDFromEmail(string szEmailID)
        {
            int nIndex = -1;
            string szTempID = szEmailID;
            try
            {
                if (szEmailID.Contains("@"))
                {
                    // LastIndexOf splits at the final '@', so "a@b@c" gives "a@b".
                    nIndex = szEmailID.LastIndexOf('@');
                    if (nIndex != -1)
                    {
                        szTempID = szEmailID.Substring(0, nIndex);
                    }
                }       
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }
            return szTempID;
        }

        /// <summary>
        /// Returns the server part of MailboxDatabaseID - [Server\StorageGroup\Database]
        /// </summary>
        /// <param name="szMailboxDatabaseID">string - MailboxDatabaseID</param>
        /// <returns>string - Server name portion</returns>
        public static string GetServerFromMBxDatabaseID(string szMailboxDatabaseID)
        {
            string szServerValue = szMailboxDatabaseID;
            try
            {
                // Takes the text before the first backslash. Without a backslash the whole ID is
                // returned.
                int nSlashIndex = szMailboxDatabaseID.IndexOf('\\');
                if (nSlashIndex != -1)
                {
                    szServerValue = szMailboxDatabaseID.Substring(0, nSlashIndex);
                }
            }
            catch(Exception e)
            {
                ErrorMsg = e.Message;
            }
            return szServerValue;
        }

        /// <summary>
        /// Obtains the Mailbox name from the Canonical name eg : domain.local/Exchange/org/<b>mailbox</b>
        /// It breaks the string at the last occurance of '/' and returns the string after it.
        /// </summary>
        /// <param name="szCanonicalName">Canonical name</param>
        /// <returns>string</returns>
        public static string GetNameFromCanonicalName(string szCanonicalName)
        {
            string szName = szCanonicalName;
            try
            {
                int nIndex = szCanonicalName.LastIndexOf('/');
                if (nIndex != -1)
                {
                    // Text after the last '/'. Without a slash the whole name comes back. An
                    // exception yields empty here, unlike the other parsers.
                    szName = szCanonicalName.Substring(nIndex+1, szCanonicalName.Length - nIndex - 1);
                }
            }
            catch(Exception e)
            {
                ErrorMsg = e.Message;
                szName = string.Empty;
            }
            return szName;
        }

        /// <summary>
        /// Get the IP from Host name.
        /// </summary>
        /// <param name="szHostName">string</param>
        /// <returns>string</returns>
        public static string GetIPFromHostName(string szHostName)
        {
            string szIPAddress = string.Empty;
            try
            {
                System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostByName(szHostName);
                System.Net.IPAddress[] ipAddresses = ipEntry.AddressList;

                // Only the first address in the list is returned. An empty list leaves the result
                // empty.
                for (int i = 0; i < ipAddresses.Length; ++i)
                {
                    szIPAddress = ipAddresses[i].ToString();
                    break; // we expect one only
                }
            }
            catch(Exception e)
            {
                ErrorMsg = e.Message;
            }
            return szIPAddress;
        }

        /// <summary>
        /// Returns the known SID value(S-1-5-11) of the Authenticated users in the local language of the user. 
        /// </summary>
        /// <returns>string - SID</returns>
        public static string GetAuthenticatedUsersID()
        {
            string szSID = string.Empty;
            try
            {
                // A well-known SID is translated to its account name, which is localized, so
                // compare by SID and not by this name.
                System.Security.Principal.SecurityIdentifier si = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.AuthenticatedUserSid, null);
                szSID = si.Translate(typeof(System.Security.Principal.NTAccount)).Value;
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }
            return szSID;
        }

        /// <summary>
        /// Returns the value of BaseDN to query the AD
        /// The default value is set to 1 which means Registration Search root
        /// if value is 2 then search root is Configuration Search root
        /// if value is 3 then search root is Propagation Search root
        /// if value is 4 then search root is SUSI -- NOT applicable for Exchange 2003
        /// if value is 5 then search root is TOC Container -- NOT applicable for Exchange 2003
        /// </summary>
        /// <returns>int</returns>
        public static int GetQueryBaseDNFlagFromHCReg()
        {
            String szError = "";
            string szVal = "";
            String szRegPath = szHCRegPath + "\\" + szHCRegGen;
            int nVal = 1;
            try
            {
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey HCRegKey = RK.OpenSubKey(szRegPath);
                if (HCRegKey != null)
                {
                    // The value is only read when the key has values. A key with values but none
                    // by this name reads as empty, and the result stays at the default of 1.
                    if (HCRegKey.ValueCount != 0)
                    {
                        szVal = Convert.ToString(HCRegKey.GetValue("ExchQueryBaseDN"));
                    }
                    if (szVal != "")
                    {
                        nVal = Convert.ToInt32(szVal);
                    }
                    HCRegKey.Close();
                }
                RK.Close();

            }
            catch (Exception e)
            {
                szError = "Exception: " + e.Message + ".\nStack Trace: " + e.StackTrace;
                ErrorMsg = szError;
            }

            return nVal;
        }

        /// <summary>
        /// Checks whether the installed build number in the registry starts with 9
        /// </summary>
        /// <returns>bool</returns>
        public static bool IsHC9()
        {
            String szError = "";
            string szVal = "";
            String szRegPath = szHCRegPath + "\\" + szHCRegGen;            
            bool bIsHC9 = false;
            try
            {
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey HCRegKey = RK.OpenSubKey(szRegPath);
                if (HCRegKey != null)
                {
                    if (HCRegKey.ValueCount != 0)
                    {
                        szVal = Convert.ToString(HCRegKey.GetValue("BuildNo"));

                    }
                    // Decided only by the first character, so "90" or "9x" also counts.
                    if ((szVal != "") && (szVal.StartsWith("9")))
                    {
                            bIsHC9 = true;                        
                    }
                    HCRegKey.Close();
                }
                RK.Close();

            }
            catch (Exception e)
            {
                szError = "Exception: " + e.Message + ".\nStack Trace: " + e.StackTrace;
                ErrorMsg = szError;
            }

            return bIsHC9;
        }


        /// <summary>
        /// Format the message along with inner exception details of any exception
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static string FormatExceptionDetails(Exception e)
        {
            string szMessage = string.Empty;
            try
            {
                szMessage = "Exception occured: " + e.Message;
                // Only one inner level is included. Deeper inner exceptions are dropped.
                if (e.InnerException != null)                
                    szMessage += ". IE: " + e.InnerException.Message;
            }
            catch (Exception)
            {
            }
            return szMessage;            
        }

        /// <summary>
        /// Get the value of the specified Key.
        /// </summary>
        /// <param name="szKey">string - Key name in the appSettings</param>
        /// <returns>string - required value</returns>
        public static string GetValueFromConfiguration(string szKey)
        {
            string szValue = string.Empty;
            try
            {
                // Returns null, not empty, when the key is absent from appSettings.
                szValue = System.Configuration.ConfigurationManager.AppSettings[szKey];
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }
            return szValue;
        }
    }
}
