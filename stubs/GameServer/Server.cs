// Stand-in for the game's backend: the HTTP front on 127.0.0.1 that unwraps MKNet's envelope and gzip.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// Hosts the backend stand-in: HTTP on 127.0.0.1 for MKNet's posts and the asset bundle
    /// downloads, and the realtime TCP channel beside it.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private HttpListener listener;
        private Thread acceptThread;

        public Backend Backend { get; private set; }
        public Realtime Realtime { get; private set; }
        public string Url { get; private set; }
        public int Port { get; private set; }
        public int TcpPort { get { return Realtime == null ? 0 : Realtime.Port; } }

        /// <summary>
        /// The data.json shipped beside this assembly.
        /// </summary>
        public static string DefaultDataFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data.json"); }
        }

        public Server() : this(DefaultDataFile)
        {
        }

        public Server(string dataFile)
        {
            Backend = new Backend(JObject.Parse(File.ReadAllText(dataFile)));
        }

        /// <summary>
        /// Port 0 picks a free loopback port, for HTTP and TCP alike.
        /// </summary>
        public void Start(int port = 0, int tcpPort = 0)
        {
            for (int attempt = 0; listener == null; attempt++)
            {
                int chosen = port != 0 ? port : FreePort();
                HttpListener candidate = new HttpListener();
                candidate.Prefixes.Add("http://127.0.0.1:" + chosen + "/");
                try
                {
                    candidate.Start();
                    listener = candidate;
                    Port = chosen;
                }
                catch (HttpListenerException)
                {
                    candidate.Close();
                    if (port != 0 || attempt > 10)
                    {
                        throw;
                    }
                }
            }

            Url = "http://127.0.0.1:" + Port + "/";
            Realtime = new Realtime(tcpPort);
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer HTTP" };
            acceptThread.Start();
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
            if (Realtime != null)
            {
                Realtime.Dispose();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void AcceptLoop()
        {
            HttpListener current = listener;
            while (current != null && current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            byte[] reply;
            string contentType = "application/json";
            try
            {
                string path = CollapseSlashes(request.Url.AbsolutePath).Trim('/');
                if (request.HttpMethod == "GET")
                {
                    reply = Backend.BundleBytes(path);
                    contentType = "application/octet-stream";
                    if (reply == null)
                    {
                        status = 404;
                        reply = new byte[0];
                    }
                }
                else
                {
                    byte[] body = ReadAll(request.InputStream);
                    if (IsGzip(request.Headers["Content-encoding"], body))
                    {
                        body = Gunzip(body);
                    }

                    string payload;
                    try
                    {
                        payload = Backend.Handle(path.ToLowerInvariant(), Wire.ReadMessage(Encoding.UTF8.GetString(body), request.Headers));
                    }
                    catch (ServerError e)
                    {
                        status = e.Status;
                        payload = null;
                        reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Message = e.Message }));
                        Send(context, status, reply, contentType);
                        return;
                    }

                    string envelope = JsonConvert.SerializeObject(new JObject
                    {
                        { "serverTimestamp", Backend.NowMs },
                        { "responseData", payload }
                    });
                    reply = Encoding.UTF8.GetBytes(envelope);
                }
            }
            catch (JsonException)
            {
                status = 400;
                reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Message = Errors.UNABLE_TO_PARSE_BODY }));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                status = 500;
                reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Message = Errors.SERVER_EXCEPTION }));
            }

            string accept = request.Headers["Accept-Encoding"];
            if (accept != null && accept.Contains("gzip") && status < 400 && contentType == "application/json")
            {
                reply = Gzip(reply);
                context.Response.AddHeader("Content-Encoding", "gzip");
            }
            Send(context, status, reply, contentType);
        }

        private static void Send(HttpListenerContext context, int status, byte[] reply, string contentType)
        {
            try
            {
                context.Response.KeepAlive = false;
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away (an aborted request); nothing to answer.
            }
        }

        private static string CollapseSlashes(string path)
        {
            while (path.Contains("//"))
            {
                path = path.Replace("//", "/");
            }
            return path;
        }

        private static bool IsGzip(string contentEncoding, byte[] body)
        {
            return (contentEncoding != null && contentEncoding.Contains("gzip")) || (body.Length > 1 && body[0] == 0x1F && body[1] == 0x8B);
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static byte[] Gunzip(byte[] bytes)
        {
            using (GZipStream gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            {
                return ReadAll(gz);
            }
        }

        private static byte[] Gzip(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    gz.Write(bytes, 0, bytes.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
