/*
 * Collects helper routines: random strings, substring slicing, MD5 and Base64 text encoding, reads
 * and writes under the SOFTWARE\EvriDor registry key, OS version naming, and database lookups made
 * through a short-lived CHCDBHandler. Most methods catch their own exceptions and return an empty
 * string, 0, -1 or false, while Encode and Decode rethrow with a prefixed message. The instance
 * methods share m_szSNum and m_szRegisteryKey, and the rest are static. IsDatabaseServer and
 * IsMasterServer read a configured IP from the database, then compare it first with the addresses
 * of enabled network adapters and then with the DNS addresses of this host. GetMasterServerIP
 * falls back to GetDataBaseServerIP when no master IP is set.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace EvriDor
{
    public class CEvvoFenFunctions
    {
        #region Members

        /// <summary>
        /// Registry path pieces joined with a backslash, giving SOFTWARE\EvriDor\General for
        /// GetHCInstallationPath and SOFTWARE\EvriDor\Logging for IsHCLogEnabled.
        /// </summary>
        const string m_szHCRegPath = @"SOFTWARE\EvriDor";
        const string m_szHCRegGen = @"General";
        const string m_szHCRegLogging = @"Logging";

        #endregion
        #region Members

        /// <summary>
        /// Display names returned by GetOSVersion, chosen from the major and minor OS version
        /// numbers.
        /// </summary>
        const string m_szWin2012 = "Windows 2012 Server";
        const string m_szWin2012R2 = "Windows 2012 Server R2";
        const string m_szWin2008 = "Windows 2008 Server";
        const string m_szWin2008R2 = "Windows 2008 Server R2";
        const string m_szWin2003 = "Windows 2003 Server";
        const string m_szWin2000 = "Windows 2000";
        const string m_szWinXP = "Windows XP";

        #endregion

        #region Internal to class

        /// <summary>
        /// Passed as the second argument to the COM Encrypt and Decrypt calls; the constructor sets
        /// it to an empty string and nothing in this class assigns it otherwise.
        /// </summary>
        string m_szSNum = "";
        /// <summary>
        /// Base key for WriteKey; the trailing backslash lets szHead be appended directly, so
        /// "General" becomes SOFTWARE\EvriDor\General.
        /// </summary>
        string m_szRegisteryKey = @"SOFTWARE\EvriDor\";

        #endregion

        #region Constructor
        public CEvvoFenFunctions()
        {
            this.m_szSNum = "";
        }

        #endregion

        #region Public Functions Definition

        /// <summary>
        /// Builds nLength characters, each from a character code drawn by NextRandom. For example
        /// nStartVal 65 and nMaxVal 91 give capital letters A to Z, and nLength 0 returns an empty
        /// string without drawing. Equal bounds make every character nStartVal, and nMaxVal below
        /// nStartVal makes NextRandom throw.
        /// </summary>
        public static string GenerateRandomString(int nStartVal, int nMaxVal, int nLength)
        {
            System.Security.Cryptography.RandomNumberGenerator rand = System.Security.Cryptography.RandomNumberGenerator.Create();
            char rndchr;
            int num;
            string rndString;

            rndString = "";
            // Each pass appends exactly one character, so the loop stops once the length reaches
            // nLength.
            while (rndString.Length != nLength)
            {
                // NextRandom returns 0 up to (nMaxVal - nStartVal - 1), and every draw is shifted
                // up by nStartVal, so codes run evenly over nStartVal to nMaxVal - 1.
                num = NextRandom(rand, nMaxVal - nStartVal) + nStartVal;

                // A code outside the char range (0 to 65535) makes Convert.ToChar throw, and this
                // method does not catch that.
                rndchr = Convert.ToChar(num);
                rndString += rndchr;
            }

            return rndString;
        }

        /// <summary>
        /// Reads four random bytes as an unsigned 32-bit number and reduces it modulo maxValue. For
        /// example a draw of 1000 with maxValue 26 gives 1000 % 26 = 12. A maxValue of 0 returns 0
        /// without using the generator.
        /// </summary>
        private static int NextRandom(System.Security.Cryptography.RandomNumberGenerator rng, int maxValue)
        {
            if (maxValue < 0)
                throw new ArgumentOutOfRangeException("maxValue");
            if (maxValue == 0)
                return 0;

            byte[] buffer = new byte[4];
            rng.GetBytes(buffer);
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }

        /// <summary>
        /// Resolves the name through DNS and returns the first address as text. Any failure, such
        /// as an unknown host, gives an empty string.
        /// </summary>
        public string GetSiteLiveIP(string szSiteName)
        {
            string szSiteIP = "";

            try
            {
                System.Net.IPHostEntry ip = System.Net.Dns.Resolve(szSiteName);
                System.Net.IPAddress siteAdress = ip.AddressList[0];
                szSiteIP = siteAdress.ToString();
            }
            catch (Exception)
            {
                szSiteIP = "";
            }

            return szSiteIP;
        }

        /// <summary>
        /// Returns the text between the first szStart and the first szEnd after it. If szStart is
        /// missing, IndexOf gives -1, so the start falls at szStart.Length - 1. If no szEnd follows
        /// the start, the negative length throws and the result is an empty string.
        /// </summary>
        public string GetInnerstring(string szBody, string szStart, string szEnd)
        {
            try
            {
                // Example: body "<a>x</a>" with "<a>" and "</a>" gives start 0 + 3 = 3, end 4 and
                // length 1, so the result is "x".
                int start_pos = szBody.IndexOf(szStart) + szStart.Length;
                int end_pos = szBody.IndexOf(szEnd, start_pos);

                int diff = end_pos - start_pos;
                return (szBody.Substring(start_pos, diff));
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Puts the XML text from GetUserProp inside a new user-props node, then returns the text
        /// of the first user-props-PropValue element found at any depth. Any exception gives an
        /// empty string. That includes a missing element, because its null result is dereferenced.
        /// </summary>
        public string getUserPropValue(int nUserID, string szUserProp)
        {
            try
            {
                CHCXMLEngine xmlEngine = new CHCXMLEngine();
                XmlNode userXML = xmlEngine.AddNode("user-props", "");

                userXML.InnerXml = xmlEngine.GetInnerXML(GetUserProp(nUserID, szUserProp));
                string szRetVal = userXML.SelectSingleNode("//user-props-PropValue").InnerText;

                xmlEngine = null;

                return szRetVal;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Runs the cmGetUserProp stored procedure with the user ID and a property name of up to
        /// 200 characters. It returns the text ProcToXML builds with "user-props" as its first
        /// argument. The handler is disposed on both the success and the failure path, and any
        /// exception gives an empty string.
        /// </summary>
        public string GetUserProp(int nUserID, string szPropName)
        {
            CHCDBHandler dbHandler = new CHCDBHandler();
            try
            {
                SqlParameter[] sqlParams =
				                {
									dbHandler.MakeInParam("@UserID",SqlDbType.Int,0,nUserID),
									dbHandler.MakeInParam("@PropName",SqlDbType.VarChar,200,szPropName)
							    };

                string szRetVal = dbHandler.ProcToXML("user-props", "cmGetUserProp", sqlParams);

                dbHandler.Dispose();
                dbHandler = null;

                return szRetVal;
            }
            catch
            {
                dbHandler.Dispose();
                dbHandler = null;
                return "";
            }
        }

        /// <summary>
        /// Runs cmDeleteUserProp and returns true whenever the call does not throw. The number of
        /// rows deleted is not checked, so deleting a property that does not exist still returns
        /// true.
        /// </summary>
        public bool DeleteUserProp(int nUserID, string szPropName)
        {
            CHCDBHandler dbHandler = new CHCDBHandler();
            try
            {
                SqlParameter[] sqlParams =
				                {
									dbHandler.MakeInParam("@UserID",SqlDbType.Int,0,nUserID),
									dbHandler.MakeInParam("@PropName",SqlDbType.VarChar,200,szPropName)
							    };

                dbHandler.RunProc("cmDeleteUserProp", sqlParams);

                dbHandler.Dispose();
                dbHandler = null;

                return true;
            }
            catch
            {
                dbHandler.Dispose();
                dbHandler = null;
                return false;
            }
        }
        /// <summary>
        /// Runs amGetHostId with no parameters and parses the "ReturnValue" entry of the output
        /// collection as an int. A database or parse failure returns 0.
        /// </summary>
        public int GetHostId()
        {
            CHCDBHandler dbHandler = new CHCDBHandler();
            try
            {
                SqlParameter[] sqlParams = new SqlParameter[] {};
                CHCCollections htParams;
                dbHandler.RunProc("amGetHostId", sqlParams, out htParams);
                dbHandler.Dispose();
                // Clearing the reference here lets the catch block tell that the handler was
                // already disposed.
                dbHandler = null;

                return ((int.Parse(htParams["ReturnValue"].Value.ToString())));
            }
            catch (Exception)
            {
                // Null when only the parse failed, after the handler was already disposed.
                if (dbHandler != null)
                {
                    dbHandler.Dispose();
                }
                return 0;
            }
        }

        /// <summary>
        /// Opens HKLM\SOFTWARE\EvriDor\&lt;szHead&gt; for writing and sets szKey to objvalue. The
        /// key is not created: if it is missing, OpenSubKey returns null and SetValue throws. That
        /// exception, like an access failure, is swallowed, so nothing is written and the caller
        /// gets no signal.
        /// </summary>
        public void WriteKey(string szHead, string szKey, object objvalue)
        {
            try
            {
                Microsoft.Win32.RegistryKey hcHKLM = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey hcKey = hcHKLM.OpenSubKey(m_szRegisteryKey + szHead, true);

                hcKey.SetValue(szKey, objvalue);

                hcKey.Close();
                hcHKLM.Close();
            }
            catch
            { 
            }

        }
        /// <summary>
        /// Encrypts through the HCAdminLib COM AuthenticationClass, using m_szSNum and sType, then
        /// releases the COM object. Any exception returns an empty string.
        /// </summary>
        public string EncodePassword(string szDecodedString, short sType)
        {
            string szEncodedPwd = "";
            try
            {
                HCAdminLib.AuthenticationClass authClass = new HCAdminLib.AuthenticationClass();
                szEncodedPwd = authClass.Encrypt(szDecodedString, m_szSNum, sType);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(authClass);

            }
            catch (Exception)
            {
                return "";
            }

            return szEncodedPwd;
        }
        /// <summary>
        /// Mirror of EncodePassword: it calls Decrypt on the same COM class with the same m_szSNum
        /// and sType. Any exception returns an empty string.
        /// </summary>
        public string DecodePassword(string szEncodedString, short sType)
        {
            string szDecodedPwd = "";
            try
            {
                HCAdminLib.AuthenticationClass authClass = new HCAdminLib.AuthenticationClass();
                szDecodedPwd = authClass.Decrypt(szEncodedString, m_szSNum, sType);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(authClass);
            }
            catch (Exception)
            {
                return "";
            }

            return szDecodedPwd;
        }

        /// <summary>
        /// Returns the index of the first element that equals objValue.ToString() once the element
        /// is trimmed; objValue itself is not trimmed. For example { " a ", "b" } with "a" gives 0.
        /// A null element reached before a match, or a null objValue, throws inside the loop and
        /// returns -1.
        /// </summary>
        public int FirstIndexOf(string[] szArray, object objValue)
        {
            int nIndex = -1;
            try
            {
                for (int i = 0; i < szArray.Length; i++)
                {
                    if (szArray[i].ToString().Trim() == objValue.ToString())
                    {
                        nIndex = i;
                        break;
                    }
                }
            }
            catch
            {
                nIndex = -1;
            }

            return nIndex;

        }
        /// <summary>
        /// Puts a non-empty salt in front of the input, hashes the UTF-8 bytes with MD5, and
        /// returns 32 uppercase hex characters. For example salt "s" and input "p" hash the text
        /// "sp". A null salt passes the test, but concatenating null adds nothing, so it acts like
        /// no salt. Any exception gives an empty string.
        /// </summary>
        public static string GetMD5(string szInput, string szSalt)
        {
            string szOutput = "";
            try
            {
                if (szSalt != "")
                {
                    szInput = szSalt + szInput;
                }

                // step 1, calculate MD5 hash from input
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(szInput);
                byte[] hash = md5.ComputeHash(inputBytes);

                // step 2, convert byte array to hex string
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // x2 gives two lowercase hex digits for each byte, and ToUpper turns them into
                    // uppercase, so byte 0x0A becomes "0A".
                    sb.Append(hash[i].ToString("x2").ToUpper());
                }
                szOutput = sb.ToString();
            }
            catch (Exception)
            {
                szOutput = "";
            }

            return szOutput;
        }

        /// <summary>
        /// Returns the Base64 form of the UTF-8 bytes, so "Hi" (bytes 0x48 0x69) becomes "SGk=".
        /// Null input throws, and the exception is rethrown with an "Error in Encoding: " prefix.
        /// </summary>
        public static string Encode(string data)
        {
            try
            {
                // Store our string as bytes to encode
                byte[] blocks = new byte[data.Length];
                // GetBytes returns its own array sized by the UTF-8 byte count, which is larger
                // than data.Length for non-ASCII text, so the array made on the line above is
                // discarded.
                blocks = System.Text.Encoding.UTF8.GetBytes(data);

                String s = Convert.ToBase64String(blocks);
                return s;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in Encoding: " + ex.Message);
            }
        }

        /// <summary>
        /// Reverses Encode: it turns Base64 into bytes, counts the UTF-8 characters, then fills an
        /// array of that size. Invalid Base64 throws a FormatException, which is rethrown with an
        /// "Error in Decoding: " prefix. Invalid UTF-8 bytes decode to the replacement character
        /// rather than throwing.
        /// </summary>
        public static string Decode(string data)
        {

            try
            {
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder decoder = encoder.GetDecoder();
               
                byte[] todecode_byte = Convert.FromBase64String(data);
                int charCount = decoder.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];
                decoder.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
                String s = new String(decoded_char);
                return s;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in Decoding: " + ex.Message);
            }

        }

        /// <summary>
        /// Win32Exception looks up the system message text for the code, so the result follows the
        /// OS language.
        /// </summary>
        public static string GetErrorDescription(int errorCode)
        {
            System.ComponentModel.Win32Exception win32Ex = new System.ComponentModel.Win32Exception(errorCode);
            return win32Ex.Message;        
        }

        /// <summary>
        /// Returns the error code left by the last P/Invoke call on this thread that was declared
        /// with SetLastError. Its output can be passed to GetErrorDescription.
        /// </summary>
        public static int GetLastError()
        {
            return System.Runtime.InteropServices.Marshal.GetLastWin32Error ();
        }

        /// <summary>
        /// Reads InstallPath from the General key under the panel registry path. An empty string is
        /// returned if the key is missing or has no values, or if it lacks the InstallPath value.
        /// </summary>
        public static string GetHCInstallationPath()
        {
            string retVal = string.Empty;
            // get regisitry key to get the installation path

            string szRegSubKey = m_szHCRegPath + "\\" + m_szHCRegGen;
            try
            {
                Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey isPresentKey = localMachine.OpenSubKey(szRegSubKey);

                if (isPresentKey.ValueCount != 0)
                {
                    retVal = isPresentKey.GetValue("InstallPath", "").ToString();
                }

                // close the key here
                isPresentKey.Close();
                // Closes the HKLM root handle obtained above along with the subkey.
                localMachine.Close();
            }
            catch (Exception /*ex*/)
            {

            }

            return retVal;
        }

        /// <summary>
        /// Reads the value named szModuleName under SOFTWARE\EvriDor\Logging and returns true when
        /// it converts to a nonzero integer. For example 1 gives true and 0 gives false. A missing
        /// key, missing value or text that is not a number all give false.
        /// </summary>
        public static bool IsHCLogEnabled(string szModuleName)
        {
            string szRegSubKey = m_szHCRegPath + @"\" + m_szHCRegLogging;
            int retVal = 0;
            try
            {
                Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey isPresentKey = localMachine.OpenSubKey(szRegSubKey);

                if (isPresentKey.ValueCount != 0)
                {
                    retVal = Convert.ToInt32(isPresentKey.GetValue(szModuleName, 0).ToString());
                }

                // close the key here
                isPresentKey.Close();
                localMachine.Close();
            }
            catch (Exception /*ex*/)
            {
                retVal = 0;
            }

            if (retVal != 0)
            {
                return true;
            }

            return false;
        }

        public static string GetFormattedCurrentDate()
        {
            // Gives a two-digit day, month and year. In .NET custom formats "/" is the current
            // culture's date separator, so some cultures print another character.
            string szDate = string.Format("{0:dd/MM/yy}", DateTime.Now);
            return szDate;
        }

        public static string GetFormattedCurrentTime()
        {
            // hh is the 12-hour clock with no AM/PM marker, so 14:05:09 gives "02-05-09", the same
            // as 2:05:09 in the morning.
            string szTime = string.Format("{0:hh-mm-ss}", DateTime.Now);
            return szTime;
        }

        /// <summary>
        /// Maps Environment.OSVersion to a name: 6.3, 6.2, 6.1 and 6.0 give the Server 2012 R2,
        /// 2012, 2008 R2 and 2008 names, 5.2 and above gives 2003, and 5.1 gives XP. Every other
        /// version, including 5.0 and major 10, falls to the Windows 2000 text.
        /// </summary>
        public static string GetOSVersion()
        {
            string szRetVal = "";
            try
            {
                OperatingSystem os = Environment.OSVersion;

                if ((os.Version.Major == 6) && (os.Version.Minor == 3))
                {
                    szRetVal = m_szWin2012R2;
                }
                else if ((os.Version.Major == 6) && (os.Version.Minor == 2))
                {
                    szRetVal = m_szWin2012;
                }
                else if ((os.Version.Major == 6) && (os.Version.Minor == 1))
                {
                    szRetVal = m_szWin2008R2;
                }
                else if ((os.Version.Major == 6) && (os.Version.Minor == 0))
                {
                    szRetVal = m_szWin2008;
                }
                else if ((os.Version.Major == 5) && (os.Version.Minor > 1))
                {
                    szRetVal = m_szWin2003;
                }
                else if ((os.Version.Major == 5) && (os.Version.Minor == 1))
                {
                    szRetVal = m_szWinXP;
                }
                else
                {
                    szRetVal = m_szWin2000;
                }
                
            }
            catch (Exception /*ex*/)
            {
                // eat the Error
            }
            return szRetVal;
        }
        
        /// <summary>
        /// Returns the service pack text reported by Environment.OSVersion, which is empty when
        /// none is installed.
        /// </summary>
        public static string GetOSServicePack()
        {
            string retVal = string.Empty;
            try
            {
                OperatingSystem os = Environment.OSVersion;
                retVal = os.ServicePack;
            }
            catch (Exception /*ex*/)
            {
                // eat the Error
            }
            return retVal;
        }
        
        /// <summary>
        /// Copies each character into a new SecureString that is not made read-only, so callers can
        /// still append to it or lock it. A null str throws a NullReferenceException that is not
        /// caught here.
        /// </summary>
        public static System.Security.SecureString stringToSecureString(string str)
	    {
            System.Security.SecureString sec = new System.Security.SecureString();		
		    char[] pChars = str.ToCharArray();
		    foreach (char c in pChars)
		    {
			    sec.AppendChar(c);
		    }

		    return sec;
         }

        public static string GetDataBaseServerIP()
        {
            string szRetVal = "";
            CHCDBHandler dbHandler = new CHCDBHandler();
            try
            {
                szRetVal = dbHandler.ReadKey("General", "DBServerIP");
                int index = szRetVal.IndexOf(',');

                if (index != -1)
                {
                    szRetVal = szRetVal.Substring(0, index);
                }
            }
            catch(Exception)
            {
                szRetVal = "";
            }
            finally
            {
                dbHandler.Dispose();
                dbHandler = null;
            }

            return szRetVal;
        }

        /// <summary>
        /// An empty configured IP returns false without any queries. Matching is by exact string
        /// equality. Here a WMI failure jumps to the outer catch, so the DNS comparison below is
        /// skipped and the result is false.
        /// </summary>
        public static bool IsDatabaseServer()
        {
           
            bool bRetVal = false;
            try
            {
                string dbServerIP = GetDataBaseServerIP();

                if (dbServerIP != "")
                {
                    System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
                    System.Management.ManagementObjectCollection objMOC = searcher.Get();

                    foreach (System.Management.ManagementObject objMO in objMOC)
                    {
                        // Stops scanning adapters once an inner loop has found a match, because
                        // the inner break leaves only that loop.
                        if (bRetVal == true)
                            break;

                        // WMI returns the IPAddress property as a string array that can hold both
                        // IPv4 and IPv6 addresses for one adapter.
                        string[] ipAddresses = (string[])objMO["IPAddress"];

                        foreach (string ipAddr in ipAddresses)
                        {
                            if (ipAddr.ToString() == dbServerIP)
                            {
                                bRetVal = true;
                                break;
                            }
                        }
                    }
                    objMOC.Dispose();
                    searcher.Dispose();

                    if (!bRetVal)
                    {
                        // we need to compare this information with the iformation received
                        // fromthe database
                        string strHostName = System.Net.Dns.GetHostName();
                        System.Net.IPHostEntry iphostentry = System.Net.Dns.GetHostEntry(strHostName);

                        foreach (System.Net.IPAddress ipaddress in iphostentry.AddressList)
                        {
                            // since we need only the ipaddress we are unsing the simplea address printing format
                            // this can be specified to retrieve more specific information
                            if (ipaddress.ToString() == dbServerIP)
                            {
                                bRetVal = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                bRetVal = false;
            }
            return bRetVal;

        }
        /// <summary>
        /// Same reading and comma trimming as GetDataBaseServerIP, but for General/MasterServerIP.
        /// An empty result, including one caused by a failure, falls back to the database server
        /// IP, which opens a second handler after the first is disposed.
        /// </summary>
        public static string GetMasterServerIP()
        {
            CHCDBHandler dbHandler = new CHCDBHandler();
            string szIP = "";

            try
            {
                szIP = dbHandler.ReadKey("General", "MasterServerIP");
                int index = szIP.IndexOf(',');
                if (index != -1)
                {
                   szIP = szIP.Substring(0, index);
                }
            }
            catch (Exception)
            {
                szIP = "";
            }
            finally
            {
                dbHandler.Dispose();
                dbHandler = null;
            }

            if (string.IsNullOrEmpty(szIP))
            {
                szIP = GetDataBaseServerIP();
            }
            return szIP;
        }

        /// <summary>
        /// Follows the same steps as IsDatabaseServer with the master IP. Here the WMI step has its
        /// own catch, so a WMI failure still leads to the DNS address comparison.
        /// </summary>
        public static bool IsMasterServer()
        {
           
            bool bRetVal = false;
            try
            {
                string masterServerIP = GetMasterServerIP();

                if (masterServerIP != "")
                {
                    try
                    {
                        System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
                        System.Management.ManagementObjectCollection objMOC = searcher.Get();

                        foreach (System.Management.ManagementObject objMO in objMOC)
                        {
                            if (bRetVal == true)
                                break;

                            string[] ipAddresses = (string[])objMO["IPAddress"];

                            foreach (string ipAddr in ipAddresses)
                            {
                                if (ipAddr.ToString() == masterServerIP)
                                {
                                    bRetVal = true;
                                    break;
                                }
                            }
                        }
                        objMOC.Dispose();
                        searcher.Dispose();
                    }
                    catch
                    {

                    }

                    if (!bRetVal)
                    {
                        // we need to compare this information with the iformation received
                        // fromthe database
                        string strHostName = System.Net.Dns.GetHostName();
                        System.Net.IPHostEntry iphostentry = System.Net.Dns.GetHostEntry(strHostName);

                        foreach (System.Net.IPAddress ipaddress in iphostentry.AddressList)
                        {
                            // since we need only the ipaddress we are unsing the simplea address printing format
                            // this can be specified to retrieve more specific information
                            if (ipaddress.ToString() == masterServerIP)
                            {
                                bRetVal = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch 
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Gets the Fully Qualified Domain Name of Local machine
        /// </summary>
        /// <returns>string ITS FQDN</returns>
        public static string GetFQDN()
        {
            // Starts from the machine name and keeps it unless both the host name and the domain
            // name are non-empty. For example host "web01" and domain "corp.local" give
            // "web01.corp.local". A host name that already contains the domain as a substring is
            // returned unchanged.
            string szFQDN = System.Environment.MachineName;
            try
            {
                System.Net.NetworkInformation.IPGlobalProperties ipProp = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();

                if ((!string.IsNullOrEmpty(ipProp.HostName))
                    && (!string.IsNullOrEmpty(ipProp.DomainName)))
                {
                    if (ipProp.HostName.Contains(ipProp.DomainName))
                    {
                        szFQDN = ipProp.HostName;
                    }
                    else
                    {
                        szFQDN = ipProp.HostName + "." + ipProp.DomainName;
                    }
                }                
            }
            catch
            {
            }

            return szFQDN;
        }

        /// <summary>
        /// Gets the roles associated with a server
        /// </summary>
        /// <param name="nServerID">ServerID</param>
        /// <param name="arRoles">roles</param>
        /// <returns></returns>
        public static bool GetServerRoles(int nServerID, ref System.Collections.ArrayList arRoles)
        {
            // A server ID of 0 or less returns false without touching the list. Otherwise it runs
            // smGetRolesbyServerId and appends the lowercased Role of each row that has a
            // non-empty RoleID. The list is not cleared first, so repeated calls add entries
            // again. It returns true whenever a DataSet came back, even one with no rows.
            bool retVal = false;

            if (nServerID > 0)
            {
                DataSet dsRoles = null;
                CHCDBHandler dbHandler = new CHCDBHandler();
                try
                {
                    SqlParameter[] sqlParams ={  
                            dbHandler.MakeInParam("@ServerId",SqlDbType.Int,0, nServerID)		                        
                    };

                    dsRoles = dbHandler.GetDataSetProc("smGetRolesbyServerId", sqlParams);
                }
                catch
                {
                    dsRoles = null;
                }
                finally
                {
                    dbHandler.Dispose();
                    dbHandler = null;
                }
                if (dsRoles != null)
                {
                    if (dsRoles.Tables[0].Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow dr in dsRoles.Tables[0].Rows)
                        {
                            string szRoleId = dr["RoleID"].ToString();
                            if (szRoleId.Length > 0)
                            {
                                arRoles.Add(dr["Role"].ToString().ToLower());
                            }
                        }
                    }
                    retVal = true;
                    dsRoles.Clear();
                    dsRoles.Dispose();
                    dsRoles = null;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets information related to the local server
        /// </summary>
        /// <param name="serverID"></param>
        /// <param name="serverIP"></param>
        public static void GetLocalServerInfo(ref int serverID, ref string serverIP)
        {

            // Looks up tblServers rows that are not marked deleted by machine name, or by either
            // the machine name or the FQDN when the two differ ignoring case. The ID and IP of the
            // first row are written to the ref arguments. When no row is found or anything fails,
            // the arguments keep the values the caller passed in.
            string szMachineName = System.Environment.MachineName;
            string szFQDN = CEvvoFenFunctions.GetFQDN();

            CHCDBHandler dbHandler = new CHCDBHandler();
            try
            {
                // Doubling each single quote keeps a quote in a name inside the SQL string literal
                // it is concatenated into.
                string szSafeMachineName = szMachineName.Replace("'", "''");
                string szSafeFQDN = szFQDN.Replace("'", "''");

                string szQuery = "select ServerID, ServerIP from tblServers where ServerName='" + szSafeMachineName + "' and (isdeleted =0 or isdeleted is null)";

                if (!szMachineName.ToUpper().Equals(szFQDN.ToUpper()))
                {
                    szQuery = "select ServerID, ServerIP from tblServers where (ServerName='" + szSafeMachineName
                        + "' or ServerName='" + szSafeFQDN + "') and (isdeleted =0 or isdeleted is null)";
                }


                DataSet ds = dbHandler.GetDataSet(szQuery);
                dbHandler.Close();
                dbHandler.Dispose();
                if ((ds != null) && (ds.Tables[0].Rows.Count > 0))
                {
                    DataRow dRow = ds.Tables[0].Rows[0];
                    serverID = Int32.Parse(dRow["ServerID"].ToString());
                    serverIP = dRow["ServerIP"].ToString();
                }
                ds.Clear();
                ds.Dispose();
                ds = null;
            }
            catch (Exception /*ex*/)
            {

            }
            finally
            {
                dbHandler.Close();
                dbHandler.Dispose();
                dbHandler = null;
            }
        }


        // Repeated code constituting function for handling Unicode
        public static string IDNToPunyCode(string domainName)
        {

            string szPunyDomainName = domainName;
            bool bOriginallyHTTP = true;

            if (domainName.IndexOf("http://") != 0)
            {
                domainName = "http://" + domainName;
                bOriginallyHTTP = false;
            }
            try
            {
                
                Uri uri = new Uri(domainName);                
                szPunyDomainName = uri.IdnHost;
                
                if (bOriginallyHTTP)
                {
                    szPunyDomainName = "http://" + szPunyDomainName;
                }
            }
            catch
            {
            }

            return szPunyDomainName;
        }

        /// <summary>
        /// IsServerListening: Check if the machine is listning on a specified port
        /// </summary>
        /// <param name="server">name of the server to connect</param>
        /// <param name="port">port to connect to</param>
        /// <returns>true/false depending if connected or not</returns>
        public static bool IsServerListening(string server, int port)
        {
            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient())
            {
                try
                {
                    // Connect blocks until the TCP handshake completes or fails. Only a
                    // SocketException becomes false; other exceptions, such as an out-of-range
                    // port, reach the caller, and the using block disposes the client either way.
                    client.Connect(server, port);
                }
                catch (System.Net.Sockets.SocketException)
                {
                    return false;
                }
                client.Close();
                return true;
            }
        }
    }

        #endregion

    }
