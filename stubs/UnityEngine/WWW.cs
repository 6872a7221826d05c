// Stand-in for UnityEngine.WWW and WWWForm: real HTTP through HttpClient (file:// URLs read the file); each frame waits for the requests in flight, so a request ends within one frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public static partial class Engine
    {
        // Seconds of real time a request may take before it ends with an error.
        public static float NetworkTimeout { get; set; } = 15f;
        static readonly List<Task> requests = new List<Task>();

        internal static void TrackRequest(Task request) { lock (requests) requests.Add(request); }

        static void WaitForRequests()
        {
            Task[] pending;
            lock (requests) { requests.RemoveAll(r => r.IsCompleted); pending = requests.ToArray(); }
            if (pending.Length > 0) Task.WaitAll(pending, TimeSpan.FromSeconds(NetworkTimeout + 5f));
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly byte[] none = new byte[0];

        volatile bool done;
        byte[] data = none;
        string failure;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null) { }
        // A POST when postData is given, else a GET.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Engine.TrackRequest(Fetch(postData, headers));
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }
        public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }

        public string url { get; }
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        // As in Unity, a request is not done in the frame that made it (its callers are never called back from within).
        readonly int frame = Time.frameCount;
        public bool isDone { get { return done && Time.frameCount > frame; } }
        public override bool keepWaiting { get { return !isDone; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        // Null on success; set when the connection failed or the server answered with a status of 400 or more.
        public string error { get { return isDone ? failure : null; } }
        public byte[] bytes { get { return isDone ? data : none; } }
        public string text
        {
            get
            {
                byte[] b = bytes;
                int bom = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, bom, b.Length - bom);
            }
        }
        public int size { get { return bytes.Length; } }
        public int bytesDownloaded { get { return bytes.Length; } }
        // "STATUS" holds the status line, as in Unity; names are matched in any case.
        public Dictionary<string, string> responseHeaders { get { return isDone ? headers : new Dictionary<string, string>(); } }

        // A blank texture of the image's size (8x8 when the data is no image, as Unity's error texture).
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8, TextureFormat.ARGB32, false) { name = url };
                t.LoadImage(bytes);
                return t;
            }
        }
        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            return new AudioClip { name = url, length = bytes.Length > 0 ? 1f : 0f };
        }
        public AssetBundle assetBundle
        {
            get { return isDone && failure == null && data.Length > 0 ? bundle ?? (bundle = AssetBundle.CreateFromMemoryImmediate(data)) : null; }
        }
        public void Dispose() { }

        async Task Fetch(byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) data = File.ReadAllBytes(LocalPath(url));
                else await Send(postData, requestHeaders).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { failure = "Request timeout"; }
            catch (HttpRequestException e) { failure = "Cannot connect to destination host (" + e.Message + ")"; }
            catch (Exception e) { failure = e.Message; }
            done = true;
        }

        async Task Send(byte[] postData, Dictionary<string, string> requestHeaders)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
            using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(Engine.NetworkTimeout)))
            {
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (requestHeaders != null)
                    foreach (var h in requestHeaders)
                    {
                        if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content == null) continue;
                            request.Content.Headers.Remove("Content-Type");
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                        }
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using (HttpResponseMessage response = await client.SendAsync(request, timeout.Token).ConfigureAwait(false))
                {
                    data = await response.Content.ReadAsByteArrayAsync(timeout.Token).ConfigureAwait(false);
                    int status = (int)response.StatusCode;
                    headers["STATUS"] = "HTTP/" + response.Version + " " + status + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    if (status >= 400) failure = status + " " + response.ReasonPhrase;
                }
            }
        }

        // "file:///abs/path", "file:////abs/path" or "file:///C:/path".
        static string LocalPath(string url)
        {
            string path = "/" + Uri.UnescapeDataString(url.Substring(7)).TrimStart('/');
            return path.Length > 2 && path[2] == ':' ? path.Substring(1) : path;
        }
    }

    // Fields sent url-encoded.
    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(HttpUtility.UrlEncode(fieldName)).Append('=').Append(HttpUtility.UrlEncode(value ?? ""));
        }
        public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
}
