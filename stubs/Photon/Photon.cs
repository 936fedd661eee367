// Stand-in for the Photon client library's base types (ExitGames.Client.Photon): Hashtable, events, responses.
using System.Collections.Generic;
using System.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("FlatArmy")]

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Photon's ConnectionProtocol also has Tcp, WebSocket and WebSocketSecure, but this stub has
    /// only Udp.
    /// </summary>
    public enum ConnectionProtocol
    {
        Udp
    }

    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set
            {
                base[key] = value;
            }
        }
    }

    public static class Extensions
    {
        public static void Merge(this Hashtable target, Hashtable addHash)
        {
            if (addHash == null)
            {
                return;
            }
            foreach (KeyValuePair<object, object> kv in addHash)
            {
                target[kv.Key] = kv.Value;
            }
        }

        public static Hashtable StripToStringKeys(this Hashtable original)
        {
            Hashtable result = new Hashtable();
            if (original != null)
            {
                foreach (KeyValuePair<object, object> kv in original.Where(kv => kv.Key is string))
                {
                    result[kv.Key] = kv.Value;
                }
            }
            return result;
        }

        public static void StripKeysWithNullValues(this Hashtable original)
        {
            foreach (object key in original.Where(kv => kv.Value == null).Select(kv => kv.Key).ToList())
            {
                original.Remove(key);
            }
        }
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte key]
        {
            get
            {
                object value;
                return Parameters.TryGetValue(key, out value) ? value : null;
            }
        }
    }

    /// <summary>
    /// Photon's OperationResponse also carries a DebugMessage and an indexer over its parameters,
    /// and this stub has neither.
    /// </summary>
    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }
}
