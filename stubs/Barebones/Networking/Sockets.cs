// Stand-in for the master-server framework's networking: peers, client and server sockets over loopback TCP with length-prefixed frames.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Barebones.Logging;
using Barebones.Utils;

namespace Barebones.Networking
{
    public interface IPeer : IMsgDispatcher
    {
        int Id { get; }
        bool IsConnected { get; }
        /// <summary>Raised once on the main thread when the connection closes.</summary>
        event Action<IPeer> Disconnected;
        /// <summary>Raised on the main thread for every message that is not a response.</summary>
        event Action<IIncommingMessage> MessageReceived;
        T AddExtension<T>(T extension);
        T GetExtension<T>();
        bool HasExtension<T>();
        void Disconnect(string reason = null);
    }

    /// <summary>One TCP connection. Frame: int32 length, byte flags (1 request id, 2 response), short opcode,
    /// [int32 request id], [int32 response id, byte status], payload. A reader thread queues frames to the main thread.</summary>
    public class PeerTcp : IPeer
    {
        private static int lastId;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();
        private readonly Dictionary<int, ResponseCallback> pending = new Dictionary<int, ResponseCallback>();
        private readonly Dictionary<Type, object> extensions = new Dictionary<Type, object>();
        private int lastRequestId;
        private bool closed;

        public int Id { get; } = Interlocked.Increment(ref lastId);
        public bool IsConnected => !closed;
        public event Action<IPeer> Disconnected;
        public event Action<IIncommingMessage> MessageReceived;

        /// <summary>Create on the main thread and subscribe right away: frames are queued for the next frame.</summary>
        public PeerTcp(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
            new Thread(ReadLoop) { IsBackground = true, Name = "PeerTcp " + Id }.Start();
        }

        private void ReadLoop()
        {
            try
            {
                var reader = new EndianBinaryReader(stream);
                while (true)
                {
                    var frame = reader.ReadBytes(reader.ReadInt32());
                    MainThread.Enqueue(() => HandleFrame(frame));
                }
            }
            catch (Exception) { }
            MainThread.Enqueue(Close);
        }

        private void HandleFrame(byte[] frame)
        {
            if (closed) return;
            var ms = new MemoryStream(frame);
            var reader = new EndianBinaryReader(ms);
            byte flags = reader.ReadByte();
            short opCode = reader.ReadInt16();
            int? requestId = (flags & 1) != 0 ? reader.ReadInt32() : (int?)null;
            int responseId = 0;
            var status = ResponseStatus.Default;
            if ((flags & 2) != 0) { responseId = reader.ReadInt32(); status = (ResponseStatus)reader.ReadByte(); }
            var message = new IncommingMessage(opCode, reader.ReadBytes(frame.Length - (int)ms.Position), this, requestId, status);
            if ((flags & 2) == 0) MessageReceived?.Invoke(message);
            else if (pending.Remove(responseId, out var callback)) callback(status, message);
        }

        public void SendMessage(IMessage message, ResponseCallback responseCallback, int timeoutSecs)
        {
            if (closed) { responseCallback?.Invoke(ResponseStatus.NotConnected, Failure(message.OpCode, ResponseStatus.NotConnected)); return; }
            int? requestId = null;
            if (responseCallback != null)
            {
                int id = ++lastRequestId;
                requestId = id;
                pending[id] = responseCallback;
                if (timeoutSecs > 0)
                    Task.Delay(timeoutSecs * 1000).ContinueWith(_ => MainThread.Enqueue(() => Fail(id, message.OpCode, ResponseStatus.Timeout)));
            }
            Send(message, requestId, null);
        }

        internal void SendResponse(IMessage message, int responseId) { if (!closed) Send(message, null, responseId); }

        private void Send(IMessage message, int? requestId, int? responseId)
        {
            var ms = new MemoryStream();
            var writer = new EndianBinaryWriter(ms);
            writer.Write(0);
            writer.Write((byte)((requestId.HasValue ? 1 : 0) | (responseId.HasValue ? 2 : 0)));
            writer.Write(message.OpCode);
            if (requestId.HasValue) writer.Write(requestId.Value);
            if (responseId.HasValue) { writer.Write(responseId.Value); writer.Write((byte)message.Status); }
            writer.Write(message.Data ?? new byte[0]);
            var bytes = ms.ToArray();
            BinaryPrimitives.WriteInt32BigEndian(bytes, bytes.Length - 4);
            try { lock (writeLock) stream.Write(bytes, 0, bytes.Length); }
            catch (Exception) { MainThread.Enqueue(Close); }
        }

        internal static IIncommingMessage Failure(short opCode, ResponseStatus status)
        {
            return new IncommingMessage(opCode, (status == ResponseStatus.Timeout ? "Request timed out" : "Not connected").ToBytes(), null, null, status);
        }

        private void Fail(int requestId, short opCode, ResponseStatus status)
        {
            if (pending.Remove(requestId, out var callback)) callback(status, Failure(opCode, status));
        }

        public T AddExtension<T>(T extension) { extensions[typeof(T)] = extension; return extension; }

        public T GetExtension<T>()
        {
            if (extensions.TryGetValue(typeof(T), out var extension)) return (T)extension;
            foreach (var value in extensions.Values) if (value is T match) return match;
            return default(T);
        }

        public bool HasExtension<T>() { return GetExtension<T>() != null; }

        public void Disconnect(string reason = null) { Close(); }

        private void Close()
        {
            if (closed) return;
            closed = true;
            try { client.Close(); } catch (Exception) { }
            foreach (var id in new List<int>(pending.Keys)) Fail(id, 0, ResponseStatus.NotConnected);
            Disconnected?.Invoke(this);
        }

        public override string ToString() { return "Peer " + Id; }
    }

    /// <summary>Opcode -> handler table; requests without a handler are answered NotHandled.</summary>
    public class PacketHandlers
    {
        private static readonly BmLogger Logger = new BmLogger("Networking");
        private readonly Dictionary<short, IPacketHandler> handlers = new Dictionary<short, IPacketHandler>();

        public IPacketHandler SetHandler(IPacketHandler handler) { handlers[handler.OpCode] = handler; return handler; }
        public IPacketHandler SetHandler(short opCode, IncommingMessageHandler handler) { return SetHandler(new PacketHandler(opCode, handler)); }
        public void RemoveHandler(IPacketHandler handler)
        {
            if (handlers.TryGetValue(handler.OpCode, out var current) && current == handler) handlers.Remove(handler.OpCode);
        }

        public void Dispatch(IIncommingMessage message)
        {
            if (handlers.TryGetValue(message.OpCode, out var handler)) { handler.Handle(message); return; }
            Logger.Warn("No handler for opcode " + message.OpCode + " from " + message.Peer);
            if (message.IsExpectingResponse) message.Respond("No handler for opcode " + message.OpCode, ResponseStatus.NotHandled);
        }
    }

    public interface IClientSocket : IMsgDispatcher
    {
        /// <summary>The current (or last) connection's peer; null before the first connection.</summary>
        IPeer Peer { get; }
        bool IsConnected { get; }
        bool IsConnecting { get; }
        string ConnectionIp { get; }
        int ConnectionPort { get; }
        event Action Connected;
        event Action Disconnected;
        /// <summary>Keeps trying for the timeout (default 10 s); no-op while connecting or connected.</summary>
        IClientSocket Connect(string ip, int port, int timeoutMillis = 10000);
        void Disconnect();
        /// <summary>Calls back once connected, or after the timeout either way.</summary>
        void WaitConnection(Action<IClientSocket> callback, float timeoutSeconds = 10);
        IPacketHandler SetHandler(IPacketHandler handler);
        IPacketHandler SetHandler(short opCode, IncommingMessageHandler handler);
        void RemoveHandler(IPacketHandler handler);
    }

    public class ClientSocketTcp : IClientSocket
    {
        private readonly PacketHandlers handlers = new PacketHandlers();
        private volatile int connectAttempt;

        public IPeer Peer { get; private set; }
        public bool IsConnected => Peer != null && Peer.IsConnected;
        public bool IsConnecting { get; private set; }
        public string ConnectionIp { get; private set; }
        public int ConnectionPort { get; private set; }
        public event Action Connected;
        public event Action Disconnected;

        public IClientSocket Connect(string ip, int port, int timeoutMillis = 10000)
        {
            if (IsConnected || IsConnecting) return this;
            ConnectionIp = ip;
            ConnectionPort = port;
            IsConnecting = true;
            int attempt = ++connectAttempt;
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            new Thread(() =>
            {
                while (attempt == connectAttempt)
                {
                    var client = new TcpClient();
                    try { client.Connect(ip, port); MainThread.Enqueue(() => OnTcpConnected(client, attempt)); return; }
                    catch (Exception) { client.Dispose(); }
                    if (DateTime.UtcNow > deadline) break;
                    Thread.Sleep(300);
                }
                MainThread.Enqueue(() => { if (attempt == connectAttempt) IsConnecting = false; });
            }) { IsBackground = true, Name = "Connect " + ip + ":" + port }.Start();
            return this;
        }

        private void OnTcpConnected(TcpClient client, int attempt)
        {
            if (attempt != connectAttempt) { client.Close(); return; }
            IsConnecting = false;
            var peer = new PeerTcp(client);
            Peer = peer;
            peer.MessageReceived += handlers.Dispatch;
            peer.Disconnected += p => { if (Peer == p) Listeners.Raise(Disconnected); };
            Listeners.Raise(Connected);
        }

        public void Disconnect()
        {
            connectAttempt++;
            IsConnecting = false;
            Peer?.Disconnect("Disconnect requested");
        }

        public void WaitConnection(Action<IClientSocket> callback, float timeoutSeconds = 10)
        {
            if (IsConnected) { callback(this); return; }
            bool done = false;
            Action finish = null;
            finish = () => { if (done) return; done = true; Connected -= finish; callback(this); };
            Connected += finish;
            Task.Delay((int)(timeoutSeconds * 1000)).ContinueWith(_ => MainThread.Enqueue(finish));
        }

        public void SendMessage(IMessage message, ResponseCallback responseCallback, int timeoutSecs)
        {
            if (IsConnected) Peer.SendMessage(message, responseCallback, timeoutSecs);
            else responseCallback?.Invoke(ResponseStatus.NotConnected, PeerTcp.Failure(message.OpCode, ResponseStatus.NotConnected));
        }

        public IPacketHandler SetHandler(IPacketHandler handler) { return handlers.SetHandler(handler); }
        public IPacketHandler SetHandler(short opCode, IncommingMessageHandler handler) { return handlers.SetHandler(opCode, handler); }
        public void RemoveHandler(IPacketHandler handler) { handlers.RemoveHandler(handler); }
    }

    /// <summary>The client socket the project picks for game servers; the same TCP socket.</summary>
    public class ClientSocketUnet : ClientSocketTcp { }

    /// <summary>The websocket variant the project can pick; the same TCP socket here.</summary>
    public class ClientSocketWs : ClientSocketTcp { }

    /// <summary>A server as its modules see it: handlers by opcode, peers by id, modules by type.</summary>
    public interface IServer
    {
        T GetModule<T>() where T : class;
        IPeer GetPeer(int peerId);
        void SetHandler(short opCode, IncommingMessageHandler handler);
        void SetHandler(IPacketHandler handler);
    }

    public interface IServerSocket
    {
        /// <summary>The bound port (useful when listening on port 0).</summary>
        int Port { get; }
        bool IsListening { get; }
        event Action<IPeer> PeerConnected;
        event Action<IPeer> PeerDisconnected;
        /// <summary>Listens on 127.0.0.1; incoming messages of all peers go to the handler table.</summary>
        void Listen(int port);
        void Stop();
        IPacketHandler SetHandler(IPacketHandler handler);
        IPacketHandler SetHandler(short opCode, IncommingMessageHandler handler);
        void RemoveHandler(IPacketHandler handler);
    }

    public class ServerSocketTcp : IServerSocket
    {
        private readonly PacketHandlers handlers = new PacketHandlers();
        private readonly List<IPeer> peers = new List<IPeer>();
        private TcpListener listener;

        public int Port { get; private set; }
        public bool IsListening => listener != null;
        public event Action<IPeer> PeerConnected;
        public event Action<IPeer> PeerDisconnected;

        public void Listen(int port)
        {
            // The listener is bound to the loopback address, so these sockets accept connections
            // from the same machine only; the framework's server sockets accept connections from
            // other machines too.
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            listener = l;
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            new Thread(() =>
            {
                try { while (true) { var client = l.AcceptTcpClient(); MainThread.Enqueue(() => Accept(l, client)); } }
                catch (Exception) { }
            }) { IsBackground = true, Name = "Listen " + Port }.Start();
        }

        private void Accept(TcpListener from, TcpClient client)
        {
            if (listener != from) { client.Close(); return; }
            var peer = new PeerTcp(client);
            peers.Add(peer);
            peer.MessageReceived += handlers.Dispatch;
            peer.Disconnected += p => { peers.Remove(p); PeerDisconnected?.Invoke(p); };
            PeerConnected?.Invoke(peer);
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
            foreach (var peer in peers.ToArray()) peer.Disconnect("Server stopped");
        }

        public IPacketHandler SetHandler(IPacketHandler handler) { return handlers.SetHandler(handler); }
        public IPacketHandler SetHandler(short opCode, IncommingMessageHandler handler) { return handlers.SetHandler(opCode, handler); }
        public void RemoveHandler(IPacketHandler handler) { handlers.RemoveHandler(handler); }
    }
}
