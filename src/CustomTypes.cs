// Registers the game's types that travel in Photon events, properties and chat messages: vectors, owned items, squad messages.
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ExitGames.Client.Photon;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    internal static class CustomTypes
    {
        public static void Register()
        {
            // Each type gets its own one-byte code, which all clients must register the same way.
            // Vectors travel as raw floats, 8 bytes for a Vector2 and 12 for a Vector3.
            PhotonPeer.RegisterType(typeof(Vector2), (byte)'W', o => Floats(((Vector2)o).x, ((Vector2)o).y), b => new Vector2(Float(b, 0), Float(b, 1)));
            PhotonPeer.RegisterType(typeof(Vector3), (byte)'V', o => Floats(((Vector3)o).x, ((Vector3)o).y, ((Vector3)o).z), b => new Vector3(Float(b, 0), Float(b, 1), Float(b, 2)));
            PhotonPeer.RegisterType(typeof(WeaponItem), (byte)'I', Serialize, Deserialize);
            PhotonPeer.RegisterType(typeof(ArmorItem), (byte)'A', Serialize, Deserialize);
            // The type goes as an int and the Message is passed through Protocol as it is, so it
            // must be a type Photon can serialize.
            PhotonPeer.RegisterType(typeof(PrivateMessage), (byte)'P', o => Protocol.Serialize(new[] { (int)((PrivateMessage)o).Type, ((PrivateMessage)o).Message }),
                b => { var v = (object[])Protocol.Deserialize(b); return new PrivateMessage { Type = (PrivateMessage.TypeEnum)(int)v[0], Message = v[1] }; });
            // Fields are read back by position, so the order of this array must match the order of
            // the reader; Players goes as a SquadPlayerInfo array, which depends on the 'S'
            // registration.
            PhotonPeer.RegisterType(typeof(SquadGameInfo), (byte)'G', o => { var g = (SquadGameInfo)o; return Protocol.Serialize(new object[] { (int)g.GameType, g.MapKey, g.Master, g.ChannelName, g.Players.ToArray() }); },
                b => { var v = (object[])Protocol.Deserialize(b); return new SquadGameInfo { GameType = (GameRoom.GameTypeEnum)(int)v[0], MapKey = (string)v[1], Master = (string)v[2], ChannelName = (string)v[3], Players = ((SquadPlayerInfo[])v[4]).ToList() }; });
            // Status is sent as an int and rebuilt by casting, in the same field order as it is
            // written.
            PhotonPeer.RegisterType(typeof(SquadPlayerInfo), (byte)'S', o => { var p = (SquadPlayerInfo)o; return Protocol.Serialize(new object[] { p.Nickname, (int)p.Status, p.Team, p.Level }); },
                b => { var v = (object[])Protocol.Deserialize(b); return new SquadPlayerInfo { Nickname = (string)v[0], Status = (SquadPlayerStatusEnum)(int)v[1], Team = (int)v[2], Level = (int)v[3] }; });
        }

        private static byte[] Floats(params float[] values)
        {
            // Four bytes per float, in the machine's byte order: Floats(1f, 2f) gives 8 bytes,
            // with y starting at offset 4.
            var result = new byte[values.Length * 4];
            for (var i = 0; i < values.Length; i++)
                BitConverter.GetBytes(values[i]).CopyTo(result, i * 4);
            return result;
        }

        private static float Float(byte[] bytes, int index)
        {
            // The index counts floats, not bytes: index 2 reads bytes 8 to 11.
            return BitConverter.ToSingle(bytes, index * 4);
        }

        private static byte[] Serialize(object item)
        {
            using (var stream = new MemoryStream())
            {
                // BinaryFormatter needs the item classes to be marked serializable, and both ends
                // must have the same types to read them back.
                new BinaryFormatter().Serialize(stream, item);
                return stream.ToArray();
            }
        }

        private static object Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
                return new BinaryFormatter().Deserialize(stream);
        }
    }
}
