// Stand-in for the master-server framework's networking: packets and big-endian binary reader/writer with collection helpers.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Barebones.Networking
{
    public interface ISerializablePacket
    {
        void ToBinaryWriter(EndianBinaryWriter writer);
        void FromBinaryReader(EndianBinaryReader reader);
        byte[] ToBytes();
    }

    public abstract class SerializablePacket : ISerializablePacket
    {
        public abstract void ToBinaryWriter(EndianBinaryWriter writer);
        public abstract void FromBinaryReader(EndianBinaryReader reader);

        public byte[] ToBytes()
        {
            var ms = new MemoryStream();
            ToBinaryWriter(new EndianBinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>Fills the given packet from the bytes and returns it.</summary>
        public static T FromBytes<T>(byte[] data, T packet) where T : ISerializablePacket
        {
            packet.FromBinaryReader(new EndianBinaryReader(new MemoryStream(data ?? new byte[0])));
            return packet;
        }
    }

    /// <summary>Writes primitives big-endian; strings as int32 byte count (-1 for null) + UTF-8.</summary>
    public class EndianBinaryWriter : IDisposable
    {
        public Stream BaseStream { get; }
        private readonly byte[] buf = new byte[8];

        public EndianBinaryWriter(Stream stream) { BaseStream = stream; }

        public void Write(byte[] bytes) { BaseStream.Write(bytes, 0, bytes.Length); }
        public void Write(bool value) { BaseStream.WriteByte(value ? (byte)1 : (byte)0); }
        public void Write(byte value) { BaseStream.WriteByte(value); }
        public void Write(short value) { BinaryPrimitives.WriteInt16BigEndian(buf, value); BaseStream.Write(buf, 0, 2); }
        public void Write(int value) { BinaryPrimitives.WriteInt32BigEndian(buf, value); BaseStream.Write(buf, 0, 4); }
        public void Write(long value) { BinaryPrimitives.WriteInt64BigEndian(buf, value); BaseStream.Write(buf, 0, 8); }
        public void Write(float value) { Write(BitConverter.SingleToInt32Bits(value)); }
        public void Write(double value) { Write(BitConverter.DoubleToInt64Bits(value)); }
        public void Write(string value)
        {
            if (value == null) { Write(-1); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            Write(bytes);
        }
        public void Write(Dictionary<string, string> dictionary)
        {
            Write(dictionary == null ? -1 : dictionary.Count);
            if (dictionary == null) return;
            foreach (var pair in dictionary) { Write(pair.Key); Write(pair.Value); }
        }

        /// <summary>
        /// Dispose and Close do nothing in this stub, so the base stream stays open; the library's
        /// writer flushes and disposes its base stream here.
        /// </summary>
        public void Dispose() { }
        public void Close() { }
    }

    public class EndianBinaryReader : IDisposable
    {
        public Stream BaseStream { get; }

        public EndianBinaryReader(Stream stream) { BaseStream = stream; }

        public byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = BaseStream.Read(bytes, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            return bytes;
        }
        public bool ReadBoolean() { return ReadByte() != 0; }
        public byte ReadByte() { return ReadBytes(1)[0]; }
        public short ReadInt16() { return BinaryPrimitives.ReadInt16BigEndian(ReadBytes(2)); }
        public int ReadInt32() { return BinaryPrimitives.ReadInt32BigEndian(ReadBytes(4)); }
        public long ReadInt64() { return BinaryPrimitives.ReadInt64BigEndian(ReadBytes(8)); }
        public float ReadSingle() { return BitConverter.Int32BitsToSingle(ReadInt32()); }
        public double ReadDouble() { return BitConverter.Int64BitsToDouble(ReadInt64()); }
        public string ReadString()
        {
            int length = ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(ReadBytes(length));
        }
        public Dictionary<string, string> ReadDictionary()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            var dictionary = new Dictionary<string, string>();
            for (int i = 0; i < count; i++) { var key = ReadString(); dictionary[key] = ReadString(); }
            return dictionary;
        }

        /// <summary>
        /// Dispose and Close do nothing in this stub, so the base stream stays open; the library's
        /// reader disposes its base stream here.
        /// </summary>
        public void Dispose() { }
        public void Close() { }
    }

    /// <summary>Byte conversions for strings, string lists, packet lists and string dictionaries.</summary>
    public static class SerializationExtensions
    {
        private static byte[] Write(Action<EndianBinaryWriter> write)
        {
            var ms = new MemoryStream();
            write(new EndianBinaryWriter(ms));
            return ms.ToArray();
        }

        private static EndianBinaryReader Reader(byte[] data) { return new EndianBinaryReader(new MemoryStream(data ?? new byte[0])); }

        public static byte[] ToBytes(this string value) { return Encoding.UTF8.GetBytes(value ?? ""); }

        public static byte[] ToBytes(this Dictionary<string, string> dictionary) { return Write(w => w.Write(dictionary)); }

        /// <summary>Adds the entries in the bytes to the dictionary and returns it.</summary>
        public static Dictionary<string, string> FromBytes(this Dictionary<string, string> dictionary, byte[] data)
        {
            if (data != null && data.Length > 0)
                foreach (var pair in Reader(data).ReadDictionary() ?? new Dictionary<string, string>()) dictionary[pair.Key] = pair.Value;
            return dictionary;
        }

        public static byte[] ToBytes(this IEnumerable<string> list)
        {
            var items = new List<string>(list);
            return Write(w => { w.Write(items.Count); foreach (var item in items) w.Write(item); });
        }

        public static List<string> FromBytes(this List<string> list, byte[] data)
        {
            var reader = Reader(data);
            for (int count = reader.ReadInt32(); count > 0; count--) list.Add(reader.ReadString());
            return list;
        }

        /// <summary>Count, then each packet's bytes with a length prefix.</summary>
        public static byte[] ToBytes(this IEnumerable<ISerializablePacket> packets)
        {
            var items = new List<byte[]>();
            foreach (var packet in packets) items.Add(packet.ToBytes());
            return Write(w => { w.Write(items.Count); foreach (var item in items) { w.Write(item.Length); w.Write(item); } });
        }

        public static IEnumerable<T> PacketsFromBytes<T>(byte[] data, Func<T> factory) where T : ISerializablePacket
        {
            var reader = Reader(data);
            var list = new List<T>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                list.Add(SerializablePacket.FromBytes(reader.ReadBytes(reader.ReadInt32()), factory()));
            return list;
        }

        public static List<T> FromBytes<T>(this List<T> list, byte[] data) where T : ISerializablePacket, new()
        {
            list.AddRange(PacketsFromBytes(data, () => new T()));
            return list;
        }
    }
}
