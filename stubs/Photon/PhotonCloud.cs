// Stand-in for the Photon cloud and chat server (game servers, not rebuilt): one process keeps the rooms, lobby list, events and
// properties, the chat channels, private messages and statuses, and every game on the machine reaches it on a loopback port.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public sealed class PhotonCloud : IDisposable
    {
        private class Peer
        {
            public CloudConnection Connection;
            public bool InLobby;
            public CloudRoom Room;
            public int ActorNr;
            public string ChatUser;
            public readonly HashSet<string> Friends = new HashSet<string>();
        }

        private class CloudRoom
        {
            public string Name;
            public bool IsOpen, IsVisible;
            public byte MaxPlayers;
            public string[] LobbyKeys;
            public Hashtable Props = new Hashtable();
            public Dictionary<int, Peer> Actors = new Dictionary<int, Peer>();
            public Dictionary<int, Hashtable> ActorProps = new Dictionary<int, Hashtable>();
            public int LastActor;
        }

        private readonly TcpListener listener;
        private readonly List<Peer> peers = new List<Peer>();
        private readonly Dictionary<string, CloudRoom> rooms = new Dictionary<string, CloudRoom>();
        private readonly Dictionary<string, Peer> users = new Dictionary<string, Peer>();
        private readonly Dictionary<string, HashSet<Peer>> channels = new Dictionary<string, HashSet<Peer>>();
        private readonly Dictionary<string, KeyValuePair<int, object>> statuses = new Dictionary<string, KeyValuePair<int, object>>();

        // "127.0.0.1:port" to give the games as FLATARMY_PHOTON.
        public string Address { get; private set; }

        // port 0: a free one.
        public static PhotonCloud Start(int port)
        {
            return new PhotonCloud(port);
        }

        private PhotonCloud(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Address = "127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient tcp = listener.AcceptTcpClient();
                        Peer peer = new Peer();
                        lock (this)
                        {
                            peer.Connection = new CloudConnection(tcp, message => Handle(peer, message));
                            peers.Add(peer);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (this)
            {
                peers.ForEach(p => p.Connection.Close());
            }
        }

        private static void Send(Peer peer, byte code, Dictionary<byte, object> parameters)
        {
            peer.Connection.Send("event", 0L, code, parameters);
        }

        // Each request is a name, the time the client sent it (echoed in the answer) and its arguments; null: the client went away.
        private void Handle(Peer peer, object[] request)
        {
            lock (this)
            {
                if (request == null)
                {
                    peers.Remove(peer);
                    LeaveRoom(peer);
                    ChatLeave(peer);
                    return;
                }
                object stamp = request[1];
                switch ((string) request[0])
                {
                    case "ping":
                        peer.Connection.Send("pong", stamp);
                        break;
                    case "connect":
                        peer.Connection.Send("connected", stamp);
                        peer.InLobby = true;
                        SendLobby(peer);
                        break;
                    case "regions":
                        // The region list holds one entry, local, and no server addresses, while
                        // Photon's name server answers with each region and its address.
                        peer.Connection.Send("response", stamp, (byte) 220, (short) 0, new Dictionary<byte, object> { { 210, new[] { "local" } } });
                        break;
                    case "create":
                        CreateRoom(peer, stamp, request);
                        break;
                    case "join":
                        JoinRoom(peer, stamp, request);
                        break;
                    case "leave":
                        LeaveRoom(peer);
                        break;
                    case "raise":
                        RaiseEvent(peer, (byte) request[2], request[3], (byte) request[4]);
                        break;
                    case "props":
                        SetProperties(peer, (int) request[2], (Hashtable) request[3]);
                        break;
                    default:
                        Chat(peer, stamp, request);
                        break;
                }
            }
        }

        // The lobby list (name: lobby properties, open, max players, player count) goes to every client in the lobby on each change.
        private void SendLobby(Peer only = null)
        {
            Hashtable list = new Hashtable();
            foreach (CloudRoom room in rooms.Values.Where(r => r.IsVisible))
            {
                Hashtable lobbyProps = new Hashtable();
                foreach (string key in (room.LobbyKeys ?? new string[0]).Where(k => room.Props.ContainsKey(k)))
                {
                    lobbyProps[key] = room.Props[key];
                }
                list[room.Name] = new object[] { lobbyProps, room.IsOpen, room.MaxPlayers, room.Actors.Count };
            }
            // The whole list goes out on every change, whereas Photon's server sends the full list
            // once when a client joins the lobby and after that only the changed rooms, with
            // removed ones flagged.
            foreach (Peer peer in peers.Where(p => p.InLobby && p.Room == null && (only == null || p == only)))
            {
                peer.Connection.Send("list", 0L, list);
            }
        }

        private void CreateRoom(Peer peer, object stamp, object[] request)
        {
            // A null room name throws here, whereas Photon's server makes up a unique name when a
            // client creates a room without one.
            string name = (string) request[2];
            if (rooms.ContainsKey(name))
            {
                peer.Connection.Send("response", stamp, (byte) 227, (short) 32766, null); // GameIdAlreadyExists
                return;
            }
            CloudRoom room = new CloudRoom { Name = name, IsOpen = (bool) request[3], IsVisible = (bool) request[4], MaxPlayers = (byte) request[5], LobbyKeys = (string[]) request[7] };
            room.Props.Merge((Hashtable) request[6]);
            rooms[name] = room;
            Console.WriteLine("[PhotonCloud] room " + name + " opened by " + request[8]);
            Enter(peer, stamp, room, 227, (string) request[8], (Hashtable) request[9]);
        }

        private void JoinRoom(Peer peer, object stamp, object[] request)
        {
            CloudRoom room;
            short code = !rooms.TryGetValue((string) request[2], out room) ? (short) 32758 // GameDoesNotExist
                : !room.IsOpen ? (short) 32764 // GameClosed
                : room.MaxPlayers > 0 && room.Actors.Count >= room.MaxPlayers ? (short) 32765 : (short) 0; // GameFull
            if (code != 0)
            {
                peer.Connection.Send("response", stamp, (byte) 226, code, null);
                return;
            }
            Enter(peer, stamp, room, 226, (string) request[3], (Hashtable) request[4]);
        }

        // The newcomer gets the room and the actors inside; they get the join event (255) with its actor number.
        private void Enter(Peer peer, object stamp, CloudRoom room, byte opCode, string nickName, Hashtable props)
        {
            LeaveRoom(peer);
            // No master client is tracked or handed over here, unlike Photon's server, which makes
            // the actor with the lowest remaining number the master client.
            int actorNr = ++room.LastActor;
            props[(byte) 255] = nickName;
            Hashtable others = new Hashtable();
            foreach (KeyValuePair<int, Hashtable> actor in room.ActorProps)
            {
                others[actor.Key] = actor.Value;
            }
            foreach (Peer other in room.Actors.Values)
            {
                Send(other, 255, new Dictionary<byte, object> { { 254, actorNr }, { 249, props } });
            }
            room.Actors[actorNr] = peer;
            room.ActorProps[actorNr] = props;
            peer.Room = room;
            peer.ActorNr = actorNr;
            peer.Connection.Send("enter", stamp, opCode, room.Name, room.IsOpen, room.IsVisible, room.MaxPlayers, room.LobbyKeys, room.Props, actorNr, others, props);
            SendLobby();
        }

        private void LeaveRoom(Peer peer)
        {
            CloudRoom room = peer.Room;
            if (room == null)
            {
                return;
            }
            peer.Room = null;
            room.Actors.Remove(peer.ActorNr);
            room.ActorProps.Remove(peer.ActorNr);
            if (room.Actors.Count == 0)
            {
                rooms.Remove(room.Name);
            }
            foreach (Peer other in room.Actors.Values)
            {
                Send(other, 254, new Dictionary<byte, object> { { 254, peer.ActorNr } });
            }
            SendLobby();
        }

        private void RaiseEvent(Peer peer, byte code, object content, byte receivers)
        {
            if (peer.Room == null)
            {
                return;
            }
            // Any receiver group other than All, MasterClient included, reaches every other actor.
            // Photon would send a MasterClient event to the master client alone. This stub also
            // has no event caching, interest groups or target actor lists.
            foreach (KeyValuePair<int, Peer> receiver in peer.Room.Actors.Where(a => receivers == (byte) ReceiverGroup.All || a.Key != peer.ActorNr))
            {
                Send(receiver.Value, code, new Dictionary<byte, object> { { 245, content }, { 254, peer.ActorNr } });
            }
        }

        // Target 0 is the room itself; other clients in the room get the change as event 253.
        private void SetProperties(Peer peer, int target, Hashtable properties)
        {
            CloudRoom room = peer.Room;
            Hashtable stored = room == null ? null : target == 0 ? room.Props : room.ActorProps.ContainsKey(target) ? room.ActorProps[target] : null;
            if (stored == null)
            {
                return;
            }
            stored.Merge(properties);
            stored.StripKeysWithNullValues();
            foreach (KeyValuePair<int, Peer> other in room.Actors.Where(a => a.Key != peer.ActorNr))
            {
                Send(other.Value, 253, new Dictionary<byte, object> { { 253, target }, { 251, properties } });
            }
            if (target == 0)
            {
                SendLobby();
            }
        }

        // The chat server: connected users, channel members, statuses.
        private void Chat(Peer peer, object stamp, object[] request)
        {
            string[] names = request.Length > 2 ? request[2] as string[] : null;
            if (peer.ChatUser == null && (string) request[0] != "chat")
            {
                return;
            }
            switch ((string) request[0])
            {
                case "chat":
                    Peer previous;
                    if (users.TryGetValue((string) request[2], out previous))
                    {
                        previous.Connection.Send("kicked", 0L);
                        ChatLeave(previous);
                    }
                    peer.ChatUser = (string) request[2];
                    users[peer.ChatUser] = peer;
                    peer.Connection.Send("connected", stamp);
                    break;
                case "subscribe":
                    foreach (string name in names)
                    {
                        if (!channels.ContainsKey(name))
                        {
                            channels[name] = new HashSet<Peer>();
                        }
                        channels[name].Add(peer);
                    }
                    peer.Connection.Send("subscribed", stamp, names);
                    break;
                case "unsubscribe":
                    foreach (string name in names.Where(n => channels.ContainsKey(n)))
                    {
                        channels[name].Remove(peer);
                    }
                    peer.Connection.Send("unsubscribed", stamp, names);
                    break;
                case "publish":
                    HashSet<Peer> members;
                    if (channels.TryGetValue((string) request[2], out members) && members.Contains(peer))
                    {
                        foreach (Peer member in members)
                        {
                            member.Connection.Send("message", 0L, request[2], peer.ChatUser, request[3]);
                        }
                    }
                    break;
                case "private":
                    Peer receiver;
                    // Only the receiver gets the private message, whereas Photon Chat also
                    // delivers a copy to the sender.
                    if (users.TryGetValue((string) request[2], out receiver))
                    {
                        receiver.Connection.Send("private", 0L, peer.ChatUser, request[3], peer.ChatUser + ":" + request[2]);
                    }
                    break;
                case "status":
                    statuses[peer.ChatUser] = new KeyValuePair<int, object>((int) request[2], request[3]);
                    NotifyStatus(peer.ChatUser, (int) request[2], request[3]);
                    break;
                // The friends of the request that are online report their status right away, whether added before or not.
                case "friends":
                    peer.Friends.UnionWith(names);
                    foreach (string friend in names.Where(f => statuses.ContainsKey(f)))
                    {
                        peer.Connection.Send("status", 0L, friend, statuses[friend].Key, statuses[friend].Value);
                    }
                    break;
                case "unfriend":
                    peer.Friends.ExceptWith(names);
                    break;
            }
        }

        private void NotifyStatus(string user, int status, object message)
        {
            foreach (Peer watcher in users.Values.Where(u => u.Friends.Contains(user)))
            {
                watcher.Connection.Send("status", 0L, user, status, message);
            }
        }

        private void ChatLeave(Peer peer)
        {
            Peer current;
            if (peer.ChatUser == null || !users.TryGetValue(peer.ChatUser, out current) || current != peer)
            {
                return;
            }
            users.Remove(peer.ChatUser);
            foreach (HashSet<Peer> members in channels.Values)
            {
                members.Remove(peer);
            }
            if (statuses.Remove(peer.ChatUser))
            {
                NotifyStatus(peer.ChatUser, 0, null); // Offline
            }
            peer.ChatUser = null;
        }
    }
}
