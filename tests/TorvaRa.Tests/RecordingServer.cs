/*
 * Runs a loopback HTTP listener for tests. Each request's path, headers and body are queued in
 * Requests, and each request is answered with the current Status and Reply. The constructor picks
 * a free port by briefly binding a TcpListener to port 0, then starts listening and arms the first
 * asynchronous accept. OnContext re-arms the next accept before handling the current request, so
 * requests keep being taken until Dispose closes the listener.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TorvaRa.Tests
{
    /// <summary>
    /// A loopback HTTP server that records what it receives and answers with the given reply.
    /// </summary>
    public sealed class RecordingServer : IDisposable
    {
        public class Received
        {
            public string Path;
            public WebHeaderCollection Headers;
            public string Body;
        }

        private readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentQueue<Received> Requests = new ConcurrentQueue<Received>();
        public int Status = 200;
        public string Reply = "{\"serverTimestamp\":0,\"responseData\":\"true\"}";

        public string Url { get; }

        public RecordingServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // Stopped so that HttpListener can bind the same port.
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                // EndGetContext throws once the listener is closed, which ends the accept loop
                // without an error.
                return;
            }

            using (var reader = new StreamReader(context.Request.InputStream))
            {
                Requests.Enqueue(new Received { Path = context.Request.Url.AbsolutePath, Headers = (WebHeaderCollection)context.Request.Headers, Body = reader.ReadToEnd() });
            }

            byte[] bytes = Encoding.UTF8.GetBytes(Reply);
            context.Response.StatusCode = Status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
