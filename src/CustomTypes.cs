// Registers the game's types that travel in Photon events and properties: vectors and owned items.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ExitGames.Client.Photon;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    internal static class CustomTypes
    {
        public static void Register()
        {
            PhotonPeer.RegisterType(typeof(Vector2), (byte)'W', o => Floats(((Vector2)o).x, ((Vector2)o).y), b => new Vector2(Float(b, 0), Float(b, 1)));
            PhotonPeer.RegisterType(typeof(Vector3), (byte)'V', o => Floats(((Vector3)o).x, ((Vector3)o).y, ((Vector3)o).z), b => new Vector3(Float(b, 0), Float(b, 1), Float(b, 2)));
            PhotonPeer.RegisterType(typeof(WeaponItem), (byte)'I', Serialize, Deserialize);
            PhotonPeer.RegisterType(typeof(ArmorItem), (byte)'A', Serialize, Deserialize);
        }

        private static byte[] Floats(params float[] values)
        {
            var result = new byte[values.Length * 4];
            for (var i = 0; i < values.Length; i++)
                BitConverter.GetBytes(values[i]).CopyTo(result, i * 4);
            return result;
        }

        private static float Float(byte[] bytes, int index)
        {
            return BitConverter.ToSingle(bytes, index * 4);
        }

        private static byte[] Serialize(object item)
        {
            using (var stream = new MemoryStream())
            {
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
