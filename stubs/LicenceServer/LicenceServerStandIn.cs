// Stand-in for the vendor's licence server, which cannot be had here. It answers the request
// that LorreNor.Activation.Activator sends (GET ?key=KEY) and refuses every key. Point
// Activator.LICENCE_SERVER at its Address; it listens on 127.0.0.1 only.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LorreNor.Stubs
{
    public sealed class LicenceServerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Starts on the given port, or on a free one when the port is 0.
        /// </summary>
        public LicenceServerStandIn(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = "http://127.0.0.1:" + port + "/activate/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string key = context.Request.QueryString["key"] ?? "";
                byte[] body = Encoding.UTF8.GetBytes("INVALID\nThe licence key '" + key + "' is not valid.");
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static void Main(string[] args)
        {
            using (var server = new LicenceServerStandIn(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine("Licence server stand-in refusing every key at " + server.Address + "; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
