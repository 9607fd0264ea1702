/*
 * Sends JSON POST requests to the configured backend through UnityWebRequest and keeps each
 * in-flight request in a static list until it finishes or is killed. Each body is wrapped in an
 * MKNetMessage, serialized with type names, optionally gzip-compressed and sent with the shared
 * default headers plus any caller headers, which may not reuse default header names. Network
 * errors are retried until the configured attempts run out. The completion callback then gets a
 * Response holding either error text or the responseData string, and a server timestamp in the
 * reply updates MKNetTime's clock offset. Callers use the returned request IDs to poll progress or
 * cancel.
 */
using System;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.Networking;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine.Events;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking
{
    public static class MKNet
    {
        private const string RESTRICTED_TRACKING_KEY = "MKNet_RestrictedTracking";

        private static Dictionary<string, string> defaultHeaders;

        /// <summary>
        /// Built on first read and reused for the rest of the session, so values such as utcOffset
        /// reflect the moment of that first read; a UTC+5:30 zone yields 5.5 hours. These key names
        /// are reserved and are checked by AreHeadersValid.
        /// </summary>
        private static Dictionary<string, string> DefaultHeaders
        {
            get
            {
                if(defaultHeaders == null)
                {
                    string appVersion = VersionUtils.GetSafeVersionString(Application.version);
                    defaultHeaders = new Dictionary<string, string>
                    {
                        { "appVersion", appVersion },
                        { "packedVersion", VersionUtils.GetVersionInteger(appVersion).ToString() },
                        { "platform", MKNetSettings.Instance.Platform },
                        { "project", Application.productName },
                        { "utcOffset", (TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.UtcNow).TotalHours).ToString() },
                        { "DeviceId", SystemInfo.deviceUniqueIdentifier}
                    };
                }

                return defaultHeaders;
            }
        }

        public static bool RestrictedTracking
        {
            get
            {
                // A missing key reads as 0, so tracking starts out unrestricted.
                return PlayerPrefs.GetInt(RESTRICTED_TRACKING_KEY, 0) == 1;
            }
            set
            {
                // Only a real change writes prefs; switching back to unrestricted also asks
                // MKUserID to reconnect the device identifier.
                if(value != RestrictedTracking)
                {
                    PlayerPrefs.SetInt(RESTRICTED_TRACKING_KEY, value ? 1 : 0);
                    if(!value)
                    {
                        TorvaRa.Networking.UserIdentification.MKUserID.ReconnectDeviceIdentifier();
                    }
                }
            }
        }

        /// <summary>
        /// Unity calls this once after the first scene loads, so MKConnect starts without any
        /// caller code.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Init()
        {
            MKConnect.Init();
        }

        /// <summary>
        /// Sends the POST request to the backend server using the default server and returns the unique identifier of this request.
        /// </summary>
        public static int SendPostRequest(string endpoint, Dictionary<string, string> headers, MKRequestBody requestData, RequestCompleteDelegate onComplete)
        {
            return SendPostRequest(ServerType.Default, endpoint, headers, requestData, onComplete);
        }

        /// <summary>
        /// Sends the POST request to the backend server using the appropriate server and returns the unique identifier of this request.
        /// </summary>
        public static int SendPostRequest(ServerType server, string endpoint, Dictionary<string, string> headers, MKRequestBody requestData, RequestCompleteDelegate onComplete)
        {
            // If any caller header clashes with a reserved name, the whole request is refused and
            // nothing is sent. IDs start at 0, so -1 cannot be mistaken for a real request.
            if (AreHeadersValid(headers))
            {
                Request request = Request.Post(GetCompleteUrl(server, endpoint), requestData, onComplete, headers);
                activeRequests.Add(request);
                return request.RequestID;
            }

            return -1;
        }

        /// <summary>
        /// Same as SendPostRequest except that the request suppresses its own info and error
        /// logging.
        /// </summary>
        internal static int SendSilentPost(ServerType server, string endpoint, Dictionary<string, string> headers, MKRequestBody requestData, RequestCompleteDelegate onComplete)
        {
            if (AreHeadersValid(headers))
            {
                Request request = Request.Post(GetCompleteUrl(server, endpoint), requestData, onComplete, headers, true);
                activeRequests.Add(request);
                return request.RequestID;
            }

            return -1;
        }

        /// <summary>
        /// Joins the base address and endpoint with exactly one slash between them. An empty base
        /// returns the endpoint unchanged, so it must then be a full URL.
        /// </summary>
        private static string GetCompleteUrl(ServerType server, string endpoint)
        {
            string serverBase = string.Empty;
            switch (server)
            {
                // Every case, including unknown values, reads the same Server address.
                default:
                case ServerType.Default:
                    serverBase = MKNetSettings.Instance.Server;
                    break;
                case ServerType.IAPVerification:
                    serverBase = MKNetSettings.Instance.Server;
                    break;
            }

            if(string.IsNullOrEmpty(serverBase))
            {
                return endpoint;
            }
            else
            {
                bool baseEndsWithSlash = serverBase.EndsWith("/");
                bool endpointStartsWithSlash = endpoint.StartsWith("/");

                string format;
                if(baseEndsWithSlash == endpointStartsWithSlash)
                {
                    if(baseEndsWithSlash)
                    {
                        endpoint = endpoint.Substring(1); //trim double forward slash
                        format = "{0}{1}";
                    }
                    else
                    {
                        format = "{0}/{1}"; //add missing forward slash
                    }
                }
                else
                {
                    format = "{0}{1}"; //all good, no modifications required
                }
                    

                return string.Format(format, serverBase, endpoint);
            }
        }

        /// <summary>
        /// Terminate all active requests.
        /// </summary>
        public static void KillAllRequests()
        {
            // Kill sets each request's attempts to 0 before aborting, so none of them retries. The
            // list is cleared once after the loop instead of removing entries inside it.
            foreach(Request r in activeRequests)
            {
                r.Kill();
            }

            activeRequests.Clear();
        }

        /// <summary>
        /// Terminate a request with the given id. Returns true if the request was found and killed.
        /// </summary>
        public static bool KillRequest(int id)
        {
            // IDs come from an ever-increasing counter, so at most one entry matches. Finished
            // requests have already left the list, so asking for them logs an error and returns
            // false.
            for (int i = activeRequests.Count - 1; i >= 0; i--)
            {
                if (activeRequests[i].RequestID == id)
                {
                    MKNetLog.Info($"Killing request {id}", MKNetLogSettings.Instance.Requests);
                    activeRequests[i].Kill();
                    activeRequests.RemoveAt(i);
                    return true;
                }
            }

            MKNetLog.Error($"Failed to locate active request '{id}' to terminate.", MKNetLogSettings.Instance.Requests);

            return false;
        }

        /// <summary>
        /// -1 means the ID is not active, which includes finished requests because completion
        /// removes them. 0 is returned while a request has no web request yet.
        /// </summary>
        public static float GetUploadProgress(int id)
        {
            for (int i = activeRequests.Count - 1; i >= 0; i--)
            {
                if (activeRequests[i].RequestID == id)
                {
                    return activeRequests[i].UploadProgress;
                }
            }

            return -1.0f;
        }

        public static float GetDownloadProgress(int id)
        {
            for (int i = activeRequests.Count - 1; i >= 0; i--)
            {
                if (activeRequests[i].RequestID == id)
                {
                    return activeRequests[i].DownloadProgress;
                }
            }

            return -1.0f;
        }

        /// <summary>
        /// Every clashing key is logged, not only the first. Null or empty header sets are valid.
        /// Keys are matched with the dictionary's default case-sensitive comparer. UserId,
        /// restrictedTracking and the encoding headers are not reserved, and TrySend applies caller
        /// headers after them.
        /// </summary>
        private static bool AreHeadersValid(Dictionary<string, string> headers)
        {
            bool valid = true;

            if (headers != null && headers.Count > 0)
            {
                foreach(var k in headers.Keys)
                {
                    if(DefaultHeaders.ContainsKey(k))
                    {
                        MKNetLog.Error($"Unable to set header for {k} this header key is reserved.", MKNetLogSettings.Instance.Requests);
                        valid = false;
                    }
                }                
            }

            return valid;
        }

        private static Encoding encodingSetting = Encoding.UTF8;

        /// <summary>
        /// Used only for outgoing bodies. TypeNameHandling.All writes $type entries, so the wrapped
        /// MKRequestBody subtype is recorded in the JSON.
        /// </summary>
        public static JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.All,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        /// <summary>
        /// Replies are parsed without type-name handling, so a $type field in a response does not
        /// choose the type that gets created.
        /// </summary>
        private static readonly JsonSerializerSettings responseJsonSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        /// <summary>
        /// A request is added after Post sends it and removed on its final completion or by
        /// KillRequest/KillAllRequests.
        /// </summary>
        private static List<Request> activeRequests = new List<Request>();

        /// <summary>
        /// One logical POST that may be sent several times. It keeps the prepared body bytes and
        /// headers so that each retry builds an identical UnityWebRequest.
        /// </summary>
        private class Request
        {
            public int RequestID { get; private set; }

            public float UploadProgress
            {
                get { return webRequest == null ? 0f : webRequest.uploadProgress; }
            }

            public float DownloadProgress
            {
                get { return webRequest == null ? 0f : webRequest.downloadProgress; }
            }

            private readonly bool silenceLogs;
            private readonly string url;
            /// <summary>
            /// Static counter shared by all requests, so IDs start at 0 each run and are never
            /// reused within a run.
            /// </summary>
            private static int NextID = 0;
            private byte[] postBytes;
            /// <summary>
            /// Remaining sends. TrySend decrements it before each send, so SendAttempts 3 gives one
            /// send plus two retries, and a value of 0 or less still sends once.
            /// </summary>
            private int attempts;
            private UnityWebRequest webRequest;
            private UnityWebRequestAsyncOperation asyncOperation;
            private RequestCompleteDelegate onComplete;
            private Dictionary<string, string> headers;
            /// <summary>
            /// Taken again on every attempt, so the logged duration and the clock-offset
            /// calculation use the latest send.
            /// </summary>
            private long clientSendTimestamp;

            private Request(string url, RequestCompleteDelegate onComplete, bool ignoreLogs = false)
            {
                this.RequestID = NextID;
                attempts = MKNetSettings.Instance.SendAttempts;
                this.onComplete = onComplete;
                this.url = url;
                silenceLogs = ignoreLogs;

                NextID++;
            }

            /// <summary>
            /// The request is already in flight when this returns. The caller adds it to
            /// activeRequests afterwards.
            /// </summary>
            public static Request Post(string url, MKRequestBody requestData, RequestCompleteDelegate onComplete, Dictionary<string, string> headers = null, bool silenceLogs = false)
            {
                //Need to wrap the given data object in an MKNetMessage so we can send the type argument in the request
                MKNetMessage message = new MKNetMessage() { body = requestData };

                var request = new Request(url, onComplete, silenceLogs);
                // The body is serialized and compressed once and reused by every retry. TrySend
                // reads the same compression setting for the encoding headers, so the headers
                // match the bytes.
                request.postBytes = GetBodyBytes(JsonConvert.SerializeObject(message, jsonSettings));
                request.headers = headers;
                request.TrySend();

                return request;
            }

            private void TrySend()
            {
                attempts--;

                if (silenceLogs == false)
                {
                    MKNetLog.Info($"Attempting request to url: {url}", MKNetLogSettings.Instance.Requests);
                }

                string compressionSetting = ShouldCompressTraffic() ? "gzip" : "identity";
                // Put builds a request with an upload handler over the raw bytes, and the verb is
                // then switched to POST.
                webRequest = UnityWebRequest.Put(url, postBytes);
                webRequest.method = "POST";
                webRequest.SetRequestHeader("Accept-Encoding", compressionSetting);
                webRequest.SetRequestHeader("Content-encoding", compressionSetting);
                webRequest.SetRequestHeader("Content-Type", "application/json;");
                webRequest.uploadHandler.contentType = "application/json";

                // Headers are applied in this order: defaults, then UserId when a user is known,
                // then restrictedTracking, then caller headers.
                foreach (var k in DefaultHeaders.Keys)
                {
                    webRequest.SetRequestHeader(k, DefaultHeaders[k]);
                }

                if(MKUserID.CurrentUser != null)
                {
                    webRequest.SetRequestHeader("UserId", MKUserID.CurrentUser.userId);
                }

                if(MKNet.RestrictedTracking)
                {
                    webRequest.SetRequestHeader("restrictedTracking", "true");
                }

                if (headers != null)
                {
                    foreach (var k in headers.Keys)
                    {
                        webRequest.SetRequestHeader(k, headers[k]);
                    }
                }

                clientSendTimestamp = MKNetTime.GetLocalUTCNowTimestamp();
                // The timeout applies to each attempt separately, not to the request as a whole.
                webRequest.timeout = MKNetSettings.Instance.RequestTimeoutSeconds;

                asyncOperation = webRequest.SendWebRequest();
                asyncOperation.completed += OnRequestComplete;
            }

            private void OnRequestComplete(AsyncOperation operation)
            {
                if (silenceLogs == false)
                {
                    MKNetLog.Info($"Request completed in {MKNetTime.GetLocalUTCNowTimestamp() - clientSendTimestamp} ms.", MKNetLogSettings.Instance.Requests);
                }

                // Only network errors are retried. HTTP error statuses go straight to the final
                // outcome. During retries the error is only logged, and the callback waits for the
                // final attempt.
                if (webRequest.isNetworkError && attempts > 0)
                {
                    if (silenceLogs == false)
                    {
                        MKNetLog.Error(webRequest.error, MKNetLogSettings.Instance.Requests);
                    }

                    TrySend();
                }
                else
                {
                    // Removed before the callback, so inside the callback this ID already reports
                    // -1 progress and cannot be killed.
                    activeRequests.Remove(this);

                    if (onComplete != null)
                    {
                        // For failures, a JSON body with a non-empty Message replaces Unity's
                        // error text; for example {"Message":"Invalid user"} gives error "Invalid
                        // user". An empty or unparsable body falls back to webRequest.error.
                        if (webRequest.isHttpError || webRequest.isNetworkError)
                        {
                            try
                            {
                                BadRequest badRequest = JsonConvert.DeserializeObject<BadRequest>(TryExtractStringResponse(webRequest) ?? string.Empty, responseJsonSettings);

                                if (badRequest != null && string.IsNullOrEmpty(badRequest.Message) == false)
                                {
                                    if (silenceLogs == false)
                                    {
                                        MKNetLog.Error(badRequest.Message, MKNetLogSettings.Instance.Requests);
                                    }
                                    onComplete.Invoke(new Response() { error = badRequest.Message });
                                }
                                else
                                {
                                    onComplete.Invoke(new Response() { error = webRequest.error });
                                }
                            }
                            catch
                            {
                                onComplete.Invoke(new Response() { error = webRequest.error });
                            }
                        }
                        else
                        {
                            // Success statuses must still parse as MKResponseData. json only gets
                            // responseData when it is a string; any other value gives null.
                            MKResponseData json = null;
                            try
                            {
                                json = JsonConvert.DeserializeObject<MKResponseData>(TryExtractStringResponse(webRequest) ?? string.Empty, responseJsonSettings);
                            }
                            catch
                            {
                                json = null;
                            }
                            if (json != null)
                            {
                                // A timestamp of 0 or less is treated as absent and leaves the
                                // clock offset unchanged.
                                if (json.serverTimestamp > 0)
                                {
                                    MKNetTime.SetOffsetFromRequest(clientSendTimestamp, json);
                                }

                                onComplete.Invoke(new Response() { error = webRequest.error, json = json.responseData as string });
                            }
                            else
                            {
                                // A success status with an empty or unparsable body is reported to
                                // the caller as an error.
                                onComplete.Invoke(new Response() { error = "Failed to parse response as MKResponseData." });
                            }
                        }
                    }

                    // Disposed only after the callback, which receives copied strings and never
                    // the web request itself.
                    webRequest.Dispose();
                }
            }

            /// <summary>
            /// Terminate the connection responsible for executing this requst.
            /// </summary>
            public void Kill()
            {
                attempts = 0;
                webRequest.Abort();
            }

            /// <summary>
            /// Gzip is detected by the leading magic bytes 0x1F 0x8B, so both compressed and plain
            /// replies are read whatever the request's own setting was.
            /// </summary>
            private static string TryExtractStringResponse(UnityWebRequest response)
            {
                if (response == null || response.downloadHandler == null || response.downloadHandler.data == null || response.downloadHandler.data.Length == 0)
                {
                    return null;
                }

                if (response.downloadHandler.data[0] == 0x1F && response.downloadHandler.data[1] == 0x8B)
                {
                    return CompressionUtils.DecompressToString(response.downloadHandler.data);
                }
                else
                {
                    return encodingSetting.GetString(response.downloadHandler.data);
                }
            }

            private static byte[] GetBodyBytes(string postBody)
            {
                if(ShouldCompressTraffic())
                {
                    return CompressionUtils.Compress(postBody);
                }
                else
                {
                    return encodingSetting.GetBytes(postBody);
                }
            }

            /// <summary>
            /// Unknown modes fall back to no compression. CompressOnRelease also stays uncompressed
            /// in the editor, where Debug.isDebugBuild is true.
            /// </summary>
            private static bool ShouldCompressTraffic()
            {
                switch(MKNetSettings.Instance.Compression)
                {
                    case MKNetSettings.CompressionMode.None:
                    default:
                        return false;

                    case MKNetSettings.CompressionMode.CompressAll:
                        return true;

                    case MKNetSettings.CompressionMode.CompressOnRelease:
                        return Debug.isDebugBuild == false;
                }
            }
        }

        /// <summary>
        /// A small class used to parse server side generated errors in json POST requests.
        /// </summary>
        private class BadRequest
        {
            public string Message;
        }

        public class Response
        {
            public string error;
            public string json;

            /// <summary>
            /// Any non-empty error text counts as an error, even when json is also set.
            /// </summary>
            public bool IsError { get { return string.IsNullOrEmpty(error) == false; } }
        }

        public delegate void RequestCompleteDelegate(Response response);
    }
}
