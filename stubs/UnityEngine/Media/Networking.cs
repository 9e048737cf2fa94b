// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest and its handlers over System.Net.Http.
// http(s) URLs go through an HttpClient whose handler uses the default proxy (HttpClient.DefaultProxy, which honours
// http_proxy); file:// URLs read the local file. The transfer runs on a Task; the operation is done when the body is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 means no limit.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone => _op != null && _op.isDone;
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref _received);
        public float downloadProgress => isDone ? 1f : _length > 0 ? (float)Interlocked.Read(ref _received) / _length : 0f;

        private UnityWebRequestAsyncOperation _op;
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();
        private long _received, _length;
        private string _reason;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = new StringBuilder();
            foreach (var pair in formFields)
            {
                if (body.Length > 0) body.Append('&');
                body.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value ?? ""));
            }
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandler(Encoding.UTF8.GetBytes(body.ToString()), "application/x-www-form-urlencoded"));
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandler(formData.data, formData.contentType));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            _op = new UnityWebRequestAsyncOperation(this);
            Task.Run(Transfer);
            return _op;
        }

        public void Abort()
        {
            if (!isDone) _abort.Cancel();
        }

        public void Dispose()
        {
            // Dispose only aborts an unfinished transfer; unlike Unity, where the download and
            // upload handlers are disposed with the request by default, the handlers are left as
            // they are.
            Abort();
        }

        private async Task Transfer()
        {
            var timer = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var token = CancellationTokenSource.CreateLinkedTokenSource(_abort.Token, timer.Token).Token;
            try
            {
                downloadHandler?.Begin();
                var uri = new Uri(url);
                if (uri.IsFile) await ReadFile(uri.LocalPath, token);
                else await ReadHttp(uri, token);
            }
            catch (OperationCanceledException)
            {
                Fail(_abort.IsCancellationRequested ? "Request aborted" : "Request timeout");
            }
            catch (Exception e) when (e is HttpRequestException || e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                // Every connection failure, a missing local file included, reports Unity's "Cannot
                // connect to destination host" text; Unity gives other messages for other causes,
                // such as "Cannot resolve destination host" when a name lookup fails.
                Fail("Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            finally
            {
                timer.Dispose();
                downloadHandler?.End(!isNetworkError);
                if (isHttpError && error == null) error = "HTTP/1.1 " + responseCode + " " + _reason;
                _op.SetDone();
            }
        }

        private void Fail(string message)
        {
            isNetworkError = true;
            responseCode = 0;
            error = message;
        }

        private async Task ReadFile(string path, CancellationToken token)
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16, true);
            await Receive(stream, stream.Length, token);
        }

        private async Task ReadHttp(Uri uri, CancellationToken token)
        {
            // A handler per request, proxy on and not set: HttpClient.DefaultProxy as it is now applies.
            using var client = new HttpClient(new SocketsHttpHandler { UseProxy = true }) { Timeout = Timeout.InfiniteTimeSpan };
            using var request = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), uri);
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.data);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
            }
            using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
            responseCode = (long)response.StatusCode;
            _reason = response.ReasonPhrase;
            using var stream = await response.Content.ReadAsStreamAsync(token);
            await Receive(stream, response.Content.Headers.ContentLength ?? 0, token);
        }

        private async Task Receive(Stream stream, long length, CancellationToken token)
        {
            _length = length;
            var buffer = new byte[1 << 16];
            int n;
            while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                downloadHandler?.ReceiveData(buffer, n);
                Interlocked.Add(ref _received, n);
                _op.progress = downloadProgress;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }
    }

    /// <summary>The request body and its content type.</summary>
    public class UploadHandler
    {
        internal readonly byte[] data;
        internal readonly string contentType;

        internal UploadHandler(byte[] data, string contentType)
        {
            this.data = data;
            this.contentType = contentType;
        }
    }

    public abstract class DownloadHandler
    {
        public virtual byte[] data => throw new NotSupportedException("Raw data access is not supported");
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        internal virtual void Begin() { }
        internal abstract void ReceiveData(byte[] buffer, int count);
        internal virtual void End(bool succeeded) { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream _body = new MemoryStream();

        public override byte[] data
        {
            get { lock (_body) return _body.ToArray(); }
        }

        internal override void ReceiveData(byte[] buffer, int count)
        {
            lock (_body) _body.Write(buffer, 0, count);
        }
    }

    /// <summary>Writes the body straight to a file as it arrives.</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private FileStream _file;

        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path)
        {
            _path = path;
        }

        internal override void Begin()
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(_path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            _file = new FileStream(_path, FileMode.Create, FileAccess.Write);
        }

        internal override void ReceiveData(byte[] buffer, int count) => _file.Write(buffer, 0, count);

        internal override void End(bool succeeded)
        {
            _file?.Dispose();
            _file = null;
            if (!succeeded && removeFileOnAbort && File.Exists(_path)) File.Delete(_path);
        }
    }

    /// <summary>Keeps the body and decodes it (PNG/JPG) into a Texture2D when first asked.</summary>
    public class DownloadHandlerTexture : DownloadHandlerBuffer
    {
        private Texture2D _texture;
        private bool _decoded;

        public Texture2D texture
        {
            get
            {
                if (_decoded) return _texture;
                _decoded = true;
                var tex = new Texture2D(2, 2);
                _texture = tex.LoadImage(data) ? tex : null;
                return _texture;
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }
}

namespace UnityEngine
{
    /// <summary>Form fields for UnityWebRequest.Post; binary data makes it multipart/form-data.</summary>
    public class WWWForm
    {
        private readonly List<(string name, byte[] bytes, string fileName, string mimeType)> _files =
            new List<(string, byte[], string, string)>();
        private readonly string _boundary = "----UnityForm" + Guid.NewGuid().ToString("N");

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            _files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        /// <summary>
        /// This stub always answers multipart; Unity's WWWForm answers
        /// application/x-www-form-urlencoded until binary data is added.
        /// </summary>
        internal string contentType => "multipart/form-data; boundary=" + _boundary;

        public byte[] data
        {
            get
            {
                var body = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                foreach (var f in _files)
                {
                    Write("--" + _boundary + "\r\nContent-Type: " + f.mimeType + "\r\nContent-Disposition: form-data; name=\"" +
                          f.name + "\"; filename=\"" + f.fileName + "\"\r\n\r\n");
                    body.Write(f.bytes, 0, f.bytes.Length);
                    Write("\r\n");
                }
                Write("--" + _boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
