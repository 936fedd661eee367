// Stand-in for Photon's value serializer (Protocol.Serialize/Deserialize) and for its connection to the cloud: the values Photon
// carries (null, bool, byte, short, int, long, float, double, string, arrays, Hashtable, Dictionary<byte, object> and the types
// registered with PhotonPeer.RegisterType) in length-prefixed frames over loopback TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    // A registered type's value where its type isn't registered (the cloud): kept as its code and bytes.
    internal sealed class CustomValue
    {
        public byte Code;
        public byte[] Data;
    }

    public static class Protocol
    {
        // A value's type code is its index here; 12 is an array (its element type follows), 13 a registered type (its code follows).
        private static readonly Type[] Types = { null, typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(string), typeof(Hashtable), typeof(Dictionary<byte, object>), typeof(object) };

        /// <summary>
        /// The bytes use this stub's own layout (BinaryWriter values after the type codes of
        /// Types), not Photon's wire format, so they come back only through this class's
        /// Deserialize.
        /// </summary>
        public static byte[] Serialize(object value)
        {
            MemoryStream stream = new MemoryStream();
            Write(new BinaryWriter(stream), value);
            return stream.ToArray();
        }

        public static object Deserialize(byte[] data)
        {
            return Read(new BinaryReader(new MemoryStream(data)));
        }

        private static byte CodeOf(Type type)
        {
            // Only the exact types listed match. A Dictionary with any other key or value types
            // falls through to the throw below, while Photon serializes dictionaries of any key
            // and value types it supports.
            int code = Array.IndexOf(Types, type);
            if (code >= 0)
            {
                return (byte) code;
            }
            if (type.IsArray)
            {
                return 12;
            }
            if (type == typeof(CustomValue) || PhotonPeer.Serializers.ContainsKey(type))
            {
                return 13;
            }
            throw new ArgumentException("Photon can't serialize a " + type);
        }

        private static void WriteType(BinaryWriter writer, Type type)
        {
            byte code = CodeOf(type);
            writer.Write(code);
            if (code == 12)
            {
                WriteType(writer, type.GetElementType());
            }
            else if (code == 13)
            {
                writer.Write(PhotonPeer.Serializers[type].Key);
            }
        }

        private static Type ReadType(BinaryReader reader)
        {
            byte code = reader.ReadByte();
            if (code == 12)
            {
                return ReadType(reader).MakeArrayType();
            }
            if (code == 13)
            {
                byte custom = reader.ReadByte();
                return PhotonPeer.Serializers.Where(s => s.Value.Key == custom).Select(s => s.Key).DefaultIfEmpty(typeof(object)).First();
            }
            return Types[code];
        }

        private static void Write(BinaryWriter writer, object value)
        {
            byte code = CodeOf(value == null ? null : value.GetType());
            writer.Write(code);
            switch (code)
            {
                case 1: writer.Write((bool) value); break;
                case 2: writer.Write((byte) value); break;
                case 3: writer.Write((short) value); break;
                case 4: writer.Write((int) value); break;
                case 5: writer.Write((long) value); break;
                case 6: writer.Write((float) value); break;
                case 7: writer.Write((double) value); break;
                case 8: writer.Write((string) value); break;
                case 9:
                    Hashtable table = (Hashtable) value;
                    writer.Write(table.Count);
                    foreach (KeyValuePair<object, object> kv in table)
                    {
                        Write(writer, kv.Key);
                        Write(writer, kv.Value);
                    }
                    break;
                case 10:
                    Dictionary<byte, object> parameters = (Dictionary<byte, object>) value;
                    writer.Write(parameters.Count);
                    foreach (KeyValuePair<byte, object> kv in parameters)
                    {
                        writer.Write(kv.Key);
                        Write(writer, kv.Value);
                    }
                    break;
                case 11: throw new ArgumentException("Photon can't serialize a plain object");
                case 12:
                    Array array = (Array) value;
                    WriteType(writer, value.GetType().GetElementType());
                    writer.Write(array.Length);
                    foreach (object item in array)
                    {
                        Write(writer, item);
                    }
                    break;
                case 13:
                    CustomValue custom = value as CustomValue;
                    KeyValuePair<byte, SerializeMethod> serializer = custom == null ? PhotonPeer.Serializers[value.GetType()] : default(KeyValuePair<byte, SerializeMethod>);
                    byte[] data = custom == null ? serializer.Value(value) : custom.Data;
                    writer.Write(custom == null ? serializer.Key : custom.Code);
                    writer.Write(data.Length);
                    writer.Write(data);
                    break;
            }
        }

        private static object Read(BinaryReader reader)
        {
            byte code = reader.ReadByte();
            switch (code)
            {
                case 0: return null;
                case 1: return reader.ReadBoolean();
                case 2: return reader.ReadByte();
                case 3: return reader.ReadInt16();
                case 4: return reader.ReadInt32();
                case 5: return reader.ReadInt64();
                case 6: return reader.ReadSingle();
                case 7: return reader.ReadDouble();
                case 8: return reader.ReadString();
                case 9:
                    Hashtable table = new Hashtable();
                    for (int count = reader.ReadInt32(); count > 0; count--)
                    {
                        object key = Read(reader);
                        table[key] = Read(reader);
                    }
                    return table;
                case 10:
                    Dictionary<byte, object> parameters = new Dictionary<byte, object>();
                    for (int count = reader.ReadInt32(); count > 0; count--)
                    {
                        byte key = reader.ReadByte();
                        parameters[key] = Read(reader);
                    }
                    return parameters;
                case 12:
                    Type element = ReadType(reader);
                    Array array = Array.CreateInstance(element, reader.ReadInt32());
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(Read(reader), i);
                    }
                    return array;
                case 13:
                    byte custom = reader.ReadByte();
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    DeserializeMethod deserialize;
                    return PhotonPeer.Deserializers.TryGetValue(custom, out deserialize) ? deserialize(data) : new CustomValue { Code = custom, Data = data };
            }
            throw new InvalidDataException("unknown type code " + code);
        }
    }

    // One connection between a client and the cloud: each frame is a message (an object array); a reading thread hands each
    // one to the receiver as it arrives, then null once the connection is closed.
    internal sealed class CloudConnection
    {
        private readonly TcpClient tcp;
        private readonly BinaryWriter writer;

        internal CloudConnection(TcpClient tcp, Action<object[]> received)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
            writer = new BinaryWriter(tcp.GetStream());
            BinaryReader reader = new BinaryReader(tcp.GetStream());
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        received((object[]) Protocol.Deserialize(reader.ReadBytes(reader.ReadInt32())));
                    }
                }
                catch (Exception)
                {
                    tcp.Close();
                }
                received(null);
            }) { IsBackground = true }.Start();
        }

        // The cloud's loopback address is the FLATARMY_PHOTON setting (host:port); without it or the cloud, there's no connection.
        internal static CloudConnection Open(Action<object[]> received)
        {
            string[] address = (Environment.GetEnvironmentVariable("FLATARMY_PHOTON") ?? string.Empty).Split(':');
            try
            {
                return address.Length == 2 ? new CloudConnection(new TcpClient(address[0], int.Parse(address[1])), received) : null;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        internal void Send(params object[] message)
        {
            byte[] data = Protocol.Serialize(message);
            lock (writer)
            {
                try
                {
                    writer.Write(data.Length);
                    writer.Write(data);
                    writer.Flush();
                }
                catch (Exception)
                {
                    tcp.Close();
                }
            }
        }

        internal void Close()
        {
            tcp.Close();
        }
    }
}
