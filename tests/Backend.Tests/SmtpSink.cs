/*
 * Runs a small SMTP server for tests. The constructor starts a TcpListener and a background thread
 * that accepts connections, and each connection gets its own background thread running Serve.
 * Serve reads commands line by line, answers with fixed replies, and builds a Message from MAIL,
 * RCPT and DATA, adding it to the shared Messages list under a lock once the data ends. Disposing
 * stops the listener, which ends the accept loop; connections already open keep running until the
 * client quits or closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Backend.Tests
{
    /// <summary>
    /// A test SMTP server on a loopback address (127.0.0.1 unless given) that keeps every message
    /// it is given. With a login set, it
    /// offers AUTH PLAIN and LOGIN and refuses MAIL until the client has authenticated.
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        public class Message
        {
            public string From;
            public List<string> To = new List<string>();
            public string Data;
            public string AuthenticatedUser;
        }

        private readonly TcpListener m_Listener;
        private readonly string m_User;
        private readonly string m_Password;
        /// <summary>
        /// Connection threads add to this list under a lock on the list itself.
        /// </summary>
        public readonly List<Message> Messages = new List<Message>();

        public SmtpSink(int port, string szUser = null, string szPassword = null, string szAddress = "127.0.0.1")
        {
            m_User = szUser;
            m_Password = szPassword;
            // Port 0 lets the system pick a free port, which Port then reports.
            m_Listener = new TcpListener(IPAddress.Parse(szAddress), port);
            m_Listener.Start();
            // Background threads do not keep the test process alive once the tests end.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptTcpClient throw in the accept thread, which leaves
            // its loop through the empty catch.
            m_Listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                // AutoFlush sends each reply at once, so the client is not left waiting on a
                // buffered reply; NewLine is CRLF, the line ending SMTP uses.
                StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 sink ready");
                Message current = null;
                string user = null;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The verb is the text before the first space, upper-cased, so commands match
                    // in any case.
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    // With a login set, the greeting is a two-line reply announcing AUTH PLAIN
                    // LOGIN; without one it is a single line with no AUTH.
                    if (verb == "EHLO" || verb == "HELO")
                        writer.WriteLine(m_User == null ? "250 sink" : "250-sink\r\n250 AUTH PLAIN LOGIN");
                    else if (verb == "AUTH")
                    {
                        string[] parts = line.Split(' ');
                        string login, password;
                        // parts[1] is the mechanism; anything other than PLAIN is handled as
                        // LOGIN.
                        if (parts[1].ToUpperInvariant() == "PLAIN")
                        {
                            // The PLAIN credentials may come on the AUTH line itself or on the
                            // next line after a 334 prompt.
                            string plain = parts.Length > 2 ? parts[2] : Ask(writer, reader, "334 ");
                            // The decoded PLAIN text is three NUL-separated fields, authorization
                            // identity, login and password, so fields 1 and 2 are used.
                            string[] fields = Encoding.UTF8.GetString(Convert.FromBase64String(plain)).Split('\0');
                            login = fields[1];
                            password = fields[2];
                        }
                        else
                        {
                            // LOGIN sends the login and the password as separate base64 lines,
                            // each after its own 334 prompt.
                            login = Encoding.UTF8.GetString(Convert.FromBase64String(parts.Length > 2 ? parts[2] : Ask(writer, reader, "334 VXNlcm5hbWU6")));
                            password = Encoding.UTF8.GetString(Convert.FromBase64String(Ask(writer, reader, "334 UGFzc3dvcmQ6")));
                        }
                        bool ok = login == m_User && password == m_Password;
                        // A failed AUTH clears any earlier login, so MAIL is refused again until a
                        // later AUTH succeeds.
                        user = ok ? login : null;
                        writer.WriteLine(ok ? "235 authenticated" : "535 authentication failed");
                    }
                    else if (verb == "MAIL")
                    {
                        // MAIL is refused before authentication only when a login is configured;
                        // continue skips making a message.
                        if (m_User != null && user == null)
                        {
                            writer.WriteLine("530 authentication required");
                            continue;
                        }
                        // From keeps everything after the colon, angle brackets included, unlike
                        // To; AuthenticatedUser is the login in force, or null.
                        current = new Message { From = line.Substring(line.IndexOf(':') + 1).Trim(), AuthenticatedUser = user };
                        writer.WriteLine("250 ok");
                    }
                    else if (verb == "RCPT")
                    {
                        // Each RCPT adds one address, stripped of angle brackets, to the message
                        // begun by MAIL.
                        current.To.Add(line.Substring(line.IndexOf(':') + 1).Trim().Trim('<', '>'));
                        writer.WriteLine("250 ok");
                    }
                    else if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        StringBuilder data = new StringBuilder();
                        // Reads up to a line holding only a dot; a line starting with two dots
                        // loses one, undoing the client's dot-stuffing, and each line gets its
                        // CRLF back.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        // A connection closed during DATA ends the session without storing the
                        // partial message.
                        if (line == null)
                            return;
                        current.Data = data.ToString();
                        lock (Messages)
                            Messages.Add(current);
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT")
                    {
                        // QUIT ends this connection's loop; the using block closes the client.
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
            }
        }

        /// <summary>
        /// Sends a prompt and returns the client's next line, used for the AUTH continuation steps.
        /// </summary>
        private static string Ask(StreamWriter writer, StreamReader reader, string szPrompt)
        {
            writer.WriteLine(szPrompt);
            return reader.ReadLine();
        }
    }
}
