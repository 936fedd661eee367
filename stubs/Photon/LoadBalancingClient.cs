// Stand-in for the Photon LoadBalancing client (LoadBalancingClient, its peer, states, options, authentication).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ExitGames.Client.Photon.LoadBalancing
{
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
            PhotonCloud.RaiseEvent(client, eventCode, customEventContent, raiseEventOptions ?? new RaiseEventOptions());
            return true;
        }

        internal bool OpSetProperties(int actorNr, Hashtable properties)
        {
            if (!Connected)
            {
                return false;
            }
            PhotonCloud.SetProperties(client, actorNr, properties);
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
        private const byte CreateGameCode = 227;
        private const byte JoinGameCode = 226;
        private const byte GetRegionsCode = 220;

        // What arrives from the server, with the time it was sent and the service call from which it is in.
        private readonly Queue<Tuple<Action, long, int>> incoming = new Queue<Tuple<Action, long, int>>();
        private int serviceCount;
        private long lastPing;
        private ClientState state;

        public Action<ClientState> OnStateChangeAction;
        public Action<OperationResponse> OnOpResponseAction;
        protected EnterRoomParams enterRoomParamsCache;

        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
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
            loadBalancingPeer.Connected = true;
            State = ClientState.ConnectingToMasterserver;
            Enqueue(() =>
            {
                State = ClientState.ConnectedToMaster;
                State = ClientState.JoinedLobby;
            }, Stopwatch.GetTimestamp());
            return true;
        }

        public bool OpGetRegions()
        {
            if (!loadBalancingPeer.Connected)
            {
                return false;
            }
            OperationResponse response = new OperationResponse { OperationCode = GetRegionsCode };
            response.Parameters[210] = PhotonCloud.Regions;
            Enqueue(() => Respond(response), Stopwatch.GetTimestamp());
            return true;
        }

        public virtual bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby, string[] expectedUsers = null)
        {
            enterRoomParamsCache = new EnterRoomParams { RoomName = roomName, RoomOptions = roomOptions ?? new RoomOptions() };
            if (!OnMaster)
            {
                return false;
            }
            // The server names a room created without a name.
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            EnterFailed(CreateGameCode, PhotonCloud.CreateRoom(this, name, enterRoomParamsCache.RoomOptions));
            return true;
        }

        public bool OpJoinRoom(string roomName)
        {
            if (!OnMaster)
            {
                return false;
            }
            EnterFailed(JoinGameCode, PhotonCloud.JoinRoom(this, roomName));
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
                PhotonCloud.LeaveRoom(this);
            }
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
                PhotonCloud.LeaveRoom(this);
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
                Enqueue(() => { }, now);
            }
            while (incoming.Count > 0 && incoming.Peek().Item3 <= serviceCount && (now - incoming.Peek().Item2) * 1000 >= LoadBalancingPeer.TestLatency * Stopwatch.Frequency)
            {
                Tuple<Action, long, int> item = incoming.Dequeue();
                if (item.Item2 != 0)
                {
                    loadBalancingPeer.Sample(item.Item2);
                }
                item.Item1();
            }
            if (loadBalancingPeer.Connected && State == ClientState.JoinedLobby)
            {
                RoomInfoList = PhotonCloud.ListRooms();
            }
            if (CurrentRoom != null)
            {
                CurrentRoom.Service(delta);
            }
        }

        // The way there and back takes a frame each: an answer is handled by the second service call after the request.
        internal void Enqueue(Action action, long sentTimestamp)
        {
            incoming.Enqueue(Tuple.Create(action, sentTimestamp, serviceCount + 2));
        }

        private void Respond(OperationResponse response)
        {
            if (OnOpResponseAction != null)
            {
                OnOpResponseAction(response);
            }
        }

        private void EnterFailed(byte opCode, short returnCode)
        {
            if (returnCode != 0)
            {
                Enqueue(() => Respond(new OperationResponse { OperationCode = opCode, ReturnCode = returnCode }), Stopwatch.GetTimestamp());
            }
        }

        // Called by the cloud when this client got into a room: the response, then the join event of its own actor.
        internal void EnterRoom(byte opCode, string roomName, RoomOptions options, int actorNr, Dictionary<int, Hashtable> others, Hashtable ownProps)
        {
            Enqueue(() =>
            {
                CurrentRoom = CreateRoom(roomName, options);
                CurrentRoom.LoadBalancingClient = this;
                CurrentRoom.IsLocalClientInside = true;
                foreach (KeyValuePair<int, Hashtable> other in others)
                {
                    CurrentRoom.StorePlayer(CreatePlayer((string) other.Value[(byte) 255], other.Key, false, other.Value));
                }
                Respond(new OperationResponse { OperationCode = opCode });
                State = ClientState.Joined;
                OnEnterGameroom();
                ChangeLocalID(actorNr);
                EventData join = new EventData { Code = 255 };
                join.Parameters[254] = actorNr;
                join.Parameters[249] = ownProps;
                OnEvent(join);
            }, Stopwatch.GetTimestamp());
        }
    }
}
