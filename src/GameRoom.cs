/*
 * Runs one match room on the client: Service is called every frame, drives the room's timers, ends
 * the match when the clock runs out, ticks the level and players, and has the master client close
 * the room to newcomers. The match starts in OnNewGame, which reads the end time from room
 * properties and loads the level prefab. Bonus spawns are timed locally on every client but only
 * the master sends them; OnBonusSpawn then instantiates them under the level object.
 * GetCombatStats gathers the end-of-match table, with FillScore as the hook subclasses override to
 * compute realScore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace DalriVex.FlatArmy
{
    public class GameRoom : Room
    {
        /// <summary>
        /// Absolute UTC moment the match ends; TimeLeft is measured against it.
        /// </summary>
        private DateTime endTimeProp;

        //----------- PROPS ----------
        protected Dictionary<string, int> bonusesIndexes;
        /// <summary>
        /// Root of the instantiated level; LoadLevel replaces it, and spawned bonuses are parented
        /// under it.
        /// </summary>
        private GameObject levelGameObject;

        //----------- LOCAL ----------
        protected TimersManager timer;

        protected internal GameRoom(string roomName, RoomOptions options) : base(roomName, options)
        {
            // Starting in AwaitingStart is what lets OnNewGame proceed; it ignores any other
            // status.
            GameStatus = GameStatusEnum.AwaitingStart;
            Bonuses = new List<MapPickupBonus>();
            bonusesIndexes = new Dictionary<string, int>();
            timer = new TimersManager(this);
        }

        public Client Client
        {
            get { return LoadBalancingClient as Client; }
        }

        public LocalPlayer GameLocalPlayer
        {
            get { return (Client.LocalPlayer); }
        }

        public List<GamePlayer> GamePlayers
        {
            // Keeps only players that are GamePlayer instances.
            get { return (Client.Players.Where(o => o is GamePlayer).Cast<GamePlayer>()).ToList(); }
        }

        public float TimeLeft
        {
            // The number of seconds left until EndTime; it goes negative after the match ends.
            get { return (float) (EndTime - DateTime.UtcNow).TotalSeconds; }
        }

        public GameStatusEnum GameStatus { get; private set; }

        public DateTime EndTime
        {
            get { return endTimeProp; }
            set { endTimeProp = value; }
        }

        public float Elo
        {
            get { return GetCustomProperty<float>("Elo", 0); }
        }

        public GameTypeEnum GameType
        {
            get { return (GameTypeEnum) GetCustomProperty<int>("GameType", 0); }
        }

        public int AvgLevel
        {
            get
            {
                // Falls back to level 1 when there are no players, or none with custom properties.
                if (Players == null || Players.Count == 0)
                {
                    return 1;
                }
                IEnumerable<int> levels =
                    Players.Where(p => p.Value != null && (p.Value is RemotePlayer || p.Value is LocalPlayer))
                        .Where(p => !(p.Value.CustomProperties == null))
                        .Select(p => p.Value.CustomProperties["LVL"] != null ? (int) p.Value.CustomProperties["LVL"] : 1);
                if (levels.Count() == 0)
                    return 1;
                // The mean is rounded to the nearest int, e.g. levels 3, 4 and 4 average 3.67 and
                // give 4.
                return Mathf.RoundToInt((float) levels.Average());
            }
        }



        public Map Map { get; protected set; }

        public List<MapPickupBonus> Bonuses { get; set; }

        public string GetHashedName()
        {
            // Appends the room's Hash property to the name, using 0 when it is absent, e.g.
            // "room-0".
            return string.Format("{0}-{1}", Name, (GetCustomProperty<int>("Hash", 0)));
        }

        public override void Service(float delta)
        {
            // Timers tick in every status, before the match checks.
            timer.Service();
            if (GameStatus == GameStatusEnum.Started)
            {
                // Once the clock reaches zero OnEndGame switches the status to End, so this branch
                // stops running on later frames.
                if (TimeLeft <= 0)
                {
                    OnEndGame();
                }

                if (Level.Instance != null)
                {
                    Level.Instance.Service();
                }
                UpdateBonuses();
            }

            // Players keep updating until the match ends; players with an empty nickname are
            // skipped.
            if (GameStatus != GameStatusEnum.End)
            {
                foreach (Player p in Players.Values)
                {
                    if (string.IsNullOrEmpty(p.NickName))
                        continue;
                    (p as GamePlayer).Service(delta);
                }
            }

            //close room
            if (LoadBalancingClient.LocalPlayer.IsMasterClient && GetCustomProperty<bool>("Opened", false) &&
                TimeLeft < Options.LevelDuration - ServerSettings.LockRoomTime)
            {
                Debug.LogWarning("ROOM CLOSED");
                SetCustomProperty("Opened", false);
            }
        }


        protected virtual void UpdateBonuses()
        {
            // No bonuses are spawned while the tutorial is waiting for registration.
            if (CharacterData.Instance.TutorialNeedRegistration) return;
            SpawnBonuses();
            SpawnBigBonuses();
        }

        /// <summary>
        /// The first call for a key only records the current bucket, so nothing spawns until the
        /// countdown crosses into the next lower bucket.
        /// </summary>
        protected void SpawnItem(BonusTypeEnum type, string key, int interval)
        {
            // TimeLeft is the time remaining until EndTime, so t counts down; a new bucket
            // begins every interval seconds, e.g. with 95 s left and interval 30, t is 3, and it
            // becomes 2 once 89 s are left.
            int t = (int) TimeLeft/interval;
            // Records the starting bucket for this key.
            if (!bonusesIndexes.ContainsKey(key))
            {
                bonusesIndexes.Add(key, t);
            }

            //item ready to go
            if (bonusesIndexes[key] > t)
            {
                Node n = GetBonusSpawnNode();

                // If no free spawn node exists, the bucket is left unchanged, so the spawn is
                // retried on the next frame.
                if (n != null)
                {
                    // Every client advances its bucket, so all clients keep the same schedule even
                    // though only the master sends the spawn.
                    bonusesIndexes[key] = t;
                    if (LoadBalancingClient.LocalPlayer.IsMasterClient)
                        (LoadBalancingClient as Client).SendBonusSpawn(type, n.Position);
                }
            }
        }

        public void SpawnBonuses()
        {
            // Random.Range with int bounds excludes the upper bound, so this picks Medkit or
            // Grenades.
            BonusTypeEnum type = (BonusTypeEnum) UnityEngine.Random.Range(0, 2);
            SpawnItem(type, "bonus_spawn_time", Constants.BonusSpawnInterval);
        }

        public void SpawnBigBonuses()
        {
            // Picks Berserk or Regeneration.
            BonusTypeEnum type = (BonusTypeEnum) UnityEngine.Random.Range(2, 4);
            SpawnItem(type, "big_bonus_spawn_time", Constants.BigBonusSpawnInterval);
        }

        protected Node GetBonusSpawnNode()
        {
            // Unity's null check on components also drops bonuses whose objects were destroyed, so
            // picked-up bonuses stop blocking nodes.
            IEnumerable<MapPickupBonus> bonuses = Bonuses.Where(o => o != null);
            // Chooses a random bonus waypoint that is more than 1 unit away from every live bonus,
            // or null when none qualifies.
            return
                Map.WayPoints.Where(w => w.isBonus && bonuses.All(b => Vector3.Distance(b.transform.position, w.Position) > 1))
                    .OrderBy(w => UnityEngine.Random.value)
                    .FirstOrDefault();
        }


        public object GetCustomProperty(string key, object def = null)
        {
            if (CustomProperties.ContainsKey(key))
            {
                return CustomProperties[key];
            }
            return def;
        }

        /// <summary>
        /// Returns the stored value only when it is already of type T; a value of any other type is
        /// logged and the default is returned. No conversion is done, so an int stored under a
        /// float key yields the default.
        /// </summary>
        public T GetCustomProperty<T>(string key, T def = default(T))
        {
            if (CustomProperties.ContainsKey(key))
            {
                if (CustomProperties[key] is T)
                {
                    return (T) CustomProperties[key];
                }
                else
                {
                    Debug.Log("wrong cast type " + CustomProperties[key].GetType());
                }
                return def;
            }
            return def;
        }

        public void SetCustomProperty(string key, object value)
        {
            // Wraps a single key in a Photon Hashtable so it can go through SetCustomProperties.
            var p = new Hashtable();
            p.Add(key, value);
            SetCustomProperties(p);
        }

        public virtual EndGameStat GetCombatStats()
        {
            EndGameStat stat = new EndGameStat();
            stat.roomName = GetHashedName();
            stat.mapKey = Map.Key;
            stat.gameType = GameType;
            stat.isOfflineMode = Main.Instance.IsOfflineMode;
            stat.isMaster = LoadBalancingClient.LocalPlayer.IsMasterClient;
            // Kill, death and assist counters come from the Main client's local player, not from
            // this room's client.
            stat.kills = Main.Instance.PhotonClient.LocalPlayer.Kills;
            stat.killstreak = Main.Instance.PhotonClient.LocalPlayer.KillStreak;
            stat.headshots = Main.Instance.PhotonClient.LocalPlayer.Headshots;
            stat.deaths = Main.Instance.PhotonClient.LocalPlayer.Deaths;
            stat.assists = Main.Instance.PhotonClient.LocalPlayer.Assists;
            stat.roomElo = Elo;

            stat.players = new List<EndGamePlayerStat>();

            foreach (GamePlayer p in
                Players.Values.Where(p => !(p is TutorialBot && GameType == GameTypeEnum.Tutorial)).Where(o => o is GamePlayer))
            {
                EndGamePlayerStat s = p.GetStats();
                stat.players.Add(s);
                if (p.IsLocal)
                {
                    stat.localPlayer = s;
                }
            }

            // Must run before sorting, because the sort uses realScore.
            FillScore(stat);

            // Orders the table by realScore, then puts the local player's team first among equals,
            // then orders by raw score, and finally puts whoever reached their score earlier
            // first.
            stat.players =
                stat
                    .players.OrderByDescending(o => o.realScore)
                    .ThenByDescending(o => o.team == stat.localPlayer.team)
                    .ThenByDescending(o => o.score)
                    .ThenBy(o => o.scoreChangeTime).ToList();

            return stat;
        }

        /// <summary>
        /// The base rule makes realScore equal to score; game modes override this.
        /// </summary>
        protected virtual void FillScore(EndGameStat stat)
        {
            foreach (EndGamePlayerStat player in stat.players)
            {
                player.realScore = player.score;
            }
        }

        public void OnBonusSpawn(BonusTypeEnum type, Vector2 position)
        {
            // Spawn messages that arrive outside a running match are dropped.
            if (GameStatus != GameStatusEnum.Started) return;
            // spawn bonus

            var prefab = Resources.Load<GameObject>(string.Format("InGameBonuses/{0}", (byte) type));
            var go = UnityEngine.Object.Instantiate(prefab);
            go.transform.SetParent(levelGameObject.transform);
            // The bonus sits 0.2 units above the node position, in the level's local space.
            go.transform.localPosition = position + Vector2.up*0.2f;

            // Tracking the bonus here keeps GetBonusSpawnNode from using this node again while the
            // bonus exists.
            Bonuses.Add(go.GetComponent<MapPickupBonus>());
        }

        public void OnEndGame()
        {
            // Makes the call idempotent, so the level end and the reward state change happen once.
            if (GameStatus == GameStatusEnum.End) return;
            GameStatus = GameStatusEnum.End;
            Level.Instance.OnRoomEnd();
            Main.Instance.StateMachine.ChangeState("RewardState", this);
        }

        public void OnLeaveGame()
        {
            GameStatus = GameStatusEnum.Leaving;
        }

        public virtual void OnNewGame()
        {
            // Starts only from AwaitingStart, so a repeated start message does not reload the
            // level.
            if (GameStatus != GameStatusEnum.AwaitingStart) return;
            GameStatus = GameStatusEnum.Started;

            // The EndTime property holds DateTime ticks; the result is shifted by ServerDeltaTime
            // before TimeLeft compares it with the local UTC clock.
            EndTime = new DateTime(GetCustomProperty<long>("EndTime")) - WebClient.Instance.ServerDeltaTime;

            BulletPool.Init();
            EffectPool.Init();
            // Clears bonuses left over from any previous level.
            Bonuses = new List<MapPickupBonus>();

            try
            {
                LoadLevel();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // A level that fails to load ends the session by disconnecting the client.
                Client.Disconnect();
                // connection lost
            }
        }

        public virtual void LoadLevel()
        {
            // Removes the previous level instance, if there was one, before a new one is built.
            UnityEngine.Object.Destroy(levelGameObject);

            // A missing MapKey becomes a placeholder name, which then fails the map lookup below
            // with an exception.
            string mapKey = GetCustomProperty<string>("MapKey", "null_map_name");

            Map = StuffManager.Instance.Maps.FirstOrDefault(m => m.Key == mapKey);
            if (Map == null)
            {
                throw new Exception(string.Format("StuffManager dont have map: '{0}'", mapKey));
            }
            var prefab = Resources.Load(string.Format("Levels/_prefabs/{0}", mapKey)) as GameObject;
            if (prefab == null)
            {
                throw new Exception(string.Format("Level '{0}' prefab not found", mapKey));
            }
            // Instantiates the level at the world origin; InitMap hands it the map data, and
            // "on_level_loaded" is sent only after that.
            levelGameObject = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            levelGameObject.name = "Level_" + prefab.name;
            levelGameObject.GetComponent<Level>().InitMap(Map);
            Main.Send("on_level_loaded", this);
        }

        /// <summary>
        /// The numeric values are used in bonus prefab paths, and SpawnBonuses and SpawnBigBonuses
        /// choose among them by numeric range.
        /// </summary>
        public enum BonusTypeEnum : byte
        {
            Medkit = 0,
            Grenades = 1,
            Berserk = 2,
            Regeneration = 3,
            ClusterGrenade = 4,
            Collect = 255
        }

        public enum GameStatusEnum
        {
            AwaitingStart,
            Started,
            End,
            Leaving
        }

        public enum GameTypeEnum
        {
            // Can't rename it (photon saved value)
            Tutorial = -1,
            Deathmatch = 1,
            Collect = 2,
            TeamDeathmatch = 3,
            Conquest = 4
        }
    }
}
