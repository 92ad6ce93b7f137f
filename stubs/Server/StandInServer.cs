// Stand-in for the game's server: the real one is not rebuilt. A plain HTTP listener on 127.0.0.1 that keeps one
// in-memory state per account (Account.cs) and answers each path the game calls with one handler, computed from
// that state and the master data (MasterData/); nothing is a fixed answer. The core is here: the listener, the
// routing (each handler is a method marked [Api("/path")] in one of the area files beside this one, parts of this
// class), the request read as the game's WebRequest writes it (a JSON body, "Authorization: das TOKEN"), the fields
// every answer carries, and errors in the game's own form: HTTP 4xx/5xx with {"error_code": CODE}.
// Purchases stay closed: nothing here grants paid currency.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    /// <summary>Marks a handler: the path it answers. Auth false: the request needs no access token. Fallback true:
    /// the plainest answer the start needs (the core's, HomeStart.cs), used only while no area file has a handler
    /// for that path.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ApiAttribute : Attribute
    {
        public readonly string Path;
        public bool Auth = true;
        public bool Fallback;
        public ApiAttribute(string path) { Path = path; }
    }

    /// <summary>A refusal in the game's own error form: the HTTP status and {"error_code": Code}.</summary>
    public sealed class ApiError : Exception
    {
        public readonly int Status;
        public readonly string Code;
        public ApiError(string code, int status = 400) : base(code) { Code = code; Status = status; }
    }

    /// <summary>One request as the game's WebRequest writes it.</summary>
    public sealed class Request
    {
        public string Path;
        public JsonObject Body;
        /// <summary>The account of the access token; null where the handler needs none.</summary>
        public Account Account;

        public bool Has(string key) { return Body[key] != null; }
        public string Str(string key, string fallback = "") { var n = Body[key]; return n == null ? fallback : n.ToString(); }
        public long Long(string key, long fallback = 0)
        {
            var n = Body[key];
            long v;
            return n != null && long.TryParse(n.ToString(), out v) ? v : fallback;
        }
        public int Int(string key, int fallback = 0) { return (int)Long(key, fallback); }
        public bool Bool(string key) { var n = Body[key]; return n != null && (n.ToString() == "true" || n.ToString() == "1"); }
        public List<string> Strs(string key)
        {
            var list = new List<string>();
            if (Body[key] is JsonArray a) foreach (var n in a) list.Add(n == null ? "" : n.ToString());
            return list;
        }
        public JsonArray List(string key) { return Body[key] as JsonArray ?? new JsonArray(); }
        public JsonObject Obj(string key) { return Body[key] as JsonObject ?? new JsonObject(); }
    }

    public sealed partial class StandInServer : IDisposable
    {
        HttpListener m_Listener = new HttpListener();
        readonly Dictionary<string, (MethodInfo method, bool auth)> m_Handlers = new Dictionary<string, (MethodInfo, bool)>();

        /// <summary>Base address, e.g. http://127.0.0.1:40123 (a free port).</summary>
        public readonly string Url;

        /// <summary>Paths asked so far, in order.</summary>
        public readonly List<string> Paths = new List<string>();

        /// <summary>Prints each request's path (GALVAREX_SERVER_LOG=1).</summary>
        public bool Log = Environment.GetEnvironmentVariable("GALVAREX_SERVER_LOG") == "1";

        /// <summary>A path set here answers that HTTP status (a server fault) until removed.</summary>
        public readonly ConcurrentDictionary<string, int> Faults = new ConcurrentDictionary<string, int>();

        /// <summary>The server's clock. host/ and tests may point it at game time.</summary>
        public Func<DateTime> Now = () => DateTime.Now;

        /// <summary>Every state change and answer is made under this lock: one request at a time.</summary>
        readonly object m_Lock = new object();

        public StandInServer()
        {
            foreach (MethodInfo m in typeof(StandInServer).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                var api = m.GetCustomAttribute<ApiAttribute>();
                if (api != null && !api.Fallback) m_Handlers.Add(api.Path, (m, api.Auth));
            }
            foreach (MethodInfo m in typeof(StandInServer).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                var api = m.GetCustomAttribute<ApiAttribute>();
                if (api != null && api.Fallback) m_Handlers.TryAdd(api.Path, (m, api.Auth));
            }
            LoadState();
            // the port the state's last run listened on (State.cs), so the master and asset URLs stay the same; a free one
            // when there is none or it is taken
            int port = KeptPort();
            try { Listen(port); }
            catch (HttpListenerException) when (port != 0) { m_Listener = new HttpListener(); Listen(port = 0); }
            Url = m_Listener.Prefixes.First().TrimEnd('/');
            KeepPort(Url);
            new Thread(Serve) { IsBackground = true, Name = "StandInServer" }.Start();
        }

        /// <summary>Listens on 127.0.0.1 at the port; 0: a free one.</summary>
        void Listen(int port)
        {
            if (port == 0) {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_Listener.Start();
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
                if (Log) Console.WriteLine("stand-in server: " + context.Request.HttpMethod + " " + path);
                int status = 200;
                byte[] bytes;
                string type = "application/json";
                try {
                    int fault;
                    if (Faults.TryGetValue(path, out fault)) throw new ApiError("SERVER_FAULT", fault);
                    string body;
                    using (var reader = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    lock (m_Lock) {
                        object answer = Answer(path, context.Request.Headers["Authorization"], body);
                        SaveState();
                        if (answer is byte[] raw) { bytes = raw; type = "application/octet-stream"; }
                        else bytes = Encoding.UTF8.GetBytes(answer.ToString());
                    }
                }
                catch (ApiError e) {
                    status = e.Status;
                    bytes = Encoding.UTF8.GetBytes(new JsonObject { ["error_code"] = e.Code }.ToJsonString());
                }
                catch (Exception e) {
                    status = 500;
                    Console.Error.WriteLine("stand-in server: " + path + ": " + e);
                    bytes = Encoding.UTF8.GetBytes(new JsonObject { ["error_code"] = "SERVER_ERROR" }.ToJsonString());
                }
                try {
                    context.Response.StatusCode = status;
                    context.Response.ContentType = type;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }   // the stand-in was stopped while answering
            }
        }

        /// <summary>Routes one request to its handler. A handler returns a JsonObject (the answer; the common fields
        /// are added to it), a byte[] (a file), or throws ApiError.</summary>
        object Answer(string path, string authorization, string body)
        {
            (MethodInfo method, bool auth) handler;
            if (!m_Handlers.TryGetValue(path, out handler)) {
                handler = default;
                foreach (var h in m_Handlers)   // a handler for a folder ("/res/") answers every path under it
                    if (h.Key.EndsWith("/") && path.StartsWith(h.Key)) { handler = h.Value; break; }
                if (handler.method == null) {
                    Console.Error.WriteLine("stand-in server: no handler for " + path);
                    throw new ApiError("NOT_FOUND", 404);
                }
            }
            var request = new Request { Path = path, Body = new JsonObject() };
            if (!string.IsNullOrEmpty(body)) {
                try { request.Body = JsonNode.Parse(body) as JsonObject ?? new JsonObject(); }
                catch (System.Text.Json.JsonException) { }
            }
            if (handler.auth) {
                string token = authorization != null && authorization.StartsWith("das ") ? authorization.Substring(4) : "";
                request.Account = AccountByToken(token);
                if (request.Account == null) throw new ApiError("DAS.AUTHENTICATION.INVALID_TOKEN", 401);
            }
            object answer;
            try { answer = handler.method.Invoke(this, new object[] { request }); }
            catch (TargetInvocationException e) when (e.InnerException != null) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (answer is JsonObject json) {
                if (request.Account != null) Common(request.Account, json);
                return json.ToJsonString();
            }
            return answer ?? "{}";
        }

        public void Dispose()
        {
            if (m_Listener.IsListening) m_Listener.Stop();
            m_Listener.Close();
        }
    }
}
