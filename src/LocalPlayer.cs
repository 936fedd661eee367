/*
 * Runs the player controlled on this device. It keeps health, armor and heat in ProtectedFloat
 * fields, applies damage, pickups, perks and timed body effects to them, and publishes the results
 * both as Photon custom properties and as UI values through Main.Instance.Data. OnJoinRoom must
 * run first: through ClearProps it creates the timers manager and resets state, then it derives
 * maximum health and armor from perks and builds the avatar, soul and shadow objects. DoRespawn
 * refills the stats and announces the respawn, and TakeDamage drains armor, then health, and sends
 * a death message at zero. OnKill and OnDie keep the counters, streak property and achievements,
 * and Service, given a frame delta, assigns a team, cools heat and advances timers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using ExitGames.Client.Photon.LoadBalancing;

namespace DalriVex.FlatArmy
{
    public class LocalPlayer : GamePlayer
    {
        #region Fields
        /// <summary>
        /// Upper bounds that health and armor are refilled to on respawn and on medkit pickups.
        /// ClearBattleCounters sets them to zero and InitPlayerPerks computes them again on each
        /// room join.
        /// </summary>
        protected ProtectedFloat maxArmor;
        protected ProtectedFloat maxHealth;

        protected ProtectedFloat armor;
        protected ProtectedFloat health;
        /// <summary>
        /// AddHeat raises it and Service lowers it by 25 per second of delta. HeatProgress treats
        /// 100 as full.
        /// </summary>
        protected ProtectedFloat currentHeat;

        /// <summary>
        /// Distinct players, never this player itself, who damaged this one since the last death.
        /// TakeDamage hands it to DeathInfo as Assisters, and OnDie clears it.
        /// </summary>
        protected List<BasePlayer> damagersList;
        /// <summary>
        /// Loaded once in the constructor. Because of the `as` cast, an asset in the folder that is
        /// not an AudioClip becomes a null entry.
        /// </summary>
        AudioClip[] currentDeadSounds;
        AudioClip[] painSounds;

        /// <summary>
        /// Time of the last counted ApplyCoolDeath call. It limits that achievement's progress to
        /// one step per second.
        /// </summary>
        float lastCoolDeathApplyTime = 0;
        /// <summary>
        /// Keeps the explosive belt to one explosion per life. RegenUpdate and TakeDamage set it,
        /// and DoRespawn clears it.
        /// </summary>
        bool isBeltExploded;
        /// <summary>
        /// Created in OnJoinRoom. It carries the Soul component and the only active AudioListener.
        /// </summary>
        GameObject soul;
        #endregion

        /// <summary>
        /// Creates every ProtectedFloat and the damager list before anything reads them, loads the
        /// sound clips, then publishes the starting property set. ClearProps later sends the same
        /// set with T and MKS added.
        /// </summary>
        public LocalPlayer() : base(string.Empty, -1, true, null)
        {
            maxArmor = new ProtectedFloat();
            maxHealth = new ProtectedFloat();
            armor = new ProtectedFloat();
            health = new ProtectedFloat();
            currentHeat = new ProtectedFloat();
            damagersList = new List<BasePlayer>();

            currentDeadSounds = Resources.LoadAll("Sounds/dead").Select(o => o as AudioClip).ToArray();
            painSounds = Resources.LoadAll("Sounds/pain").Select(o => o as AudioClip).ToArray();

            var hash = new ExitGames.Client.Photon.Hashtable();
            hash.Add("LVL", CharacterData.Instance.Level);
            hash.Add("BE", 0);
            hash.Add("ELO", CharacterData.Instance.Rating.Elo.Value);
            hash.Add("PS", PerkInfo.SerializePerksPhoton(CharacterData.Instance.GetAllPerks()));
            hash.Add("ALV", false);
            // Adds one entry per ArmorSlotEnum value, keyed by PropertyEnum.Armor(slot) and
            // holding the currently equipped armor for that slot.
            foreach (ArmorSlotEnum slot in Helper.GetEnumValues<ArmorSlotEnum>())
            {
                hash.Add(PropertyEnum.Armor(slot), CharacterData.Instance.ArmoryInfo.GetEquippedArmor(slot));
            }
            SetCustomProperties(hash);
        }

        #region Properties
        /// <summary>
        /// Match counters. ClearBattleCounters zeroes them, OnKill raises Kills and Headshots,
        /// OnDie raises Deaths and OnAssist raises Assists.
        /// </summary>
        public int Kills
        {
            get;
            protected set;
        }

        public int Deaths
        {
            get;
            protected set;
        }

        public int Assists
        {
            get;
            protected set;
        }

        public int Headshots
        {
            get;
            protected set;
        }
        /// <summary>
        /// TakeDamage uses this as the multiplier for Accident and HandGrenade damage. For example,
        /// max health 100 plus max armor 50 gives 150.
        /// </summary>
        public float TotalHitpointsMax
        {
            get { return maxHealth.Value + maxArmor.Value; }
        }

        public float TotalHitpoints
        {
            get { return health.Value + armor.Value; }
        }

        /// <summary>
        /// The ratio is clamped into [0,1]. For example, health 30 of 120 gives 0.25. Service
        /// compares it with 0.1 for the near-death timer.
        /// </summary>
        public float HealthProgress
        {
            get { return Mathf.Clamp01(health.Value / maxHealth.Value); }
        }

        public float ArmorProgress
        {
            get { return Mathf.Clamp01(armor.Value / maxArmor.Value); }
        }

        /// <summary>
        /// Heat of 100 counts as full. A heat of 40 gives 0.4, and anything above 100 shows as 1,
        /// because AddHeat has no upper limit.
        /// </summary>
        public float HeatProgress
        {
            get { return Mathf.Clamp01(currentHeat.Value / 100f); }
        }

        public float Health
        {
            get { return health.Value; }
        }

        public float Armor
        {
            get { return armor.Value; }
        }

        /// <summary>
        /// The Berserk body effect replaces the base of 1 with 2, and the perks then add their
        /// Power1. For example, with the effect on, the Berserk perk at 0.2 while hurt, and Master
        /// at 0.1, the result is 2.3. The Berserk perk counts only while health is below its
        /// maximum.
        /// </summary>
        public float GlobalDamageMod
        {
            get
            {
                var ret = 1f;

                if (BodyEffects.HasFlag(BodyEffectEnum.Berserk))
                {
                    ret = 2;
                }

                if (ActivePerks.HasFlag(PerkTypeEnum.Berserk) && HealthProgress < 1)
                {
                    ret += Perks[PerkTypeEnum.Berserk].Power1;
                }
                if (ActivePerks.HasFlag(PerkTypeEnum.Master))
                {
                    ret += Perks[PerkTypeEnum.Master].Power1;
                }
                return ret;
            }
        }

        public override bool Invulnerable
        {
            get { return base.Invulnerable; }
            // Sets nothing directly. It routes through SetBodyEffectStatus, so the flag lands on
            // the avatar and in the "BE" property. With no avatar attached, the call only logs an
            // error.
            set
            {
                SetBodyEffectStatus(BodyEffectEnum.Invulnerable, value);
            }
        }

        public override bool Alive
        {
            get { return base.Alive; }
            // Only publishes the value as the "ALV" custom property. Nothing is stored locally
            // here, so the getter shows whatever base.Alive reads.
            set
            {
                SetCustomProperty("ALV", value);
            }
        }

        /// <summary>
        /// Created by BuildShadowAvatar. BaseService moves it to Position on every service call.
        /// </summary>
        GameObject ShadowAvatar { get; set; }
        #endregion
        #region Methods
        #region BodyEffects
        /// <summary>
        /// CoolingMaster scales the added heat down. For example, 10 heat with Power1 0.3 adds 7.
        /// </summary>
        public void AddHeat(float value)
        {
            if (ActivePerks.HasFlag(PerkTypeEnum.CoolingMaster))
            {
                value *= (1 - Perks[PerkTypeEnum.CoolingMaster].Power1);
            }
            currentHeat.Value += value;
        }
        #endregion

        /// <summary>
        /// Start of the 5-second window. OnKill uses it to count multi-kills and Service uses it to
        /// reset "MKS". It holds the construction time until the first kill.
        /// </summary>
        float lastKillTime = Time.time;


        #region Server Methods
        /// <summary>
        /// Zeroes all combat stats and counters and publishes score "S" and "MKS" as 0. After this
        /// the progress properties divide by a zero maximum until InitPlayerPerks sets the bounds
        /// again.
        /// </summary>
        protected virtual void ClearBattleCounters()
        {
            maxArmor.Value = 0;
            maxHealth.Value = 0;

            armor.Value = 0;
            health.Value = 0;
            currentHeat.Value = 0;

            Kills = Deaths = Assists = Headshots = 0;

            SetCustomProperties(
                new KeyValuePair<string, object>("S", 0),
                new KeyValuePair<string, object>("MKS", 0));
        }

        /// <summary>
        /// Switches the effect on, then schedules a unique task, keyed by the effect's number, that
        /// switches it off after the duration, and tells listeners about the duration. It needs
        /// timersManager, which ClearProps creates and OnLeaveRoom nulls, so it only works while in
        /// a room.
        /// </summary>
        public virtual void AddBodyEffect(BodyEffectEnum effect, float duration)
        {
            SetBodyEffectStatus(effect, true);

            timersManager.AddUniqueTask("end_body_effect_" + (int)effect, duration, () => SetBodyEffectStatus(effect, false));

            Main.Send("local_player_effect_changed", this, effect, duration);
        }

        /// <summary>
        /// With no avatar, it logs and changes nothing. Otherwise it sets the flag on the avatar
        /// and republishes all of the avatar's flags as one int under "BE". Only the switch-off
        /// sends a change message here, with duration 0, because AddBodyEffect sends the message
        /// when an effect starts.
        /// </summary>
        protected void SetBodyEffectStatus(BodyEffectEnum effect, bool status)
        {
            if (AttachedAvatar == null)
            {
                Debug.LogError("Trying set effect not in game. it cant't be applied.");
                return;
            }
            AttachedAvatar.SetBodyEffect(effect, status);
            SetCustomProperty("BE", (int)AttachedAvatar.BodyEffects);
            if (!status)
            { 
                Main.Send("local_player_effect_changed", this, effect, 0f);
            }
        }

        #endregion Server Methods

        #region Local Methods
        #region Collider
        /// <summary>
        /// LocalInit sets AttachedAvatar.OnTriggerEnterEvent to this method, so the avatar's
        /// trigger contacts arrive here. A bonus is removed from the room's list before its effect
        /// is applied.
        /// </summary>
        protected override void OnTriggerEnter(Collider collider)
        {
            base.OnTriggerEnter(collider);
            if (collider.tag == "bonus")
            {
                var mapPickupBonus = collider.GetComponent<MapPickupBonus>();
                var type = mapPickupBonus.bonusType;
                CurrentRoom.Bonuses.Remove(mapPickupBonus);
                // Medkit and Regeneration both refill health and armor to their maximums at once.
                // Regeneration also starts a 20-second Regen effect, which RegenUpdate turns into
                // healing over time.
                if (type == GameRoom.BonusTypeEnum.Medkit || type == GameRoom.BonusTypeEnum.Regeneration)
                {
                    if (type == GameRoom.BonusTypeEnum.Regeneration)
                    {
                        AddBodyEffect(BodyEffectEnum.Regen, 20);
                    }

                    if (ActivePerks.HasFlag(PerkTypeEnum.JustRecovered))
                    {
                        JustRecovered = true;
                        // The delay is Power1 times 100 in the timer's units. For example, Power1
                        // 0.05 gives 5.
                        timersManager.AddTask(Perks[PerkTypeEnum.JustRecovered].Power1 * 100, () => JustRecovered = false);
                    }

                    health.Value = maxHealth.Value;
                    armor.Value = maxArmor.Value;
                    UpdateHealthArmorFields();

                }
                else if (type == GameRoom.BonusTypeEnum.Berserk)
                {
                    AddBodyEffect(BodyEffectEnum.Berserk, 20);
                }
                else if (type == GameRoom.BonusTypeEnum.Grenades)
                {
                    // Sets the count to 3 instead of adding to it, and re-enables the grenade
                    // sticker button.
                    Grenades = 3;
                    Main.Instance.Data.Set(StickerButtonControl.GetEnabledDataname(StickerType.Grenade), true);
                }
                else if (type == GameRoom.BonusTypeEnum.Collect && RoomReference is CollectRoom)
                {
                    IncScore();
                }
            }
        }


        /// <summary>
        /// Backing field for Grenades. The setter mirrors every change to "player_grenades" for the
        /// UI.
        /// </summary>
        int grenades;
        public int Grenades
        {
            get { return grenades; }
            set
            {
                grenades = value;               
                Main.Instance.Data.Set("player_grenades", grenades);
            }
        }

        /// <summary>
        /// ClearProps resets it to 0 and DoRespawn adds 1. The achievement unlocks only when the
        /// value reaches exactly 15.
        /// </summary>
        int respawnCounter;
        int Respawns
        {
            get { return respawnCounter; }
            set
            {
                respawnCounter = value;
                if (respawnCounter == 15)
                {
                    DalriVex.Center.SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_NEWMAN", true);
                }
            }
        }

        /// <summary>
        /// Registered with TimersManager at an interval of 0.1. It acts only while an avatar exists
        /// and Alive is true. Each perk block below runs on its own, so several can change the same
        /// value in one call.
        /// </summary>
        [TimersManager.Timer(0.1f)]
        protected void RegenUpdate()
        {
            if (AttachedAvatar != null && Alive)
            {
                if (BodyEffects.HasFlag(BodyEffectEnum.Regen))
                {
                    // Regen heals 3% of the maximum per call, filling health first and armor only
                    // once health is full. For example, max health 200 gives +6 per call.
                    var percent = 0.03f;

                    if (health.Value < maxHealth.Value)
                    {
                        health.Value = Mathf.Clamp(health.Value + maxHealth.Value * percent, 0, maxHealth.Value);
                        UpdateHealthArmorFields();
                    }
                    else
                        if (armor.Value < maxArmor.Value)
                    {
                        armor.Value = Mathf.Clamp(armor.Value + maxArmor.Value * percent, 0, maxArmor.Value);
                        UpdateHealthArmorFields();
                    }
                }
                // Drains Power1 × 0.1 of the maximum per call, taking armor first and health only
                // once armor is gone. For example, Power1 0.05 with max armor 300 removes 1.5.
                // Health is clamped at 1, so this drain alone never kills.
                if (ActivePerks.HasFlag(PerkTypeEnum.Radioactive))
                {
                    float damageMod = Perks[PerkTypeEnum.Radioactive].Power1 * 0.1f;

                    if (armor.Value > 0)
                    {
                        var damage = damageMod * maxArmor.Value;
                        armor.Value = Mathf.Clamp(armor.Value - damage, 0, maxArmor.Value);
                        UpdateHealthArmorFields();
                    }
                    else
                        if (health.Value > 0)
                        {
                            var damage = damageMod * maxHealth.Value;
                            health.Value = Mathf.Clamp(health.Value - damage, 1, maxHealth.Value);
                            UpdateHealthArmorFields();
                        }
                }

                // Medic heals Power1 × 0.1 of max health per call, capped at the maximum, whatever
                // the Regen state.
                if (ActivePerks.HasFlag(PerkTypeEnum.Medic))
                {
                    var percent = Perks[PerkTypeEnum.Medic].Power1 * 0.1f;

                    if (health.Value < maxHealth.Value)
                    {
                        health.Value = Mathf.Clamp(health.Value + maxHealth.Value * percent, 0, maxHealth.Value);
                        UpdateHealthArmorFields();
                    }
                }
                
                // Mechanic repairs Power1 × 0.1 of max armor per call, capped at the maximum.
                if (ActivePerks.HasFlag(PerkTypeEnum.Mechanic))
                {
                    var percent = Perks[PerkTypeEnum.Mechanic].Power1 * 0.1f;

                    if (armor.Value < maxArmor.Value)
                    {
                        armor.Value = Mathf.Clamp(armor.Value + maxArmor.Value * percent, 0, maxArmor.Value);
                        UpdateHealthArmorFields();
                    }
                }

                // The chance, in percent per call, is (4 − Power1×100) × 0.1, compared with a roll
                // from 0 to 100. For example, Power1 0.02 gives (4−2)×0.1 = 0.2, so the roll must
                // be at most 0.2. It never triggers while invulnerable or after the belt has
                // already gone off this life.
                if (ActivePerks.HasFlag(PerkTypeEnum.ShortTemperedGuy) && !BodyEffects.HasFlag(BodyEffectEnum.Invulnerable) && !isBeltExploded)
                {
                    var maxPower = 4f;
                    var current = maxPower - Perks[PerkTypeEnum.ShortTemperedGuy].Power1 * 100;
                    current = current * 0.1f;
                    var random = UnityEngine.Random.Range(0f, 100f);
                    if (random <= current)
                    {
                        // The flag is set before the explosion is sent, so the death it causes
                        // cannot start a second belt in TakeDamage. The 9999 self-damage goes
                        // through the shorter TakeDamage overload.
                        isBeltExploded = true;
                        SendExplosiveBelt(0f);//duration
                        TakeDamage(this, Vector3.zero, 9999, DamageTypeEnum.NovaStrikeOrExplosiveBelt);
                    }
                }
            }
        }

        /// <summary>
        /// Nulling timersManager makes BaseService skip timers and drops pending effect-end tasks.
        /// Setting Alive publishes "ALV" as false.
        /// </summary>
        public override void OnLeaveRoom()
        {
            base.OnLeaveRoom();

            timersManager = null;

            Alive = false;
        }

        /// <summary>
        /// Resets everything for a new room. A fresh TimersManager drops pending tasks, counters
        /// and UI values return to zero, and the full property set is republished. Setting Respawns
        /// to 0 goes through its setter but cannot unlock the 15-respawn achievement. Grenades
        /// start at 2 here, while the pickup sets 3.
        /// </summary>
        public void ClearProps()
        {
            timersManager = new TimersManager(this);
            ClearBattleCounters();

            Main.Instance.Data.Set("player_armor_progress", 0f);
            Main.Instance.Data.Set("player_health_progress", 0f);
            Main.Instance.Data.Set("player_health_value", 0f);
            Main.Instance.Data.Set("player_armor_value", 0f);

            var hash = new ExitGames.Client.Photon.Hashtable();
            hash.Add("LVL", CharacterData.Instance.Level);
            hash.Add("BE", 0);
            hash.Add("ELO", CharacterData.Instance.Rating.Elo.Value);
            hash.Add("PS", PerkInfo.SerializePerksPhoton(CharacterData.Instance.GetAllPerks()));
            hash.Add("ALV", false);
            hash.Add("T", 0);
            hash.Add("MKS", 0);
            foreach (ArmorSlotEnum slot in Helper.GetEnumValues<ArmorSlotEnum>())
            {
                hash.Add(PropertyEnum.Armor(slot), CharacterData.Instance.ArmoryInfo.GetEquippedArmor(slot));
            }
            Alive = false;
            Respawns = 0;
            Team = (int)TeamEnum.None;
            Grenades = 2;

            Main.Instance.Data.Set(StickerButtonControl.GetEnabledDataname(StickerType.Grenade), true);
            SetCustomProperties(hash);
        }

        /// <summary>
        /// The order matters. ClearProps writes "PS", which InitPlayerPerks then deserializes into
        /// Perks and the maximums. LocalInit creates AttachedAvatar, which the effect and damage
        /// code needs. Only then are the shadow and the weapon history built.
        /// </summary>
        public override void OnJoinRoom()
        {
            Debug.Log("[LocalPlayer] OnJoinRoom");
            ClearProps();
            soul = UnityEngine.Object.Instantiate<GameObject>(ResourceHolder.Instance.SoulPrefab);
            soul.name = "soul_" + NickName;
            var soulComponent = soul.AddComponent<Soul>();
            soulComponent.Player = this;
            soulComponent.gameObject.AddComponent<AudioListener>();
            // The soul's listener replaces the main camera's, so only one AudioListener stays
            // enabled. Camera.main must exist and carry one.
            UnityEngine.Camera.main.GetComponent<AudioListener>().enabled = false;

            InitPlayerPerks();

            LocalInit();
            BuildShadowAvatar();
            SaveUsedWeapons();
            
            Main.Instance.Data.Set("player_joined_to_room", true);
        }

        /// <summary>
        /// Records the currently equipped primary and melee weapons as last used. DoRespawn repeats
        /// the same two calls.
        /// </summary>
        private void SaveUsedWeapons()
        {
            CharacterData.Instance.ArmoryInfo.WeaponPrefs.SaveLastUsedWeapon(CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(WeaponSlotEnum.Primary));
            CharacterData.Instance.ArmoryInfo.WeaponPrefs.SaveLastUsedWeapon(CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(WeaponSlotEnum.Melee));
        }

        /// <summary>
        /// The base maximums come from the balance table for the character level and from total
        /// armor durability. Each perk then multiplies the running value, so the bonuses compound.
        /// For example, armor 100 becomes 120 with Radioactive Power2 0.2, then 132 with Armored
        /// 0.1, then 198 with Tank 0.5.
        /// </summary>
        private void InitPlayerPerks()
        {
            Perks = PerkInfo.DeSerializePerksPhoton(this.GetCustomProperty<string>("PS", null));

            UpdateActivePerks();

            maxHealth.Value = StuffManager.Instance.GetBalanceInfo(CharacterData.Instance.Level).Health;
            maxArmor.Value = CharacterData.Instance.ArmoryInfo.GetTotalDurability();
            if (ActivePerks.HasFlag(PerkTypeEnum.Radioactive))
            {
                maxHealth.Value += maxHealth.Value * Perks[PerkTypeEnum.Radioactive].Power2;
                maxArmor.Value += maxArmor.Value * Perks[PerkTypeEnum.Radioactive].Power2;
            }
            if (ActivePerks.HasFlag(PerkTypeEnum.Armored))
            {
                maxArmor.Value += maxArmor.Value * Perks[PerkTypeEnum.Armored].Power1;
            }
            if (ActivePerks.HasFlag(PerkTypeEnum.Tank))
            {
                maxArmor.Value += maxArmor.Value * Perks[PerkTypeEnum.Tank].Power2;
            }
            if (ActivePerks.HasFlag(PerkTypeEnum.ToughGuy))
            {
                maxHealth.Value += maxHealth.Value * Perks[PerkTypeEnum.ToughGuy].Power1;
            }
        }

        /// <summary>
        /// Spawns the shadow prefab with a DamageBody that points back at this player. BaseService
        /// then keeps it at Position.
        /// </summary>
        private void BuildShadowAvatar()
        {
            ShadowAvatar = UnityEngine.Object.Instantiate<GameObject>(ResourceHolder.Instance.ShadowPrefab);
            ShadowAvatar.name = "shadow_" + NickName;
            ShadowAvatar.AddComponent<DamageBody>().Player = this;
        }

        /// <summary>
        /// Creates the avatar and links it both ways: the avatar knows its Player, and its triggers
        /// call OnTriggerEnter. GameObject becomes the avatar's object, named from ID. Cached
        /// properties and armor are applied before the ragdoll is switched off and then on again.
        /// </summary>
        private void LocalInit()
        {
            AttachedAvatar = AvatarBase.Create();
            AttachedAvatar.OnTriggerEnterEvent = OnTriggerEnter;
            AttachedAvatar.Player = this;

            GameObject = AttachedAvatar.gameObject;
            GameObject.name = "Player_" + ID;

            CacheProperties();
            SetAvatarArmors();
            AttachedAvatar.RagdollEnable(false);
            AttachedAvatar.RagdollEnable(true);

            Debug.LogFormat("{0} INIT", ToString());

        }

        /// <summary>
        /// Marks the player alive, clears the per-life flags, publishes the equipped weapons, and
        /// refills health and armor. It then grants 1.5 seconds of invulnerability, moves the soul
        /// to the respawn point and sends the respawn. The two hashtables hold the same entries:
        /// one goes to the properties, the other to the avatar and the network message.
        /// </summary>
        public void DoRespawn()
        {
            Alive = true;
            JustRecovered = false;
            isBeltExploded = false;
            var weaponHashEquipped = new ExitGames.Client.Photon.Hashtable();
            var weaponHashSelected = new ExitGames.Client.Photon.Hashtable();
            foreach (var slot in Helper.GetActualWeaponSlots())
            {
                weaponHashEquipped.Add(PropertyEnum.Weapon(slot), CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(slot));
                weaponHashSelected.Add(PropertyEnum.Weapon(slot), CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(slot));
            }
            SetCustomProperties(weaponHashEquipped);

            armor.Value = maxArmor.Value;
            health.Value = maxHealth.Value;
            UpdateHealthArmorFields();

            Respawns += 1;

            CharacterData.Instance.ArmoryInfo.WeaponPrefs.SaveLastUsedWeapon(CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(WeaponSlotEnum.Primary));
            CharacterData.Instance.ArmoryInfo.WeaponPrefs.SaveLastUsedWeapon(CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(WeaponSlotEnum.Melee));

            // Needs timersManager and AttachedAvatar, so it only works after OnJoinRoom.
            AddBodyEffect(BodyEffectEnum.Invulnerable, 1.5f);

            var pos = (Vector3)GetRespawnPoint();
            Soul.Instance.transform.position = pos;

            UpdateAvatarWeapons(weaponHashSelected);
            Main.Instance.PhotonClient.SendRespawn(pos, weaponHashSelected);
        }

        /// <summary>
        /// Set by every OnKill. OnDie compares it with its killer for the revenge-by-grenade
        /// achievement.
        /// </summary>
        BasePlayer lastVictim;
        /// <summary>
        /// The first kill in the room sets the room's "FirstBlood" property and sends a FirstBlood
        /// banner instead of the kill-strike message. A victim streak of 2 sends Shutdown, and
        /// above 2 sends Combobreaker. A kill within 5 seconds of the last writes KillStreak+1,
        /// capped at 9, to "MKS"; a later kill writes 1. For example, KillStreak 2 and a kill 3
        /// seconds later give 3 and unlock MULTIKILL_3.
        /// </summary>
        public override void OnKill(DeathInfo info)
        {
            base.OnKill(info);
            DalriVex.Center.SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_NOT_ALONE", true);

            lastVictim = info.Victim;

            var doSendKill = true;
            if(!Main.Instance.PhotonClient.CurrentRoom.GetCustomProperty<bool>("FirstBlood", false))
            {
                Main.Instance.PhotonClient.CurrentRoom.SetCustomProperty("FirstBlood", true);
                doSendKill = false;
                Main.Send("combat_kill_event", this, KillBannerControl.CombatEventEnum.FirstBlood, lastVictim.NickName);
            }
            var victimCurrentStreak = info.Victim.KillStreak;
            if (victimCurrentStreak == 2)
            {
                Main.Send("combat_kill_event", this, KillBannerControl.CombatEventEnum.Shutdown, lastVictim.NickName);
            }
            else if (victimCurrentStreak > 2 )
            {
                Main.Send("combat_kill_event", this, KillBannerControl.CombatEventEnum.Combobreaker, lastVictim.NickName);
            }
            var timeout = 5f;
            var timeFromlastKill = Time.time - lastKillTime;
            if (timeFromlastKill <= timeout)
            {
                var currentStreak = Mathf.Clamp(KillStreak + 1, 0, 9);
                if (currentStreak == 3)
                {
                    DalriVex.Center.SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_MULTIKILL_3", true);
                }
                else if (currentStreak == 4)
                {
                    DalriVex.Center.SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_MULTIKILL_4", true);
                }

                SetCustomProperty("MKS", currentStreak);
            }
            else
            {
                SetCustomProperty("MKS", 1);
            }
            
            if (doSendKill)
            {
                Main.Send("combat_kill_strike", this, KillStreak, lastVictim.NickName);
            }
            // Updated only after the window check above, so the check measures the gap from the
            // previous kill.
            lastKillTime = Time.time;

            // Kills add to score "S" only in these three game types. Collect rooms score through
            // pickups.
            if (CurrentRoom.GameType == GameRoom.GameTypeEnum.Deathmatch 
                || CurrentRoom.GameType == GameRoom.GameTypeEnum.TeamDeathmatch 
                || CurrentRoom.GameType == GameRoom.GameTypeEnum.Tutorial)
            {
                IncScore();
            }

            Kills += 1;
            
            if (info.BodyPart == BodyPartEnum.Head)
            {
                Headshots += 1;
                Main.Send("combat_kill_event", this, KillBannerControl.CombatEventEnum.Headshot, lastVictim.NickName);
                DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_ID_HEADSHOTS", 1, 500);
            }

            // Each listed weapon type advances its own achievement toward 1000. Other types, such
            // as HandGrenade, add nothing here.
            switch (info.DamageType)
            {
                case DamageTypeEnum.Rifle:
                    DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_ID_RIFLE", 1, 1000);
                    break;
                case DamageTypeEnum.Melee:
                    DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_ID_MELEE", 1, 1000);
                    break;
                case DamageTypeEnum.Launcher:
                    DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_ID_LAUNCHER", 1, 1000);
                    break;
                case DamageTypeEnum.Shotgun:
                    DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_ID_SHOTGUN", 1, 1000);
                    break;
                case DamageTypeEnum.Sniper:
                    DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_ID_SNIPER", 1, 1000);
                    break;
            }
            if (info.DamageType == DamageTypeEnum.Shot)
            {
                // Assumes the victim has a weapon in the primary slot.
                if (info.Victim.Weapons[WeaponSlotEnum.Primary].Item.StuffWeapon.DamageType == DamageTypeEnum.Sniper)
                {
                    DalriVex.Center.SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_SNIPER_KILLER", true);
                }
            }
            // Grenade and launcher kills feed ApplyCoolDeath, which counts at most once per
            // second.
            if (info.DamageType == DamageTypeEnum.HandGrenade || info.DamageType == DamageTypeEnum.Launcher)
            {
                ApplyCoolDeath();
            }
        }

        /// <summary>
        /// Only counts the assist after the base handling.
        /// </summary>
        public override void OnAssist(DeathInfo info)
        {
            base.OnAssist(info);
            Assists += 1;
        }

        /// <summary>
        /// Plays a random pain clip on the avatar, and does nothing when the folder loaded no
        /// clips.
        /// </summary>
        private void PlayHit()
        {
            if (painSounds != null && painSounds.Length > 0)
            {
                EffectManager.PlayWorldSoundClip(AttachedAvatar.gameObject, painSounds[UnityEngine.Random.Range(0, painSounds.Length)]);
            }
        }

        /// <summary>
        /// Damage is ignored while dead, invulnerable, or when the room is missing or not Started.
        /// The base damage is scaled by type and by attacker, then by headshot and perks, and is
        /// taken from armor before health. At zero health it builds and sends the death.
        /// UpdateHealthArmorFields runs on every path that gets past the early returns.
        /// </summary>
        public override void TakeDamage(BasePlayer damager, Vector3 direction, float damage, DamageTypeEnum damageType, int StuffWeaponId, DamageHitInfo damageInfo)
        {
            if (!Alive || Invulnerable)
            {
                return;
            }
            if (CurrentRoom == null || CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
            {
                return;
            }

            // The hit effect spawns 0.3 units along the projectile's direction from the hit point
            // relative to the avatar.
            EffectManager.SpawnFleshHit(
                AttachedAvatar.transform.position + damageInfo.LocalPoint + damageInfo.Velocity.normalized * 0.3f, 
                damageInfo.Velocity.normalized, damageInfo.PlayerEffectPrefab);

            var bodyPart = BodyPartEnum.Unknown;
            bool isHeadShot;
            // Only Rifle, Shotgun and Sniper hits can be headshots: the world hit point must lie
            // within HeadColliderRadius of TopColliderPoint.
            if (damageType == DamageTypeEnum.Rifle 
                || damageType == DamageTypeEnum.Shotgun
                || damageType == DamageTypeEnum.Sniper)
            {
                isHeadShot = Vector3.Distance(damageInfo.LocalPoint + AttachedAvatar.transform.position, AttachedAvatar.TopColliderPoint) < AttachedAvatar.HeadColliderRadius;
                if (isHeadShot)
                {
                    bodyPart = BodyPartEnum.Head;
                }
            }

            // For these types the incoming value is a fraction of the total maximum. For example,
            // 0.5 against 100 health plus 50 armor becomes 75. Bot damage is scaled by difficulty
            // from the room Elo and the player level instead.
            if (damageType == DamageTypeEnum.Accident || damageType == DamageTypeEnum.HandGrenade)
            {
                damage *= TotalHitpointsMax;
            }
            else if(damager is CombatBot)
            {
                damage *= ServerSettings.CalcBotDifficulty(CurrentRoom.Elo, Level);
            }

            AttachedAvatar.TakeDamage(damageType);
            // Headshot doubling and the attacker's perks apply only when the damager is a
            // GamePlayer. For example, 20 becomes 40 on the head, then 50 with BrainsLover Power1
            // 0.25. CustomBullets then has a Power1 chance of a further ×1.5.
            if (damager is GamePlayer)
            {
                var gpDamager = damager as GamePlayer;
                //Передаем урон в цель
                if (damage > 0 && bodyPart == BodyPartEnum.Head)
                {
                    damage *= 2f;

                    if(gpDamager.ActivePerks.HasFlag(PerkTypeEnum.BrainsLover))
                    {
                        damage *= 1f + gpDamager.Perks[PerkTypeEnum.BrainsLover].Power1;
                    }
                }
                if (gpDamager.ActivePerks.HasFlag(PerkTypeEnum.CustomBullets))
                {
                    var chance = gpDamager.Perks[PerkTypeEnum.CustomBullets].Power1;
                    var rand = UnityEngine.Random.value;
                    if (rand < chance)
                    {
                        damage *= 1.5f;
                    }
                }
            }

            // Self-damage, such as the belt, never makes this player its own assister.
            if (damager != this)
            {
                Helper.AddNewOnly(damagersList, damager);
            }

            //Высчитываем броню
            armor.Value -= damage;
            // Example: armor 10 and damage 25 leave armor at −15. Health then drops by 15 and
            // armor is set to 0.
            if (armor.Value < 0)
            {
                //Добиваем damage в хэлс
                health.Value += armor.Value; //В отрицательной безопасности
                armor.Value = 0;
            }
            // In the tutorial level health never falls below 10% of maximum, so this method cannot
            // kill there.
            if(DalriVex.FlatArmy.Level.Instance is TutorialLevel)
            {
                health.Value = Mathf.Clamp(health.Value, maxHealth.Value * 0.1f, maxHealth.Value);
            }

            // Alive is published as false before SendDie, so any further damage returns early. The
            // death belt uses duration 2, while the random belt in RegenUpdate uses 0.
            if (health.Value <= 0)
            {
                Alive = false;
                var info = new DeathInfo();
                info.Assisters = damagersList;
                info.BodyPart = bodyPart;
                info.DamageType = damageType;
                info.Killer = damager;
                info.Victim = this;
                info.StuffWeaponId = StuffWeaponId;
                info.Direction = direction;

                Main.Instance.PhotonClient.SendDie(info);

                if (ActivePerks.HasFlag(PerkTypeEnum.ShortTemperedGuy) && !isBeltExploded)
                {
                    isBeltExploded = true;
                    SendExplosiveBelt(2f);//duration
                }
            }

            UpdateHealthArmorFields();
        }

        /// <summary>
        /// Pushes both progress ratios and raw values to the UI data keys. Every change to health
        /// or armor in this file calls it.
        /// </summary>
        private void UpdateHealthArmorFields()
        {
            Main.Instance.Data.Set("player_armor_progress", ArmorProgress);
            Main.Instance.Data.Set("player_health_progress", HealthProgress);
            Main.Instance.Data.Set("player_health_value", Health);
            Main.Instance.Data.Set("player_armor_value", Armor);
        }

        /// <summary>
        /// Acts only while the team is None in a team game type, and since Service calls it each
        /// time, it retries until it assigns a team. Remote players are counted per team, and
        /// entries in the room's "EF" array whose nickname matches no remote player are added. A
        /// matching "EF" entry for this player's own nickname decides the team outright.
        /// </summary>
        private void SetupTeam()
        {
            if (Team == (int)TeamEnum.None && Helper.IsTeamGametype(CurrentRoom.GameType))
            {
                // This is a deferred LINQ query, so every Count, Any and All below enumerates the
                // room's players again.
                var players = CurrentRoom.Players.Values.Where(o => o is RemotePlayer).Cast<GamePlayer>();
                var resultPlayers = players.Count(o => o.Team == (int)TeamEnum.Team1);
                var resultEnemies = players.Count(o => o.Team == (int)TeamEnum.Team2);

                var fakePlayers = CurrentRoom.GetCustomProperty("EF", null) as SquadPlayerInfo[];
                if (fakePlayers != null)
                {
                    var currentFake = fakePlayers.FirstOrDefault(o => o.Nickname == NickName);
                    if (currentFake != null)
                    {
                        Team = currentFake.Team;
                        SetTeam();
                        return;
                    }
                    resultPlayers += fakePlayers.Count(o => o.Team == (int)TeamEnum.Team1 && !players.Any(p => p.NickName == o.Nickname));
                    resultEnemies += fakePlayers.Count(o => o.Team == (int)TeamEnum.Team2 && !players.Any(p => p.NickName == o.Nickname));
                }

                // Assigns a team only once every remote player has one above None, which is also
                // true when there are no remote players. The player joins the smaller side. For
                // example, 3 against 2 gives Team2, and a tie, including 0 against 0, is decided
                // at random.
                if (players.All(o => o.Team > (int)TeamEnum.None))
                {
                    if (resultPlayers > resultEnemies)
                    {
                        Team = (int)TeamEnum.Team2;
                    }
                    else if (resultPlayers < resultEnemies)
                    {
                        Team = (int)TeamEnum.Team1;
                    }
                    else
                    {
                        Team = UnityEngine.Random.value > 0.5f ? (int)TeamEnum.Team1 : (int)TeamEnum.Team2;
                    }
                    SetTeam();
                }
            }
        }

        /// <summary>
        /// Publishes "T", then refreshes the effects on every game player's avatar in the room,
        /// since they may depend on team.
        /// </summary>
        private void SetTeam()
        {
            SetCustomProperty("T", Team);

            foreach (var p in CurrentRoom.GamePlayers)
            {
                p.AttachedAvatar.UpdateEffects();
            }
        }

        /// <summary>
        /// Heat cools by 25 per second. For example, a delta of 0.02 removes 0.5, 0.75 under
        /// Berserk, and more while sitting with Meditation, multiplied by 1 + Power1. Heat never
        /// drops below 0, and the UI updates only when the value changes.
        /// </summary>
        public override void Service(float delta)
        {
            SetupTeam();

            // Clears the streak after 5 seconds without a kill.
            if (Time.time > lastKillTime + 5 && KillStreak != 0)
            {
                SetCustomProperty("MKS", 0);
            }

            float decrease = delta * 25;
            if (BodyEffects.HasFlag(BodyEffectEnum.Berserk))
            {
                decrease *= 1.5f;
            }

            if (ActivePerks.HasFlag(PerkTypeEnum.Meditation))
            {
                if (AttachedAvatar.IsSitting)
                {
                    decrease *= 1 + Perks[PerkTypeEnum.Meditation].Power1;
                }
            }

            float newHeat = Mathf.Max(currentHeat.Value - decrease, 0);

            if (currentHeat.Value != newHeat)
            {
                currentHeat.Value = newHeat;
                Main.Instance.Data.Set("player_heat_progress", HeatProgress);
            }
            // The timers manager, including effect-end tasks, advances only through this call.
            BaseService(delta);

            if (Alive)
            {
                // Falling below y = −100 kills the player through SendDie, with an otherwise empty
                // DeathInfo pointing up.
                if (Position.y < -100)
                {
                    Debug.LogWarning("Negative position. Death");
                    Alive = false;
                    Main.Instance.PhotonClient.SendDie(new DeathInfo() { Direction = Vector3.up});
                }
            }

            // Bulletproof needs 30 unbroken seconds alive at no more than 10% health. Any frame
            // outside that range resets the timer, and the flag is cleared after the unlock so it
            // fires once.
            if (Achievements.NeedAchieveBulletproof && Alive && HealthProgress <= 0.1f)
            {
                if (!nearDeath)
                {
                    nearDeathTime = Time.time;
                }
                nearDeath = true;

                if (Time.time - nearDeathTime > 30f)
                {
                    DalriVex.Center.SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_BULLETPROOF", true);
                    Achievements.NeedAchieveBulletproof = false;
                }
            }
            else
            {
                nearDeath = false;
            }
        }
        /// <summary>
        /// State of the Bulletproof timer. nearDeathTime is the start of the current low-health
        /// stretch.
        /// </summary>
        bool nearDeath;
        float nearDeathTime;

        /// <summary>
        /// Skips the timers after OnLeaveRoom, when timersManager is null. It keeps the shadow at
        /// Position and copies the grenade-in-hand state and body effects onto the avatar.
        /// </summary>
        void BaseService(float delta)
        {
            if (timersManager != null)
            {
                timersManager.Service();
            }

            if (ShadowAvatar != null)
            {
                ShadowAvatar.transform.localPosition = Position;
            }

            if (AttachedAvatar != null)
            {
                AttachedAvatar.IsGrenadeInHand = IsGrenadeInHand;
                AttachedAvatar.BodyEffects = BodyEffects;
            }

            // The Lerp factor is deltaTime × 15. At about 60 frames per second that is roughly
            // 0.25, so a quarter of the remaining gap closes each frame.
            ShootingVectorSmooth = Vector2.Lerp(ShootingVectorSmooth, ShootingVector, Time.deltaTime * 15f);
        }



        /// <summary>
        /// Marks the player dead, notifies the killer banner and the respawn flow, counts the death
        /// and checks the revenge achievement. It then resets "MKS", clears the damager list and
        /// plays a random death sound on the avatar.
        /// </summary>
        public override void OnDie(DeathInfo info)
        {
            Alive = false;
            base.OnDie(info);
            Main.Send("show_killer_banner_info", this, info);
            Main.Send("start_respawn_process", this);

            Deaths += 1;

            // Unlocks when the killer is the player last killed by us and the weapon is a hand
            // grenade. An unknown StuffWeaponId (a belt or an accident) is no grenade.
            if (info != null && info.Killer != null && lastVictim != null 
                && info.Killer == lastVictim 
                && StuffManager.Instance.Weapons.Find(w => w.StuffId == info.StuffWeaponId)?.DamageType == DamageTypeEnum.HandGrenade)
            {
                DalriVex.Center.SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_FIRE", true);
            }

            var hash = new ExitGames.Client.Photon.Hashtable();
            hash.Add("MKS", 0);
            SetCustomProperties(hash);

            damagersList.Clear();

            DalriVex.FlatArmy.EffectManager.PlayWorldSoundClip(AttachedAvatar.gameObject, currentDeadSounds[UnityEngine.Random.Range(0, currentDeadSounds.Length)]);
        }
        #region Perks
        /// <summary>
        /// Sends the belt as a shot from the current position with zero direction and the Accident
        /// type. The duration goes out in DamageMod, so a victim's TakeDamage scales any Accident
        /// value by its total maximum.
        /// </summary>
        void SendExplosiveBelt(float duration)
        {
            var shootInfo = new ShootInfo();
            shootInfo.Position = Position;
            shootInfo.Direction = Vector3.zero;
            shootInfo.DamageType = DamageTypeEnum.Accident;
            shootInfo.WeaponSlot = WeaponSlotEnum.ExplosiveBelt;
            shootInfo.DamageMod = duration;
            Main.Instance.PhotonClient.SendShoot(shootInfo);
        }
        #endregion
        /// <summary>
        /// Counts at most one step per second. For example, one grenade killing two players in the
        /// same frame advances the achievement once.
        /// </summary>
        public void ApplyCoolDeath()
        {
            if (Time.time - lastCoolDeathApplyTime > 1)
            {
                lastCoolDeathApplyTime = Time.time;
                DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_ID_COOL_DEATH", 1, 100);
            }
        }

        #endregion Local Methods
        #endregion

        #region Custom Properties
        /// <summary>
        /// Wraps a single key and value into a Hashtable for SetCustomProperties.
        /// </summary>
        protected void SetCustomProperty(string key, object value)
        {
            var hash = new ExitGames.Client.Photon.Hashtable();
            hash[key] = value;
            SetCustomProperties(hash);
        }

        public void IncScore()
        {
            IncCustomProperty("S");
        }

        /// <summary>
        /// Reads the current int, 0 when absent, and writes it back plus one. For example, a score
        /// of 4 becomes 5.
        /// </summary>
        protected void IncCustomProperty(string key)
        {
            var prop = this.GetCustomProperty<int>(key, 0);
            SetCustomProperty(key, ++prop);
        }
        /// <summary>
        /// Builds one Hashtable from the pairs. Hashtable.Add throws if the same key appears twice.
        /// </summary>
        protected void SetCustomProperties(params KeyValuePair<string, object>[] args)
        {
            var hash = new ExitGames.Client.Photon.Hashtable();
            foreach (var arg in args)
            {
                hash.Add(arg.Key, arg.Value);
            }
            SetCustomProperties(hash);
        }
        #endregion
        #endregion
    }
}
