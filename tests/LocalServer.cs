/*
 * A background thread loops on GetContext until Dispose closes the listener. The same body,
 * captured once, is written for every request.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Security.Tests
{
    /// <summary>
    /// A one-page HTTP server on 127.0.0.1 for tests: answers every request with the body, or 404 when it is null.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalServer(string body)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    // Closing the listener makes GetContext throw, which leaves the loop through
                    // the empty catch and ends the thread.
                    while (true)
                    {
                        var context = _listener.GetContext();
                        var bytes = Encoding.UTF8.GetBytes(body ?? "");
                        context.Response.StatusCode = body == null ? 404 : 200;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port. The probe is stopped so that the
            // caller can bind the port.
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
