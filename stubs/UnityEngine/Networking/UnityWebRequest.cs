// Stand-in for the Unity engine (UnityWebRequest): a real HTTP request on a background thread, sent to the URL's path and port on UNITY_WEB_HOST (default 127.0.0.1; with a port, plain HTTP to that host and port) instead of the host the code names; a redirect is not followed. A downloaded asset bundle is kept by name and hash, as the engine's bundle cache keeps it.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal volatile byte[] m_Data;
        internal volatile bool m_Done;
        internal virtual void OnReceived(byte[] body, bool success) { m_Data = body; m_Done = true; }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, which releases the handler's native
        /// buffers.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle m_Bundle;
        volatile bool m_Success;
        readonly string m_CachePath;
        /// <summary>
        /// The crc argument is ignored here; Unity checks a nonzero CRC against the downloaded
        /// bundle and fails the request on a mismatch.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
            // The bundle cache: under persistentDataPath, by the URL's last path segment and the hash.
            string name = (url ?? "").Split('?')[0];
            m_CachePath = Path.Combine(Application.persistentDataPath, "UnityCache", name.Substring(name.LastIndexOf('/') + 1), hash.ToString());
        }
        internal override void OnReceived(byte[] body, bool success)
        {
            if (success && body != null) { Directory.CreateDirectory(Path.GetDirectoryName(m_CachePath)); File.WriteAllBytes(m_CachePath, body); }
            m_Success = success;
            base.OnReceived(body, success);
        }
        internal bool LoadFromCache()
        {
            if (!File.Exists(m_CachePath)) return false;
            m_Success = true;
            base.OnReceived(File.ReadAllBytes(m_CachePath), true);
            return true;
        }
        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_Done && m_Success && m_Data != null) m_Bundle = AssetBundle.LoadFromMemory(m_Data);
                return m_Bundle;
            }
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal override bool IsDoneNow() { return webRequest.isDone; }
        internal override bool Tick()
        {
            if (!webRequest.isDone) return false;
            Complete();
            return true;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(10), AllowAutoRedirect = false }) { Timeout = Timeout.InfiniteTimeSpan };

        volatile bool m_Done;
        volatile string m_Error;
        long m_ResponseCode;
        long m_Downloaded;
        bool m_Sent;
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Op;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) { return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerAssetBundle(uri, hash, crc) }; }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get { return m_Done; } }
        public bool isError { get { return m_Done && m_Error != null && m_ResponseCode == 0; } }
        public string error { get { return m_Error; } }
        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref m_Downloaded); } }

        public AsyncOperation Send() { return SendWebRequest(); }
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second send returns the first operation in this stub, unlike Unity, which throws
            // InvalidOperationException when a request is sent again.
            if (m_Sent) return m_Op;
            m_Sent = true;
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Op.Enqueue();
            DownloadHandlerAssetBundle bundle = downloadHandler as DownloadHandlerAssetBundle;
            if (bundle != null && bundle.LoadFromCache()) { m_Done = true; return m_Op; }
            m_Cancel = new CancellationTokenSource();
            Uri target;
            try { target = Rewrite(url); }
            catch (Exception e) { Fail("Invalid URL: " + e.Message); return m_Op; }
            string verb = method ?? kHttpVerbGET;
            Task.Run(() => Run(target, verb, m_Cancel.Token));
            return m_Op;
        }

        static Uri Rewrite(string url)
        {
            UriBuilder b = new UriBuilder(new Uri(url));
            string host = Environment.GetEnvironmentVariable("UNITY_WEB_HOST");
            if (string.IsNullOrEmpty(host)) host = "127.0.0.1";
            int colon = host.LastIndexOf(':');
            b.Host = colon < 0 ? host : host.Substring(0, colon);
            if (colon < 0) return b.Uri;
            // A host with a port: plain HTTP to that host and port.
            b.Scheme = Uri.UriSchemeHttp;
            b.Port = int.Parse(host.Substring(colon + 1));
            return b.Uri;
        }

        async Task Run(Uri target, string verb, CancellationToken token)
        {
            try
            {
                using (HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(verb), target))
                {
                    using (HttpResponseMessage resp = await s_Client.SendAsync(req, token).ConfigureAwait(false))
                    {
                        byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Interlocked.Exchange(ref m_Downloaded, body.Length);
                        Interlocked.Exchange(ref m_ResponseCode, (long)resp.StatusCode);
                        bool ok = resp.IsSuccessStatusCode;
                        if (!ok) m_Error = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        if (downloadHandler != null) downloadHandler.OnReceived(body, ok);
                        m_Done = true;
                    }
                }
            }
            catch (OperationCanceledException) { Fail("Request aborted"); }
            catch (HttpRequestException) { Fail("Cannot connect to destination host"); }
            catch (Exception e) { Fail(e.Message); }
        }

        void Fail(string message)
        {
            m_Error = message;
            if (downloadHandler != null) downloadHandler.OnReceived(null, false);
            m_Done = true;
        }
        public void Dispose()
        {
            if (m_Cancel != null && !m_Done) m_Cancel.Cancel();
            if (downloadHandler != null) downloadHandler.Dispose();
        }
    }
}
