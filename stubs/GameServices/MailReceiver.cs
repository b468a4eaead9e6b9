// Stand-in for the feedback mail server (SMTP): a plain SMTP receiver on the loopback address that takes every mail
// it is sent (no sign-in, no TLS) and stores each one, as received, in a file of its folder (<time>-<n>.eml).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServices
{
    public sealed class MailReceiver : IDisposable
    {
        readonly TcpListener m_Listener;
        readonly string m_Folder;
        int m_Count;

        /// <summary>Listens on the given port (0: a free one) and stores the mails in the folder.</summary>
        public MailReceiver(int port, string folder)
        {
            m_Folder = folder;
            Directory.CreateDirectory(folder);
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true, Name = "MailReceiver" }.Start();
        }

        /// <summary>The port to give the game's setting feedback.smtpPort.</summary>
        public int Port { get; private set; }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_Listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() => Converse(client)) { IsBackground = true }.Start();
            }
        }

        // One SMTP session: each mail's DATA is stored once its closing "." line has come.
        void Converse(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost SMTP ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                    if (verb != "DATA") { writer.WriteLine(verb == "EHLO" || verb == "HELO" || verb == "MAIL" || verb == "RCPT" || verb == "RSET" || verb == "NOOP" ? "250 OK" : "502 not implemented"); continue; }
                    writer.WriteLine("354 end with <CRLF>.<CRLF>");
                    var mail = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                        mail.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    string name = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Interlocked.Increment(ref m_Count) + ".eml";
                    File.WriteAllText(Path.Combine(m_Folder, name), mail.ToString());
                    writer.WriteLine("250 stored as " + name);
                }
            }
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }
    }
}
