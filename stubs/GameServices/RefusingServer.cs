// Stand-in for the game's account, licence, trial and redeem servers: an HTTP service on the
// loopback address. Every request is refused (401, "refused"), except a code redemption, which is
// answered as a code that is not valid (400, "ylands.invalidCode").
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServices
{
    public sealed class RefusingServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly Thread m_Thread;

        public RefusingServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            m_Thread = new Thread(Serve) { IsBackground = true, Name = "RefusingServer" };
            m_Thread.Start();
        }

        /// <summary>The address to give the game's settings.</summary>
        public string Url { get; private set; }

        void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_Listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                Answer(context);
            }
        }

        static void Answer(HttpListenerContext context)
        {
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
                reader.ReadToEnd();
            bool redeem = context.Request.Url.AbsolutePath.EndsWith("/redeem-code", StringComparison.Ordinal);
            int status = redeem ? 400 : 401;
            string body = redeem ? "{\"api_code\":\"ylands.invalidCode\"}" : "{\"error\":\"refused\"}";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        /// <summary>Runs the service on the given port (default 27180), and with a mail port and folder the feedback mail
        /// receiver, until the process is stopped.</summary>
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 27180;
            using (RefusingServer server = new RefusingServer(port))
            using (MailReceiver mail = args.Length > 2 ? new MailReceiver(int.Parse(args[1]), args[2]) : null)
            {
                Console.WriteLine("refusing every request at " + server.Url);
                if (mail != null)
                    Console.WriteLine("storing each mail sent to 127.0.0.1:" + mail.Port + " in " + args[2]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
