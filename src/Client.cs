/*
 * Wraps a Photon load-balancing client for a multiplayer shooter. It sends game actions (movement,
 * shots, deaths, respawns, bonuses, NPC membership) as raised events and routes incoming events
 * back to the right player objects. Outgoing events pass through SendRaiseEvent, which may also
 * handle them locally. Incoming ones pass through OnEvent, which resolves the sender and an
 * optional subject, then calls OnEventCustom for join and leave handling and OnEventCustomLocal
 * for gameplay. NPCs are players with negative IDs that only the master client creates, updates or
 * removes. The shared room state is CurrentRoom, whose GameStatus gates bot updates and gameplay
 * handling.
 */
namespace DalriVex.FlatArmy
{
    using ExitGames.Client.Photon;
    using ExitGames.Client.Photon.LoadBalancing;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    /// <summary>
    /// Replaces the base client's room and player factories so the room and actors are the game's
    /// own GameRoom, LocalPlayer, RemotePlayer and NpcPlayer types, which the casts below rely on.
    /// </summary>
    public class Client : LoadBalancingClient
    {
        /// <summary>
        /// Backing delegates for the four public events; the accessors combine and remove handlers
        /// under a lock on this instance, while raising reads the field without the lock.
        /// </summary>
        private Action _onDisconnect;
        private Action _onJoinRoom;
        private Action<BasePlayer> _onPlayerJoined;
        private Action<BasePlayer> _onPlayerLeave;

        public event Action OnDisconnect
        {
            [MethodImpl(MethodImplOptions.Synchronized)] add
            {
                this._onDisconnect = (Action) Delegate.Combine(this._onDisconnect, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)] remove
            {
                this._onDisconnect = (Action) Delegate.Remove(this._onDisconnect, value);
            }
        }

        public event Action OnJoinRoom
        {
            [MethodImpl(MethodImplOptions.Synchronized)] add
            {
                this._onJoinRoom = (Action) Delegate.Combine(this._onJoinRoom, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)] remove
            {
                this._onJoinRoom = (Action) Delegate.Remove(this._onJoinRoom, value);
            }
        }

        public event Action<BasePlayer> OnPlayerJoined
        {
            [MethodImpl(MethodImplOptions.Synchronized)] add
            {
                this._onPlayerJoined = (Action<BasePlayer>) Delegate.Combine(this._onPlayerJoined, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)] remove
            {
                this._onPlayerJoined = (Action<BasePlayer>) Delegate.Remove(this._onPlayerJoined, value);
            }
        }

        public event Action<BasePlayer> OnPlayerLeave
        {
            [MethodImpl(MethodImplOptions.Synchronized)] add
            {
                this._onPlayerLeave = (Action<BasePlayer>) Delegate.Combine(this._onPlayerLeave, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)] remove
            {
                this._onPlayerLeave = (Action<BasePlayer>) Delegate.Remove(this._onPlayerLeave, value);
            }
        }

        /// <summary>
        /// UDP transport. Both callbacks are hooked here, so the base client reports state changes
        /// and operation responses to this instance from the first connect onward.
        /// </summary>
        public Client() : base(ConnectionProtocol.Udp)
        {
            this.BotController = new BotController(this);
            base.AppId = "YOUR_PHOTON_APP_ID";
            base.OnStateChangeAction = new Action<ClientState>(this.OnStateChanged);
            base.OnOpResponseAction = new Action<OperationResponse>(this.OnResponse);
        }

        /// <summary>
        /// Asks every client to create an NPC of type T. T must be a concrete NpcPlayer subclass
        /// with a (Client, string, int) constructor, or receivers log a warning and skip it.
        /// </summary>
        public void AddNpc<T>(string nickname, Hashtable startProps = null)
        {
            // The new ID is one below the smallest actor number in the room, capped at -1, so NPC
            // IDs are always negative and never reuse a taken one. Keys {1, 2, 5} give min(-1, 0)
            // = -1; keys {-3, 1} give -4; an empty room gives FirstOrDefault 0, so -1.
            Hashtable hashtable = new Hashtable {
                { (byte) 1, Mathf.Min(-1, base.CurrentRoom.Players.Keys.OrderBy<int, int>(k => k).FirstOrDefault<int>() - 1) },
                { (byte) 2, nickname },
                { (byte) 3, typeof(T).FullName },
                { (byte) 4, startProps }
            };
            this.SendRaiseEvent(EventCodes.NpcJoin, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, null);
        }

        /// <summary>
        /// CallOnDisconnect and CallOnJoinRoom raise the events for derived classes and do nothing
        /// when no handler is attached.
        /// </summary>
        protected void CallOnDisconnect()
        {
            if (this._onDisconnect != null)
            {
                this._onDisconnect();
            }
        }

        protected void CallOnJoinRoom()
        {
            if (this._onJoinRoom != null)
            {
                this._onJoinRoom();
            }
        }

        /// <summary>
        /// Picks the room subclass from the "GameType" custom room property. That property must be
        /// present and hold a boxed int, or the cast throws. Unlisted game types get a plain
        /// GameRoom.
        /// </summary>
        protected internal override Room CreateRoom(string roomName, RoomOptions opt)
        {
            switch (((GameRoom.GameTypeEnum) ((int) opt.CustomRoomProperties["GameType"])))
            {
                case GameRoom.GameTypeEnum.TeamDeathmatch:
                    return new TDMRoom(roomName, opt);

                case GameRoom.GameTypeEnum.Conquest:
                    return new ConquestRoom(roomName, opt);

                case GameRoom.GameTypeEnum.Collect:
                    return new CollectRoom(roomName, opt);
            }
            return new GameRoom(roomName, opt);
        }

        /// <summary>
        /// The local actor always becomes a LocalPlayer built without the given name, number or
        /// properties; every other actor becomes a RemotePlayer carrying them.
        /// </summary>
        protected internal override ExitGames.Client.Photon.LoadBalancing.Player CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
        {
            if (isLocal)
            {
                return new LocalPlayer();
            }
            return new RemotePlayer(actorName, actorNumber, actorProperties);
        }

        /// <summary>
        /// Single exit point for all outgoing events. It tags the payload with the subject NPC and
        /// the loop flag, then either handles the event locally, sends it, or does both.
        /// </summary>
        private void SendRaiseEvent(byte eventCode, Hashtable evData, bool reliable, ReceiverGroup receivers, byte sequenceChannel = 0, EventCaching caching = EventCaching.DoNotCache, NpcPlayer subject = null)
        {
            // Read once so the loop flag written into the payload and the local-dispatch choice
            // below always agree.
            bool isLocalLoopOn = this.IsLocalLoopOn;
            RaiseEventOptions options = new RaiseEventOptions {
                Receivers = receivers,
                CachingOption = caching,
                SequenceChannel = sequenceChannel
            };
            // Marks the event as acting for an NPC. The ID is narrowed to a short, so NPC IDs must
            // stay within short range; the receiver reads it back as a short.
            if (subject != null)
            {
                evData[EventCodes.SubjectId] = (short) subject.ID;
            }
            // The flag tells OnEvent that this client already handled its own echo of the event,
            // so it must not handle it twice.
            if (isLocalLoopOn)
            {
                evData[EventCodes.LoopedPacketFlag] = (byte) 1;
            }
            // Offline, nothing goes to the server: the event is applied only locally, attributed
            // to the NPC subject when there is one, otherwise to the local player.
            if (Main.Instance.IsOfflineMode)
            {
                this.OnEventCustomLocal(eventCode, (subject != null) ? ((BasePlayer) subject) : ((BasePlayer) this.LocalPlayer), evData);
            }
            else
            {
                // With local loop on, the sender applies the event at once instead of waiting for
                // the server echo. It still sends, because ReceiverGroup.All also delivers it to
                // others.
                if (isLocalLoopOn)
                {
                    this.OnEventCustomLocal(eventCode, (subject != null) ? ((BasePlayer) subject) : ((BasePlayer) this.LocalPlayer), evData);
                }
                base.loadBalancingPeer.OpRaiseEvent(eventCode, evData, reliable, options);
            }
        }

        /// <summary>
        /// Bots are stepped only while a game is running, and before the base Service dispatches
        /// queued network traffic.
        /// </summary>
        public override void Service(float delta)
        {
            if ((this.CurrentRoom != null) && (this.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started))
            {
                this.BotController.Service();
            }
            base.Service(delta);
        }

        /// <summary>
        /// Payload keys 1 and 2 are read back in the BonusSpawn branch of OnEventCustomLocal; the
        /// bonus type must fit in a byte.
        /// </summary>
        public void SendBonusSpawn(GameRoom.BonusTypeEnum bonusType, Vector2 position)
        {
            Hashtable hashtable = new Hashtable {
                { (byte) 1, (byte) bonusType },
                { (byte) 2, position }
            };
            this.SendRaiseEvent(EventCodes.BonusSpawn, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, null);
        }

        /// <summary>
        /// Sent for the victim: the local player, or the NPC given as subject. Killer 0 means no
        /// killer. Null assisters are dropped before their IDs are packed into an int array.
        /// </summary>
        public void SendDie(DeathInfo info, NpcPlayer subject = null)
        {
            Hashtable hashtable = new Hashtable {
                { (byte) 1, (info.Killer == null) ? 0 : info.Killer.ID },
                { (byte) 2, (from a in info.Assisters.Where<BasePlayer>(o => (o != null)) select a.ID).ToArray<int>() },
                { (byte) 3, (byte) info.DamageType },
                { (byte) 4, info.Direction },
                { (byte) 5, (byte) info.BodyPart },
                { (byte) 6, info.StuffWeaponId }
            };
            this.SendRaiseEvent(EventCodes.Die, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, subject);
        }

        /// <summary>
        /// Repeats an existing NPC's ID, name, concrete type name and properties so that receivers
        /// build a matching NpcPlayer through the NpcJoin path.
        /// </summary>
        public void SendNpc(BasePlayer receiver, NpcPlayer player)
        {
            Hashtable hashtable = new Hashtable {
                { (byte) 1, player.ID },
                { (byte) 2, player.NickName },
                { (byte) 3, player.GetType().FullName },
                { (byte) 4, player.CustomProperties }
            };
            this.SendRaiseEvent(EventCodes.NpcJoin, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, null);
        }

        /// <summary>
        /// Same payload as SendNpc under a different code. Receivers apply only keys 1 and 4, and
        /// only when the NPC already exists.
        /// </summary>
        public void SendNpcCustomProperties(NpcPlayer player)
        {
            Hashtable hashtable = new Hashtable {
                { (byte) 1, player.ID },
                { (byte) 2, player.NickName },
                { (byte) 3, player.GetType().FullName },
                { (byte) 4, player.CustomProperties }
            };
            this.SendRaiseEvent(EventCodes.NpcCustomProperties, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, null);
        }

        /// <summary>
        /// Movement is sent unreliably on sequence channel 1, so frequent position updates are kept
        /// apart from the reliable events on channel 0. A pending shot rides along in keys 5 to 8.
        /// </summary>
        public void SendPosition(Vector2 position, Vector2 inputVector, Vector2 fireVector, bool isGrenadeInHand, ShootInfo shootToSend, NpcPlayer subject = null)
        {
            Hashtable hashtable = new Hashtable {
                { (byte) 1, position },
                { (byte) 2, inputVector },
                { (byte) 3, fireVector },
                { (byte) 4, isGrenadeInHand }
            };
            // Key 5 is the marker the receiver checks for; keys 6 to 8 must be written with it, or
            // the receiver's casts fail.
            if (shootToSend != null)
            {
                hashtable[(byte) 5] = shootToSend.Position;
                hashtable[(byte) 6] = shootToSend.Direction;
                hashtable[(byte) 7] = (byte) shootToSend.WeaponSlot;
                hashtable[(byte) 8] = shootToSend.DamageMod;
                shootToSend = null;
            }
            this.SendRaiseEvent(EventCodes.Move, hashtable, false, ReceiverGroup.All, 1, EventCaching.DoNotCache, subject);
        }

        /// <summary>
        /// The respawn position is a Vector3 and the weapon table is passed through untouched to
        /// OnRespawn on each receiver.
        /// </summary>
        public void SendRespawn(Vector3 pos, Hashtable weapons, NpcPlayer subject = null)
        {
            Hashtable hashtable = new Hashtable {
                { (byte) 1, pos },
                { (byte) 2, weapons }
            };
            this.SendRaiseEvent(EventCodes.Respawn, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, subject);
        }

        /// <summary>
        /// Standalone reliable shot. The ShootInfo's own Subject decides whether it is attributed
        /// to an NPC.
        /// </summary>
        public void SendShoot(ShootInfo info)
        {
            Hashtable hashtable = new Hashtable {
                { (byte) 1, info.Position },
                { (byte) 2, info.Direction },
                { (byte) 3, (byte) info.WeaponSlot },
                { (byte) 4, info.DamageMod }
            };
            this.SendRaiseEvent(EventCodes.Shoot, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, info.Subject);
        }

        /// <summary>
        /// Carries only an int ID, which receivers pass to Level.Instance.SpecialEvent when a level
        /// exists.
        /// </summary>
        public void SendSpecialEvent(int id)
        {
            Hashtable hashtable = new Hashtable { 
                { (byte) 1, id }
            };
            this.SendRaiseEvent(EventCodes.SpecialEvent, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, null);
        }

        /// <summary>
        /// Reconnects to the master server of the current cloud region and returns whether the base
        /// client started the connection.
        /// </summary>
        public bool ReconnectLobby()
        {
            bool connecting = base.ConnectToRegionMaster(base.CloudRegion);
            Debug.LogWarning("ReconnectLobby " + connecting);
            return connecting;
        }

        /// <summary>
        /// A null player sends nothing. Otherwise every client, this one included, removes the NPC
        /// once the event is handled.
        /// </summary>
        public void RemoveNpc(NpcPlayer player)
        {
            if (player != null)
            {
                Hashtable hashtable = new Hashtable { 
                    { (byte) 1, player.ID }
                };
                this.SendRaiseEvent(EventCodes.NpcLeave, hashtable, true, ReceiverGroup.All, 0, EventCaching.DoNotCache, null);
            }
        }

        /// <summary>
        /// Entry point for every incoming event. It works out who sent it and whom it concerns,
        /// lets the base client process it, then dispatches to the game handlers.
        /// </summary>
        public override void OnEvent(ExitGames.Client.Photon.EventData photonEvent)
        {
            // The sender's actor number is read from parameter 0xfe. Without it, senderId stays 0
            // and the lookup below finds nobody.
            int senderId = 0;
            if (photonEvent.Parameters.ContainsKey(0xfe))
            {
                senderId = (int) photonEvent[0xfe];
            }
            // int.MinValue is never a player ID, so subjectPlayer stays null unless the payload
            // names a subject.
            int subjectId = int.MinValue;
            if (photonEvent.Parameters.ContainsKey(0xf5))
            {
                Hashtable table = photonEvent.Parameters[0xf5] as Hashtable;
                if (table.ContainsKey(EventCodes.SubjectId))
                {
                    subjectId = (short) table[EventCodes.SubjectId];
                }
            }
            // The sender is looked up both before and after base.OnEvent, so an actor the base
            // handling removes or adds is still found.
            BasePlayer senderPlayer = null;
            BasePlayer subjectPlayer = null;
            if (base.CurrentRoom != null)
            {
                senderPlayer = base.CurrentRoom.GetPlayer(senderId) as BasePlayer;
            }
            base.OnEvent(photonEvent);
            // The retry catches an actor the base handling has only just stored.
            if (base.CurrentRoom != null)
            {
                if (senderPlayer == null)
                {
                    senderPlayer = base.CurrentRoom.GetPlayer(senderId) as BasePlayer;
                }
                subjectPlayer = base.CurrentRoom.GetPlayer(subjectId) as BasePlayer;
            }
            // Events whose sender is not a known BasePlayer are dropped after the base handling.
            if (senderPlayer != null)
            {
                Hashtable eventData = new Hashtable();
                if (photonEvent.Parameters.ContainsKey(0xf5))
                {
                    eventData = photonEvent.Parameters[0xf5] as Hashtable;
                }
                this.OnEventCustom(photonEvent.Code, senderPlayer, eventData);
                // Local dispatch is skipped only for this client's own looped events, which
                // SendRaiseEvent already applied when sending.
                if (!senderPlayer.IsLocal || !eventData.ContainsKey(EventCodes.LoopedPacketFlag) || (((byte) eventData[EventCodes.LoopedPacketFlag]) != 1))
                {
                    // A subject overrides the sender only when the master client sent the event.
                    // That lets the master act for NPCs, while any other client's subject tag is
                    // ignored.
                    this.OnEventCustomLocal(photonEvent.Code, ((subjectPlayer != null) && (senderPlayer != null) && senderPlayer.IsMasterClient) ? subjectPlayer : senderPlayer, eventData);
                }
            }
        }

        /// <summary>
        /// Handles membership events on the event codes 0xff and 0xfe. These compare event codes
        /// and are separate from the payload keys of the same values in EventCodes.
        /// </summary>
        public void OnEventCustom(byte eventCode, BasePlayer senderPlayer, Hashtable data)
        {
            // The joining player is told first, then OnPlayerJoinedInternal raises OnPlayerJoined
            // and, on the master client, resends the NPC list.
            if (eventCode == 0xff)
            {
                senderPlayer.OnJoinRoom();
                this.OnPlayerJoinedInternal(senderPlayer);
            }
            if (eventCode == 0xfe)
            {
                senderPlayer.OnLeaveRoom();
                if (this._onPlayerLeave != null)
                {
                    this._onPlayerLeave(senderPlayer);
                }
            }
        }

        /// <summary>
        /// Applies gameplay events to player objects. Outside a started game every event is
        /// ignored. The three NPC checks run independently, followed by one chain of gameplay codes
        /// where only the matching branch acts.
        /// </summary>
        public void OnEventCustomLocal(byte eventCode, BasePlayer senderPlayer, Hashtable data)
        {
            if ((this.CurrentRoom != null) && (this.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started))
            {
                // Only the master client may create NPCs.
                if ((eventCode == EventCodes.NpcJoin) && senderPlayer.IsMasterClient)
                {
                    int npcId = (int) data[(byte) 1];
                    string nickname = (string) data[(byte) 2];
                    string typeFullName = (string) data[(byte) 3];
                    Hashtable customProperties = (Hashtable) data[(byte) 4];
                    ExitGames.Client.Photon.LoadBalancing.Player player = base.CurrentRoom.GetPlayer(npcId);
                    // An NPC whose ID is already taken is not created a second time.
                    if (player != null)
                    {
                        Debug.LogWarningFormat("Try to add NPC with existing ID:{0}, name: {1}, class: {2}", new object[] { npcId, nickname, typeFullName });
                    }
                    else
                    {
                        // Type.GetType with only a full name resolves types in the calling
                        // assembly or the core library. The type must also be concrete and derive
                        // from NpcPlayer.
                        Type type = Type.GetType(typeFullName);
                        if ((type == null) || type.IsAbstract || !typeof(NpcPlayer).IsAssignableFrom(type))
                        {
                            Debug.LogWarningFormat("Try to add NPC with unknown class: {2}, ID:{0}, name: {1}", new object[] { npcId, nickname, typeFullName });
                        }
                        else
                        {
                            // The constructor gets this client, the nickname and the ID, in that
                            // order. Properties are cached before OnJoinRoom, so the NPC sees them
                            // when it joins.
                            NpcPlayer npc = Activator.CreateInstance(type, new object[] { this, nickname, npcId }) as NpcPlayer;
                            npc.CacheProperties(customProperties);
                            npc.OnJoinRoom();
                            // Stored in the room before the joined event fires, so handlers can
                            // already find the NPC through GetPlayer.
                            base.CurrentRoom.StorePlayer(npc);
                            if (this._onPlayerJoined != null)
                            {
                                this._onPlayerJoined(npc);
                            }
                        }
                    }
                }
                // Updates properties only on an existing actor; an unknown ID logs a warning and
                // stops all further handling of this event.
                if ((eventCode == EventCodes.NpcCustomProperties) && senderPlayer.IsMasterClient)
                {
                    int npcId = (int) data[(byte) 1];
                    Hashtable customProperties = (Hashtable) data[(byte) 4];
                    ExitGames.Client.Photon.LoadBalancing.Player player = base.CurrentRoom.GetPlayer(npcId);
                    if (player != null)
                    {
                        player.CacheProperties(customProperties);
                    }
                    else
                    {
                        Debug.LogWarning("Try to NpcCustomProperties for NOT existing ID " + npcId);
                        return;
                    }
                }
                // Removed from the room first, then notified, and finally reported through
                // OnPlayerLeave; an unknown ID is ignored without a warning.
                if ((eventCode == EventCodes.NpcLeave) && senderPlayer.IsMasterClient)
                {
                    int npcId = (int) data[(byte) 1];
                    NpcPlayer npc = base.CurrentRoom.GetPlayer(npcId) as NpcPlayer;
                    if (npc != null)
                    {
                        base.CurrentRoom.RemovePlayer(npc);
                        npc.OnLeaveRoom();
                        if (this._onPlayerLeave != null)
                        {
                            this._onPlayerLeave(npc);
                        }
                    }
                }
                // The player gets its new position first. A shot carried in keys 5 to 8 is then
                // applied to the same player.
                if (eventCode == EventCodes.Move)
                {
                    Vector2 position = (Vector2) data[(byte) 1];
                    Vector2 inputVector = (Vector2) data[(byte) 2];
                    Vector2 fireVector = (Vector2) data[(byte) 3];
                    bool isGrenadeInHand = (bool) data[(byte) 4];
                    senderPlayer.OnNewPosition(position, inputVector, fireVector, isGrenadeInHand);
                    if (data.ContainsKey((byte) 5))
                    {
                        ShootInfo info = new ShootInfo {
                            Position = (Vector2) data[(byte) 5],
                            Direction = (Vector2) data[(byte) 6],
                            WeaponSlot = (WeaponSlotEnum) ((byte) data[(byte) 7]),
                            DamageMod = (float) data[(byte) 8]
                        };
                        senderPlayer.OnShoot(info);
                    }
                }
                else
                {
                    // Payload key order must match SendShoot: position, direction, weapon slot
                    // byte and float damage modifier.
                    if (eventCode == EventCodes.Shoot)
                    {
                        ShootInfo shootInfo = new ShootInfo {
                            Position = (Vector2) data[(byte) 1],
                            Direction = (Vector2) data[(byte) 2],
                            WeaponSlot = (WeaponSlotEnum) ((byte) data[(byte) 3]),
                            DamageMod = (float) data[(byte) 4]
                        };
                        senderPlayer.OnShoot(shootInfo);
                        return;
                    }
                    if (eventCode == EventCodes.SpecialEvent)
                    {
                        int eventId = (int) data[(byte) 1];
                        if (Level.Instance != null)
                        {
                            Level.Instance.SpecialEvent(eventId);
                        }
                        return;
                    }
                    // The player the event is attributed to is the victim; killer and assisters
                    // are resolved from IDs in the current room.
                    if (eventCode == EventCodes.Die)
                    {
                        int killerId = (int) data[(byte) 1];
                        int[] assisters = (int[]) data[(byte) 2];
                        DamageTypeEnum damageType = (DamageTypeEnum) ((byte) data[(byte) 3]);
                        Vector3 direction = (Vector3) data[(byte) 4];
                        BodyPartEnum bodyPart = (BodyPartEnum) ((byte) data[(byte) 5]);
                        int stuffWeaponId = (int) data[(byte) 6];
                        // Victim is set with an 'as' cast, so it is null when the victim is not a
                        // GamePlayer.
                        DeathInfo deathInfo = new DeathInfo {
                            StuffWeaponId = stuffWeaponId,
                            Victim = senderPlayer as GamePlayer,
                            Killer = base.CurrentRoom.GetPlayer(killerId) as BasePlayer
                        };
                        List<BasePlayer> list = new List<BasePlayer>();
                        // Duplicate assister IDs are collapsed and IDs no longer in the room are
                        // skipped.
                        foreach (int assisterId in assisters.Distinct<int>())
                        {
                            BasePlayer assister = base.CurrentRoom.GetPlayer(assisterId) as BasePlayer;
                            if (assister != null)
                            {
                                list.Add(assister);
                            }
                        }
                        deathInfo.Assisters = list;
                        deathInfo.DamageType = damageType;
                        deathInfo.BodyPart = bodyPart;
                        deathInfo.Direction = direction;
                        // Self-kills do not count as kills. The killer is notified before the
                        // victim's OnDie.
                        if ((deathInfo.Killer != null) && (senderPlayer != deathInfo.Killer))
                        {
                            deathInfo.Killer.OnKill(deathInfo);
                        }
                        senderPlayer.OnDie(deathInfo);
                        // A killer who is also listed as an assister gets only the kill, not an
                        // assist as well.
                        foreach (BasePlayer assister in deathInfo.Assisters)
                        {
                            if (assister != deathInfo.Killer)
                            {
                                assister.OnAssist(deathInfo);
                            }
                        }
                        return;
                    }
                    if (eventCode == EventCodes.Respawn)
                    {
                        Vector3 respawnPosition = (Vector3) data[(byte) 1];
                        Hashtable weapons = (Hashtable) data[(byte) 2];
                        senderPlayer.OnRespawn(respawnPosition, weapons);
                        return;
                    }
                    // The bonus type arrives as a byte and is cast back to BonusTypeEnum before
                    // the room spawns it.
                    if (eventCode == EventCodes.BonusSpawn)
                    {
                        GameRoom.BonusTypeEnum bonus = (GameRoom.BonusTypeEnum) ((byte) data[(byte) 1]);
                        Vector2 pos = (Vector2) data[(byte) 2];
                        this.CurrentRoom.OnBonusSpawn(bonus, pos);
                    }
                }
            }
        }

        /// <summary>
        /// Raises OnPlayerJoined for the newcomer. If this client is the master, it resends every
        /// NPC in the room so the newcomer can build them.
        /// </summary>
        protected void OnPlayerJoinedInternal(BasePlayer player)
        {
            if (this._onPlayerJoined != null)
            {
                this._onPlayerJoined(player);
            }
            if (base.LocalPlayer.IsMasterClient)
            {
                foreach (NpcPlayer npc in Main.Instance.PhotonClient.CurrentRoom.Players.Where<KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player>>(p => p.Value is NpcPlayer).Select<KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player>, ExitGames.Client.Photon.LoadBalancing.Player>(p => p.Value))
                {
                    Main.Instance.PhotonClient.SendNpc(player, npc);
                }
            }
        }

        /// <summary>
        /// The response whose operation code is 0xdc sets IsServersRecived; the flag is never
        /// cleared here.
        /// </summary>
        protected void OnResponse(OperationResponse operationResponse)
        {
            if (operationResponse.OperationCode == 0xdc)
            {
                this.IsServersRecived = true;
            }
        }

        /// <summary>
        /// Turns client state changes into the public events. States not listed are ignored.
        /// </summary>
        protected void OnStateChanged(ClientState clientState)
        {
            switch (clientState)
            {
                case ClientState.Disconnected:
                    Debug.LogFormat("Photon has disconnected in state {0}", new object[] { Main.Instance.StateMachine.StateName });
                    if (this._onDisconnect != null)
                    {
                        this._onDisconnect();
                    }
                    return;

                case ClientState.ConnectedToNameServer:
                    // The region list is requested only when no cloud region is set yet.
                    if (string.IsNullOrEmpty(base.CloudRegion))
                    {
                        base.OpGetRegions();
                    }
                    return;

                case ClientState.ConnectedToGameserver:
                    return;

                case ClientState.Joined:
                    if (this._onJoinRoom != null)
                    {
                        this._onJoinRoom();
                    }
                    return;

                case ClientState.ConnectedToMaster:
                    return;
            }
        }

        /// <summary>
        /// The room resets its per-game state before the base client finishes entering it.
        /// </summary>
        protected override void OnEnterGameroom()
        {
            this.CurrentRoom.OnNewGame();
            base.OnEnterGameroom();
        }

        /// <summary>
        /// True only when local looping is enabled, a room exists and no RemotePlayer is in it,
        /// meaning the room holds only this client and its NPCs.
        /// </summary>
        public bool IsLocalLoopOn
        {
            get
            {
                return ((Options.LocalLoop && (this.CurrentRoom != null)) && !this.CurrentRoom.Players.Any<KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player>>(delegate (KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player> p) {
                    return p.Value is RemotePlayer;
                }));
            }
        }

        /// <summary>
        /// Typed view of the base room. The cast relies on CreateRoom, which only ever builds
        /// GameRoom instances.
        /// </summary>
        public GameRoom CurrentRoom
        {
            get
            {
                return (GameRoom) base.CurrentRoom;
            }
            set
            {
                base.CurrentRoom = value;
            }
        }

        public BotController BotController { get; private set; }

        /// <summary>
        /// Set by OnResponse; never reset by this class.
        /// </summary>
        public bool IsServersRecived { get; set; }

        public LocalPlayer LocalPlayer
        {
            get
            {
                return (LocalPlayer) base.LocalPlayer;
            }
        }

        /// <summary>
        /// Returns a fresh list on every read, so changing it does not change the room. It requires
        /// a current room, and every actor must be a BasePlayer.
        /// </summary>
        public List<BasePlayer> Players
        {
            get
            {
                return (from p in base.CurrentRoom.Players.Values select (BasePlayer) p).ToList<BasePlayer>();
            }
        }

        /// <summary>
        /// Event codes for raised events, except LoopedPacketFlag and SubjectId, which are keys
        /// inside the event payload table and must not clash with the numbered data keys.
        /// </summary>
        public static class EventCodes
        {
            public const byte BonusSpawn = 4;
            public const byte DamageInflicted = 6;
            public const byte Die = 3;
            public const byte LoopedPacketFlag = 0xfe;
            public const byte Move = 1;
            public const byte NpcCustomProperties = 11;
            public const byte NpcJoin = 9;
            public const byte NpcLeave = 10;
            public const byte Respawn = 5;
            public const byte Shoot = 2;
            public const byte SpecialEvent = 8;
            public const byte SubjectId = 0xff;
        }

        public static class ReportCodes
        {
            public const byte SpeedHack = 1;
        }
    }
}
