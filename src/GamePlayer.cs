/*
 * A networked player built on BasePlayer that reads its room custom properties (level, kill
 * streak, score, team, perks, armor, weapons) and drives an attached avatar from them. Init
 * creates the avatar and its DamageBody, and later network events act on it: respawn, damage,
 * death, shooting and leaving. Respawn, shooting and Service check AttachedAvatar before using it,
 * and shooting and respawn log and do nothing when it is missing. Each tick, Service moves the
 * avatar to the smoothed position and derives the jetpack force from the vertical direction of
 * that move. Weapon cooldowns combine the item's cooldown with berserk and perk modifiers, and the
 * same value times the melee swing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;
using System;

namespace DalriVex.FlatArmy
{
    public class GamePlayer : BasePlayer
    {
        private AvatarBase attachedAvatar;

        public virtual int Level
        {
            get
            {
                return GetCustomProperty<int>(PropertyEnum.LVL);
            }
        }

        public virtual int KillStreak
        {
            get
            {
                return GetCustomProperty<int>(PropertyEnum.MKS);
            }
        }

        /// <summary>
        /// Starts at -1 so the first read of Score always counts as a change and stamps
        /// LastChangeScoreTime.
        /// </summary>
        protected int prevScore = -1;

        /// <summary>
        /// Reading Score has a side effect: when the property differs from the last read,
        /// LastChangeScoreTime becomes the current time. The time therefore marks when a change was
        /// first observed by a read, not when it arrived.
        /// </summary>
        public virtual int Score
        {
            get
            {
                int newScore = GetCustomProperty<int>(PropertyEnum.S);

                if (prevScore != newScore)
                {
                    prevScore = newScore;
                    LastChangeScoreTime = Time.time;
                }
                return newScore;
            }
        }
        public float LastChangeScoreTime { get; protected set; }

        public virtual bool IsBot
        {
            get
            {
                return ID < 0;
            }
        }

        public AvatarBase AttachedAvatar 
        {
            get
            {
                return attachedAvatar;
            }
            protected set
            {
                attachedAvatar = value;
            }
        }

        public Dictionary<WeaponSlotEnum, PlayerWeaponInstance> Weapons { get; private set; }
        public Dictionary<ArmorSlotEnum, ArmorItem> Armors { get; private set; }
        public Dictionary<PerkTypeEnum, PerkInfo> Perks { get; protected set; }
        public PerkTypeEnum ActivePerks { get; protected set; }
        
        public bool JustRecovered { get; set; }

        /// <summary>
        /// Every armor slot and every actual weapon slot is pre-filled with null, so indexing
        /// Armors[slot] or Weapons[slot] never hits a missing key; null means the slot is empty.
        /// </summary>
        protected internal GamePlayer(string name, int actorID, bool isLocal, Hashtable actorProperties)
            : base(name, actorID, isLocal, actorProperties)
        {
            Armors = new Dictionary<ArmorSlotEnum, ArmorItem>();
            foreach (ArmorSlotEnum armorType in Helper.GetEnumValues<ArmorSlotEnum>())
            {
                Armors.Add(armorType, null);
            }

            Weapons = new Dictionary<WeaponSlotEnum, PlayerWeaponInstance>();
            foreach (WeaponSlotEnum weaponType in Helper.GetActualWeaponSlots())
            {
                Weapons.Add(weaponType, null);
            }
        }

        /// <summary>
        /// In team deathmatch, points are sorted by x and each team draws randomly from up to two
        /// points at its own end. Example: with 5 points, takeCount is min(2, 2) = 2, so Team1
        /// picks from the two leftmost and Team2 from the two rightmost. With fewer than two points
        /// takeCount is 0 and First() has nothing to pick. A team that is neither Team1 nor Team2
        /// gets Vector2.zero.
        /// </summary>
        protected Vector2 GetRespawnPoint()
        {
            Vector2 result = Vector2.zero;
            if (Team > 0 && Main.Instance.PhotonClient.CurrentRoom.GameType == GameRoom.GameTypeEnum.TeamDeathmatch)
            {
                IOrderedEnumerable<Vector2> ordered = DalriVex.FlatArmy.Level.Instance.respawnPoints.OrderBy(v => v.x);
                int takeCount = Mathf.Min(2, ordered.Count() / 2);
                IEnumerable<Vector2> side1 = ordered.Take(takeCount);
                IEnumerable<Vector2> side2 = ordered.Reverse().Take(takeCount);
                if (Team == (int)TeamEnum.Team1)
                {
                    // Ordering by a random key and taking the first is a uniform random pick from
                    // the side.
                    result = side1.OrderBy(o => UnityEngine.Random.value).First();
                }
                else if (Team == (int)TeamEnum.Team2)
                {
                    result = side2.OrderBy(o => UnityEngine.Random.value).First();
                }
            }
            else
            {
                List<BasePlayer> players = Main.Instance.PhotonClient.Players;
                // Other modes prefer points more than 3 units from every player, falling back to
                // all points when every one is crowded.
                Vector2[] available = DalriVex.FlatArmy.Level.Instance.respawnPoints.Where(o => players.All(p => Vector2.Distance(o, p.Position) > 3)).ToArray();
                if (available.Count() == 0)
                {
                    available = DalriVex.FlatArmy.Level.Instance.respawnPoints;
                }
                result = available[UnityEngine.Random.Range(0, available.Length)];
            }
            return result;
        }

        /// <summary>
        /// Requires Weapons[slot] to be non-null. Berserk divides the cooldown by 1.5, then at most
        /// one perk multiplier applies, since each checks a different damage type. Example:
        /// cooldown 1.2 with Berserk gives 0.8; a sniper weapon with ColdBarrel at Power1 0.25 then
        /// gives 0.6.
        /// </summary>
        public virtual float GetActualCooldown(WeaponSlotEnum slot)
        {
            float result = Weapons[slot].Item.Cooldown;
            if (BodyEffects.HasFlag(BodyEffectEnum.Berserk))
            {
                result /= 1.5f;
            }

            if (ActivePerks.HasFlag(PerkTypeEnum.ColdBarrel) && Weapons[slot].Item.StuffWeapon.DamageType == DamageTypeEnum.Sniper)
            {
                result *= (1 - Perks[PerkTypeEnum.ColdBarrel].Power1);
            }
            if (ActivePerks.HasFlag(PerkTypeEnum.Frenzy) && Weapons[slot].Item.StuffWeapon.DamageType == DamageTypeEnum.AssaultRifle)
            {
                result *= (1 - Perks[PerkTypeEnum.Frenzy].Power1);
            }
            if (ActivePerks.HasFlag(PerkTypeEnum.Pyro) && Weapons[slot].Item.StuffWeapon.DamageType == DamageTypeEnum.Launcher)
            {
                result *= (1 - Perks[PerkTypeEnum.Pyro].Power1);
            }
            if (ActivePerks.HasFlag(PerkTypeEnum.FastShellsReload) && Weapons[slot].Item.StuffWeapon.DamageType == DamageTypeEnum.Shotgun)
            {
                result *= (1 - Perks[PerkTypeEnum.FastShellsReload].Power1);
            }

            return result;
        }

        /// <summary>
        /// The order matters: the avatar must exist before the DamageBody is added (Bullet finds
        /// players through it), before CacheProperties can refresh team effects on it, and before
        /// SetAvatarArmors equips onto it. Perks are deserialized before UpdateActivePerks reads
        /// them.
        /// </summary>
        protected void Init()
        {
            AttachedAvatar = AvatarBase.Create();
            AttachedAvatar.OnTriggerEnterEvent = OnTriggerEnter;
            AttachedAvatar.Player = this;
            GameObject = AttachedAvatar.gameObject;
            GameObject.name = "Player_" + ID;
            AttachedAvatar.gameObject.AddComponent<DamageBody>().Player = this;

            Perks = PerkInfo.DeSerializePerksPhoton(GetCustomProperty<string>(PropertyEnum.PS));
            UpdateActivePerks();

            CacheProperties();

            SetAvatarArmors();
            AttachedAvatar.RagdollEnable(false);
            AttachedAvatar.RagdollEnable(true);

            Debug.LogFormat("{0} INIT", ToString());
        }

        /// <summary>
        /// ActivePerks is rebuilt from scratch, so a perk whose level drops to 0 loses its flag.
        /// </summary>
        protected void UpdateActivePerks()
        {
            ActivePerks = PerkTypeEnum.None;
            foreach (KeyValuePair<PerkTypeEnum, PerkInfo> currPerk in Perks)
            {
                if (currPerk.Value.level > 0)
                {
                    ActivePerks = ActivePerks.SetFlag(currPerk.Value.PerkType);
                }
            }
        }

        /// <summary>
        /// Only plays a pickup sound on the avatar: Regeneration and Berserk use tonal sounds at
        /// half volume, Medkit uses bonus_take, and Grenades uses weaponequip. Collect uses
        /// weaponequip only in a CollectRoom, and other bonus types are silent. Any collider tagged
        /// bonus is expected to carry a MapPickupBonus.
        /// </summary>
        protected virtual void OnTriggerEnter(Collider collider)
        {
            if (collider.tag == "bonus")
            {
                GameRoom.BonusTypeEnum bonusType = collider.GetComponent<MapPickupBonus>().bonusType;
                if (bonusType == GameRoom.BonusTypeEnum.Medkit || bonusType == GameRoom.BonusTypeEnum.Regeneration)
                {
                    switch (bonusType)
                    {
                        case GameRoom.BonusTypeEnum.Regeneration:
                            EffectManager.PlayWorldSoundByName(AttachedAvatar.gameObject, "powerup_tonal_01", 0.5f);
                            break;
                            default:
                                EffectManager.PlayWorldSoundByName(AttachedAvatar.gameObject, "bonus_take", 1f);
                                break;
                    }                    
                }
                else if (bonusType == GameRoom.BonusTypeEnum.Berserk)
                {
                    EffectManager.PlayWorldSoundByName(AttachedAvatar.gameObject, "powerup_tonal_02", 0.5f);
                }
                else if (bonusType == GameRoom.BonusTypeEnum.Grenades)
                {
                    EffectManager.PlayWorldSoundByName(AttachedAvatar.gameObject, "weaponequip", 1f);
                }
                else if (bonusType == GameRoom.BonusTypeEnum.Collect && RoomReference is CollectRoom)
                {
                    EffectManager.PlayWorldSoundByName(AttachedAvatar.gameObject, "weaponequip", 1f);
                }                
            }
        }

        protected void SetAvatarArmors()
        {
            foreach (ArmorSlotEnum armorType in Helper.GetEnumValues<ArmorSlotEnum>())
            {
                ArmorItem currArmor = UpdateArmorSlot(armorType);
                Armors[armorType] = currArmor;
            }
        }

        /// <summary>
        /// When the slot's property is absent, the slot entry becomes null but the avatar is not
        /// told, so whatever it had equipped stays.
        /// </summary>
        private ArmorItem UpdateArmorSlot(ArmorSlotEnum slot)
        {
            ArmorItem newArmor = GetCustomProperty<ArmorItem>(PropertyEnum.Armor(slot));
            if (newArmor == null)
            {
                return null;
            }
            AttachedAvatar.EquipNewArmor(newArmor);
            return newArmor;
        }

        /// <summary>
        /// A null table makes each slot come from the player's custom properties; otherwise slots
        /// come from the table sent with the event. Every slot is overwritten, so a slot missing
        /// from the source becomes null. The avatar then switches to the primary gun.
        /// </summary>
        protected void UpdateAvatarWeapons(Hashtable weapons)
        {
            foreach (WeaponSlotEnum weaponType in Helper.GetActualWeaponSlots())
            {
                if (weapons == null)
                {
                    PlayerWeaponInstance instance = UpdateWeaponSlot(weaponType);
                    Weapons[weaponType] = instance;
                }
                else
                {
                    PlayerWeaponInstance instance = UpdateWeaponSlotFromHT(weaponType, weapons);
                    Weapons[weaponType] = instance;
                }
            }
            if (AttachedAvatar != null)
            {
                AttachedAvatar.SwapGun(WeaponSlotEnum.Primary);
            }
        }

        private PlayerWeaponInstance UpdateWeaponSlot(WeaponSlotEnum slot)
        {
            WeaponItem newWeapon = GetCustomProperty<WeaponItem>(PropertyEnum.Weapon(slot));
            // Without an avatar there is nothing to equip onto, so the slot is treated as empty.
            if (newWeapon == null || AttachedAvatar == null)
            {
                return null;
            }
            PlayerWeaponInstance result = new PlayerWeaponInstance();
            result.Item = newWeapon;
            result.Info = AttachedAvatar.EquipGun(newWeapon);
            return result;
        }

        private PlayerWeaponInstance UpdateWeaponSlotFromHT(WeaponSlotEnum slot, Hashtable props)
        {
            object result = null;
            if (props.TryGetValue(PropertyEnum.Weapon(slot), out result) && result != null)
            {
                WeaponItem item = result as WeaponItem;
                PlayerWeaponInstance instance = new PlayerWeaponInstance();
                instance.Item = item;
                instance.Info = AttachedAvatar.EquipGun(item);
                return instance;
            }
            return null;
        }

        /// <summary>
        /// Team effects on the avatar are refreshed only when the team value actually changes,
        /// including the first change from the default.
        /// </summary>
        protected override void CacheProperties()
        {
            base.CacheProperties();

            int newTeam = GetCustomProperty<int>(PropertyEnum.T);
            if (newTeam != Team)
            {
                Team = newTeam;
                if (AttachedAvatar != null)
                {
                    AttachedAvatar.UpdateEffects();
                }
            }
        }

        public override void OnDie(DeathInfo info)
        {
            base.OnDie(info);
            if (AttachedAvatar != null && info != null)
            {
                AttachedAvatar.DieAnimationStart(info.DamageType, info.BodyPart == BodyPartEnum.Head, info.Direction, info.Killer, info.Victim);
            }
        }

        /// <summary>
        /// The flesh effect is placed at the 2D position plus the hit's local offset, nudged 0.3
        /// units along the bullet's direction. Example: position (2, 1), LocalPoint (0.1, 0.5, 0)
        /// and velocity along +x give (2.4, 1.5, 0). damageInfo must not be null.
        /// </summary>
        public override void TakeDamage(BasePlayer damager, Vector3 direction, float damage, DamageTypeEnum damageType, int StuffWeaponId, DamageHitInfo damageInfo)
        {
            base.TakeDamage(damager, direction, damage, damageType, StuffWeaponId, damageInfo);

            EffectManager.SpawnFleshHit(new Vector3(Position.x, Position.y) + damageInfo.LocalPoint + damageInfo.Velocity.normalized * .3f, damageInfo.Velocity.normalized, damageInfo.PlayerEffectPrefab);
        }

        /// <summary>
        /// Weapons are re-equipped before the avatar is placed, its ragdoll is switched off and the
        /// spawn effect is shown.
        /// </summary>
        public override void OnRespawn(Vector2 pos, Hashtable weapons)
        {
            base.OnRespawn(pos, weapons);
            if (AttachedAvatar != null)
            {
                UpdateAvatarWeapons(weapons);
                AttachedAvatar.SetLocalPosition(pos);
                AttachedAvatar.RagdollEnable(false);
                AttachedAvatar.ShowSpawnEffect();
            }
            else
            {
                Debug.LogErrorFormat("[GamePlayer] Recived OnRespawn from not inited player");
            }
        }

        public virtual EndGamePlayerStat GetStats()
        {
            EndGamePlayerStat result = new EndGamePlayerStat();
            result.nickname = NickName;
            result.score = Score;
            result.scoreChangeTime = LastChangeScoreTime;
            result.isBot = false;
            result.team = Team;
            // Read as a nullable float, so a missing ELO property gives null.
            result.elo = GetCustomProperty<float?>("ELO");
            if (Armors != null && Armors[ArmorSlotEnum.Avatar] != null)
            {
                result.avatar = Armors[ArmorSlotEnum.Avatar].Icon;
            }
            return result;
        }

        public override void OnLeaveRoom()
        {
            if(AttachedAvatar != null)
            {
                // The AttachedAvatar reference is kept, but Unity's == null treats a destroyed
                // object as null, so later checks skip it.
                GameObject.Destroy(AttachedAvatar.gameObject);
            }
        }

        public override void Service(float delta)
        {
            base.Service(delta);
            if (AttachedAvatar != null)
            {
                // The direction is taken before the avatar is moved to PositionSmooth below;
                // reversing the two blocks would always give a zero vector.
                Vector3 localPosBefore = AttachedAvatar.transform.localPosition;
                float x = PositionSmooth.x;
                float y = PositionSmooth.y;
                Vector3 dirVec = localPosBefore - new Vector3(x, y, AttachedAvatar.transform.localPosition.z);
                // dirVec points from the new position back to the old one, so upward movement
                // gives a negative y. Example: moving straight up gives -1 and a jetpack force of
                // 1; moving down is clamped to 0, and being grounded forces 0.
                float vertMove = dirVec.normalized.y;
                if (AttachedAvatar.IsGrounded)
                {
                    vertMove = 0;
                }
                AttachedAvatar.JetpackForce = Mathf.Clamp01(-vertMove);
            }

            if (AttachedAvatar != null)
            {
                AttachedAvatar.SetLocalPosition(PositionSmooth, false);
                AttachedAvatar.IsGrenadeInHand = IsGrenadeInHand;
                AttachedAvatar.BodyEffects = BodyEffects;
            }
        }

        public override void OnShoot(ShootInfo info)
        {
            if (AttachedAvatar == null)
            {
                Debug.LogWarningFormat("Recved Shoot from not inited player");
                return;
            }


            if (info.WeaponSlot == WeaponSlotEnum.ExplosiveBelt)
            {
                // The explosive belt bypasses the avatar's shot and goes straight to a pooled
                // charge under id 1002.
                var charge = BulletPool.Instance.GetFreeBullet<ExplosiveBeltCharge>(1002);
                charge.Set(info.Position, info.Direction, this, Weapons[WeaponSlotEnum.ExplosiveBelt], info.DamageMod);
            }
            else
            {
                ShootingVector = info.Direction;
                // The avatar plays the shot even when the slot's weapon is null; only the weapon's
                // own Shoot is skipped.
                AttachedAvatar.Shoot(info.Position, info.Direction, info.WeaponSlot);
                var weapon = Weapons[info.WeaponSlot];
                if (weapon == null)
                {
                    return;
                }
                if (info.WeaponSlot == WeaponSlotEnum.Melee)
                {
                    // A melee swing is snapped to pure left or right (x of 0 counts as right) and
                    // lands after 30% of the actual cooldown. Example: a cooldown of 0.5 delays
                    // the hit by 0.15 s. The lambda captures the weapon and info at the time of
                    // the call.
                    float delay = GetActualCooldown(info.WeaponSlot);
                    Vector2 dir = Vector2.zero;
                    if (info.Direction.x < 0)
                    {
                        dir = new Vector2(-1, 0);
                    }
                    else
                    {
                        dir = new Vector2(1, 0);
                    }
                    timersManager.AddTask(delay * 0.3f, ()=>weapon.Info.Shoot(info.Position, dir, this, weapon, info.DamageMod));
                }
                else
                {
                    weapon.Info.Shoot(info.Position, info.Direction, this, weapon, info.DamageMod);
                }
            }
        }
    }
}
