// Stand-in for the Photon cloud (a game server, not rebuilt): in-process rooms, lobby list and event delivery for this process's clients.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.LoadBalancing
{
    internal static class PhotonCloud
    {
        private class CloudRoom
        {
            public string Name;
            public RoomOptions Options;
            public Hashtable Props = new Hashtable();
            public Dictionary<int, LoadBalancingClient> Actors = new Dictionary<int, LoadBalancingClient>();
            public Dictionary<int, Hashtable> ActorProps = new Dictionary<int, Hashtable>();
            public int LastActor;
        }

        internal static readonly string[] Regions = { "local" };
        private static readonly Dictionary<string, CloudRoom> rooms = new Dictionary<string, CloudRoom>();

        private static Hashtable Copy(Hashtable source)
        {
            Hashtable result = new Hashtable();
            result.Merge(source);
            return result;
        }

        private static CloudRoom RoomOf(LoadBalancingClient client, out int actorNr)
        {
            foreach (CloudRoom room in rooms.Values)
            {
                foreach (KeyValuePair<int, LoadBalancingClient> actor in room.Actors.Where(a => a.Value == client))
                {
                    actorNr = actor.Key;
                    return room;
                }
            }
            actorNr = 0;
            return null;
        }

        private static void Send(LoadBalancingClient client, byte code, Dictionary<byte, object> parameters)
        {
            EventData ev = new EventData { Code = code, Parameters = parameters };
            client.Enqueue(() => client.OnEvent(ev), 0);
        }

        internal static Dictionary<string, RoomInfo> ListRooms()
        {
            Dictionary<string, RoomInfo> list = new Dictionary<string, RoomInfo>();
            foreach (CloudRoom room in rooms.Values.Where(r => r.Options.IsVisible))
            {
                Hashtable lobbyProps = new Hashtable();
                foreach (string key in (room.Options.CustomRoomPropertiesForLobby ?? new string[0]).Where(k => room.Props.ContainsKey(k)))
                {
                    lobbyProps[key] = room.Props[key];
                }
                list[room.Name] = new RoomInfo(room.Name, lobbyProps) { IsOpen = room.Options.IsOpen, IsVisible = true, MaxPlayers = room.Options.MaxPlayers, PlayerCount = room.Actors.Count };
            }
            return list;
        }

        internal static short CreateRoom(LoadBalancingClient client, string name, RoomOptions options)
        {
            if (rooms.ContainsKey(name))
            {
                return 32766; // GameIdAlreadyExists
            }
            CloudRoom room = new CloudRoom { Name = name, Options = options };
            room.Props.Merge(options.CustomRoomProperties.StripToStringKeys());
            rooms[name] = room;
            Enter(client, room, 227);
            return 0;
        }

        internal static short JoinRoom(LoadBalancingClient client, string name)
        {
            CloudRoom room;
            if (!rooms.TryGetValue(name, out room))
            {
                return 32758; // GameDoesNotExist
            }
            if (!room.Options.IsOpen)
            {
                return 32764; // GameClosed
            }
            if (room.Options.MaxPlayers > 0 && room.Actors.Count >= room.Options.MaxPlayers)
            {
                return 32765; // GameFull
            }
            Enter(client, room, 226);
            return 0;
        }

        // The newcomer gets the room and the actors inside; they get the join event (255) with its actor number.
        private static void Enter(LoadBalancingClient client, CloudRoom room, byte opCode)
        {
            int actorNr = ++room.LastActor;
            Hashtable props = client.LocalPlayer.CustomProperties.StripToStringKeys();
            props[(byte) 255] = client.NickName;
            Dictionary<int, Hashtable> others = room.ActorProps.ToDictionary(a => a.Key, a => Copy(a.Value));
            foreach (LoadBalancingClient other in room.Actors.Values)
            {
                Send(other, 255, new Dictionary<byte, object> { { 254, actorNr }, { 249, Copy(props) } });
            }
            room.Actors[actorNr] = client;
            room.ActorProps[actorNr] = props;
            RoomOptions options = new RoomOptions
            {
                IsOpen = room.Options.IsOpen,
                IsVisible = room.Options.IsVisible,
                MaxPlayers = room.Options.MaxPlayers,
                CustomRoomPropertiesForLobby = room.Options.CustomRoomPropertiesForLobby,
                CustomRoomProperties = Copy(room.Props)
            };
            client.EnterRoom(opCode, room.Name, options, actorNr, others, Copy(props));
        }

        internal static void LeaveRoom(LoadBalancingClient client)
        {
            int actorNr;
            CloudRoom room = RoomOf(client, out actorNr);
            if (room == null)
            {
                return;
            }
            room.Actors.Remove(actorNr);
            room.ActorProps.Remove(actorNr);
            if (room.Actors.Count == 0)
            {
                rooms.Remove(room.Name);
                return;
            }
            foreach (LoadBalancingClient other in room.Actors.Values)
            {
                Send(other, 254, new Dictionary<byte, object> { { 254, actorNr } });
            }
        }

        internal static void RaiseEvent(LoadBalancingClient client, byte code, object content, RaiseEventOptions options)
        {
            int actorNr;
            CloudRoom room = RoomOf(client, out actorNr);
            if (room == null)
            {
                return;
            }
            Hashtable data = content as Hashtable;
            foreach (KeyValuePair<int, LoadBalancingClient> receiver in room.Actors.Where(a => options.Receivers == ReceiverGroup.All || a.Key != actorNr).ToList())
            {
                Send(receiver.Value, code, new Dictionary<byte, object> { { 245, data != null ? Copy(data) : content }, { 254, actorNr } });
            }
        }

        // Target 0 is the room itself; other clients in the room get the change as event 253.
        internal static void SetProperties(LoadBalancingClient client, int target, Hashtable properties)
        {
            int actorNr;
            CloudRoom room = RoomOf(client, out actorNr);
            Hashtable stored = room == null ? null : target == 0 ? room.Props : room.ActorProps.ContainsKey(target) ? room.ActorProps[target] : null;
            if (stored == null)
            {
                return;
            }
            stored.Merge(properties);
            stored.StripKeysWithNullValues();
            foreach (KeyValuePair<int, LoadBalancingClient> other in room.Actors.Where(a => a.Key != actorNr).ToList())
            {
                Send(other.Value, 253, new Dictionary<byte, object> { { 253, target }, { 251, Copy(properties) } });
            }
        }
    }
}
