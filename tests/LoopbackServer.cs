using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaldeNo.Tests
{
    /// <summary>Servidor HTTP em 127.0.0.1 numa porta livre; cada pedido é respondido por handler.</summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(Func<HttpListenerRequest, string, Tuple<int, string>> handler)
        {
            Url = "http://127.0.0.1:" + FreePort();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            // Requests are served one at a time on this task, so handlers can bump counters
            // without locking.
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once Dispose closes the listener, GetContext throws and the loop ends.
                    try { context = _listener.GetContext(); } catch { return; }

                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // Stored as "METHOD path?query body" before the handler runs, so tests can
                    // match on method, path or body text.
                    Requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body);
                    var answer = handler(context.Request, body);
                    // Latin-1 leva cada char a um byte, então um corpo binário também passa como string.
                    var bytes = Encoding.GetEncoding(28591).GetBytes(answer.Item2 ?? string.Empty);
                    context.Response.StatusCode = answer.Item1;
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; private set; }

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Port 0 lets the OS pick a free port; tests also use it to get an address where nothing
        /// listens.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
