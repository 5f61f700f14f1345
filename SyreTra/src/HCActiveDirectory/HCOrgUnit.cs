#region Using Directives
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;
using System.Security.Principal;
#endregion



namespace HCActiveDirectory
{
    //..........Main class, encapsulates higher-level AD features
    class HCOrgUnit
    {
        /// <summary>
        /// Base DN under which OUs, mail domains and default groups are addressed. After InitAD it
        /// is "OU=Hosting,&lt;default naming context&gt;", e.g. "OU=Hosting,DC=example,DC=org"; the
        /// two-argument constructor and RootDomainDN set it directly, and a failed parameterless
        /// construction leaves it empty.
        /// </summary>
        private string szDomainDN;
        /// <summary>
        /// Bare default naming context of the domain without the Hosting OU, e.g.
        /// "DC=example,DC=org". Set by InitAD and GetADDomainDN; ModifydsHeuristics builds the
        /// configuration path from it.
        /// </summary>
        private string szDomain;
        /// <summary>
        /// Status text of the latest operation. Public methods overwrite it with either an error or
        /// a success message, so its content does not tell success from failure; the bool return
        /// does.
        /// </summary>
        private string m_szError;
        /// <summary>
        /// Name of the top OU that InitAD creates directly under the domain root and then appends
        /// to szDomainDN.
        /// </summary>
        private const string szDefaultRootOU = "Hosting";
        private string szResellerName;

        private const string PUBLICFOLDER_LISTNAME = "PublicFolderDistList";

        private string m_szDC = "";
        //=============================================
        public string DomainName
        {
            // Null until InitAD or GetADDomainDN has run, which is the state right after the
            // two-argument constructor.
            get { return szDomain; }
        }
        //=============================================
        public string RootDomainDN
        {
            get { return szDomainDN; }
            // Replacing the base DN redirects every later path built from szDomainDN; szDomain is
            // left as it was.
            set { szDomainDN = value; }
        }
        //=============================================
        public string ErrorAD
        {
            // Read after any call to learn why it failed or what it did; success messages are
            // stored here too, so the bool result is checked first.
            get { return m_szError; }
        }
        //=============================================
        public string ResellerName
        {
            // Name of the OU between a mail-domain OU and szDomainDN; the existence checks, the
            // attribute setters and AddMemberToGroup insert it into their paths.
            get
            {
                return szResellerName;
            }
            set
            {
                szResellerName = value;
            }
        }
        //=============================================
        public string DomainController
        {
            get
            {
                return m_szDC;
            }
            set
            {
                // Null or empty input is ignored, so once a server is set it cannot be cleared
                // back to a serverless binding through this setter.
                if (!string.IsNullOrEmpty(value))
                {
                    m_szDC = value;
                    if (m_szDC != string.Empty)
                    {
                        // The trailing slash lets the prefix be concatenated directly in front of
                        // a DN.
                        m_szDC = m_szDC + "/";
                    }
                    // InitAD re-reads the default naming context, so szDomainDN becomes
                    // "OU=Hosting,<domain>" again instead of gaining a second Hosting OU; creating
                    // the Hosting OU through the new server returns false when it already exists,
                    // and that result is not checked.
                    InitAD();
                }
            }
        }
        private string m_szOrgOUDistinguishedName = string.Empty;
        //=============================================
        //Constructor
        //=============================================
        public HCOrgUnit()
        {
            // Starting from empty strings means a failing InitAD leaves no null root or reseller
            // name.
            szDomainDN = "";
            szResellerName = "";
            // On failure szDomainDN is reset because InitAD may have stored the naming context
            // before throwing; m_szError keeps the exception text.
            if (InitAD() == false)
            {
                szDomainDN = "";
                return;
            }
            // Clears the status CreateOrgUnit left during InitAD, such as the "already exits" text
            // for an existing Hosting OU.
            m_szError = "";
        }
        //------------------
        public HCOrgUnit(string szOrgOUDistinguishedName, string szDomainController)
        {
            // No directory access happens here: szDomain stays unread and no Hosting OU is created
            // or appended, so the given DN is used as the base exactly as passed.
            m_szOrgOUDistinguishedName = szOrgOUDistinguishedName;
            RootDomainDN = szOrgOUDistinguishedName;
            if (!string.IsNullOrEmpty(szDomainController))
            {
                // Same trailing-slash form the DomainController setter produces, but InitAD is not
                // called.
                m_szDC = szDomainController;
                m_szDC = m_szDC + "/";
            }
        }
        //=============================================
        private bool InitAD()
        {
            // Reads the domain's default naming context, makes sure the Hosting OU exists below it
            // and rebases szDomainDN onto that OU; it returns false only when an exception occurs.
            bool bSuccess = false;
            try
            {
                // rootDSE is bound without m_szDC, so the naming context comes from whatever
                // server the serverless binding reaches.
                DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE");
                szDomainDN = rootDSE.Properties["defaultNamingContext"][0].ToString();
                szDomain = szDomainDN;
                // This has to run while szDomainDN is still the bare domain DN, so the OU is
                // created directly under the domain root; its false result for an existing OU is
                // not checked.
                CreateOrgUnit(szDefaultRootOU);
                //add named root
                szDomainDN = string.Format("OU={0},{1}", szDefaultRootOU, szDomainDN);
                bSuccess = true;
                DisposeDE(rootDSE);
            }
            catch (Exception ex)
            {
                // The earlier status text is kept after the new message rather than replaced.
                m_szError = " Exception : " + ex.Message +
                    " while accessing Active Directory\n" + m_szError;
            }

            return bSuccess;
        }
        //=============================================
        public bool CreateOrgUnit(string OUName)
        {
            // Creates OUName directly under szDomainDN. A missing root or an already existing OU
            // returns false with a status, so a repeated call only yields false and changes
            // nothing.
            string szRootDomainDN = szDomainDN;
            m_szError = "";
            try
            {
                string szLdapNewOUDomainPath = string.Format("LDAP://{0}OU={1},{2}", m_szDC, OUName, szRootDomainDN);
                string szLDAPRootDN = "LDAP://" + m_szDC + szRootDomainDN;
                // The root is checked first so a missing base yields its own status instead of an
                // exception or "already exits" text.
                if (DirectoryEntry.Exists(szLDAPRootDN) == false)
                {
                    m_szError = "No root domain exists in Active Direcory";
                    return false;
                }
                if (DirectoryEntry.Exists(szLdapNewOUDomainPath))
                {
                    m_szError = "OrganizationalUnit: " + szLdapNewOUDomainPath + " already exits";
                    return false;
                }
                DirectoryEntry root = new DirectoryEntry("LDAP://" + m_szDC + szRootDomainDN);
                // Children.Add only prepares the new entry; the object is written to the directory
                // when CommitChanges is called on it.
                DirectoryEntry top = root.Children.Add("OU=" + OUName, "organizationalUnit");
                top.CommitChanges();
                DisposeDE(root);
                // A success text is stored in the status as well.
                m_szError = "Organizational Unit: " + OUName + " created";
            }
            catch (Exception ex)
            {
                m_szError = " Exception : " + ex.Message;
                return false;
            }
            return true;
        }
        //=============================================
        //=============================================
        public bool CreateOrgUnit(string OUName, string parentOUName)
        {
            // Creates OUName inside parentOUName, which must itself be a direct child of
            // szDomainDN; the root, the parent and the absence of the new OU are checked in that
            // order before any write.
            string szRootDomainDN = szDomainDN;
            m_szError = "";
            try
            {
                string szParentOUDomainPath = string.Format("LDAP://{0}OU={1},{2}", m_szDC, parentOUName, szRootDomainDN);
                string szLdapNewOUDomainPath = string.Format("LDAP://{0}OU={1},OU={2},{3}", m_szDC, OUName, parentOUName, szRootDomainDN);
                string szLDAPRootDN = "LDAP://" + m_szDC + szRootDomainDN;
                if (DirectoryEntry.Exists(szLDAPRootDN) == false)
                {
                    m_szError = "No root domain exists in Active Direcory";
                    return false;
                }
                if (DirectoryEntry.Exists(szParentOUDomainPath) == false)
                {
                    m_szError = "Parent OU " + szParentOUDomainPath + " doesn't exist in Active Direcory";
                    return false;
                }
                if (DirectoryEntry.Exists(szLdapNewOUDomainPath))
                {
                    m_szError = "OrganizationalUnit: " + szLdapNewOUDomainPath + " already exits";
                    return false;
                }
                DirectoryEntry parentOU = new DirectoryEntry("LDAP://" + m_szDC + "OU=" + parentOUName + "," + szRootDomainDN);
                DirectoryEntry OUChild = parentOU.Children.Add("OU=" + OUName, "organizationalUnit");
                OUChild.CommitChanges();
                DisposeDE(parentOU);
                m_szError = "Organizational Unit: " + szLdapNewOUDomainPath + " created";
            }
            catch (Exception ex)
            {
                m_szError = " Exception : " + ex.Message;
                // On failure the status is extended with the name and authentication details of
                // the Windows identity the process runs under.
                WindowsIdentity wIdentity = WindowsIdentity.GetCurrent();
                m_szError += string.Format("\n Current Identity = {0}, IsSystem={1},IsAuthenticated={2}, AuthenticationType={3}, Token={4}",
                                                   wIdentity.Name, wIdentity.IsSystem, wIdentity.IsAuthenticated,
                                                   wIdentity.AuthenticationType,
                                                   wIdentity.Token.ToString());
                return false;
            }
            return true;
        }
        //=============================================
        public bool DeleteOrgUnit(string OUName)
        {
            // Deletes OUName directly under szDomainDN; the OU's existence is checked before the
            // root's, and each missing piece gets its own status.
            string szRootDomainDN = szDomainDN;
            string szLdapNewOUDomainPath = string.Format("LDAP://{0}OU={1},{2}", m_szDC, OUName, szRootDomainDN);
            try
            {
                if (DirectoryEntry.Exists("LDAP://" + m_szDC + "OU=" + OUName + "," + szRootDomainDN) == false)
                {
                    m_szError = string.Format("OU '{0}' does not exit", szLdapNewOUDomainPath);
                    return false;
                }
                if (DirectoryEntry.Exists("LDAP://" + m_szDC + szRootDomainDN) == false)
                {
                    m_szError = "Root " + szRootDomainDN + " doesn't exist in Active Direcory";
                    return false;
                }
                DirectoryEntry root = new DirectoryEntry("LDAP://" + m_szDC + szRootDomainDN);
                DirectoryEntry OUChild = new DirectoryEntry("LDAP://" + m_szDC + "OU=" + OUName + "," + szRootDomainDN);
                // Removal goes through the parent's Children collection. LDAP deletes only leaf
                // objects, so an OU that still has children is refused by the server and the error
                // ends in the catch.
                root.Children.Remove(OUChild);
                OUChild.CommitChanges();
                root.CommitChanges();
                root.Close();
                root.Dispose();
                OUChild.Close();
                OUChild.Dispose();
                m_szError = "Organizational Unit " + szLdapNewOUDomainPath + " deleted";
            }
            catch (Exception ex)
            {
                m_szError = " Exception : " + ex.Message;
                return false;
            }
            return true;
        }
        //=============================================
        public bool DeleteOrgUnit(string OUName, string parentOUName)
        {
            // Deletes OUName inside parentOUName under szDomainDN, checking parent, child and root
            // in that order before touching anything.
            string szRootDomainDN = szDomainDN;
            string szLdapNewOUDomainPath = string.Format("LDAP://{0}OU={1},OU={2},{3}", m_szDC, OUName, parentOUName, szRootDomainDN);
            string szParentOUDomainPath = string.Format("LDAP://{0}OU={1},{2}", m_szDC, parentOUName, szRootDomainDN);
            try
            {
                if (DirectoryEntry.Exists(szParentOUDomainPath) == false)
                {
                    m_szError = "Parent OU " + szParentOUDomainPath + " doesn't exist in Active Direcory";
                    return false;
                }
                if (DirectoryEntry.Exists(szLdapNewOUDomainPath) == false)
                {
                    m_szError = "OrganizationalUnit: " + szLdapNewOUDomainPath + " doesn't exit";
                    return false;
                }
                if (DirectoryEntry.Exists("LDAP://" + m_szDC + szRootDomainDN) == false)
                {
                    m_szError = "Root " + szRootDomainDN + " doesn't exist in Active Direcory";
                    return false;
                }
                // Both entries are bound by their full paths, which already carry m_szDC.
                DirectoryEntry parentOU = new DirectoryEntry(szParentOUDomainPath);
                DirectoryEntry OUChild = new DirectoryEntry(szLdapNewOUDomainPath);
                parentOU.Children.Remove(OUChild);
                OUChild.CommitChanges();
                parentOU.CommitChanges();
                parentOU.Close();
                parentOU.Dispose();
                OUChild.Close();
                OUChild.Dispose();
                m_szError = "Organizational Unit " + szLdapNewOUDomainPath + " deleted";
            }
            catch (Exception ex)
            {
                m_szError = " Exception : " + ex.Message;
                return false;
            }
            return true;
        }
        //=============================================
        public bool CheckMailDomainExists(string szMailDomainName)
        {
            // Looks for OU=<mail domain>,OU=<reseller>,<root>. It returns true only when that OU
            // exists; an empty domain name or an empty root returns false before any lookup.
            string szADPath = string.Format("OU={0},OU={1},{2}", szMailDomainName, szResellerName, szDomainDN);

            try
            {
                if (szMailDomainName == "")
                {
                    m_szError = "Invalid domain name";
                    return false;
                }
                if (szDomainDN == "")
                {
                    m_szError = "Invalid root domain";
                    return false;
                }
                // Existence gives true together with a status saying the OU exists.
                if (DirectoryEntry.Exists("LDAP://" + m_szDC + szADPath))
                {
                    m_szError = "OU/Domain " + szADPath + " exits in AD";
                    return true;
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                m_szError = ex.Message;
                return false;
            }

            // Reached when the lookup found nothing.
            m_szError = "OU/Domain " + szADPath + " does not exit";
            return false;
        }
        //=============================================
        public bool CheckUserExists(string szUserName, string szMailDomainName)
        {
            string szCanonicalUser = string.Format("LDAP://cn={0},OU={1},OU={2},{3}",
                                        szUserName, szMailDomainName, szResellerName, szDomainDN);
            try
            {
                if (szMailDomainName == "")
                {
                    m_szError = "Invalid domain name";
                    return false;
                }
                if (szUserName == "")
                {
                    m_szError = "Invalid user name";
                    return false;
                }
                if (DirectoryEntry.Exists(szCanonicalUser) == false)
                {
                    //No Match
                    m_szError = szUserName + "@" + szMailDomainName + " does not exist in AD";
                    return false;
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                m_szError = ex.Message;
                return false;
            }
            // True means the user exists, reported with a status saying it already exists.
            m_szError = szUserName + "@" + szMailDomainName + "  already exists in AD";
            return true;
        }
        //=============================================
        public bool CheckGroupExists(string groupName, string szMailDomainName)
        {
            // Same layout as CheckUserExists for a group, but with the m_szDC prefix; true means
            // the group exists, and empty names return false before the lookup.
            string szLDAPGroupPath = string.Format("LDAP://" + m_szDC + "cn={0},OU={1},OU={2},{3}", groupName, szMailDomainName,
                szResellerName, szDomainDN);
            try
            {
                if (szMailDomainName == "")
                {
                    m_szError = "Invalid domain name";
                    return false;
                }
                if (groupName == "")
                {
                    m_szError = "Invalid group name";
                    return false;
                }
                if (DirectoryEntry.Exists(szLDAPGroupPath) == false)
                {
                    m_szError = groupName + "@" + szMailDomainName + " does not exist in AD";
                    return false;
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                m_szError = ex.Message;
                return false;
            }
            m_szError = groupName + "@" + szMailDomainName + "  already exists in AD";
            return true;
        }
        //==============================
        public string GetDomainController()
        {
            try
            {
                // Returns the name of the first domain controller the current domain enumerates,
                // or an empty string when there is none or the lookup throws.
                // Domain.GetCurrentDomain works from the security context of the running process,
                // not from m_szDC.
                foreach (DomainController dc in
                               Domain.GetCurrentDomain().DomainControllers)
                {
                    return dc.Name;
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
            }
            return "";
        }
        //==============================
        public void DisposeDE(DirectoryEntry entry)
        {
            // Null is accepted and ignored; otherwise Close and Dispose release the entry's
            // binding.
            if (entry != null)
            {
                entry.Close();
                entry.Dispose();
            }
        }
        //=============================================
        public bool IsSPUser(string szUserName, string szSiteName)
        {
            // A user counts as SharePoint-enabled when ExtensionAttribute4 equals "HCSharePoint"
            // in any letter case, the value SetSPUserCustomAttribute writes. A missing user, a
            // missing attribute and a different value each give false with a status naming the
            // case.
            string szUserPath =
                string.Format("LDAP://cn={0},OU={1},OU={2},{3}", szUserName, szSiteName,
                szResellerName, szDomainDN);

            bool bSuccess = false;
            try
            {
                if (DirectoryEntry.Exists(szUserPath))
                {
                    DirectoryEntry userEntry = new DirectoryEntry(szUserPath);
                    if (userEntry.Properties["ExtensionAttribute4"].Value != null)
                    {
                        // LDAP attribute names are case-insensitive, so the two spellings read the
                        // same attribute; only the value is lowercased for the comparison.
                        if (userEntry.Properties["extensionattribute4"].Value.ToString().ToLower() == "hcsharepoint")
                        {
                            {
                                bSuccess = true;
                                m_szError = szUserName + "@" + szSiteName + " is Sharepoint enabled user";
                            }
                        }
                        else
                        {
                            m_szError = szUserName + "@" + szSiteName + " is Sharepoint not enabled user";
                        }
                    }
                    else
                    {
                        m_szError = "Custom Attribute doesn't exist for " + szUserName + "@" + szSiteName;
                    }
                    DisposeDE(userEntry);
                }
                else
                {
                    m_szError = szUserName + "@" + szSiteName + " does not exit";
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
            }
            return bSuccess;
        }
        //=============================================
        public bool SetSPUserCustomAttribute(string szUserName, string szSiteName)
        {
            // Marks a mail-domain user as SharePoint-enabled by writing ExtensionAttribute4 and
            // committing; a missing user returns false without any write.
            string szUserPath =
                string.Format("LDAP://cn={0},OU={1},OU={2},{3}", szUserName, szSiteName,
                szResellerName, szDomainDN);
            string szSPEnabledName = "HCSharePoint";
            bool bSuccess = false;
            try
            {
                if (DirectoryEntry.Exists(szUserPath))
                {
                    DirectoryEntry userEntry = new DirectoryEntry(szUserPath);
                    // Assigning Value replaces whatever the attribute holds; Add puts the first
                    // value into an empty one.
                    if (userEntry.Properties["ExtensionAttribute4"].Value != null)
                    {
                        userEntry.Properties["ExtensionAttribute4"].Value = szSPEnabledName;
                    }
                    else
                    {
                        userEntry.Properties["ExtensionAttribute4"].Add(szSPEnabledName);
                    }
                    userEntry.CommitChanges();
                    DisposeDE(userEntry);
                    m_szError = "Custom Attribute set successfully for " + szUserName + "@" + szSiteName;
                    bSuccess = true;
                }
                else
                {
                    m_szError = szUserName + "@" + szSiteName + " does not exit";
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
            }
            return bSuccess;
        }
        //=============================================
        public bool AddMemberToGroup(string szGroup, string szMailDomainName,
                                        string szMember, string szMemberMailDomainName)
        {
            // Adds a user of one mail domain to a group of another mail domain, or of the root,
            // binding through the first domain controller GetDomainController reports instead of
            // m_szDC.
            bool bSuccess = false;
            string szDomainOU = string.Empty;
            string szGroupPath = string.Empty;
            string szMemberPath = string.Empty;
            // Called before the status is cleared, so an error from the lookup is discarded; an
            // empty result falls back to serverless paths.
            string localDC = GetDomainController();
            m_szError = "";
            try
            {
                // An empty mail domain means the group sits directly under szDomainDN, e.g.
                // "CN=G1,OU=Hosting,DC=example,DC=org".
                if (szMailDomainName == string.Empty)
                {
                    szDomainOU = szDomainDN;
                }
                else
                {
                    szDomainOU = string.Format("OU={0},OU={1},{2}", szMailDomainName, szResellerName, szDomainDN);
                }
                if (localDC != string.Empty)
                {
                    szGroupPath = "LDAP://" + localDC + "/CN=" + szGroup + "," + szDomainOU;
                }
                else
                {
                    szGroupPath = "LDAP://CN=" + szGroup + "," + szDomainOU;
                }
                szMemberPath = string.Format("CN={0},OU={1},OU={2},{3}",
                    szMember, szMemberMailDomainName, szResellerName, szDomainDN);
                // The container is checked before the group so the status can say which of the two
                // is missing.
                if (DirectoryEntry.Exists(localDC != string.Empty ? "LDAP://" + localDC + "/" + szDomainOU : "LDAP://" + szDomainOU))
                {
                    if (DirectoryEntry.Exists(szGroupPath))
                    {
                        DirectoryEntry group = new DirectoryEntry(szGroupPath);
                        // The DN is added to the group's member list; anything the server refuses
                        // at CommitChanges ends in the catch with its message as status.
                        group.Properties["member"].Add(szMemberPath);
                        group.CommitChanges();
                        DisposeDE(group);
                        m_szError = "Member: " + szMember + " added successfully to group " + szGroup;
                        bSuccess = true;
                    }
                    else
                    {
                        m_szError = "Group: " + szGroupPath + " doesn't exit";
                    }
                }
                else
                {
                    m_szError = "DomainOU " + szDomainOU + " doesn't exist in Active Direcory";
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
            }
            return bSuccess;
        }
        //============================================
        public bool ModifydsHeuristics()
        {
            // The two-argument constructor leaves the domain unread; GetADDomainDN reads it.
            if (string.IsNullOrEmpty(szDomain))
            {
                GetADDomainDN();
            }
            // dsHeuristics lives on the Directory Service object in the configuration partition,
            // located here by prefixing "CN=Configuration," to the domain DN, e.g.
            // "...,CN=Configuration,DC=example,DC=org".
            string szADPath = "CN=Directory Service,CN=Windows NT,CN=Services,CN=Configuration," + szDomain;
            DirectoryEntry userEntry = new DirectoryEntry("LDAP://" + szADPath);

            string szvalue;
            bool bSuccess = true;
            try
            {
                // Forces the third character of dsHeuristics to '1' and leaves every other
                // position as it was.
                if (userEntry.Properties["dsHeuristics"].Value != null)
                {
                    // A shorter value is padded with '0', the value of an unset position.
                    szvalue = userEntry.Properties["dsHeuristics"].Value.ToString().PadRight(3, '0');
                    if (szvalue[2] != '1')
                    {
                        // Example: "0000002" has '0' at index 2 and becomes "0010002"; a stored
                        // "1" is padded to "100" and becomes "101"; a value that already holds '1'
                        // there skips this block.
                        szvalue = szvalue.Remove(2, 1);
                        szvalue = szvalue.Insert(2, "1");
                        userEntry.Properties["dsHeuristics"].Value = szvalue;
                    }
                }
                else
                {
                    // With no value stored, "001" sets only the third position.
                    szvalue = "001";
                    userEntry.Properties["dsHeuristics"].Add(szvalue);
                }
                // Committed in both branches, including when nothing was changed.
                userEntry.CommitChanges();
                DisposeDE(userEntry);
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                bSuccess = false;
            }
            return bSuccess;
        }
        //=============================================
        public bool SetMSExchQueryBaseDN(string szUserName, string szMailDomainName, string szGALDn)
        {
            // Writes szGALDn into the user's msExchQueryBaseDN. The user is addressed in the
            // mail-domain layout without the m_szDC prefix, and a missing user returns false
            // before any write.
            bool bSuccess = false;
            string szUserPath = string.Format("LDAP://cn={0},OU={1},OU={2},{3}",
                szUserName, szMailDomainName, szResellerName, szDomainDN);
            try
            {
                m_szError = "";
                if (DirectoryEntry.Exists(szUserPath) == false)
                {
                    m_szError = string.Format("User '{0}' does not exit", szUserName);
                    return false;
                }
                DirectoryEntry newEntry = new DirectoryEntry(szUserPath);
                // The attribute holds one value, so an earlier scope is replaced.
                newEntry.Properties["msExchQueryBaseDN"].Value = szGALDn;
                newEntry.CommitChanges();
                DisposeDE(newEntry);
                bSuccess = true;
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                bSuccess = false;
            }
            return bSuccess;
        }
        //=============================================
        public bool CheckDefaultSecurityGroupExists(string szGroupName)
        {
            // Default security groups are looked up as direct children cn=<group> of szDomainDN,
            // without the m_szDC prefix; true means the group exists.
            string szADPath = string.Format("LDAP://cn={0},{1}", szGroupName, szDomainDN);

            try
            {
                if (szGroupName == "")
                {
                    m_szError = "Invalid group name";
                    return false;
                }
                if (DirectoryEntry.Exists(szADPath) == false)
                {
                    m_szError = szADPath + " does not exist in AD";
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                return false;
            }
            m_szError = szADPath + " already exists in AD";
            return true;
        }
        //=============================================
        public string GetADDomainDN()
        {
            // This local hides the szDomainDN field, so the field keeps its Hosting-based value;
            // only szDomain and the return value receive the bare naming context, and an empty
            // string is returned on failure.
            string szDomainDN = "";

            try
            {
                // Unlike InitAD, this reads rootDSE through m_szDC.
                DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + m_szDC + "rootDSE");
                szDomain = rootDSE.Properties["defaultNamingContext"][0].ToString();
                szDomainDN = szDomain;
                DisposeDE(rootDSE);
                m_szError = "AD Domain is: " + szDomain;
            }
            catch (Exception ex)
            {
                // As in InitAD, the earlier status is kept after the exception text.
                m_szError = " Exception : " + ex.Message +
                    " while accessing Active Directory\n" + m_szError;
            }
            return szDomainDN;
        }
        //SET UPNSUFFIX
        //=============================================
        //=============================================
        public bool SetUPNSuffix(string szMailDomainName, string szOrgOU, string userName, string userPassword)
        {
            // Adds the mail domain as a UPN suffix on the object found at szOrgOU, binding with
            // the given credentials instead of the process identity.
            string szDomainPath = FormatObjPath(szOrgOU);
            bool bSuccess = false;
            try
            {
                DirectoryEntry entry = new DirectoryEntry(szDomainPath, userName, userPassword);
                DirectorySearcher mySearcher = new DirectorySearcher(entry);
                // FindOne runs with the searcher's defaults, filter (objectClass=*) and subtree
                // scope, so the result is the first object the server returns at or below szOrgOU.
                SearchResult result = mySearcher.FindOne();
                if (result == null)
                {
                    m_szError = "unable to locate any mail domain " + szMailDomainName;
                }
                else
                {
                    // Prints the status left by an earlier operation, not one set here.
                    Console.WriteLine("\t" + m_szError);
                    Console.WriteLine("\tSetting uPNSuffixes");
                    {
                        DirectoryEntry domain = result.GetDirectoryEntry();
                        // Both branches add the suffix; the Contains test keeps an existing value
                        // from being added twice. Example: {a.example} plus "b.example" becomes
                        // {a.example, b.example}, while adding "a.example" again changes nothing.
                        if (domain.Properties["upnSuffixes"].Value != null)
                        {
                            if (domain.Properties["upnSuffixes"].Contains(szMailDomainName) == false)
                            {
                                domain.Properties["upnSuffixes"].Add(szMailDomainName);
                            }
                        }
                        else
                        {
                            domain.Properties["upnSuffixes"].Add(szMailDomainName);
                        }
                        domain.CommitChanges();
                        DisposeDE(domain);
                    }
                }
                DisposeDE(entry);
                mySearcher.Dispose();
                // Reached whether or not an object was found, so true means only that no exception
                // occurred.
                bSuccess = true;
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                Console.WriteLine("\tException: " + m_szError);
            }
            return bSuccess;
        }
        //MOVE EXCHANGE DIRECTORY USERS TO APPROPRIATE FOLDERS
        //=============================================
        public bool MoveExchangeUsers(string szMailDomainName, string szOrgOU)
        {
            string szNewOU = FormatObjPath(szOrgOU);
            // GetADDomainDN also refreshes szDomain and overwrites the status before the search
            // base is built.
            string szRootDN = FormatObjPath(GetADDomainDN());
            string szDN = "";
            bool bSuccess = false;
            // Checked before the try block, so a missing target OU returns false with a status and
            // nothing is searched.
            if (DirectoryEntry.Exists(szNewOU) == false)
            {
                m_szError = "Organziation OU: " + szNewOU + " doesn't exists in AD";
                return false;
            }
            DirectoryEntry destinationEntry = new DirectoryEntry(szNewOU);
            try
            {
                if (DirectoryEntry.Exists(szRootDN))
                {
                    DirectoryEntry entry = new DirectoryEntry(szRootDN);
                    DirectorySearcher mySearcher = new DirectorySearcher(entry);
                    //search only for mail enabled users
                    mySearcher.Filter = "(& (objectClass=user)(mail=*@" + EscapeLdapFilterValue(szMailDomainName) + ")(homeMDB=*)(mailNickname=*))";
                    mySearcher.PageSize = 1000;
                    SearchResultCollection users = mySearcher.FindAll();
                    if (users == null)
                    {
                        m_szError = "unable to locate any mail enabled user with  @" + szMailDomainName;
                    }
                    else
                    {
                        m_szError = "Retrieved= " + users.Count + " users";
                        Console.WriteLine("\t" + m_szError);
                        Console.WriteLine("\tMoving all users to NewOU= " + szOrgOU);

                        // An exception while handling any one user leaves the loop through the
                        // catch, so later users are not processed and the method returns false.
                        foreach (SearchResult result in users)
                        {
                            DirectoryEntry user = result.GetDirectoryEntry();
                            if (user.Properties["DistinguishedName"].Value != null)
                            {
                                szDN = user.Properties["DistinguishedName"].Value.ToString();

                                string szmail = user.Properties["mail"].Value.ToString();
                                // Mailboxes whose lowercased address starts with one of these
                                // prefixes are skipped and stay where they are; the search filter
                                // guarantees mail is present.
                                if (szmail.ToLower().StartsWith("federatedemail") ||
                                    szmail.ToLower().StartsWith("systemmailbox{") ||
                                    szmail.ToLower().StartsWith("administrator@") ||
                                    szmail.ToLower().StartsWith("healthmailbox") ||
                                    szmail.ToLower().StartsWith("discoverysearchmailbox"))
                                {
                                    Console.WriteLine("\tSkipped system user: " + szDN);
                                    DisposeDE(user);
                                    continue;
                                }
                                // The leading comma anchors the match at an RDN boundary, and
                                // Contains accepts any depth. Example: with szOrgOU
                                // "OU=Org1,OU=R1,OU=Hosting,DC=example,DC=org",
                                // "CN=Ann,OU=Sub,OU=Org1,OU=R1,..." stays, while
                                // "CN=Ann,CN=Users,DC=example,DC=org" is moved.
                                if (!szDN.ToLower().Contains("," + szOrgOU.ToLower()))
                                {
                                    Console.WriteLine("\tDN= " + szDN);
                                    // The raw name is escaped so a comma or similar character
                                    // stays part of one RDN; the result is the DN the user would
                                    // have after the move.
                                    string szCanonicalUser = "CN=" + EscapeDNValue(user.Properties["name"].Value.ToString()) + "," + szOrgOU;
                                    if (DirectoryEntry.Exists("LDAP://" + szCanonicalUser))
                                    {
                                        Console.ForegroundColor = ConsoleColor.Red;
                                        Console.WriteLine("\tUser '" + szDN + "' could not be moved. An object '" + szCanonicalUser + "' already exists in target OU.");
                                        Console.ForegroundColor = ConsoleColor.White;
                                    }
                                    else
                                    {
                                        // MoveTo keeps the object's RDN and changes only its
                                        // container.
                                        user.MoveTo(destinationEntry);
                                        user.CommitChanges();
                                        Console.WriteLine("\tMoved successfully");
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("\tUser is in correct OU: " + szDN);
                                }
                            }
                            DisposeDE(user);
                        }
                        users.Dispose();
                    }
                    DisposeDE(entry);
                    mySearcher.Dispose();
                    bSuccess = true;
                }
                else
                {
                    m_szError = "Organization OU " + szOrgOU + " doesn't exist in Active Direcory";
                    Console.WriteLine("\tError: " + m_szError);
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                Console.WriteLine("\tException: " + m_szError);
            }
            // Released on every path that passed the target check, failures included.
            DisposeDE(destinationEntry);
            return bSuccess;
        }
        //=============================================
        //MOVE EXCHANGE DIRECTORY GROUPS TO APPROPRIATE FOLDERS
        //=============================================
        public bool MoveExchangeGroups(string szMailDomainName, string szOrgOU)
        {
            // Same procedure as MoveExchangeUsers for the domain's mail-enabled groups, without
            // the system-mailbox exclusion and without requiring homeMDB.
            string szNewOU = FormatObjPath(szOrgOU);
            string szRootDN = FormatObjPath(GetADDomainDN());
            string szDN = "";
            bool bSuccess = false;
            if (DirectoryEntry.Exists(szNewOU) == false)
            {
                m_szError = "Organization OU: " + szNewOU + " doesn't exists in AD";
                return false;
            }
            DirectoryEntry destinationEntry = new DirectoryEntry(szNewOU);
            try
            {
                if (DirectoryEntry.Exists(szRootDN))
                {
                    DirectoryEntry entry = new DirectoryEntry(szRootDN);
                    DirectorySearcher mySearcher = new DirectorySearcher(entry);
                    //SECURITY AND DISTRIBUTION GROUP without selecting extra fields
                    mySearcher.Filter = "(& (objectClass=group)(mail=*@" + EscapeLdapFilterValue(szMailDomainName) + ")" +
                                        "(mailNickname=*))";
                    // A non-zero PageSize turns on paged results, so more groups than the server's
                    // per-query limit come back.
                    mySearcher.PageSize = 1000;
                    SearchResultCollection groups = mySearcher.FindAll();
                    if (groups == null)
                    {
                        m_szError = "unable to locate any mail enabled group with @" + szMailDomainName;
                    }
                    else
                    {
                        m_szError = "Retrieved = " + groups.Count + " groups";
                        Console.WriteLine("\t" + m_szError);
                        Console.WriteLine("\tMoving all group to NewOU= " + szOrgOU);
                        foreach (SearchResult result in groups)
                        {
                            DirectoryEntry dGroup = result.GetDirectoryEntry();
                            if (dGroup.Properties["DistinguishedName"].Value != null)
                            {
                                szDN = dGroup.Properties["DistinguishedName"].Value.ToString();
                                // Groups anywhere below szOrgOU, nested OUs included, count as
                                // correctly placed.
                                if (!szDN.ToLower().Contains("," + szOrgOU.ToLower()))
                                {
                                    Console.WriteLine("\tDN= " + szDN);
                                    // An object with the same escaped name already in the target
                                    // keeps the group where it is and is reported in red.
                                    string szCanonicalUser = "CN=" + EscapeDNValue(dGroup.Properties["name"].Value.ToString()) + "," + szOrgOU;
                                    if (DirectoryEntry.Exists("LDAP://" + szCanonicalUser))
                                    {
                                        Console.ForegroundColor = ConsoleColor.Red;
                                        Console.WriteLine("\tGroup '" + szDN + "' could not be moved. An object '" + szCanonicalUser + "' already exists in target OU.");
                                        Console.ForegroundColor = ConsoleColor.White;
                                    }
                                    else
                                    {
                                        dGroup.MoveTo(destinationEntry);
                                        dGroup.CommitChanges();
                                        Console.WriteLine("\tMoved successfully");
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("\tGroup is in correct OU: " + szDN);
                                }
                            }
                            DisposeDE(dGroup);
                        }
                        groups.Dispose();
                    }
                    DisposeDE(entry);
                    mySearcher.Dispose();
                    bSuccess = true;
                }
                else
                {
                    m_szError = "Organziation OU " + szOrgOU + " doesn't exist in Active Direcory";
                    Console.WriteLine("\tError: " + m_szError);
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                Console.WriteLine("\tException: " + m_szError);
            }
            DisposeDE(destinationEntry);
            return bSuccess;
        }
        //=============================================
        //SET DEFAULT GLOBAL ADDRESS LIST FOR THE USERS
        //=============================================
        public bool SetDefaultGALForUsers(string szMailDomainName, string szOrgOU, string szGALDn)
        {
            // Sets msExchQueryBaseDN on every matching user found inside szOrgOU only, whereas the
            // move methods search the whole domain.
            string szHCDomainPath = FormatObjPath(szOrgOU);
            bool bSuccess = false;
            try
            {
                if (DirectoryEntry.Exists(szHCDomainPath))
                {
                    DirectoryEntry entry = new DirectoryEntry(szHCDomainPath);

                    DirectorySearcher mySearcher = new DirectorySearcher(entry);
                    //search only for mail enabled users
                    mySearcher.Filter = "(& (objectClass=user)(mail=*@" + EscapeLdapFilterValue(szMailDomainName) + ")(homeMDB=*)(mailNickname=*))";

                    SearchResultCollection users = mySearcher.FindAll();
                    if (users == null)
                    {
                        m_szError = "unable to locate any mail enabled user in " + szMailDomainName;
                    }
                    else
                    {
                        m_szError = "Retrieved= " + users.Count + " users";
                        Console.WriteLine("\t" + m_szError);
                        Console.WriteLine("\tSetting users GAL");
                        foreach (SearchResult result in users)
                        {
                            DirectoryEntry dGroup = result.GetDirectoryEntry();
                            // Clearing then adding leaves exactly one value, szGALDn, whatever the
                            // attribute held before.
                            if (dGroup.Properties["msExchQueryBaseDN"].Value != null)
                            {
                                dGroup.Properties["msExchQueryBaseDN"].Clear();
                            }
                            dGroup.Properties["msExchQueryBaseDN"].Add(szGALDn);
                            // Each user is committed separately, so an exception part-way leaves
                            // earlier users updated and returns false.
                            dGroup.CommitChanges();
                            DisposeDE(dGroup);
                        }
                        users.Dispose();
                    }
                    DisposeDE(entry);
                    mySearcher.Dispose();
                    bSuccess = true;
                }
                else
                {
                    m_szError = "Organization OU " + szOrgOU + " doesn't exist in Active Direcory";
                    Console.WriteLine("\tError: " + m_szError);
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                Console.WriteLine("\tException: " + m_szError);
            }
            return bSuccess;
        }
        //=============================================
        //ADD USERS TO DEFAULT DISTRIBUTION AND SECURITY GROUP
        //=============================================
        public bool AddUsersToDefaultSecGroup(string szMailDomainName, string szOrgName, string szOrgOU)
        {
            // Puts every mail-enabled user of the mail domain, searched across the whole domain,
            // into the group <org name>_DL directly under szOrgOU.
            string szNewOU = FormatObjPath(szOrgOU);
            string szRootDN = FormatObjPath(GetADDomainDN());
            string szDN = "";
            // Example: org name "Org1" gives the group "CN=Org1_DL,<szOrgOU>".
            string szDefaultDLName = szOrgName + "_DL";
            string szDefaultGrpDN = "";
            bool bSuccess = false;
            if (DirectoryEntry.Exists(szRootDN) == false)
            {
                m_szError = "Domain : " + szNewOU + " doesn't exists in AD";
                return false;
            }
            // Stays null when the group is missing, which skips the search and returns false with
            // the status already set.
            DirectoryEntry destinationEntry = null;
            try
            {
                if (DirectoryEntry.Exists(szNewOU))
                {
                    szDefaultGrpDN = FormatObjPath("CN=" + szDefaultDLName + "," + szOrgOU);
                    // The group must already exist; this method only fills its membership.
                    if (DirectoryEntry.Exists(szDefaultGrpDN))
                    {
                        destinationEntry = new DirectoryEntry(szDefaultGrpDN);
                    }
                    else
                    {
                        m_szError = "Group: " + szDefaultGrpDN + " doesn't exit";
                    }
                    if (destinationEntry != null)
                    {
                        DirectoryEntry entry = new DirectoryEntry(szRootDN);
                        DirectorySearcher mySearcher = new DirectorySearcher(entry);
                        //search only for mail enabled users
                        mySearcher.Filter = "(& (objectClass=user)(mail=*@" + EscapeLdapFilterValue(szMailDomainName) + ")(homeMDB=*)(mailNickname=*))";
                        mySearcher.PageSize = 1000;
                        SearchResultCollection users = mySearcher.FindAll();
                        if (users == null)
                        {
                            m_szError = "unable to locate any mail enabled user in " + szMailDomainName;
                        }
                        else
                        {
                            m_szError = "Retrieved= " + users.Count + " users";
                            Console.WriteLine("\n\t" + m_szError);
                            Console.WriteLine("\n\tAddng all users to defalut Group " + szDefaultGrpDN);
                            foreach (SearchResult result in users)
                            {
                                DirectoryEntry user = result.GetDirectoryEntry();
                                if (user.Properties["DistinguishedName"].Value != null)
                                {
                                    szDN = user.Properties["DistinguishedName"].Value.ToString();
                                    // Users already listed are skipped, and each addition is
                                    // committed at once, so a failure keeps the users added before
                                    // it.
                                    if (destinationEntry.Properties["member"].Contains(szDN) == false)
                                    {
                                        destinationEntry.Properties["member"].Add(szDN);
                                        destinationEntry.CommitChanges();
                                    }
                                }
                                DisposeDE(user);
                            }
                            users.Dispose();
                            DisposeDE(destinationEntry);
                            // True only when the search returned a collection; a missing group or
                            // OU leaves it false.
                            bSuccess = true;
                        }
                        DisposeDE(entry);
                        mySearcher.Dispose();
                    }
                }
                else
                {
                    m_szError = "Mail Domain OU " + szNewOU + " doesn't exist in Active Direcory";
                    Console.WriteLine("\n\tError: " + m_szError);
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                Console.WriteLine("\n\tException: " + m_szError);
            }
            return bSuccess;
        }
        //=============================================
        //=============================================
        //This will check existence of any object i.e. User/group/ computer
        public bool CheckObjectExists(string szObjDN)
        {
            string szLDAPObjDN = FormatObjPath(szObjDN);
            bool bSuccess = false;
            try
            {
                if (DirectoryEntry.Exists(szLDAPObjDN))
                {
                    m_szError = "Object " + szLDAPObjDN + " exists in AD,";
                    bSuccess = true;
                }
                else
                {
                    m_szError = "Object " + szLDAPObjDN + " does not exist.";
                }
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
            }
            return bSuccess;
        }
        //=============================================
        //HOSTING CONSOLE ATTRIBUTES SET FOR CONNECTIVITY resellerID for USER
        //=============================================
        public bool SetHCExchangeMailboxAttributes(string szUserDN, string szOrgName, string szPrimaryEmailID)
        {
            // Sets ExtensionAttribute2 to the organization name and replaces the mail attribute
            // with the primary address; a missing user returns false with a status.
            string szUserLDAPPath = FormatObjPath(szUserDN);
            bool bSuccess = false;
            try
            {
                if (DirectoryEntry.Exists(szUserLDAPPath))
                {
                    DirectoryEntry userEntry = new DirectoryEntry(szUserLDAPPath);
                    {
                        //add reseller custom attribuite = organization name which will be used to identify
                        //exchange enabled users
                        if (userEntry.Properties["ExtensionAttribute2"].Value != null)
                        {
                            userEntry.Properties["ExtensionAttribute2"].Value = szOrgName;
                        }
                        else
                        {
                            userEntry.Properties["ExtensionAttribute2"].Add(szOrgName);
                        }
                        //rather than adding new "emailaddress" attribute, modified existing "mail" attribute
                        userEntry.Properties["mail"].Value = szPrimaryEmailID;
                    }
                    // Both attribute changes are written together by this single commit.
                    userEntry.CommitChanges();
                    DisposeDE(userEntry);
                    bSuccess = true;
                }
                else
                {
                    m_szError = szUserLDAPPath + " does not exit";
                }
            }
            catch (Exception ex)
            {
                m_szError = "Exception: " + ex.Message;
            }
            return bSuccess;
        }
        //=============================================
        //HOSTING CONSOLE ATTRIBUTES SET FOR CONNECTIVITY resellerID for GROUP
        //=============================================
        public bool SetHCExchangeDGAttributes(string szListDN, string szOrgName, string szPrimaryEmailID)
        {
            string szListLDAPPath = FormatObjPath(szListDN);
            bool bSuccess = false;
            try
            {
                if (DirectoryEntry.Exists(szListLDAPPath))
                {
                    DirectoryEntry listEntry = new DirectoryEntry(szListLDAPPath);
                    {
                        //add reseller custom attribuite = organization name which will be used to identify
                        //exchange enabled groups
                        if (listEntry.Properties["ExtensionAttribute2"].Value != null)
                        {
                            listEntry.Properties["ExtensionAttribute2"].Value = szOrgName;
                        }
                        else
                        {
                            listEntry.Properties["ExtensionAttribute2"].Add(szOrgName);
                        }
                        //Set email address for the distribution list
                        listEntry.Properties["mailNickName"].Value = szPrimaryEmailID.Replace("@", "_");
                        //rather than adding new "emailaddress" attribute, modified existing "mail" attribute
                        listEntry.Properties["mail"].Value = szPrimaryEmailID;
                    }
                    listEntry.CommitChanges();
                    DisposeDE(listEntry);
                    bSuccess = true;
                }
                else
                {
                    m_szError = szListLDAPPath + " does not exit";
                }
            }
            catch (Exception ex)
            {
                m_szError = "Exception: " + ex.Message;
            }
            return bSuccess;
        }
        //=============================================
        //=============================================
        //szUserDN: FQDN without LDAP://
        //szNewName: new name without CN=, example: i1345it83
        public bool RenameUser(string szUserName, string szUserDN, string szNewName)
        {
            try
            {
                // Names are compared without case, so "Ann" and "ann" count as equal and return
                // true without touching the directory; a null name throws here and returns false
                // through the catch.
                if (szUserName.ToLower() == szNewName.ToLower())
                {
                    m_szError = "Both names are same";
                    return true;
                }
                string szUserLDAPPath = FormatObjPath(szUserDN);
                if (DirectoryEntry.Exists(szUserLDAPPath) == false)
                {
                    m_szError = "User " + szUserLDAPPath + " does not exit";
                    return false;
                }
                DirectoryEntry userEntry = new DirectoryEntry(szUserLDAPPath);
                // Rename changes only the RDN and leaves the object in its container:
                // "CN=ann,OU=Org1,..." becomes "CN=<new name>,OU=Org1,...".
                userEntry.Rename("CN=" + szNewName);
                userEntry.CommitChanges();
                DisposeDE(userEntry);
                m_szError = " New name of the user " + szUserName + " is " + szNewName;
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                return false;
            }
            return true;
        }
        //=============================================
        //=============================================
        //szListDN: FQDN without LDAP://
        //szNewName: new name without CN=, example: i1345it83
        public bool RenameList(string szListName, string szListDN, string szNewName)
        {
            try
            {
                // Same case-insensitive shortcut as RenameUser; equal names count as success.
                if (szListName.ToLower() == szNewName.ToLower())
                {
                    m_szError = "Both names are same";
                    return true;
                }
                string szListLDAPPath = FormatObjPath(szListDN);
                if (DirectoryEntry.Exists(szListLDAPPath) == false)
                {
                    m_szError = "List " + szListLDAPPath + " does not exit";
                    return false;
                }
                DirectoryEntry listEntry = new DirectoryEntry(szListLDAPPath);
                // Only the RDN changes; mail and nickname attributes keep their values.
                listEntry.Rename("CN=" + szNewName);
                listEntry.CommitChanges();
                DisposeDE(listEntry);
                m_szError = " New name of the list " + szListName + " is " + szNewName;
            }
            catch (Exception ex)
            {
                m_szError = ex.Message;
                return false;
            }
            return true;
        }
        //=============================================
        //Format path of the object
        public string FormatObjPath(string szObjDn)
        {
            return "LDAP://" + m_szDC + szObjDn;
        }
        //=============================================
        //Escape special characters of a value used inside an LDAP search filter
        private static string EscapeLdapFilterValue(string szValue)
        {
            // Null or empty values come back unchanged.
            if (string.IsNullOrEmpty(szValue))
            {
                return szValue;
            }
            // The backslash is replaced first so the backslashes inserted for the other characters
            // are not escaped again. Example: "a*b(c)" becomes "a\2ab\28c\29", each special
            // character written as a backslash and its two hex digits, NUL included.
            return szValue.Replace("\\", "\\5c")
                          .Replace("*", "\\2a")
                          .Replace("(", "\\28")
                          .Replace(")", "\\29")
                          .Replace("\0", "\\00");
        }

        //=============================================
        //Escape special characters of a value used as the name part of a distinguished name
        private static string EscapeDNValue(string szValue)
        {
            // Null or empty values come back unchanged.
            if (string.IsNullOrEmpty(szValue))
            {
                return szValue;
            }
            // The backslash is replaced first, as in EscapeLdapFilterValue. Example: "Smith, John"
            // becomes "Smith\, John".
            szValue = szValue.Replace("\\", "\\\\")
                             .Replace(",", "\\,")
                             .Replace("+", "\\+")
                             .Replace("\"", "\\\"")
                             .Replace("<", "\\<")
                             .Replace(">", "\\>")
                             .Replace(";", "\\;")
                             .Replace("=", "\\=");
            // A leading '#' would read as a hex-encoded value, so it is escaped as well.
            if (szValue.StartsWith("#"))
            {
                szValue = "\\" + szValue;
            }
            return szValue;
        }

        public enum objectClass
        {
            USER = 0,
            GROUP = 1,
            COMPUTER = 2,
        }
        public enum returnType
        {
            DISTINGUISHED_NAME = 0,
            OBJECTGUID = 1,
        }
    }
}
