// Stand-in for Unity (UnityEngine.Networking: UnityWebRequest and its handlers): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override float progress => webRequest != null && webRequest.isDone ? 1f : 0f;
    }

    // Real HTTP through HttpClient. When GALVAREX_SERVER is set (e.g. http://127.0.0.1:8765) every request goes to
    // that scheme, host and port with its own path and query: the device's network is this machine (unset: only
    // loopback addresses answer; others fail as an unresolved host).
    // The answer is handed over at the start of the next frame.
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, AutomaticDecompression = System.Net.DecompressionMethods.None }) { Timeout = TimeSpan.FromSeconds(100) };

        readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
        Dictionary<string, string> m_responseHeaders;
        CancellationTokenSource m_cancel;
        UnityWebRequestAsyncOperation m_op;
        bool m_sent;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(Uri uri) : this() { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.AbsoluteUri; } }
        public string method { get; set; }
        /// <summary>
        /// This is in seconds, and 0 sets no limit of its own. Every request still fails as
        /// "Request timeout" after the shared client's 100-second Timeout, whereas in Unity a
        /// timeout of 0 means the request never times out.
        /// </summary>
        public int timeout { get; set; }
        /// <summary>
        /// Never read: HttpClient follows redirects with its own default limit, whereas Unity stops
        /// after redirectLimit redirects and follows none when it is 0.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// Never consulted: HTTPS certificates go through HttpClient's default validation, not
        /// through ValidateCertificate.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public bool isModifiable => !m_sent;
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }
        /// <summary>
        /// The value is only -1 before sending, 0 while in flight and 1 when done, for
        /// uploadProgress and the operation's progress too; Unity reports the actual fraction of
        /// bytes moved.
        /// </summary>
        public float downloadProgress => isDone ? 1f : (m_sent ? 0f : -1f);
        public float uploadProgress => isDone ? 1f : (m_sent ? 0f : -1f);

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            // Unity throws once the request has been sent. Here a late header is stored but has no
            // effect, because SendWebRequest copies the headers when it starts.
            m_headers[name] = value;
        }
        public string GetRequestHeader(string name) { return m_headers.TryGetValue(name, out var v) ? v : null; }
        public string GetResponseHeader(string name)
        {
            if (m_responseHeaders == null) return null;
            foreach (var kv in m_responseHeaders) if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
            return null;
        }
        public Dictionary<string, string> GetResponseHeaders() { return m_responseHeaders; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.AbsoluteUri); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData)); }
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(EscapeForm(postData))));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            r.uploadHandler.contentType = contentType;
            return r;
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData?.data));
            if (formData != null) foreach (var kv in formData.headers) r.SetRequestHeader(kv.Key, kv.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var sb = new StringBuilder();
            foreach (var kv in formFields) { if (sb.Length > 0) sb.Append('&'); sb.Append(EscapeURL(kv.Key)).Append('=').Append(EscapeURL(kv.Value)); }
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(sb.ToString())));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }
        /// <summary>
        /// The text comes back unchanged, so Post(uri, string) sends postData as given, where Unity
        /// form-encodes it first.
        /// </summary>
        static string EscapeForm(string s) { return s; }
        public static string EscapeURL(string s) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+"); }
        public static string EscapeURL(string s, Encoding e) { return EscapeURL(s); }
        public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace("+", " ")); }
        public static string UnEscapeURL(string s, Encoding e) { return UnEscapeURL(s); }

        // null: not to be called. The device's network is this machine: with GALVAREX_SERVER unset only loopback
        // addresses answer, so no run reaches a host the code names.
        internal static string Redirect(string url)
        {
            var server = Environment.GetEnvironmentVariable("GALVAREX_SERVER");
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || (u.Scheme != "http" && u.Scheme != "https")) return url;
            if (string.IsNullOrEmpty(server))
                return u.IsLoopback ? url : null;
            var s = new Uri(server);
            var b = new UriBuilder(u) { Scheme = s.Scheme, Host = s.Host, Port = s.Port };
            return b.Uri.AbsoluteUri;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            op.m_isDone = () => isDone;
            if (m_sent) { Debug.LogError("UnityWebRequest has already been sent; cannot begin request"); return op; }
            m_op = op;
            m_sent = true;
            result = Result.InProgress;
            m_cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var target = url;
            var verb = method ?? kHttpVerbGET;
            var body = uploadHandler?.data;
            var contentType = uploadHandler?.contentType;
            var headers = new Dictionary<string, string>(m_headers);
            var token = m_cancel.Token;
            Response resp = null;
            var task = Task.Run(async () => { resp = await Run(target, verb, body, contentType, headers, token).ConfigureAwait(false); });
            Engine.AddPending(task, () => Finish(resp ?? new Response { kind = Result.ConnectionError, error = "Cannot connect to destination host" }));
            return op;
        }
        [Obsolete] public AsyncOperation Send() { return SendWebRequest(); }

        sealed class Response { public Result kind; public long code; public string error; public byte[] data; public Dictionary<string, string> headers; }

        static async Task<Response> Run(string target, string verb, byte[] body, string contentType, Dictionary<string, string> headers, CancellationToken token)
        {
            try
            {
                if (target != null && target.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    var path = new Uri(target).LocalPath;
                    if (!File.Exists(path)) return new Response { kind = Result.ConnectionError, error = "Cannot connect to destination host" };
                    return new Response { kind = Result.Success, code = 0, data = File.ReadAllBytes(path), headers = new Dictionary<string, string>() };
                }
                var to = Redirect(target);
                if (to == null) return new Response { kind = Result.ConnectionError, error = "Cannot resolve destination host" };
                var req = new HttpRequestMessage(new HttpMethod(verb), to);
                if (body != null)
                {
                    req.Content = new ByteArrayContent(body);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
                }
                foreach (var kv in headers)
                {
                    if (kv.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (req.Content == null) req.Content = new ByteArrayContent(new byte[0]);
                        req.Content.Headers.Remove(kv.Key);
                        req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }
                    else req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
                using (var res = await s_client.SendAsync(req, token).ConfigureAwait(false))
                {
                    var data = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var h = new Dictionary<string, string>();
                    foreach (var kv in res.Headers) h[kv.Key] = string.Join(", ", kv.Value);
                    foreach (var kv in res.Content.Headers) h[kv.Key] = string.Join(", ", kv.Value);
                    int code = (int)res.StatusCode;
                    var r = new Response { code = code, data = data, headers = h, kind = code >= 400 ? Result.ProtocolError : Result.Success };
                    if (code >= 400) r.error = "HTTP/1.1 " + code + " " + res.ReasonPhrase;
                    return r;
                }
            }
            catch (OperationCanceledException) { return new Response { kind = Result.ConnectionError, error = "Request timeout" }; }
            catch (HttpRequestException e) when (e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound)
            { return new Response { kind = Result.ConnectionError, error = "Cannot resolve destination host" }; }
            catch (Exception) { return new Response { kind = Result.ConnectionError, error = "Cannot connect to destination host" }; }
        }

        void Finish(Response r)
        {
            if (isDone) return;
            responseCode = r.code;
            m_responseHeaders = r.headers;
            error = r.error;
            result = r.kind;
            uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
            if (r.data != null)
            {
                downloadedBytes = (ulong)r.data.Length;
                if (downloadHandler != null && !(r.kind == Result.ConnectionError))
                {
                    try { downloadHandler.Receive(r.data); }
                    catch (Exception e) { result = Result.DataProcessingError; error = e.Message; }
                }
            }
            isDone = true;
            m_op?.Complete();
        }

        public void Abort()
        {
            if (isDone || !m_sent) return;
            m_cancel?.Cancel();
            result = Result.ConnectionError; error = "Request aborted"; isDone = true;
            downloadHandler?.Aborted();
            m_op?.Complete();
        }
        public void Dispose()
        {
            // Unlike Unity's Dispose, a request still in flight is not aborted here: its task runs
            // on and Finish still fills in the result. The certificate handler is never disposed,
            // whatever disposeCertificateHandlerOnDispose says.
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            m_cancel?.Dispose(); m_cancel = null;
        }
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return true; }
        public void Dispose() { }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_data;
        public bool isDone { get; private set; }
        public byte[] data => GetData();
        public string text => GetText();
        public string error { get; internal set; }
        protected virtual byte[] GetData() { return m_data; }
        protected virtual string GetText() { var d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
        internal virtual void Receive(byte[] bytes) { m_data = bytes; isDone = true; }
        internal virtual void Aborted() { }
        public virtual void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler?.text; }
    }
    // Writes the answer to a file (appending when asked); data/text are not kept, as in Unity.
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_path;
        readonly bool m_append;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append) { m_path = path; m_append = append; }
        internal override void Receive(byte[] bytes)
        {
            var dir = Path.GetDirectoryName(m_path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using (var fs = new FileStream(m_path, m_append ? FileMode.Append : FileMode.Create, FileAccess.Write))
                fs.Write(bytes, 0, bytes.Length);
            base.Receive(null);
        }
        internal override void Aborted() { if (removeFileOnAbort && File.Exists(m_path)) File.Delete(m_path); }
        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported"); }
    }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_readable;
        Texture2D m_texture;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_readable = readable; }
        public Texture2D texture
        {
            get
            {
                // The readable flag is never used here; in Unity, false leaves the loaded texture
                // non-readable.
                if (m_texture == null && m_data != null) { m_texture = new Texture2D(2, 2); m_texture.LoadImage(m_data); }
                return m_texture;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.texture; }
    }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip m_clip;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) { }
        public bool streamAudio { get; set; }
        public bool compressed { get; set; }
        /// <summary>
        /// The url and audioType are ignored and nothing is decoded: once any data has arrived the
        /// clip is simply created with zero length. Unity decodes the downloaded file.
        /// </summary>
        public AudioClip audioClip { get { if (m_clip == null && m_data != null) m_clip = AudioClip.Create("clip", 0, 2, 44100, false); return m_clip; } }
        public static AudioClip GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip; }
    }
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle m_bundle;
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { }
        public DownloadHandlerAssetBundle(string url, string name, Hash128 hash, uint crc) { }
        /// <summary>
        /// The crc, version, hash and name arguments are ignored, so there is no CRC check or
        /// caching as there is in Unity.
        /// </summary>
        public AssetBundle assetBundle { get { if (m_bundle == null && m_data != null) m_bundle = AssetBundle.LoadFromMemory(m_data); return m_bundle; } }
        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for asset bundles"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported for asset bundles"); }
        public static AssetBundle GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle; }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_data;
        public byte[] data => m_data;
        public string contentType { get; set; }
        public float progress => 1f;
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_data = data; contentType = "application/octet-stream"; }
    }
    public sealed class UploadHandlerFile : UploadHandler
    {
        /// <summary>
        /// The whole file is read when the handler is built, so later changes to it are not sent,
        /// whereas Unity reads the file during the upload.
        /// </summary>
        public UploadHandlerFile(string filePath) { m_data = File.ReadAllBytes(filePath); contentType = "application/octet-stream"; }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> m_fields = new List<string>();
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", m_fields));
        public void AddField(string fieldName, string value) { m_fields.Add(Networking.UnityWebRequest.EscapeURL(fieldName) + "=" + Networking.UnityWebRequest.EscapeURL(value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        /// <summary>
        /// Binary data goes out as a Base64 text field in the URL-encoded body, and fileName and
        /// mimeType are ignored. Unity switches the form and its Content-Type header to
        /// multipart/form-data and sends the bytes as a file part.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] contents) { AddField(fieldName, Convert.ToBase64String(contents)); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = null) { AddBinaryData(fieldName, contents); }
    }
}
