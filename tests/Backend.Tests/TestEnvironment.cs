using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// One temporary machine for the whole run: HKLM in a temporary MONO_REGISTRY_PATH, and an
    /// InstallPath with Logs, SavedXML and ini (holding the shipped ErrorCodes.xml).
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Root;
        public static readonly string InstallPath;

        static TestEnvironment()
        {
            Root = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            InstallPath = Path.Combine(Root, "install");
            foreach (string folder in new[] { "Logs", "SavedXML", "ini" })
                Directory.CreateDirectory(Path.Combine(InstallPath, folder));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ini", "ErrorCodes.xml"),
                Path.Combine(InstallPath, "ini", "ErrorCodes.xml"));
            SetValue("General", "InstallPath", InstallPath);
            SetValue("General", "Version", "7.5");
            SetValue("General", "ServicePack", "SP2");
            SetValue("Logging", "HCXMLEngine", "0");
            SetValue("Logging", "HCMailDelivery", 0);
            SetValue("Logging", "HCMail", 0);
        }

        /// <summary>Makes sure the temporary machine is set up (the static constructor has run).</summary>
        public static void Prepare()
        {
        }

        /// <summary>Writes a value under HKLM\SOFTWARE\EvriDor\head, creating the key.</summary>
        public static void SetValue(string szHead, string szName, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EvriDor\" + szHead))
                key.SetValue(szName, value);
        }

        public static void DeleteValue(string szHead, string szName)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EvriDor\" + szHead))
                key.DeleteValue(szName, false);
        }

        /// <summary>Turns HCMail logging on and returns today's HCMail log file, removed first.</summary>
        public static string StartHCMailLog()
        {
            SetValue("Logging", "HCMail", 1);
            string log = Path.Combine(InstallPath, "Logs", "HCMail-" + DateTime.Now.ToString("dd-MM-yy") + ".xml");
            File.Delete(log);
            return log;
        }

        /// <summary>A new empty folder under the run's root.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
