/*
 * Drives an NPC fighter from the master client: Service ticks a state machine of eight states that
 * share this bot and its pathfinder, those states call CanShootNow and Shoot, and SendMove
 * publishes the pathfinder's position on a timer. DoRespawn equips a random primary weapon matched
 * to the room level, rebuilds hit points from balance health plus armor, and re-enables the bot
 * after a short delay. On the master, TakeDamage computes the bot's hit points and reports its
 * death, and pickup triggers heal, buff or rearm it. Scatter limits, grenade cooldown and
 * pathfinder tuning all scale with room Elo against ServerSettings.BotEloLimit.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class CombatBot : NpcPlayer
    {
        /// <summary>
        /// Lower bound of shot scatter in degrees; each shot clamps scatter to at least this, and
        /// Service eases scatter back toward the same value 5.
        /// </summary>
        const float minAccuracy = 5f;
        protected FSM.StateMachine StateMachine;
        protected Pathfinder pathfinder;
        /// <summary>
        /// Players who have hit the bot since its last death; they are sent as assisters on death
        /// and cleared in OnDie.
        /// </summary>
        protected List<BasePlayer> damagersList = new List<BasePlayer>();
        /// <summary>
        /// Current spread in degrees, grown by each shot and eased back toward 5 on every Service
        /// tick.
        /// </summary>
        protected float shootingScatter;
        
        protected float roomElo;
        // fire data
        protected bool isMaster;

        /// <summary>
        /// Last firing time per slot. Primary and Melee both read and write the Primary entry, so
        /// they share one cooldown clock, while Grenade keeps its own.
        /// </summary>
        protected Dictionary<WeaponSlotEnum, float> shootTime = new Dictionary<WeaponSlotEnum, float>();
   
        public CombatBot(LoadBalancingClient client, string name, int actorID) : base(client, name, actorID, new Hashtable())
        {
            foreach (var ws in Helper.GetActualWeaponSlots())
            {
                // MinValue makes every slot ready at once.
                shootTime.Add(ws, float.MinValue);
            }
            // The grenade clock starts now, so the first grenade waits a full GrenadeCooldown
            // after construction.
            shootTime[WeaponSlotEnum.Grenade] = Time.time;
            roomElo = (client.CurrentRoom as GameRoom).Elo;
            // The second argument runs from 2.8 at Elo 0 to 4.4 at or above BotEloLimit; at half
            // the limit it is 4 × (0.7 + 0.5 × 0.4) = 3.6.
            pathfinder = new Pathfinder(((Client)client).CurrentRoom.Map, 4f * (0.7f + Mathf.Clamp(roomElo / ServerSettings.BotEloLimit, 0f, 1f) * 0.4f));

            StateMachine = new FSM.StateMachine();
            StateMachine.Add(new IdleState(pathfinder, this));
            StateMachine.Add(new MovingState(pathfinder, this));
            StateMachine.Add(new ChaseState(pathfinder, this));
            StateMachine.Add(new StayAndShootState(pathfinder, this));
            StateMachine.Add(new BonusState(pathfinder, this));
            StateMachine.Add(new DeadState(pathfinder, this));
            StateMachine.Add(new MeleeState(pathfinder, this));
            StateMachine.Add(new ConquestState(pathfinder, this));
            StateMachine.OnStateChange += StateChanged;
        }

        public float HitPoints { get; protected set; }
        public float MaxHitPoints { get; protected set; }
        public int Grenades { get; protected set; }
        public Vector2 LastShootingVector { get; set; }
        public bool Sit { get; set; }

        void StateChanged(string fromState, string toState, params object[] args)
        {
        }

        public override void OnJoinRoom()
        {
            base.OnJoinRoom();
            // Init runs before the Alive check; the avatar's weapons and ragdoll are touched only
            // if the bot joins alive.
            Init();
            if (Alive)
            {
                UpdateAvatarWeapons(null);
                AttachedAvatar.RagdollEnable(false, RagdollTypeEnum.Default);
            }
        }

        public override void OnDie(DeathInfo info)
        {
            // Emptied before the base death handling, so assists do not carry over into the next
            // life.
            damagersList.Clear();
            base.OnDie(info);
        }

        public override void OnLeaveRoom()
        {
            base.OnLeaveRoom();
            timersManager = null;
           SetCustomProperty(PropertyEnum.Alive, false);
        }

        public static ArmorItem MakeArmor(ArmorSlotEnum slot, float roomElo)
        {
            int level = Main.Instance.PhotonClient.CurrentRoom.AvgLevel;

            // Ordering by a fresh random value per item shuffles the candidates, so FirstOrDefault
            // returns a random armor for this slot whose level interval holds the room's average
            // level.
            var stuffArmor = StuffManager.Instance.Armors.Where(a=>a.LevelInterval.Contain(level) && a.Slot == slot).OrderBy(a => UnityEngine.Random.value).FirstOrDefault();
            if (stuffArmor == null)
            {
                Debug.LogErrorFormat("NO ARMOR FOR {0} and level {1}", slot, level);
                // The slot stays empty: an empty armor slot is skipped when the bot is dressed.
                return null;
            }
            // The third argument is rolled uniformly between 0.1 and 0.9.
            return new ArmorItem(stuffArmor.StuffId, level, UnityEngine.Random.Range(0.1f, 0.9f), 0);
        }

        public static WeaponItem MakeWeapon(WeaponSlotEnum slot, float roomElo)
        {
            int level = Main.Instance.PhotonClient.CurrentRoom.AvgLevel;

            var stuffWeapon = StuffManager.Instance.Weapons.Where(w => w.LevelInterval.Contain(level) && w.Slot == slot).OrderBy(a => UnityEngine.Random.value).FirstOrDefault();
            if (stuffWeapon == null)
            {
                Debug.LogErrorFormat("NO WEAPON FOR {0} and level {1}", slot, level);
                // The slot stays empty: the bot neither equips nor fires an empty weapon slot.
                return null;
            }

            // Negated rarity multiplier, later rounded to an int: a multiplier of 1.4 gives -1.4,
            // which Mathf.RoundToInt turns into -1.
            float rarityPenalty = -ServerSettings.RarityMultiplier[stuffWeapon.Rarity];

            // Three further stats are each rolled independently between 0.1 and 0.9.
            return new WeaponItem(stuffWeapon.StuffId, level, UnityEngine.Random.Range(0.1f, .9f), UnityEngine.Random.Range(.1f, .9f), UnityEngine.Random.Range(0.1f, .9f), Mathf.RoundToInt(rarityPenalty));
        }

        public virtual void DoRespawn()
        {
            Hashtable ht = new Hashtable();
            // Only the primary slot gets a new weapon on respawn; other slots keep whatever
            // property they already hold.
            ht.Add(PropertyEnum.Weapon(WeaponSlotEnum.Primary), MakeWeapon(WeaponSlotEnum.Primary, roomElo));
            SetCustomProperties(ht);

            int level = (RoomReference as GameRoom).AvgLevel;
            var balance = StuffManager.Instance.GetBalanceInfo(level);
            // Hit points start from the level's balance health and add every non-empty armor
            // piece. For example, 100 health with 20 and 30 armor gives 150, which also becomes
            // MaxHitPoints.
            HitPoints = balance.Health;
            foreach (var kv in Armors)
            {
                if (kv.Value != null)
                {
                    HitPoints += kv.Value.Armor;
                }
            }
            MaxHitPoints = HitPoints;
            Grenades = 2;
            var spawnPoint = GetRespawnPoint();
            // The pathfinder is reset to the spawn point before its Position is sent, so the
            // respawn message carries the spawn location.
            pathfinder.Init(spawnPoint);

            var weaponProps = new Hashtable();
            // Whatever value each weapon slot's property currently holds is forwarded with the
            // respawn.
            foreach (var ws in Helper.GetActualWeaponSlots())
            {
                var propkey = PropertyEnum.Weapon(ws);
                weaponProps.Add(propkey, GetCustomProperty<object>(propkey));
            }
            Main.Instance.PhotonClient.SendRespawn(pathfinder.Position, weaponProps, this);

            // Alive turns true only 0.2 s later, together with 1.5 s of invulnerability.
            // CanShootNow refuses both a dead and an invulnerable bot, so the bot holds fire for
            // about 1.7 s after respawn.
            timersManager.AddTask(0.2f, () =>
            {
                AddBodyEffect(BodyEffectEnum.Invulnerable, 1.5f);
                SetCustomProperty(PropertyEnum.Alive, true);
            });
        }

        public virtual void AddBodyEffect(BodyEffectEnum effect, float duration)
        {
            SetBodyEffectStatus(effect, true);
            // The task name includes the effect's integer value, so each effect gets its own
            // end-timer name; when that task runs, the flag is cleared again.
            timersManager.AddUniqueTask("end_body_effect_" + (int)effect, duration, () =>
            {
                SetBodyEffectStatus(effect, false);
            });
        }

        protected void SetBodyEffectStatus(BodyEffectEnum effect, bool status)
        {
            // Without an avatar nothing changes, neither the local flag nor the published
            // property.
            if (AttachedAvatar == null)
            {
                Debug.LogError("Trying set effect not in game. it cant't be applied.");
                return;
            }
            AttachedAvatar.SetBodyEffect(effect, status);
            // Publishes the avatar's whole set of combined effect flags as one int, not just this
            // effect.
            SetCustomProperty(PropertyEnum.BodyEffects, (int)AttachedAvatar.BodyEffects);
        }

        float GetAccuracyMax()
        {
            // Falls from 25 at Elo 0 to minAccuracy at or above BotEloLimit; at half the limit it
            // is 0.5 × 20 + 5 = 15.
            return (1 - Mathf.Clamp01(roomElo / ServerSettings.BotEloLimit)) * 20f + minAccuracy;
        }

        float GrenadeCooldown
        {
            get
            {
                // 30 seconds at Elo 0, 5 at or above the limit, and 17.5 at half the limit.
                return 5f + (1f - Mathf.Clamp01(roomElo / ServerSettings.BotEloLimit)) * 25f;
            }
        }

        public bool CanShootNow(WeaponSlotEnum slot)
        {
            // A missing weapon, a dead bot or active invulnerability each block firing before any
            // cooldown is checked.
            if (Weapons[slot] == null)
                return false;

            if (!Alive)
                return false;
            if (BodyEffects.HasFlag(BodyEffectEnum.Invulnerable))
                return false;

            switch (slot)
            {
                case WeaponSlotEnum.Primary: return Time.time > shootTime[WeaponSlotEnum.Primary] + Weapons[slot].Item.Cooldown * 1f;
                // Melee compares its own weapon's cooldown against the Primary timestamp, so a
                // recent primary shot also delays melee.
                case WeaponSlotEnum.Melee: return Time.time > shootTime[WeaponSlotEnum.Primary] + Weapons[slot].Item.Cooldown * 1f;
                // Grenades also need a remaining charge, which Shoot decrements.
                case WeaponSlotEnum.Grenade: return Time.time > shootTime[WeaponSlotEnum.Grenade] + GrenadeCooldown && Grenades > 0;
            }
            // Any other slot is never ready.
            return false;
        }

        public Vector2 GunBarrelPosition
        {
            get
            {
                // The barrel sits 0.9 above Position when standing and 0.45 when sitting.
                return Position + (Sit ? Vector2.up * 0.45f : Vector2.up * 0.9f);
            }
        }

        public virtual void Shoot(BasePlayer player, WeaponSlotEnum slot)
        {
            if (slot == WeaponSlotEnum.Grenade)
            {
                // A grenade spends a charge and restarts only the grenade clock; any other slot
                // restarts the shared Primary clock.
                Grenades--;
                shootTime[WeaponSlotEnum.Grenade] = Time.time;
            }
            else
            {
                shootTime[WeaponSlotEnum.Primary] = Time.time;
            }
            // attack
            shootingScatter = Mathf.Clamp(shootingScatter + Weapons[slot].Item.Cooldown * 10, minAccuracy, GetAccuracyMax());

            // Just before this, scatter grows by ten times the weapon cooldown and is clamped
            // between 5 and GetAccuracyMax; for example, a cooldown of 0.5 adds 5 degrees.
            // Launchers then halve the clamped value and hand grenades double it, so it can leave
            // that range for this shot.
            if (Weapons[slot].Item.StuffWeapon.DamageType  == DamageTypeEnum.Launcher)
            {
                shootingScatter /= 2;
            }
            if (Weapons[slot].Item.StuffWeapon.DamageType == DamageTypeEnum.HandGrenade)
            {
                shootingScatter *= 2;
            }

            // Aims at a point 0.1 below the target's position.
            Vector2 diff = ((player.Position + Vector2.down * 0.1f) - Position).normalized;
            // (Random.value - 0.5) × 2 lies in -1..1, giving an angle of up to ±scatter degrees
            // whose sine is added to the vertical part. With scatter 10 the offset is at most sin
            // 10° ≈ 0.17 before renormalising.
            diff += new Vector2(0, Mathf.Sin(Mathf.Deg2Rad * (UnityEngine.Random.value - .5f) * 2f * shootingScatter));
            diff.Normalize();

            // Stored so that SendMove reports this aim until Service eases it again.
            LastShootingVector = diff;
            ShootInfo info = new ShootInfo();
            info.Position = GunBarrelPosition;
            info.Direction = diff;
            info.WeaponSlot = slot;
            info.DamageMod = 1;
            info.Subject = this;
            Main.Instance.PhotonClient.SendShoot(info);
        }

        public override void OnKill(DeathInfo info)
        {
            base.OnKill(info);
            // First blood is set only while the room property is still false.
            if (!Main.Instance.PhotonClient.CurrentRoom.GetCustomProperty<bool>(PropertyEnum.FirstBlood, false))
            {
                Main.Instance.PhotonClient.CurrentRoom.SetCustomProperty(PropertyEnum.FirstBlood, true);
            }
            // Deathmatch, team deathmatch and tutorial each award one score per kill; other game
            // types add none here.
            if (CurrentRoom.GameType == GameRoom.GameTypeEnum.Deathmatch)
            {
                IncCustomProperty(PropertyEnum.Score);
            }

            if (CurrentRoom.GameType == GameRoom.GameTypeEnum.TeamDeathmatch)
            {
                IncCustomProperty(PropertyEnum.Score);
            }

            if ((RoomReference as GameRoom).GameType == GameRoom.GameTypeEnum.Tutorial)
            {
                IncCustomProperty(PropertyEnum.Score);
            }
        }

        protected override void OnTriggerEnter(Collider collider)
        {
            base.OnTriggerEnter(collider);
            // The bonus leaves the room's bonus list before its effect is applied.
            if (collider.tag == "bonus")
            {
                var bonus = collider.GetComponent<MapPickupBonus>();
                var bonusType = bonus.bonusType;
                CurrentRoom.Bonuses.Remove(bonus);
                switch (bonusType)
                {
                    case GameRoom.BonusTypeEnum.Medkit:
                    case GameRoom.BonusTypeEnum.Regeneration:
                        if (bonusType == GameRoom.BonusTypeEnum.Regeneration)
                        {
                            AddBodyEffect(BodyEffectEnum.Regen, 20f);
                        }
                        // Medkit and Regeneration both restore full hit points; Regeneration also
                        // adds a 20 s regen effect.
                        HitPoints = MaxHitPoints;
                        break;
                    case GameRoom.BonusTypeEnum.Berserk:
                        AddBodyEffect(BodyEffectEnum.Berserk, 20f);
                        break;
                    case GameRoom.BonusTypeEnum.Grenades:
                        // The grenade count is set to 3, not increased.
                        Grenades = 3;
                        break;
                    case GameRoom.BonusTypeEnum.Collect:
                        // Collect bonuses score only in a CollectRoom.
                        if (CurrentRoom is CollectRoom)
                        {
                            IncCustomProperty(PropertyEnum.Score);
                        }
                        break;
                }
            }
        }

        public override void TakeDamage(BasePlayer damager, Vector3 direction, float damage, DamageTypeEnum damageType, int StuffWeaponId, DamageHitInfo damageInfo)
        {
            if (!Alive || Invulnerable)
                return;
            // In team deathmatch, a damager on the same positive team deals no damage; team 0 gets
            // no such protection.
            if ((Main.Instance.PhotonClient.CurrentRoom.GameType == GameRoom.GameTypeEnum.TeamDeathmatch && Team > 0) 
                && damager != null && damager.Team == Team)
            {
                return;
            }

            // The base handling runs on every client, but only the master client goes on to
            // compute hit points and death.
            base.TakeDamage(damager, direction, damage, damageType, StuffWeaponId, damageInfo);

            if (!Main.Instance.PhotonClient.LocalPlayer.IsMasterClient)
                return;

            BodyPartEnum part = BodyPartEnum.Unknown;
            if (damageType == DamageTypeEnum.Rifle ||
                damageType == DamageTypeEnum.Shotgun ||
                damageType == DamageTypeEnum.Sniper)
            {
                // Headshot test for rifle, shotgun and sniper hits only: the hit point in world
                // space must lie within the head radius of the avatar's top collider point.
                bool isHeadShot = (Vector3.Distance(damageInfo.LocalPoint + AttachedAvatar.transform.position, AttachedAvatar.TopColliderPoint) < AttachedAvatar.HeadColliderRadius);

                if (isHeadShot)
                {
                    part = BodyPartEnum.Head;
                }
            }
            if (damageType == DamageTypeEnum.Accident || damageType == DamageTypeEnum.HandGrenade)
            {
                // Accidents and hand grenades give damage as a fraction of maximum hit points: 0.3
                // against 200 max becomes 60.
                damage = MaxHitPoints * damage;
            }
            else
            {
                if (damager is LocalPlayer || damager is RemotePlayer)
                {
                    // Damage from human players is divided by the bot difficulty computed from
                    // room Elo and average level.
                    damage /= 1f * ServerSettings.CalcBotDifficulty(roomElo, Main.Instance.PhotonClient.CurrentRoom.AvgLevel);
                }
            }

            if (damage > 0 && part == BodyPartEnum.Head)
            {
                // Headshots double the damage, and the BrainsLover perk then multiplies it by 1 +
                // Power1: 20 becomes 40, then 60 with Power1 0.5.
                damage *= 2;
                var pl = damager as GamePlayer;
                if (pl != null && pl.ActivePerks.HasFlag(PerkTypeEnum.BrainsLover))
                {
                    damage *= (1 + pl.Perks[PerkTypeEnum.BrainsLover].Power1);
                }
            }

            if (damager != this)
            {
                // Self-damage never makes the bot its own assister.
                damagersList.AddNewOnly(damager);
            }
            HitPoints -= damage;
            if (HitPoints <= 0)
            {
                var info = new DeathInfo();
                // The assisters are the same list instance that OnDie clears.
                info.Assisters = damagersList;
                info.BodyPart = part;
                info.DamageType = damageType;
                info.Direction = direction;
                info.Killer = damager;
                info.StuffWeaponId = StuffWeaponId;

                Main.Instance.PhotonClient.SendDie(info, this);
                // The death is sent first; then the state machine moves to DeadState and Alive is
                // published as false.
                StateMachine.ChangeState<DeadState>();
                Hashtable ht = new Hashtable();
                ht.Add(PropertyEnum.Alive, false);
                SetCustomProperties(ht);
            }
        }

        [TimersManager.Timer(0.05f)]
        protected virtual void SendMove()
        {
            // Only the master client sends positions, and only while the bot is alive; a sitting
            // bot sends Vector2.down as its moving vector.
            if (Main.Instance.PhotonClient.LocalPlayer.IsMasterClient && Alive)
            {
                Main.Instance.PhotonClient.SendPosition(pathfinder.Position, !Sit ? pathfinder.LastMovingVector : Vector2.down, LastShootingVector, false, null, this);
            }
        }

        public override void Service(float delta)
        {
            base.Service(delta);
            if (Main.Instance.PhotonClient.LocalPlayer.IsMasterClient != isMaster)
            {
                // On any change of master role, in either direction, the invulnerable and godlike
                // flags are cleared.
                SetBodyEffectStatus(BodyEffectEnum.Invulnerable, false);
                SetBodyEffectStatus(BodyEffectEnum.Godlike, false);
            }
            isMaster = Main.Instance.PhotonClient.LocalPlayer.IsMasterClient;
            if (!isMaster)
                return;

            if (StateMachine.CurrentState == null)
            {
                // The machine starts in IdleState on the first master tick.
                StateMachine.ChangeState<IdleState>();
            }

            StateMachine.Service();
            // Scatter eases back toward 5 by deltaTime/3 of the remaining gap each frame, about
            // 0.56% at 60 fps.
            shootingScatter = Mathf.Lerp(shootingScatter, 5f, Time.deltaTime / 3f);

            if (pathfinder.ShootingTarget != null)
            {
                var diff = (pathfinder.ShootingTarget.Position + Vector2.down * 0.1f) - Position;
                var newShootingVector = diff.normalized;

                // Aim turns toward the shooting target by 10 × deltaTime of the gap each frame,
                // aiming 0.1 below its position.
                LastShootingVector = Vector2.Lerp(LastShootingVector, newShootingVector, Time.deltaTime * 10);
            }
            else
            {
                // Without a target, aim faces left or right according to the last horizontal
                // movement; an x of zero keeps the previous aim.
                if (pathfinder.LastMovingVector.x < 0)
                {
                    LastShootingVector = Vector2.left;
                }
                if (pathfinder.LastMovingVector.x > 0)
                {
                    LastShootingVector = Vector2.right;
                }
            }
        }
    }
}
