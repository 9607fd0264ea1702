// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // Real HTTP over HttpClient (no automatic decompression). The call runs on the thread pool;
    // its result is handed to the player loop, so isDone flips and completed fires in a later
    // StandInPlayer.Frame().
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            AutomaticDecompression = DecompressionMethods.None,
            UseCookies = false
        })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private static readonly List<UnityWebRequest> inFlight = new List<UnityWebRequest>();
        private static int generation;

        private readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        private Dictionary<string, string> responseHeaders;
        private UnityWebRequestAsyncOperation operation;
        private CancellationTokenSource cancellation;
        private volatile bool aborted;
        private volatile float uploadProgressValue;
        private volatile float downloadProgressValue;
        private bool sent;
        private bool disposed;
        private bool networkError;
        private bool httpError;

        private sealed class Outcome
        {
            public long Code;
            public string Reason;
            public byte[] Body;
            public string Error;
            public Dictionary<string, string> Headers;
        }

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; } = "GET";

        // Seconds; 0 means no timeout.
        public int timeout { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }

        public bool isNetworkError => networkError;

        public bool isHttpError => httpError;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public float uploadProgress => isDone ? 1f : uploadProgressValue;

        public float downloadProgress => isDone ? 1f : downloadProgressValue;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, hash, crc), null);
        }

        // A null value is skipped; setting a header again replaces it.
        public void SetRequestHeader(string name, string value)
        {
            if (sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            if (value == null)
            {
                return;
            }
            requestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetResponseHeader(string name)
        {
            if (responseHeaders != null && name != null && responseHeaders.TryGetValue(name, out string value))
            {
                return value;
            }
            return null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            sent = true;
            operation = new UnityWebRequestAsyncOperation(this);
            cancellation = new CancellationTokenSource();
            int sentGeneration;
            lock (inFlight)
            {
                inFlight.Add(this);
                sentGeneration = generation;
            }
            HttpRequestMessage message = null;
            string buildError = null;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e) when (e is UriFormatException || e is ArgumentException || e is InvalidOperationException)
            {
                buildError = "Cannot connect to destination host";
            }
            CancellationToken token = cancellation.Token;
            if (timeout > 0)
            {
                cancellation.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            Task.Run(async () =>
            {
                Outcome outcome = buildError != null ? new Outcome { Error = buildError } : await Execute(message, token);
                StandInPlayer.Post(() => Complete(outcome, sentGeneration));
            });
            return operation;
        }

        // Cancels the request; it then ends with the error "Request aborted".
        public void Abort()
        {
            if (!sent || isDone)
            {
                return;
            }
            aborted = true;
            try
            {
                cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            Abort();
            disposed = true;
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        internal static bool AnyInFlight
        {
            get
            {
                lock (inFlight)
                {
                    return inFlight.Count > 0;
                }
            }
        }

        // Used by StandInPlayer.Reset: nothing sent before it reaches the player afterwards.
        internal static void AbortAll()
        {
            UnityWebRequest[] requests;
            lock (inFlight)
            {
                generation++;
                requests = inFlight.ToArray();
                inFlight.Clear();
            }
            foreach (UnityWebRequest request in requests)
            {
                request.Abort();
            }
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method ?? "GET"), url);
            ByteArrayContent content = null;
            if (uploadHandler != null && uploadHandler.data != null)
            {
                content = new ByteArrayContent(uploadHandler.data);
                message.Content = content;
            }
            bool contentTypeSet = false;
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                if (IsContentHeader(header.Key))
                {
                    if (content != null)
                    {
                        content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        contentTypeSet |= string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase);
                    }
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (content != null && !contentTypeSet)
            {
                content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }
            return message;
        }

        private static bool IsContentHeader(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type":
                case "content-encoding":
                case "content-language":
                case "content-location":
                case "content-md5":
                case "content-range":
                case "content-disposition":
                case "content-length":
                case "expires":
                case "last-modified":
                case "allow":
                    return true;
                default:
                    return false;
            }
        }

        private async Task<Outcome> Execute(HttpRequestMessage message, CancellationToken token)
        {
            Outcome outcome = new Outcome();
            try
            {
                using (message)
                using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    uploadProgressValue = 1f;
                    outcome.Code = (long)response.StatusCode;
                    outcome.Reason = response.ReasonPhrase ?? string.Empty;
                    outcome.Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        outcome.Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        outcome.Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    long? length = response.Content.Headers.ContentLength;
                    using (Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                    using (MemoryStream body = new MemoryStream())
                    {
                        byte[] buffer = new byte[16384];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                        {
                            body.Write(buffer, 0, read);
                            if (length.HasValue && length.Value > 0)
                            {
                                downloadProgressValue = Math.Min(0.99f, (float)body.Length / length.Value);
                            }
                        }
                        outcome.Body = body.ToArray();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                outcome.Error = aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException)
            {
                outcome.Error = "Cannot connect to destination host";
            }
            catch (IOException)
            {
                outcome.Error = "Cannot connect to destination host";
            }
            return outcome;
        }

        // Runs on the player-loop thread.
        private void Complete(Outcome outcome, int sentGeneration)
        {
            lock (inFlight)
            {
                inFlight.Remove(this);
                // A request sent before AbortAll raised generation stops here without setting
                // isDone, error or its operation, so it never finishes, unlike Unity, where an
                // aborted request still ends done with the error "Request aborted".
                if (sentGeneration != generation)
                {
                    return;
                }
            }
            if (disposed)
            {
                return;
            }
            if (aborted)
            {
                outcome = new Outcome { Error = "Request aborted" };
            }
            responseHeaders = outcome.Headers;
            if (outcome.Error != null)
            {
                networkError = true;
                error = outcome.Error;
                responseCode = 0;
                downloadHandler?.Complete(null, false, url);
            }
            else
            {
                responseCode = outcome.Code;
                httpError = outcome.Code >= 400;
                error = httpError ? string.Format("HTTP/1.1 {0} {1}", outcome.Code, outcome.Reason) : null;
                downloadHandler?.Complete(outcome.Body, !httpError, url);
            }
            isDone = true;
            operation.SetDone();
        }
    }
}
