// Stand-in for the Photon LoadBalancing room and player classes (RoomInfo, Room, Player, RoomOptions, TypedLobby).
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class RoomInfo
    {
        public RoomInfo(string roomName, Hashtable properties)
        {
            Name = roomName;
            CustomProperties = new Hashtable();
            CustomProperties.Merge(properties);
        }

        public string Name { get; private set; }
        public Hashtable CustomProperties { get; private set; }
        public bool IsOpen { get; protected internal set; }
        public bool IsVisible { get; protected internal set; }
        public byte MaxPlayers { get; protected internal set; }
        public virtual int PlayerCount { get; protected internal set; }
    }

    public class Room : RoomInfo
    {
        public Room(string roomName, RoomOptions options) : base(roomName, options == null ? null : options.CustomRoomProperties)
        {
            Players = new Dictionary<int, Player>();
            options = options ?? new RoomOptions();
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            MaxPlayers = options.MaxPlayers;
        }

        public LoadBalancingClient LoadBalancingClient { get; set; }
        public bool IsLocalClientInside { get; set; }
        public Dictionary<int, Player> Players { get; private set; }

        public override int PlayerCount
        {
            get { return Players.Count; }
        }

        // The master is the actor who joined first among those still inside; bots (negative IDs) never are.
        internal int MasterClientId
        {
            get { return Players.Keys.Where(k => k > 0).DefaultIfEmpty(0).Min(); }
        }

        public Player GetPlayer(int id)
        {
            Player player;
            return Players.TryGetValue(id, out player) ? player : null;
        }

        public void StorePlayer(Player player)
        {
            Players[player.ID] = player;
            player.RoomReference = this;
        }

        public void RemovePlayer(Player player)
        {
            if (player != null && GetPlayer(player.ID) == player)
            {
                Players.Remove(player.ID);
                player.RoomReference = null;
            }
        }

        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            Hashtable props = propertiesToSet.StripToStringKeys();
            CacheProperties(props);
            if (LoadBalancingClient != null && IsLocalClientInside)
            {
                LoadBalancingClient.loadBalancingPeer.OpSetProperties(0, props);
            }
        }

        internal void CacheProperties(Hashtable props)
        {
            CustomProperties.Merge(props.StripToStringKeys());
            CustomProperties.StripKeysWithNullValues();
        }

        public virtual void Service(float delta)
        {
        }
    }

    public class Player
    {
        private LoadBalancingClient client;

        protected internal Player(string nickName, int actorID, bool isLocal, Hashtable actorProperties)
        {
            NickName = nickName;
            ID = actorID;
            IsLocal = isLocal;
            CustomProperties = new Hashtable();
            CacheProperties(actorProperties);
        }

        public int ID { get; internal set; }
        public string NickName { get; set; }
        public bool IsLocal { get; private set; }
        public Hashtable CustomProperties { get; private set; }
        public Room RoomReference { get; internal set; }

        public LoadBalancingClient LoadBalancingClient
        {
            get { return client ?? (RoomReference == null ? null : RoomReference.LoadBalancingClient); }
            protected set { client = value; }
        }

        public bool IsMasterClient
        {
            get { return RoomReference != null && ID > 0 && RoomReference.MasterClientId == ID; }
        }

        // Key 255 of actor properties carries the nickname, as the server sends it.
        public virtual void CacheProperties(Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }
            if (properties[(byte) 255] is string)
            {
                NickName = (string) properties[(byte) 255];
            }
            CustomProperties.Merge(properties.StripToStringKeys());
            CustomProperties.StripKeysWithNullValues();
        }

        /// <summary>
        /// expectedProperties and webForward are ignored, so the values are always merged and sent.
        /// In Photon, expectedProperties make the server apply the change only when the current
        /// values still match them.
        /// </summary>
        public virtual void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, bool webForward = false)
        {
            Hashtable props = propertiesToSet.StripToStringKeys();
            CustomProperties.Merge(props);
            CustomProperties.StripKeysWithNullValues();
            if (RoomReference != null && RoomReference.IsLocalClientInside && RoomReference.LoadBalancingClient != null && ID > 0)
            {
                RoomReference.LoadBalancingClient.loadBalancingPeer.OpSetProperties(ID, props);
            }
        }
    }
}
