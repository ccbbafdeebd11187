// Stand-in for the master-server framework's networking: messages (opcode, request id, response status, payload), handlers and send overloads.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace Barebones.Networking
{
    public enum ResponseStatus : byte
    {
        Default = 0, Success = 1, Timeout = 2, Error = 3, Unauthorized = 4, Invalid = 5, Failed = 6,
        NotConnected = 7, NotHandled = 8, NotFound = 9
    }

    /// <summary>Every delivery goes over one reliable ordered TCP stream; the method is accepted and ignored.</summary>
    public enum DeliveryMethod { Unreliable, Reliable, ReliableSequenced, ReliableUnordered, UnreliableSequenced }

    public delegate void ResponseCallback(ResponseStatus status, IIncommingMessage response);
    public delegate void IncommingMessageHandler(IIncommingMessage message);

    public interface IMessage
    {
        short OpCode { get; }
        byte[] Data { get; }
        ResponseStatus Status { get; set; }
        IMessage SetBinary(byte[] data);
    }

    public class Message : IMessage
    {
        public short OpCode { get; }
        public byte[] Data { get; private set; }
        public ResponseStatus Status { get; set; }

        public Message(short opCode, byte[] data = null) { OpCode = opCode; Data = data ?? new byte[0]; }
        public IMessage SetBinary(byte[] data) { Data = data ?? new byte[0]; return this; }
    }

    public static class MessageHelper
    {
        public static IMessage Create(short opCode) { return new Message(opCode); }
        public static IMessage Create(short opCode, byte[] data) { return new Message(opCode, data); }
        public static IMessage Create(short opCode, string message) { return new Message(opCode, message.ToBytes()); }
        public static IMessage Create(short opCode, ISerializablePacket packet) { return new Message(opCode, packet.ToBytes()); }
        public static IMessage Create(short opCode, int value)
        {
            var data = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(data, value);
            return new Message(opCode, data);
        }
        public static IMessage Create(short opCode, float value) { return Create(opCode, BitConverter.SingleToInt32Bits(value)); }
    }

    public interface IPacketHandler
    {
        short OpCode { get; }
        void Handle(IIncommingMessage message);
    }

    public class PacketHandler : IPacketHandler
    {
        private readonly IncommingMessageHandler handler;
        public short OpCode { get; }

        public PacketHandler(int opCode, IncommingMessageHandler handler) { OpCode = (short)opCode; this.handler = handler; }
        public void Handle(IIncommingMessage message) { handler(message); }
    }

    public interface IIncommingMessage
    {
        short OpCode { get; }
        byte[] Data { get; }
        IPeer Peer { get; }
        /// <summary>Set when the sender waits for a response.</summary>
        int? AckRequestId { get; }
        bool IsExpectingResponse { get; }
        ResponseStatus Status { get; }
        bool HasData { get; }

        string AsString();
        string AsString(string defaultValue);
        int AsInt();
        float AsFloat();
        byte[] AsBytes();
        T Deserialize<T>(T packetTemplate) where T : ISerializablePacket;
        IEnumerable<T> DeserializeList<T>(Func<T> packetCreator) where T : ISerializablePacket;

        void Respond(IMessage message, ResponseStatus status = ResponseStatus.Default);
        void Respond(ResponseStatus status);
        void Respond(byte[] data, ResponseStatus status = ResponseStatus.Default);
        void Respond(ISerializablePacket packet, ResponseStatus status = ResponseStatus.Default);
        void Respond(string message, ResponseStatus status = ResponseStatus.Default);
        void Respond(int response, ResponseStatus status = ResponseStatus.Default);
    }

    public class IncommingMessage : IIncommingMessage
    {
        public short OpCode { get; }
        public byte[] Data { get; }
        public IPeer Peer { get; }
        public int? AckRequestId { get; }
        public bool IsExpectingResponse => AckRequestId.HasValue;
        public ResponseStatus Status { get; }
        public bool HasData => Data.Length > 0;

        public IncommingMessage(short opCode, byte[] data, IPeer peer, int? ackRequestId = null, ResponseStatus status = ResponseStatus.Default)
        {
            OpCode = opCode; Data = data ?? new byte[0]; Peer = peer; AckRequestId = ackRequestId; Status = status;
        }

        public string AsString() { return Encoding.UTF8.GetString(Data); }
        public string AsString(string defaultValue) { return HasData ? AsString() : defaultValue; }
        public int AsInt() { return BinaryPrimitives.ReadInt32BigEndian(Data); }
        public float AsFloat() { return BitConverter.Int32BitsToSingle(AsInt()); }
        public byte[] AsBytes() { return Data; }
        public T Deserialize<T>(T packetTemplate) where T : ISerializablePacket { return SerializablePacket.FromBytes(Data, packetTemplate); }
        public IEnumerable<T> DeserializeList<T>(Func<T> packetCreator) where T : ISerializablePacket
        {
            return SerializationExtensions.PacketsFromBytes(Data, packetCreator);
        }

        /// <summary>Sends the message back as the response to this request; does nothing if no response is awaited.</summary>
        public void Respond(IMessage message, ResponseStatus status = ResponseStatus.Default)
        {
            message.Status = status;
            // In this stub a response goes out only when the message came from a PeerTcp and
            // carries a request id; with any other IPeer it quietly sends nothing, whereas the
            // library's message sends its response through whatever peer it came from.
            if (AckRequestId.HasValue && Peer is PeerTcp peer) peer.SendResponse(message, AckRequestId.Value);
        }
        public void Respond(ResponseStatus status) { Respond(MessageHelper.Create(OpCode), status); }
        public void Respond(byte[] data, ResponseStatus status = ResponseStatus.Default) { Respond(MessageHelper.Create(OpCode, data), status); }
        public void Respond(ISerializablePacket packet, ResponseStatus status = ResponseStatus.Default) { Respond(MessageHelper.Create(OpCode, packet), status); }
        public void Respond(string message, ResponseStatus status = ResponseStatus.Default) { Respond(MessageHelper.Create(OpCode, message), status); }
        public void Respond(int response, ResponseStatus status = ResponseStatus.Default) { Respond(MessageHelper.Create(OpCode, response), status); }

        /// <summary>The payload as text (callers compare text messages through ToString).</summary>
        public override string ToString() { return AsString(); }
    }

    /// <summary>Send overloads shared by peers and client sockets; all funnel into the first one.</summary>
    public interface IMsgDispatcher
    {
        const int DefaultTimeoutSecs = 10;

        /// <summary>With a callback the message is a request: the callback runs on the main thread with the
        /// response, or with Timeout / NotConnected.</summary>
        void SendMessage(IMessage message, ResponseCallback responseCallback, int timeoutSecs);

        void SendMessage(IMessage message) { SendMessage(message, null, 0); }
        void SendMessage(IMessage message, DeliveryMethod method) { SendMessage(message, null, 0); }
        void SendMessage(IMessage message, ResponseCallback responseCallback) { SendMessage(message, responseCallback, DefaultTimeoutSecs); }
        void SendMessage(short opCode) { SendMessage(MessageHelper.Create(opCode)); }
        void SendMessage(short opCode, ResponseCallback responseCallback) { SendMessage(MessageHelper.Create(opCode), responseCallback); }
        void SendMessage(short opCode, ISerializablePacket packet) { SendMessage(MessageHelper.Create(opCode, packet)); }
        void SendMessage(short opCode, ISerializablePacket packet, ResponseCallback responseCallback) { SendMessage(MessageHelper.Create(opCode, packet), responseCallback); }
        void SendMessage(short opCode, string data) { SendMessage(MessageHelper.Create(opCode, data)); }
        void SendMessage(short opCode, string data, ResponseCallback responseCallback) { SendMessage(MessageHelper.Create(opCode, data), responseCallback); }
        void SendMessage(short opCode, int data) { SendMessage(MessageHelper.Create(opCode, data)); }
        void SendMessage(short opCode, int data, ResponseCallback responseCallback) { SendMessage(MessageHelper.Create(opCode, data), responseCallback); }
        void SendMessage(short opCode, byte[] data) { SendMessage(MessageHelper.Create(opCode, data)); }
        void SendMessage(short opCode, byte[] data, ResponseCallback responseCallback) { SendMessage(MessageHelper.Create(opCode, data), responseCallback); }
    }
}
