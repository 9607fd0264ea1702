// Stand-in for the game's backend: the realtime TCP channel of MKNetTcpClient, one JSON message per "\r\n" line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// The first line of a connection is echoed back (the client's Ready handshake) and followed
    /// by a PING; JOIN "room type", LEAVE and DISCONNECT are handled here, and every other line is
    /// passed as it is to the other members of the sender's room.
    /// </summary>
    public sealed class Realtime : IDisposable
    {
        private const string CommandType = "MKNetShared.RealtimeMessages.RealtimeMessageCommand";

        public class Connection
        {
            public string userId;
            public string room;
            public int pongs;
            internal TcpClient client;
            internal StreamWriter writer;
            internal string assembly;
        }

        private readonly TcpListener listener;
        private readonly List<Connection> connections = new List<Connection>();
        private readonly object gate = new object();

        public int Port { get; private set; }

        public Realtime(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer realtime" }.Start();
        }

        /// <summary>
        /// The connections that have shaken hands, as they stand now.
        /// </summary>
        public List<Connection> Connections
        {
            get { lock (gate) { return connections.ToList(); } }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (gate)
            {
                foreach (Connection c in connections)
                {
                    c.client.Close();
                }
                connections.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            Connection connection = new Connection { client = client };
            try
            {
                NetworkStream stream = client.GetStream();
                connection.writer = new StreamWriter(stream, new UTF8Encoding(false));
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0 && !OnLine(connection, line))
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // The peer went away.
            }
            lock (gate)
            {
                connections.Remove(connection);
            }
            client.Close();
        }

        /// <summary>
        /// Returns false when the connection is to be closed.
        /// </summary>
        private bool OnLine(Connection connection, string line)
        {
            JObject message = JObject.Parse(line);
            string type = Wire.Str(message["$type"]);
            if (connection.assembly == null)
            {
                connection.assembly = Wire.AssemblyName(type);
                connection.userId = Wire.Str(message["userId"]);
                lock (gate)
                {
                    connections.Add(connection);
                }
                Send(connection, line);
                Send(connection, Command(connection, "PING", null));
                return true;
            }

            if (Wire.ShortTypeName(type) == "RealtimeMessageCommand")
            {
                string data = Wire.Str(message["data"]);
                switch (Wire.Str(message["command"]))
                {
                    case "JOIN": lock (gate) { connection.room = data; } return true;
                    case "LEAVE": lock (gate) { connection.room = null; } return true;
                    case "DISCONNECT": return false;
                    case "PONG": Interlocked.Increment(ref connection.pongs); return true;
                    case "PING": Send(connection, Command(connection, "PONG", null)); return true;
                }
            }

            List<Connection> others;
            lock (gate)
            {
                others = connection.room == null ? new List<Connection>() : connections.Where(c => c != connection && c.room == connection.room).ToList();
            }
            foreach (Connection other in others)
            {
                Send(other, line);
            }
            return true;
        }

        /// <summary>
        /// "$type" comes first and names the client's own assembly, or its binder drops the line.
        /// </summary>
        private static string Command(Connection connection, string command, string data)
        {
            return JsonConvert.SerializeObject(new JObject
            {
                { "$type", CommandType + ", " + connection.assembly },
                { "command", command },
                { "data", data },
                { "userId", null }
            });
        }

        private static void Send(Connection connection, string line)
        {
            lock (connection)
            {
                try
                {
                    connection.writer.Write(line + "\r\n");
                    connection.writer.Flush();
                }
                catch (Exception)
                {
                    // The peer went away; its reader ends the connection.
                }
            }
        }
    }
}
