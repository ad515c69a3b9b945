// Stand-in for the Unity engine (not available here): UnityWebRequest, its download handlers and WWWForm, over real HTTP.
// The setting UNITY_WEB_REDIRECT (a base address such as http://127.0.0.1:5055) sends every request there, keeping the
// path and query and naming the original host in the X-Original-Host header; unset, requests go where the code says.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, string value)> fields = new List<(string, string)>();

        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? throw new ArgumentNullException(nameof(value))));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));

        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(f.value))));
    }
}

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            if (name != null && name.Length < 1) throw new ArgumentException("Cannot create a multipart form data section with an empty name");
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data ?? "");
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => "text/plain; encoding=utf8";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;

        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
        public override float progress => webRequest.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private const string RedirectSetting = "UNITY_WEB_REDIRECT";
        private const string UserAgent = "UnityPlayer/2022.3 (UnityWebRequest/1.0, libcurl/8.5.0-DEV)";

        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly object sync = new object();
        private readonly string method;
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private byte[] body;
        private string bodyType;
        private UnityWebRequestAsyncOperation operation;
        private CancellationTokenSource cancel;
        private volatile Dictionary<string, string> responseHeaders;
        private volatile bool done;
        private volatile bool aborted;
        private bool finished;
        private bool disposed;
        private long contentLength = -1;
        private long received;
        private long code;

        private UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone => done;
        public long responseCode => Interlocked.Read(ref code);
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);

        [Obsolete("UnityWebRequest.isNetworkError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ConnectionError) instead.")]
        public bool isNetworkError => result == Result.ConnectionError;

        [Obsolete("UnityWebRequest.isHttpError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ProtocolError) instead.")]
        public bool isHttpError => result == Result.ProtocolError;

        public float downloadProgress
        {
            get
            {
                if (done) return 1f;
                if (responseHeaders == null) return 0f;
                long length = Interlocked.Read(ref contentLength);
                return length > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / length) : 0.5f;
            }
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            var payload = formData?.data;
            if (payload != null && payload.Length > 0)
            {
                request.body = payload;
                request.bodyType = formData.headers["Content-Type"];
            }
            return request;
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            if (multipartFormSections != null && multipartFormSections.Count > 0)
            {
                var boundary = GenerateBoundary();
                request.body = SerializeFormSections(multipartFormSections, boundary);
                request.bodyType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary);
            }
            return request;
        }

        internal static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };

        // Unity's boundary: 40 characters from 0-9, A-Z, a-z.
        private static byte[] GenerateBoundary()
        {
            var boundary = new byte[40];
            for (int i = 0; i < boundary.Length; i++)
            {
                int c = System.Random.Shared.Next(48, 110);
                if (c > 57) c += 7;
                if (c > 90) c += 6;
                boundary[i] = (byte)c;
            }
            return boundary;
        }

        // The body as Unity writes it: CRLF--boundary CRLF headers CRLF data ... CRLF--boundary--CRLF.
        private static byte[] SerializeFormSections(List<IMultipartFormSection> sections, byte[] boundary)
        {
            var crlf = Encoding.UTF8.GetBytes("\r\n");
            var dashes = Encoding.UTF8.GetBytes("--");
            var body = new MemoryStream();
            foreach (var section in sections)
            {
                var header = "Content-Disposition: form-data";
                if (!string.IsNullOrEmpty(section.sectionName)) header += "; name=\"" + section.sectionName + "\"";
                if (!string.IsNullOrEmpty(section.fileName)) header += "; filename=\"" + section.fileName + "\"";
                header += "\r\n";
                if (!string.IsNullOrEmpty(section.contentType)) header += "Content-Type: " + section.contentType + "\r\n";
                body.Write(crlf);
                body.Write(dashes);
                body.Write(boundary);
                body.Write(crlf);
                body.Write(Encoding.UTF8.GetBytes(header));
                body.Write(crlf);
                body.Write(section.sectionData);
            }
            body.Write(crlf);
            body.Write(dashes);
            body.Write(boundary);
            body.Write(dashes);
            body.Write(crlf);
            return body.ToArray();
        }

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be modified");
            operation = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var handler = downloadHandler;
            var token = cancel.Token;
            Task.Run(() => Run(handler, token));
            return operation;
        }

        public void Abort()
        {
            if (operation == null || done) return;
            aborted = true;
            cancel.Cancel();
            Finish(downloadHandler, Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Abort();
            downloadHandler?.Dispose();
        }

        private async Task Run(DownloadHandler handler, CancellationToken token)
        {
            var outcome = Result.Success;
            string message = null;
            bool writing = false;
            try
            {
                var target = ParseUrl(url);
                string verb = method;
                byte[] payload = body;
                HttpResponseMessage response;
                for (int hops = 0; ; hops++)
                {
                    using (var request = BuildRequest(target, verb, payload))
                    {
                        response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                    }
                    int status = (int)response.StatusCode;
                    var location = response.Headers.Location;
                    bool redirect = status == 301 || status == 302 || status == 303 || status == 307 || status == 308;
                    if (!redirect || location == null) break;
                    response.Dispose();
                    if (hops >= 32) throw new WebRequestError("Redirect limit exceeded");
                    target = location.IsAbsoluteUri ? location : new Uri(target, location);
                    if (status == 303 || (status != 307 && status != 308 && verb == "POST"))
                    {
                        verb = "GET";
                        payload = null;
                    }
                }
                using (response)
                {
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                    Interlocked.Exchange(ref contentLength, response.Content.Headers.ContentLength ?? -1);
                    Interlocked.Exchange(ref code, (int)response.StatusCode);
                    handler?.Begin(response.Content.Headers.ContentType?.CharSet);
                    responseHeaders = headers;
                    using (var stream = await response.Content.ReadAsStreamAsync(token))
                    {
                        var buffer = new byte[81920];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, token)) > 0)
                        {
                            writing = true;
                            handler?.Receive(buffer, n);
                            writing = false;
                            Interlocked.Add(ref received, n);
                        }
                    }
                    if ((int)response.StatusCode >= 400)
                    {
                        outcome = Result.ProtocolError;
                        message = StatusLine(response);
                    }
                }
            }
            catch (Exception e)
            {
                outcome = Result.ConnectionError;
                message = Describe(e, token, writing);
            }
            Finish(handler, outcome, message);
        }

        private string Describe(Exception e, CancellationToken token, bool writing)
        {
            if (aborted) return "Request aborted";
            if (token.IsCancellationRequested) return "Request timeout";
            if (writing) return "Unable to write data";
            switch (e)
            {
                case WebRequestError w:
                    return w.Message;
                case UriFormatException _:
                    return "Malformed URL";
                case NotSupportedException _:
                    return "Unsupported Protocol";
                case HttpRequestException h:
                    switch (h.HttpRequestError)
                    {
                        case HttpRequestError.NameResolutionError:
                            return "Cannot resolve destination host";
                        case HttpRequestError.SecureConnectionError:
                            return "Unable to complete SSL connection";
                        case HttpRequestError.ResponseEnded:
                            return "Received no data in response";
                        default:
                            return "Cannot connect to destination host";
                    }
                case IOException _:
                    return "Failed to receive data";
                default:
                    return "Unknown Error";
            }
        }

        // Runs once: closes the handler (so the file is complete), then sets result and error, then isDone.
        private void Finish(DownloadHandler handler, Result outcome, string message)
        {
            lock (sync)
            {
                if (finished) return;
                finished = true;
            }
            if (handler != null && !handler.Close(outcome) && outcome == Result.Success)
            {
                outcome = Result.DataProcessingError;
                message = "Data Processing Error, see Download Handler error";
            }
            error = message;
            result = outcome;
            done = true;
            operation?.Complete();
        }

        private static Uri ParseUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && !uri.IsFile) return uri;
            return new Uri("http://" + url);
        }

        // The one setting: UNITY_WEB_REDIRECT sends the request to that base address, keeping the path and query.
        private HttpRequestMessage BuildRequest(Uri target, string verb, byte[] payload)
        {
            var address = target;
            string originalHost = null;
            var redirect = Environment.GetEnvironmentVariable(RedirectSetting);
            if (!string.IsNullOrEmpty(redirect))
            {
                var baseUri = new Uri(redirect);
                address = new Uri(baseUri.GetLeftPart(UriPartial.Authority) + baseUri.AbsolutePath.TrimEnd('/') + target.PathAndQuery);
                originalHost = target.Authority;
            }
            var request = new HttpRequestMessage(new HttpMethod(verb), address);
            if (payload != null)
            {
                request.Content = new ByteArrayContent(payload);
                if (bodyType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", bodyType);
            }
            request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
            foreach (var h in requestHeaders)
            {
                request.Headers.Remove(h.Key);
                if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null) continue;
                request.Content.Headers.Remove(h.Key);
                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (originalHost != null) request.Headers.TryAddWithoutValidation("X-Original-Host", originalHost);
            return request;
        }

        private static string StatusLine(HttpResponseMessage response)
        {
            var v = response.Version;
            string version = v.Major == 1 ? "1." + v.Minor : v.Major.ToString(CultureInfo.InvariantCulture);
            string reason = string.IsNullOrEmpty(response.ReasonPhrase)
                ? System.Text.RegularExpressions.Regex.Replace(response.StatusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " ")
                : response.ReasonPhrase;
            return $"HTTP/{version} {(int)response.StatusCode} {reason}";
        }

        private sealed class WebRequestError : Exception
        {
            public WebRequestError(string message) : base(message)
            {
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.GetTexture(uri);
    }

    public class DownloadHandler : IDisposable
    {
        private readonly object gate = new object();
        private readonly MemoryStream memory;
        private string charset;
        private bool closed;

        internal DownloadHandler(bool inMemory)
        {
            if (inMemory) memory = new MemoryStream();
        }

        public byte[] data => GetData();
        public string text => GetText();
        public string error { get; protected set; }

        protected virtual byte[] GetData()
        {
            lock (gate) return memory.ToArray();
        }

        protected virtual string GetText()
        {
            Encoding encoding = Encoding.UTF8;
            try
            {
                if (!string.IsNullOrEmpty(charset)) encoding = Encoding.GetEncoding(charset.Trim('"'));
            }
            catch (ArgumentException)
            {
            }
            return encoding.GetString(GetData());
        }

        internal void Begin(string contentCharset) => charset = contentCharset;

        internal void Receive(byte[] buffer, int count)
        {
            lock (gate)
            {
                if (closed) throw new OperationCanceledException();
                Write(buffer, count);
            }
        }

        private protected virtual void Write(byte[] buffer, int count) => memory.Write(buffer, 0, count);

        // Stops writing; returns false if the received data could not be processed.
        internal bool Close(UnityWebRequest.Result outcome)
        {
            lock (gate)
            {
                if (closed) return true;
                closed = true;
                return Completed(outcome);
            }
        }

        private protected virtual bool Completed(UnityWebRequest.Result outcome) => true;

        public virtual void Dispose()
        {
        }

        internal static T GetCheckedDownloader<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result == UnityWebRequest.Result.ProtocolError) throw new InvalidOperationException(www.error);
            return (T)www.downloadHandler;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() : base(true)
        {
        }

        public static string GetContent(UnityWebRequest www) => GetCheckedDownloader<DownloadHandlerBuffer>(www).text;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture() : base(true)
        {
        }

        public Texture2D texture { get; private set; }

        private protected override bool Completed(UnityWebRequest.Result outcome)
        {
            if (outcome != UnityWebRequest.Result.Success) return true;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(GetData()))
            {
                error = "Failed to decode texture";
                return false;
            }
            texture = tex;
            return true;
        }

        public static Texture2D GetContent(UnityWebRequest www) => GetCheckedDownloader<DownloadHandlerTexture>(www).texture;
    }

    // Writes the body to the file as it arrives; the file is created (or opened for appending) when the handler is made.
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private FileStream file;

        public DownloadHandlerFile(string path) : this(path, false)
        {
        }

        public DownloadHandlerFile(string path, bool append) : base(false)
        {
            this.path = path;
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
        }

        public bool removeFileOnAbort { get; set; }

        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");

        protected override string GetText() => throw new NotSupportedException("String access is not supported");

        private protected override void Write(byte[] buffer, int count)
        {
            file.Write(buffer, 0, count);
            file.Flush();
        }

        private protected override bool Completed(UnityWebRequest.Result outcome)
        {
            CloseFile();
            if (removeFileOnAbort && outcome == UnityWebRequest.Result.ConnectionError)
            {
                try
                {
                    File.Delete(path);
                }
                catch (IOException)
                {
                }
            }
            return true;
        }

        private void CloseFile()
        {
            file?.Dispose();
            file = null;
        }

        public override void Dispose() => Close(UnityWebRequest.Result.InProgress);
    }
}
