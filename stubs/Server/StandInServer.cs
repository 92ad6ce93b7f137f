// Stand-in for the game's server: the real one is not rebuilt; this plain HTTP listener on 127.0.0.1 answers the
// requests the start makes, with what the game's own response handling reads (CNetworkRequest._ReqponseEntry reads
// "url"). Any other path answers 404 {"error_code":"NOT_FOUND"}: nothing else is served, purchases least of all.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public sealed class StandInServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();

        /// <summary>Base address, e.g. http://127.0.0.1:40123 (a free port).</summary>
        public readonly string Url;

        /// <summary>Paths asked so far, in order.</summary>
        public readonly List<string> Paths = new List<string>();

        /// <summary>A path set here answers that HTTP status (a server fault) until removed.</summary>
        public readonly ConcurrentDictionary<string, int> Faults = new ConcurrentDictionary<string, int>();

        public StandInServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Listener.Prefixes.Add(Url + "/");
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "StandInServer" }.Start();
        }

        void Serve()
        {
            while (m_Listener.IsListening) {
                HttpListenerContext context;
                try { context = m_Listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                string path = context.Request.Url.AbsolutePath;
                lock (Paths) Paths.Add(path);
                int status;
                string body;
                if (Faults.TryGetValue(path, out status)) body = "{\"error_code\":\"SERVER_FAULT\"}";
                else if (path == "/pass/entry/index") { status = 200; body = Entry(); }
                else { status = 404; body = "{\"error_code\":\"NOT_FOUND\"}"; }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                try {
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (HttpListenerException) { }
            }
        }

        /// <summary>The entry answer: the API server's base address, which is this server.</summary>
        string Entry() { return "{\"url\":\"" + Url + "\"}"; }

        public void Dispose()
        {
            if (m_Listener.IsListening) m_Listener.Stop();
            m_Listener.Close();
        }
    }
}
