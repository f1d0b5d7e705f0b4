// Stand-in for the Barebones master-server framework (networking): loopback TCP, one frame a message, handled on the engine's main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Barebones.MasterServer;

namespace Barebones.Networking
{
    public enum DeliveryMethod { Reliable, ReliableSequenced }
    public enum ResponseStatus : byte { Default, Success, Timeout, Error, Unauthorized, Invalid, Failed, NotConnected, NotHandled }
    public delegate void ResponseCallback(ResponseStatus status, IIncommingMessage response);
    public delegate void IncommingMessageHandler(IIncommingMessage message);

    public interface IMessage { short OpCode { get; } byte[] Data { get; } }
    public class Message : IMessage
    {
        public short OpCode { get; set; }
        public byte[] Data { get; set; }
        public Message(short opCode, byte[] data) { OpCode = opCode; Data = data ?? new byte[0]; }
    }

    public static class MessageHelper
    {
        public static IMessage Create(short opCode) => new Message(opCode, null);
        public static IMessage Create(short opCode, byte[] data) => new Message(opCode, data);
        public static IMessage Create(short opCode, string text) => new Message(opCode, Encoding.UTF8.GetBytes(text ?? ""));
        public static IMessage Create(short opCode, int value) => new Message(opCode, BitConverter.GetBytes(value));
        public static IMessage Create(short opCode, ISerializablePacket packet) => new Message(opCode, packet.ToBytes());
    }

    public interface IIncommingMessage
    {
        short OpCode { get; }
        IPeer Peer { get; }
        byte[] AsBytes();
        string AsString();
        int AsInt();
        T Deserialize<T>(T packet) where T : ISerializablePacket;
        void Respond(ResponseStatus status);
        void Respond(string text, ResponseStatus status);
        void Respond(byte[] data, ResponseStatus status);
        void Respond(ISerializablePacket packet, ResponseStatus status);
    }

    public class IncommingMessage : IIncommingMessage
    {
        readonly byte[] data; readonly Peer peer; readonly int requestId;
        public short OpCode { get; }
        public IPeer Peer => peer;
        public IncommingMessage(short op, byte[] data, Peer peer, int requestId)
        { OpCode = op; this.data = data; this.peer = peer; this.requestId = requestId; }
        internal static IncommingMessage Text(short op, string text, Peer peer) => new IncommingMessage(op, Encoding.UTF8.GetBytes(text), peer, 0);
        public byte[] AsBytes() => data;
        public string AsString() => Encoding.UTF8.GetString(data);
        public int AsInt() => BitConverter.ToInt32(data, 0);
        public override string ToString() => AsString();
        public T Deserialize<T>(T packet) where T : ISerializablePacket
        {
            try { packet.FromBinaryReader(new EndianBinaryReader(new MemoryStream(data))); return packet; }
            catch (Exception) { return default(T); }
        }
        public void Respond(ResponseStatus status) => Respond(new byte[0], status);
        public void Respond(string text, ResponseStatus status) => Respond(Encoding.UTF8.GetBytes(text ?? ""), status);
        public void Respond(ISerializablePacket packet, ResponseStatus status) => Respond(packet.ToBytes(), status);
        public void Respond(byte[] bytes, ResponseStatus status)
        {
            if (requestId != 0) peer.Send(OpCode, bytes, requestId, true, status);
        }
    }

    public interface IPacketHandler { short OpCode { get; } void Handle(IIncommingMessage message); }
    public class PacketHandler : IPacketHandler
    {
        readonly IncommingMessageHandler handler;
        public short OpCode { get; }
        public PacketHandler(short opCode, IncommingMessageHandler handler) { OpCode = opCode; this.handler = handler; }
        public void Handle(IIncommingMessage message) => handler(message);
    }

    public interface IPeer
    {
        event Action<IPeer> Disconnected;
        void SendMessage(IMessage message, DeliveryMethod method = DeliveryMethod.Reliable);
        void SendMessage(IMessage message, ResponseCallback callback);
        void AddExtension<T>(T extension);
        T GetExtension<T>() where T : class;
    }

    /// One TCP connection. Frame: int length, short op code, int request id, bool is-response, byte status, payload.
    public class Peer : IPeer
    {
        public static float TimeoutSeconds = 5f;   // requests not answered in this time end with ResponseStatus.Timeout
        readonly TcpClient tcp; readonly NetworkStream stream; readonly Action<IncommingMessage> dispatch;
        readonly Dictionary<int, (ResponseCallback cb, Timer timer)> pending = new Dictionary<int, (ResponseCallback, Timer)>();
        readonly Dictionary<Type, object> extensions = new Dictionary<Type, object>();
        int lastRequest; bool closed;
        public bool IsConnected => !closed;
        public event Action<IPeer> Disconnected;

        public Peer(TcpClient tcp, Action<IncommingMessage> dispatch)
        {
            this.tcp = tcp; this.dispatch = dispatch; stream = tcp.GetStream(); tcp.NoDelay = true;
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        void ReadLoop()
        {
            try
            {
                var r = new BinaryReader(stream);
                while (true)
                {
                    int len = r.ReadInt32(); short op = r.ReadInt16(); int req = r.ReadInt32();
                    bool isResponse = r.ReadBoolean(); var status = (ResponseStatus)r.ReadByte();
                    var msg = new IncommingMessage(op, r.ReadBytes(len), this, isResponse ? 0 : req);
                    if (isResponse) Complete(req, status, msg);
                    else EngineLoop.Post(() => { if (!closed) dispatch(msg); });
                }
            }
            catch (Exception) { }
            EngineLoop.Post(() => Close(true));
        }

        void Complete(int req, ResponseStatus status, IIncommingMessage msg)
        {
            ResponseCallback cb;
            lock (pending)
            {
                if (!pending.TryGetValue(req, out var p)) return;
                pending.Remove(req); p.timer?.Dispose(); cb = p.cb;
            }
            EngineLoop.Post(() => cb(status, msg));
        }

        internal void Send(short op, byte[] data, int req, bool isResponse, ResponseStatus status)
        {
            var ms = new MemoryStream(); var w = new BinaryWriter(ms);
            w.Write(data.Length); w.Write(op); w.Write(req); w.Write(isResponse); w.Write((byte)status); w.Write(data);
            try { lock (stream) stream.Write(ms.GetBuffer(), 0, (int)ms.Length); }
            catch (Exception) { }
        }

        public void SendMessage(IMessage message, DeliveryMethod method = DeliveryMethod.Reliable)
            => Send(message.OpCode, message.Data, 0, false, ResponseStatus.Default);

        public void SendMessage(IMessage message, ResponseCallback callback)
        {
            if (callback == null) { SendMessage(message); return; }
            if (closed) { var m = IncommingMessage.Text(message.OpCode, "Not connected", this); EngineLoop.Post(() => callback(ResponseStatus.NotConnected, m)); return; }
            int req;
            lock (pending)
            {
                req = ++lastRequest;
                var timeout = IncommingMessage.Text(message.OpCode, "Request timed out", this);
                pending[req] = (callback, new Timer(_ => Complete(req, ResponseStatus.Timeout, timeout), null, (int)(TimeoutSeconds * 1000), Timeout.Infinite));
            }
            Send(message.OpCode, message.Data, req, false, ResponseStatus.Default);
        }

        /// Closes the connection; with notify the pending requests end with NotConnected and Disconnected is raised.
        public void Close(bool notify)
        {
            if (closed) return;
            closed = true;
            tcp.Close();
            List<ResponseCallback> cbs;
            lock (pending)
            {
                cbs = new List<ResponseCallback>();
                foreach (var p in pending.Values) { p.timer?.Dispose(); cbs.Add(p.cb); }
                pending.Clear();
            }
            if (!notify) return;
            foreach (var cb in cbs) cb(ResponseStatus.NotConnected, IncommingMessage.Text(0, "Disconnected", this));
            Disconnected?.Invoke(this);
        }

        public void AddExtension<T>(T extension) => extensions[typeof(T)] = extension;
        public T GetExtension<T>() where T : class => extensions.TryGetValue(typeof(T), out var e) ? (T)e : null;

        internal static void Dispatch(Dictionary<short, IPacketHandler> handlers, IncommingMessage msg)
        {
            if (!handlers.TryGetValue(msg.OpCode, out var h)) { msg.Respond("Not handled", ResponseStatus.NotHandled); return; }
            h.Handle(msg);
        }
    }

    public interface IClientSocket
    {
        IPeer Peer { get; }
        bool IsConnected { get; }
        event Action Connected;
        event Action Disconnected;
        IClientSocket Connect(string ip, int port);
        void Disconnect();
        void SetHandler(short opCode, IncommingMessageHandler handler);
        void SetHandler(IPacketHandler handler);
        void SendMessage(IMessage message, ResponseCallback callback);
        void SendMessage(short opCode, ISerializablePacket packet, ResponseCallback callback);
    }

    /// The client connection (master or game server). Connect is asynchronous; a failed attempt raises nothing, the caller retries;
    /// on a connection that is already open it raises Connected again (the client's go-online button after offline play).
    public class ClientSocketUnet : IClientSocket
    {
        readonly Dictionary<short, IPacketHandler> handlers = new Dictionary<short, IPacketHandler>();
        Peer peer; int attempt;
        public IPeer Peer => peer;
        public bool IsConnected => peer != null && peer.IsConnected;
        public bool IsConnecting { get; private set; }
        public event Action Connected;
        public event Action Disconnected;

        public IClientSocket Connect(string ip, int port)
        {
            if (IsConnected) { EngineLoop.Post(() => { if (IsConnected) Connected?.Invoke(); }); return this; }
            if (IsConnecting) return this;
            IsConnecting = true;
            int my = ++attempt;
            var tcp = new TcpClient();
            tcp.ConnectAsync(ip, port).ContinueWith(t => EngineLoop.Post(() =>
            {
                if (my != attempt) { tcp.Close(); return; }
                IsConnecting = false;
                if (t.IsFaulted) { tcp.Close(); return; }
                peer = new Peer(tcp, m => Networking.Peer.Dispatch(handlers, m));
                peer.Disconnected += p => { if (p == peer) Disconnected?.Invoke(); };
                Connected?.Invoke();
            }));
            return this;
        }

        public void Disconnect() => Close(true);
        internal void Close(bool notify) { attempt++; IsConnecting = false; peer?.Close(notify); }

        public void SetHandler(short opCode, IncommingMessageHandler handler) => handlers[opCode] = new PacketHandler(opCode, handler);
        public void SetHandler(IPacketHandler handler) => handlers[handler.OpCode] = handler;

        public void SendMessage(short opCode, ISerializablePacket packet, ResponseCallback callback) => SendMessage(MessageHelper.Create(opCode, packet), callback);
        public void SendMessage(IMessage message, ResponseCallback callback)
        {
            if (peer != null) { peer.SendMessage(message, callback); return; }
            if (callback != null) EngineLoop.Post(() => callback(ResponseStatus.NotConnected, IncommingMessage.Text(message.OpCode, "Not connected", null)));
        }
    }

    /// <summary>
    /// Here this is the same loopback TCP client as ClientSocketUnet, whereas in Barebones this
    /// class connects over WebSockets.
    /// </summary>
    public class ClientSocketWs : ClientSocketUnet { }

    /// Listens on 127.0.0.1; every connection becomes a Peer whose messages go to the handlers set here.
    public class ServerSocket : IServer
    {
        readonly Dictionary<short, IPacketHandler> handlers = new Dictionary<short, IPacketHandler>();
        TcpListener listener;
        public readonly List<IPeer> Peers = new List<IPeer>();
        public event Action<IPeer> PeerConnected;

        /// Port 0 takes a free port; returns the port.
        public int Listen(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            var l = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = l.AcceptTcpClient();
                        EngineLoop.Post(() =>
                        {
                            if (l != listener) { c.Close(); return; }
                            var p = new Peer(c, m => Peer.Dispatch(handlers, m));
                            Peers.Add(p);
                            p.Disconnected += x => Peers.Remove(x);
                            PeerConnected?.Invoke(p);
                        });
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop(bool notify)
        {
            listener?.Stop(); listener = null;
            foreach (Peer p in Peers.ToArray()) p.Close(notify);
            Peers.Clear();
        }

        public void SetHandler(short opCode, IncommingMessageHandler handler) => handlers[opCode] = new PacketHandler(opCode, handler);
    }
}
