/*
 * Keeps a line-based TCP connection to a realtime server, sending and receiving JSON
 * RealtimeMessage objects, each ended by \r\n. The constructor starts an asynchronous connect.
 * Once it succeeds, a read loop on socket threads appends decoded text to a shared string, and an
 * empty message carrying the user id is sent. Update, called by the owner, sends messages the rate
 * limiter held back and parses complete lines. The first line echoing the current user id marks
 * the connection Ready; later lines go to the raw event and to handlers keyed by message type. The
 * padlock guards the streams, queue and incoming text across socket threads and the caller.
 */
using TorvaRa.Networking.UserIdentification;
using MKNetShared.RealtimeMessages;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using UnityEngine;

namespace TorvaRa.Networking.Realtime
{
    public class MKNetTcpClient : IDisposable
    {
        /// <summary>
        /// Bytes requested per read; a longer message arrives over several reads and is joined in
        /// incomingMessages.
        /// </summary>
        private const int BUFFER_SIZE = 1024;

        /// <summary>
        /// Lookup uses the exact runtime type from rm.GetType(), so a subclass needs its own entry;
        /// RealtimeMessageCommand is mapped to HandleServerCommands from construction.
        /// </summary>
        private readonly Dictionary<Type, RealtimeMessageDelegate> messageHandlers;
        /// <summary>
        /// TypeNameHandling.All writes a $type name into each message so the receiver gets the
        /// concrete subclass back, and the binder limits which names may become types.
        /// </summary>
        private readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new RealtimeMessageBinder() };

        /// <summary>
        /// A disallowed or unknown type name throws JsonSerializationException, which
        /// TryParseMessages catches and logs, so that line is skipped.
        /// </summary>
        private sealed class RealtimeMessageBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                if (type == null || !IsAllowed(type))
                {
                    throw new JsonSerializationException("Type not allowed in realtime message: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Checks recursively. int[] passes through its element int, and List&lt;string&gt;
            /// passes because string is allowed and List comes from the same assembly as object. A
            /// generic type from any other assembly fails even when its arguments are allowed.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    foreach (Type arg in type.GetGenericArguments())
                    {
                        if (!IsAllowed(arg))
                        {
                            return false;
                        }
                    }
                    return type.Assembly == typeof(object).Assembly || type.Assembly == typeof(RealtimeMessage).Assembly;
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(Guid)
                    || type.Assembly == typeof(RealtimeMessage).Assembly
                    || typeof(RealtimeMessage).IsAssignableFrom(type);
            }
        }

        /// <summary>
        /// C# lock is re-entrant on one thread, which Close, Update and the connect callback rely
        /// on when they reach SendRawMessage while already holding it.
        /// </summary>
        private readonly object padlock = new object();

        private TcpClient tcpClient;
        private byte[] buffer;
        private IRateLimiter rateLimiter;

        /// <summary>
        /// Messages refused by the rate limiter, kept as given and resent by Update in arrival
        /// order.
        /// </summary>
        private Queue<string> messageQueue;
        private string host;
        private int port;
        private NetworkStream networkStream;
        private StreamWriter streamWriter;
        /// <summary>
        /// Decoded text not yet parsed; it may end with a partial message that stays until its \r\n
        /// arrives.
        /// </summary>
        private string incomingMessages = string.Empty;
        /// <summary>
        /// Keeps partial UTF-8 sequences between reads so characters split across reads decode correctly.
        /// </summary>
        private readonly System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
        /// <summary>
        /// Set by Close so a second Close and any pending read callback do nothing.
        /// </summary>
        private bool closed;

        public MKNetTcpClient(string host, int port, IRateLimiter rateLimiter = null)
        {
            this.host = host;
            this.port = port;
            this.rateLimiter = rateLimiter ?? new UnlimitedRate();
            this.messageQueue = new Queue<string>();

            messageHandlers = new Dictionary<Type, RealtimeMessageDelegate>()
            {
                { typeof(RealtimeMessageCommand) , HandleServerCommands }
            };

            // The connect is asynchronous, so Connected and Ready are normally still false when
            // the constructor returns.
            Reconnect();
        }

        public bool Connected
        {
            get
            {
                return tcpClient != null && tcpClient.Connected;
            }
        }

        /// <summary>
        /// Becomes true only after the server sends back a message whose userId equals the current
        /// user's id, and is reset to false on each Reconnect.
        /// </summary>
        public bool Ready { get; private set; }
        public delegate void RawMessageDelegate(string message);
        public delegate void RealtimeMessageDelegate(RealtimeMessage message);
        public event RawMessageDelegate onRawMessageRecieved;
        public event Action onConnectionReady;

        /// <summary>
        /// Does nothing while a connection is open. The callback runs on a socket thread and takes
        /// the lock before building the streams, so Update and sends never see them half set up.
        /// </summary>
        protected void Reconnect()
        {
            if (!Connected)
            {
                try
                {
                    Ready = false;
                    tcpClient = new TcpClient();
                    tcpClient.BeginConnect(host, port, new AsyncCallback(delegate (IAsyncResult result)
                    {
                        lock (padlock)
                        {
                            if (tcpClient.Connected)
                            {
                                networkStream = tcpClient.GetStream();
                                streamWriter = new StreamWriter(tcpClient.GetStream());
                                buffer = new byte[BUFFER_SIZE];
                                // Drops any partial UTF-8 bytes left from a previous connection.
                                decoder.Reset();
                                networkStream.BeginRead(buffer, 0, BUFFER_SIZE, ReadAsyncCallback, null);
                                closed = false;

                                // SendMessage stamps this empty message with the current user id,
                                // and the server's echo of that id is what sets Ready.
                                SendMessage(new RealtimeMessage());
                            }
                        }
                    }), null);
                }
                catch (SocketException e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Spaces become underscores because room and type travel as one space-separated string, so
        /// "My Room" and "co op" give "My_Room co_op". A null or empty room sends nothing.
        /// </summary>
        public void JoinRoom(string room, string type)
        {
            if (!string.IsNullOrEmpty(room))
            {
                SendMessage(new RealtimeMessageCommand()
                {
                    command = "JOIN",
                    data = string.Format("{0} {1}", room.Replace(' ','_'), type.Replace(' ', '_'))
                });
            }
        }

        public void LeaveRoom()
        {
            SendMessage(new RealtimeMessageCommand()
            {
                command = "LEAVE"
            });
        }

        // Make sure any remaining writes are flushed
        public virtual void Close()
        {
            // Returns early when not connected or already closed.
            lock (padlock)
            {
                if (!Connected)
                {
                    return;
                }
                if (closed)
                {
                    return;
                }

                // DISCONNECT goes through the normal rate-limited send path before the writer, the
                // stream and then the client are closed.
                SendMessage(new RealtimeMessageCommand()
                {
                    command = "DISCONNECT"
                });

                if (streamWriter != null)
                {
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                if (networkStream != null)
                {
                    networkStream.Close();
                }

                if (tcpClient != null)
                {
                    tcpClient.Close();
                }

                closed = true;
            }
        }

        public virtual void Update()
        {
            // Must be called regularly: incoming lines are only parsed here, and handlers run on
            // the calling thread while the lock is held. Queued sends go out first, until the
            // limiter runs out of tokens.
            if (!Connected)
            {
                return;
            }

            lock (padlock)
            {
                while(messageQueue.Count > 0 && rateLimiter.HasTokens())
                {
                    SendRawMessage(messageQueue.Dequeue(), true);
                }
            }

            TryParseMessages();
        }

        // Send the message, \r\n will be appended as needed
        public bool SendRawMessage(string message, bool flushOnSend = true)
        {
            // Returns true only when the message is written now. Without tokens it is queued for
            // Update and false is returned; when not connected it is dropped and false is
            // returned.
            lock (padlock)
            {
                if(!Connected)
                {
                    return false;
                }

                if(rateLimiter.HasTokens())
                {
                    if(!message.EndsWith("\r\n"))
                    {
                        // \r\n marks the end of a message, the same framing this client splits
                        // incoming text on.
                        message += "\r\n";
                    }

                    rateLimiter.ConsumeTokens(1);
                    streamWriter.Write(message);

                    if(flushOnSend)
                    {
                        streamWriter.Flush();
                    }

                    return true;
                }
                else
                {
                    // Queued without the terminator; it is added when Update resends it.
                    messageQueue.Enqueue(message);
                }

                return false;
            }
        }

        // Send the messages, \r\n will be appependd as needed
        public void SendRawMessage(string[] messages)
        {
            // Each message is written without a flush, then one flush covers all that were
            // written. Queued messages do not count, so if every message was queued nothing is
            // flushed.
            if(!Connected)
            {
                return;
            }

            bool didSend = false;
            
            for(int i = 0; i < messages.Length; ++i)
            {
                if(SendRawMessage(messages[i], false))
                {
                    didSend = true;
                }
            }
            
            if(didSend)
            {
                lock (padlock)
                {
                    streamWriter.Flush();
                }
            }
        }

        public void SendMessage(RealtimeMessage message)
        {
            if(message != null)
            {
                // Every outgoing message carries the current user id, or null when no user is
                // signed in, replacing any id the caller set.
                message.userId = MKUserID.CurrentUser == null ? null : MKUserID.CurrentUser.userId;
                SendRawMessage(JsonConvert.SerializeObject(message, jsonSettings));
            }
        }

        public void Dispose()
        {
            // Close runs only while connected; an unconnected client is left as it is.
            if(Connected)
            {
                Debug.Log("Forcing close from IDispose");
                Close();
            }
        }

        /// <summary>
        /// Runs on a socket thread for each completed read and starts the next BeginRead, forming
        /// the read loop until the connection closes or a read fails.
        /// </summary>
        private void ReadAsyncCallback(IAsyncResult result)
        {
            if (closed || !Connected)
            {
                return;
            }

            lock (padlock)
            {
                try
                {
                    int length = networkStream.EndRead(result);
                    if (length == 0)
                    {
                        // The server closed its end; stop reading and close the connection.
                        Close();
                        return;
                    }
                    if (length > 0)
                    {
                        // The decoder may hold back the last bytes of a split character, so the
                        // char count can be smaller than length.
                        char[] chars = new char[decoder.GetCharCount(buffer, 0, length)];
                        decoder.GetChars(buffer, 0, length, chars, 0);
                        incomingMessages += new string(chars);
                    }
                    if (Connected)
                    {
                        networkStream.BeginRead(buffer, 0, BUFFER_SIZE, ReadAsyncCallback, null);
                    }
                }
                catch (Exception e)
                {
                    // Any read or decode failure is logged and ends the connection.
                    Debug.LogException(e);
                    Close();
                }

            }
        }

        private void TryParseMessages()
        {
            lock (padlock)
            {
                if (string.IsNullOrEmpty(incomingMessages))
                {
                    return;
                }

                // For example, with "A\r\nB" buffered, "A" is handled and "B" waits for its
                // terminator. A line that fails to parse is still removed, so it cannot block the
                // lines after it.
                int endOfMessageIdx = incomingMessages.IndexOf("\r\n");
                while (endOfMessageIdx != -1)
                {
                    string s = incomingMessages.Substring(0, endOfMessageIdx);
                    try
                    {
                        // Before Ready, lines serve only as the handshake: they reach neither the
                        // raw event nor the handlers, and are dropped if no user is signed in.
                        if (!Ready)
                        {
                            RealtimeMessage rm = JsonConvert.DeserializeObject<RealtimeMessage>(s, jsonSettings);
                            if (rm != null && MKUserID.CurrentUser != null)
                            {
                                Ready = (!string.IsNullOrEmpty(rm.userId) && rm.userId == MKUserID.CurrentUser.userId);
                                if(Ready && onConnectionReady != null)
                                {
                                    onConnectionReady();
                                }
                            }
                        }
                        else
                        {
                            // The raw text is raised before deserializing, so listeners see it
                            // even when deserializing then fails.
                            if (onRawMessageRecieved != null)
                            {
                                onRawMessageRecieved(s);
                            }

                            RealtimeMessage rm = JsonConvert.DeserializeObject<RealtimeMessage>(s, jsonSettings);
                            if (rm != null)
                            {
                                Type t = rm.GetType();
                                if (messageHandlers.ContainsKey(t))
                                {
                                    messageHandlers[t](rm);
                                }
                                else
                                {
                                    MKNetLog.Error(string.Format("Unhandled message type {0}: {1}", t.Name, s));
                                }
                            }
                        }
                    }
                    catch
                    {
                        MKNetLog.Error("Recieved non-realtime message through channel: " + s);
                    }

                    //pop the old part off the queue
                    incomingMessages = incomingMessages.Substring(endOfMessageIdx + "\r\n".Length);
                    endOfMessageIdx = incomingMessages.IndexOf("\r\n");
                }
            }
        }

        public void SetMessageHandler(Type type, RealtimeMessageDelegate handler)
        {
            // The command type is refused so PING replies keep working; any other type replaces an
            // existing handler or adds a new one.
            if(type == typeof(RealtimeMessageCommand))
            {
                MKNetLog.Error("Not allowed to specify handler for command type.");
                return;
            }

            if (messageHandlers.ContainsKey(type))
            {
                messageHandlers[type] = handler;
            }
            else
            {
                messageHandlers.Add(type, handler);
            }
        }

        private void HandleServerCommands(RealtimeMessage message)
        {
            RealtimeMessageCommand cmd = message as RealtimeMessageCommand;
            // Answers PING with PONG; any other command is ignored.
            if(cmd.command == "PING")
            {
                SendMessage(new RealtimeMessageCommand()
                {
                    command = "PONG"
                });
            }
        }
    }
}
