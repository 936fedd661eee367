// Stand-in for Photon's PhotonPeer custom type registration: keeps the serializers registered per type and code.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    /// <summary>
    /// Unlike Photon's PhotonPeer, this class holds no connection or operations and keeps only the
    /// registered custom types.
    /// </summary>
    public class PhotonPeer
    {
        internal static readonly Dictionary<Type, KeyValuePair<byte, SerializeMethod>> Serializers = new Dictionary<Type, KeyValuePair<byte, SerializeMethod>>();
        internal static readonly Dictionary<byte, DeserializeMethod> Deserializers = new Dictionary<byte, DeserializeMethod>();

        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (Serializers.ContainsKey(customType) || Deserializers.ContainsKey(code))
                return false;
            Serializers[customType] = new KeyValuePair<byte, SerializeMethod>(code, serializeMethod);
            Deserializers[code] = constructor;
            return true;
        }
    }
}
