/*
 * Writes the settings under HKLM\SOFTWARE\EvriDor, queues one mail with an attachment through
 * CHCMail, then prints rows of tblEmails as XML through CHCDBHandler. The registry is written
 * before either object is created. The exit code is 2 when fewer than five arguments are given, 1
 * when SendMail returns false (its m_szErrorReason goes to standard error), and 0 otherwise.
 * Writing under LocalMachine needs rights to create keys there.
 */
using System;
using System.IO;
using EvriDor;
using Microsoft.Win32;

namespace QueueMail
{
    /// <summary>
    /// Example: writes the panel's registry settings, queues one mail with CHCMail and prints the
    /// queued mails as XML. Usage: QueueMail.exe SERVER,PORT DATABASE USER PASSWORD TO
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: QueueMail.exe SERVER,PORT DATABASE USER PASSWORD TO");
                return 2;
            }
            string installPath = Path.Combine(Path.GetTempPath(), "evridor-example");
            // Creating the Logs folder also creates installPath, and an existing folder is left as
            // it is.
            Directory.CreateDirectory(Path.Combine(installPath, "Logs"));
            using (RegistryKey general = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EvriDor\General"))
            {
                general.SetValue("InstallPath", installPath);
                // The server argument is stored exactly as typed, for example "db1,1433".
                general.SetValue("DatabaseServer", args[0]);
                general.SetValue("DatabaseName", args[1]);
                general.SetValue("DBUserID", args[2]);
                general.SetValue("DBUserPassword", args[3]);
            }
            using (RegistryKey logging = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EvriDor\Logging"))
                logging.SetValue("HCMailDelivery", 0);

            CHCMail mail = new CHCMail();
            mail.m_szTo = args[4];
            mail.m_szFrom = "panel@example.com";
            mail.m_szSubject = "Welcome";
            mail.m_szBody = "Your account is ready.";
            mail.AddAttachment("readme.txt", System.Text.Encoding.UTF8.GetBytes("Hello"));
            if (!mail.SendMail())
            {
                Console.Error.WriteLine(mail.m_szErrorReason);
                return 1;
            }

            CHCDBHandler db = new CHCDBHandler();
            Console.WriteLine(db.QueryToXML("mails", "SELECT EmailID, ToAdd, Subject FROM tblEmails ORDER BY EmailID"));
            db.Dispose();
            return 0;
        }
    }
}
