/*
 * Shared string constants: EvriDor account, group, application pool and site names; registry head
 * names and full HKLM paths; and Windows version display names.
 */
namespace EvriDor
{
	public class CommonInclude
	{
		public const string HC_ADMIN_USER_DESC		= "EvriDor Administrator";
		public const string HC_ADMIN_USER			= "HCAdministrator";
        public const string HC7_ADMIN_USER = "HC7Administrator";
        public const string HC7_GROUP = "HC7Group";
		public const string HC_GROUP				= "HCGroup";
		public const string HC_GROUP_DESC			= "EvriDor Group";
		public const string HC_APP_POOL				= "HCAppPool";
        public const string HC7_APP_POOL = "HC7AppPool";
		public const string HC_SITE_NAME			= "EvriDor";
        public const string HC7_SITE_NAME = "EvriDor 7C";
        public const string HC7_REG_HEAD = "EvriDor";
        public const string HC6_REG_HEAD = "Nt Web EvriDor";
        /// <summary>
        /// The HC6 paths sit under a separate vendor key from the HC_ paths. Each _EX variant is
        /// its base path plus a trailing backslash, so a subkey name can be appended directly.
        /// </summary>
        public const string HC6_REGPATH = @"SOFTWARE\Contoso Labs\Nt Web EvriDor";
        public const string HC6_REGPATH_EX = @"SOFTWARE\Contoso Labs\Nt Web EvriDor\";
        public const string HC_REGPATH = @"SOFTWARE\EvriDor";
        public const string HC_REGPATH_EX = @"SOFTWARE\EvriDor\";
        public const string HC_REG_LOGGING = "Logging";
        public const string HC_REG_GENERAL = "General";
		public const string HC_LOG_DIR				= "Logs";
        /// <summary>
        /// Each full path equals HC_REGPATH_EX plus a head name. For example, HC_REGPATH_EX +
        /// HC_REG_LOGGING gives exactly HC_REG_LOGGING_PATH.
        /// </summary>
        public const string HC_REG_GENERAL_PATH = @"SOFTWARE\EvriDor\General";
		public const string HC_REG_LOGGING_PATH		= @"SOFTWARE\EvriDor\Logging";
		public const string HC_REG_DNS_PATH			= @"SOFTWARE\EvriDor\DNS";
		public const string HC_REG_SERVERS_PATH		= @"SOFTWARE\EvriDor\Servers";
		public const string HC_REG_IIS_PATH			= @"SOFTWARE\EvriDor\IIS";
		public const string HC_REG_SERVICES_PATH	= @"SOFTWARE\EvriDor\Services";
		public const string HC_REG_RBX_PATH			= @"SOFTWARE\EvriDor\rebuildXpress";
		
		/// <summary>
		/// Plain display strings for Windows versions. Nothing in this class detects the running
		/// system.
		/// </summary>
		public const string WINDOWS_2000			= "Windows 2000";
		public const string WINDOWS_XP				= "Windows XP";
		public const string WINDOWS_2003_SERVER		= "Windows 2003 Server";  
		public const string WINDOWS_2008_SERVER_R2  = "Windows 2008 Server R2";	  
		public const string WINDOWS_2008_SERVER     = "Windows 2008 Server";	  
		public const string WINDOWS_2012_SERVER     = "Windows 2012 Server";	  
		public const string WINDOWS_2012_SERVER_R2  = "Windows 2012 Server R2";	  
	}
}
