// Stand-in for the Photon LoadBalancing client (LoadBalancingClient, its peer, states, options, authentication).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>
    /// Fewer states than the library's: there is no name server or authentication step, and
    /// entering a room goes from JoinedLobby straight to Joined, never through Joining or
    /// ConnectedToGameserver.
    /// </summary>
    public enum ClientState
    {
        PeerCreated,
        ConnectedToNameServer,
        ConnectingToMasterserver,
        ConnectedToMaster,
        JoinedLobby,
        ConnectedToGameserver,
        Joined,
        Leaving,
        Disconnecting,
        Disconnected
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1
    }

    public enum EventCaching : byte
    {
        DoNotCache = 0
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public EventCaching CachingOption;
        public byte SequenceChannel;
    }

    public enum CustomAuthenticationType : byte
    {
        Custom = 0
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
        public CustomAuthenticationType AuthType { get; set; }
        public string AuthGetParameters { get; private set; }

        public void AddAuthParameter(string key, string value)
        {
            string ampersand = string.IsNullOrEmpty(AuthGetParameters) ? string.Empty : "&";
            // A null value becomes empty here, whereas the library hands it to
            // Uri.EscapeDataString, which throws on null.
            AuthGetParameters = string.Format("{0}{1}{2}={3}", AuthGetParameters, ampersand, Uri.EscapeDataString(key), Uri.EscapeDataString(value ?? string.Empty));
        }
    }

    public class EnterRoomParams
    {
        public string RoomName;
        public RoomOptions RoomOptions;
    }

    public class LoadBalancingPeer
    {
        private readonly LoadBalancingClient client;

        internal LoadBalancingPeer(LoadBalancingClient client)
        {
            this.client = client;
        }

        // Test hook: milliseconds the cloud's answers take on top of the frames (a slow network); none by default.
        public static int TestLatency;

        internal bool Connected { get; set; }
        public int RoundTripTime { get; private set; }
        public int RoundTripTimeVariance { get; private set; }

        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            if (!Connected || client.CurrentRoom == null)
            {
                return false;
            }
            // Only Receivers is sent: sendReliable, CachingOption and SequenceChannel are ignored
            // here, though the library passes them all to the server.
            client.Send("raise", eventCode, customEventContent, (byte) (raiseEventOptions ?? new RaiseEventOptions()).Receivers);
            return true;
        }

        internal bool OpSetProperties(int actorNr, Hashtable properties)
        {
            if (!Connected)
            {
                return false;
            }
            client.Send("props", actorNr, properties);
            return true;
        }

        // Smoothed like the library does: the time from sending an operation to handling its response.
        internal void Sample(long sentTimestamp)
        {
            int rtt = (int) ((Stopwatch.GetTimestamp() - sentTimestamp) * 1000 / Stopwatch.Frequency);
            RoundTripTimeVariance += (Math.Abs(rtt - RoundTripTime) - RoundTripTimeVariance) / 4;
            RoundTripTime += (rtt - RoundTripTime) / 8;
        }
    }

    public class LoadBalancingClient
    {
        // What arrives from the server, with the time it was sent and the service call from which it is in.
        private readonly Queue<Tuple<Action, long, int>> incoming = new Queue<Tuple<Action, long, int>>();
        private int serviceCount;
        private long lastPing;
        private ClientState state;
        private CloudConnection connection;
        private Dictionary<string, RoomInfo> lobby = new Dictionary<string, RoomInfo>();

        public Action<ClientState> OnStateChangeAction;
        public Action<OperationResponse> OnOpResponseAction;
        protected EnterRoomParams enterRoomParamsCache;

        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            // The protocol is ignored here; the library's peer uses it to choose its transport.
            loadBalancingPeer = new LoadBalancingPeer(this);
            RoomInfoList = new Dictionary<string, RoomInfo>();
            LocalPlayer = CreatePlayer(string.Empty, -1, true, null);
        }

        public LoadBalancingPeer loadBalancingPeer { get; private set; }
        public string AppId { get; set; }
        public AuthenticationValues AuthValues { get; set; }
        public string CloudRegion { get; private set; }
        public Room CurrentRoom { get; protected set; }
        public Player LocalPlayer { get; private set; }
        public Dictionary<string, RoomInfo> RoomInfoList { get; private set; }

        public string NickName
        {
            get { return LocalPlayer.NickName; }
            set { LocalPlayer.NickName = value; }
        }

        public ClientState State
        {
            get { return state; }
            protected set
            {
                if (state == value)
                {
                    return;
                }
                state = value;
                if (OnStateChangeAction != null)
                {
                    OnStateChangeAction(value);
                }
            }
        }

        private bool OnMaster
        {
            get { return loadBalancingPeer.Connected && CurrentRoom == null && (State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby); }
        }

        public bool ConnectToRegionMaster(string region)
        {
            if (loadBalancingPeer.Connected)
            {
                return false;
            }
            CloudRegion = region;
            CloudConnection opened = null;
            opened = connection = CloudConnection.Open(message => Received(opened, message));
            loadBalancingPeer.Connected = connection != null;
            State = ClientState.ConnectingToMasterserver;
            if (connection == null)
            {
                Enqueue(() => State = ClientState.Disconnected, 0);
            }
            // Neither AppId nor AuthValues is sent, so no authentication takes place here, whereas
            // the library sends both and fails the connection if they are refused.
            Send("connect");
            return true;
        }

        public bool OpGetRegions()
        {
            if (!loadBalancingPeer.Connected)
            {
                return false;
            }
            Send("regions");
            return true;
        }

        public virtual bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby, string[] expectedUsers = null)
        {
            // lobby and expectedUsers are ignored here; the library sends them, so that the room
            // is listed in that lobby and keeps slots for those users.
            enterRoomParamsCache = new EnterRoomParams { RoomName = roomName, RoomOptions = roomOptions ?? new RoomOptions() };
            if (!OnMaster)
            {
                return false;
            }
            // A room created without a name gets a made-up one.
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            RoomOptions options = enterRoomParamsCache.RoomOptions;
            Send("create", name, options.IsOpen, options.IsVisible, options.MaxPlayers, options.CustomRoomProperties.StripToStringKeys(), options.CustomRoomPropertiesForLobby, NickName, LocalPlayer.CustomProperties.StripToStringKeys());
            return true;
        }

        public bool OpJoinRoom(string roomName)
        {
            if (!OnMaster)
            {
                return false;
            }
            Send("join", roomName, NickName, LocalPlayer.CustomProperties.StripToStringKeys());
            return true;
        }

        public bool OpLeaveRoom()
        {
            if (CurrentRoom == null || State == ClientState.Leaving)
            {
                return false;
            }
            bool online = loadBalancingPeer.Connected;
            if (online)
            {
                Send("leave");
            }
            // The library leaves by disconnecting from the game server and connecting to the
            // master again, passing through its own states; here the client is back in the lobby a
            // few service calls later, with no new connection.
            State = ClientState.Leaving;
            Enqueue(() =>
            {
                CurrentRoom = null;
                ChangeLocalID(-1);
                if (online)
                {
                    State = ClientState.ConnectedToMaster;
                }
                State = ClientState.JoinedLobby;
            }, Stopwatch.GetTimestamp());
            return true;
        }

        public void Disconnect()
        {
            if (State == ClientState.Disconnected || State == ClientState.Disconnecting)
            {
                return;
            }
            if (loadBalancingPeer.Connected)
            {
                connection.Close();
                connection = null;
                loadBalancingPeer.Connected = false;
            }
            State = ClientState.Disconnecting;
            Enqueue(() =>
            {
                CurrentRoom = null;
                ChangeLocalID(-1);
                State = ClientState.Disconnected;
            }, 0);
        }

        public void ChangeLocalID(int newID)
        {
            if (LocalPlayer.RoomReference != null)
            {
                LocalPlayer.RoomReference.RemovePlayer(LocalPlayer);
            }
            LocalPlayer.ID = newID;
            if (CurrentRoom != null)
            {
                CurrentRoom.StorePlayer(LocalPlayer);
            }
        }

        protected internal virtual Room CreateRoom(string roomName, RoomOptions opt)
        {
            return new Room(roomName, opt);
        }

        protected internal virtual Player CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
        {
            return new Player(actorName, actorNumber, isLocal, actorProperties);
        }

        protected virtual void OnEnterGameroom()
        {
        }

        public virtual void OnEvent(EventData photonEvent)
        {
            if (CurrentRoom == null)
            {
                return;
            }
            int actorNr = photonEvent[254] is int ? (int) photonEvent[254] : 0;
            // Only these three codes change the room here, and a leave event never moves the
            // master client, which the library's handling of that event does.
            switch (photonEvent.Code)
            {
                case 255:
                    if (actorNr != LocalPlayer.ID && CurrentRoom.GetPlayer(actorNr) == null)
                    {
                        Hashtable props = (Hashtable) photonEvent[249];
                        CurrentRoom.StorePlayer(CreatePlayer((string) props[(byte) 255], actorNr, false, props));
                    }
                    break;
                case 254:
                    CurrentRoom.RemovePlayer(CurrentRoom.GetPlayer(actorNr));
                    break;
                case 253:
                    int target = (int) photonEvent[253];
                    Player player = CurrentRoom.GetPlayer(target);
                    if (target == 0)
                    {
                        CurrentRoom.CacheProperties((Hashtable) photonEvent[251]);
                    }
                    else if (player != null)
                    {
                        player.CacheProperties((Hashtable) photonEvent[251]);
                    }
                    break;
            }
        }

        public virtual void Service(float delta)
        {
            serviceCount++;
            // The library pings the server every half second while connected, so the round trip time keeps up to date.
            long now = Stopwatch.GetTimestamp();
            if (loadBalancingPeer.Connected && now - lastPing > Stopwatch.Frequency / 2)
            {
                lastPing = now;
                Send("ping");
            }
            while (true)
            {
                Tuple<Action, long, int> item;
                lock (incoming)
                {
                    if (incoming.Count == 0 || incoming.Peek().Item3 > serviceCount || (now - incoming.Peek().Item2) * 1000 < LoadBalancingPeer.TestLatency * Stopwatch.Frequency)
                    {
                        break;
                    }
                    item = incoming.Dequeue();
                }
                if (item.Item2 != 0)
                {
                    loadBalancingPeer.Sample(item.Item2);
                }
                item.Item1();
            }
            if (loadBalancingPeer.Connected && State == ClientState.JoinedLobby)
            {
                RoomInfoList = lobby;
            }
            if (CurrentRoom != null)
            {
                CurrentRoom.Service(delta);
            }
        }

        // The way back takes frames: an answer is handled by the second service call after it arrives.
        internal void Enqueue(Action action, long sentTimestamp)
        {
            lock (incoming)
            {
                incoming.Enqueue(Tuple.Create(action, sentTimestamp, serviceCount + 2));
            }
        }

        // A request to the cloud: its name, the time it is sent (its answer carries it back) and its arguments.
        internal void Send(string request, params object[] args)
        {
            if (connection != null)
            {
                connection.Send(new object[] { request, Stopwatch.GetTimestamp() }.Concat(args).ToArray());
            }
        }

        // What the cloud sends is handled in Service, in order: answers carry the time of their request, events none.
        private void Received(CloudConnection from, object[] message)
        {
            if (message == null)
            {
                Enqueue(() =>
                {
                    if (connection == from && from != null)
                    {
                        connection = null;
                        loadBalancingPeer.Connected = false;
                        CurrentRoom = null;
                        ChangeLocalID(-1);
                        State = ClientState.Disconnected;
                    }
                }, 0);
                return;
            }
            Enqueue(() =>
            {
                switch ((string) message[0])
                {
                    case "connected":
                        // The lobby is joined at once here, whereas the library joins it only
                        // through OpJoinLobby or its automatic lobby join.
                        State = ClientState.ConnectedToMaster;
                        State = ClientState.JoinedLobby;
                        break;
                    case "response":
                        OperationResponse response = new OperationResponse { OperationCode = (byte) message[2], ReturnCode = (short) message[3] };
                        response.Parameters = (Dictionary<byte, object>) message[4] ?? response.Parameters;
                        Respond(response);
                        break;
                    case "list":
                        lobby = ((Hashtable) message[2]).ToDictionary(r => (string) r.Key, r =>
                        {
                            object[] room = (object[]) r.Value;
                            return new RoomInfo((string) r.Key, (Hashtable) room[0]) { IsOpen = (bool) room[1], IsVisible = true, MaxPlayers = (byte) room[2], PlayerCount = (int) room[3] };
                        });
                        break;
                    case "enter":
                        EnterRoom(message);
                        break;
                    case "event":
                        OnEvent(new EventData { Code = (byte) message[2], Parameters = (Dictionary<byte, object>) message[3] });
                        break;
                }
            }, (long) message[1]);
        }

        private void Respond(OperationResponse response)
        {
            if (OnOpResponseAction != null)
            {
                OnOpResponseAction(response);
            }
        }

        // The cloud's answer when this client got into a room: the response, then the join event of its own actor.
        private void EnterRoom(object[] message)
        {
            RoomOptions options = new RoomOptions { IsOpen = (bool) message[4], IsVisible = (bool) message[5], MaxPlayers = (byte) message[6], CustomRoomPropertiesForLobby = (string[]) message[7], CustomRoomProperties = (Hashtable) message[8] };
            int actorNr = (int) message[9];
            CurrentRoom = CreateRoom((string) message[3], options);
            CurrentRoom.LoadBalancingClient = this;
            CurrentRoom.IsLocalClientInside = true;
            foreach (KeyValuePair<object, object> other in (Hashtable) message[10])
            {
                CurrentRoom.StorePlayer(CreatePlayer((string) ((Hashtable) other.Value)[(byte) 255], (int) other.Key, false, (Hashtable) other.Value));
            }
            Respond(new OperationResponse { OperationCode = (byte) message[2] });
            State = ClientState.Joined;
            OnEnterGameroom();
            ChangeLocalID(actorNr);
            EventData join = new EventData { Code = 255 };
            join.Parameters[254] = actorNr;
            join.Parameters[249] = message[11];
            OnEvent(join);
        }
    }
}
