/*
 * A CombatBot that a tutorial drives step by step. Public flags gate spawning, movement, shooting
 * mode and damage, and the Manual methods respawn at a waypoint id, fire at the local player or
 * walk to a waypoint. Reaching within 0.3 units of desiredPosition in Service turns movement off,
 * and the IsAbleToMove setter also clears desiredPosition. Deaths are reported to the tutorial
 * level before the base handling.
 */
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace DalriVex.FlatArmy
{
    public class TutorialBot : CombatBot
    {
        public TutorialBot(LoadBalancingClient client, string name, int actorID) : base(client, name, actorID) { }

        public bool IsAbleToSpawn { get; set; }
        public bool IsNotTakingDamage { get; set; }
        public ShootingAbility Shooting { get; set; }

        private bool isAbleToMove;
        public bool IsAbleToMove
        {
            get
            { 
                return isAbleToMove;
            }

            set
            { 
                isAbleToMove = value; 
                // Both enabling and disabling movement reset desiredPosition. Set IsAbleToMove to
                // true before ManualMovement, not after, or the arrival check loses its target.
                // Vector2.zero serves as "no target", so a destination at the origin is never
                // detected as reached.
                desiredPosition = Vector2.zero;
            }
        }

        private float shootingCooldown = 2.2f;
        public float ShootingCooldown
        {
            get { return shootingCooldown; }
            set { shootingCooldown = value; }
        }

        /// <summary>
        /// -1 means no limit: countOfShoots starts at 0 and only increases, so it never equals -1.
        /// Example: with a limit of 3, every Shoot call after the third counted shot returns at
        /// once.
        /// </summary>
        private int shootsLimit = -1;
        public int ShootsLimit
        {
            get { return shootsLimit; }
            set { shootsLimit = value; }
        }

        private TutorialLevel TutorialLevel
        {
            get
            {
                // A direct cast, so it throws InvalidCastException whenever the current level is
                // not a TutorialLevel.
                return (TutorialLevel)DalriVex.FlatArmy.Level.Instance;
            }
        }

        private float lastShootingTime = 0f;
        private int nonDamageHitsTaken = 0;
        private int countOfShoots = 0;
        private Vector2 desiredPosition = Vector2.zero;
        /// <summary>
        /// Number of 1-damage hits absorbed while IsNotTakingDamage is set before a hit becomes
        /// lethal.
        /// </summary>
        private int nonDamageHits = 8;

        public virtual void ManualRespawn(int waypointId, int weaponItem = 35)
        {
            // Restarts the AllowWithCooldown timer so the first shot after respawn waits a full
            // cooldown.
            lastShootingTime = Time.time;

            Hashtable prop = new Hashtable();
            prop.Add(PropertyEnum.Weapon(WeaponSlotEnum.Primary), new WeaponItem(weaponItem, 21, 1.0f, 1.0f, 1.0f, 1));
            SetCustomProperties(prop);

            // Health is 150 plus the armor value of every filled armor slot, and it also becomes
            // the maximum.
            HitPoints = 150;
            foreach (var armor in Armors)
            {
                if (armor.Value != null)
                {
                    HitPoints += armor.Value.Armor;
                }
            }
            MaxHitPoints = HitPoints;

            Grenades = 0;

            // First throws when no waypoint has this id.
            var waypoint = DalriVex.FlatArmy.Level.Instance.LevelMapInfo.WayPoints.First(v => { return v.Id == waypointId; });
            var spawnPoint = waypoint.Position;
            pathfinder.Init(spawnPoint);

            Hashtable newProps = new Hashtable();
            foreach (var slot in Helper.GetActualWeaponSlots())
            {
                string key = PropertyEnum.Weapon(slot);
                newProps.Add(key, this.GetCustomProperty<object>(key));
            }
            Main.Instance.PhotonClient.SendRespawn(pathfinder.Position, newProps, this);

            SetCustomProperty("ALV", true);
        }

        public virtual void ManualShoot(bool isMelee = false)
        {
            // Aims straight from the bot's position at the local player. It skips Shoot's mode,
            // cooldown and limit checks and does not count toward countOfShoots.
            Vector2 vector = Main.Instance.PhotonClient.LocalPlayer.Position - Position;
            vector = vector.normalized;
            LastShootingVector = vector;
            var info = new ShootInfo
            {
                Position = GunBarrelPosition,
                Direction = vector,
                WeaponSlot = isMelee ? WeaponSlotEnum.Melee : WeaponSlotEnum.Primary,
                DamageMod = 1,
                Subject = this
            };
            Main.Instance.PhotonClient.SendShoot(info);
        }

        public virtual void ManualMovement(int waypointId)
        {
            Vector2 destination = DalriVex.FlatArmy.Level.Instance.LevelMapInfo.WayPoints.First(w => { return w.Id == waypointId; }).Position;
            desiredPosition = destination;
            // The result of SetDesiredPosition is ignored, so an unreachable waypoint leaves
            // desiredPosition set while the pathfinder has no destination.
            pathfinder.SetDesiredPosition(destination);
        }

        public override void DoRespawn()
        {
            if (!IsAbleToSpawn)
            {
                return;
            }

            base.DoRespawn();
        }

        public override void OnDie(DeathInfo info)
        {
            TutorialLevel.OnBotDie();
            base.OnDie(info);
        }

        public override void OnKill(DeathInfo info)
        {
            base.OnKill(info);
        }

        public override void Shoot(BasePlayer player, WeaponSlotEnum slot)
        {
            // Once the limit is hit, no mode can fire, including MeleeOnly.
            if (countOfShoots == shootsLimit)
            {
                return;
            }
            switch (Shooting)
            {
                case TutorialBot.ShootingAbility.Allow:
                    ++countOfShoots;
                    lastShootingTime = Time.time;
                    base.Shoot(player, slot);
                    break;
                // Example: cooldown 2.2 and last shot at 10.0. A call at 12.0 has waited 2.0 and
                // is dropped, while a call at 12.3 fires and restarts the timer.
                case TutorialBot.ShootingAbility.AllowWithCooldown:
                    var timeSinceLastShoot = Time.time - lastShootingTime;
                    if (timeSinceLastShoot > shootingCooldown)
                    {
                        ++countOfShoots;
                        lastShootingTime = Time.time;
                        base.Shoot(player, slot);
                    }
                    break;
                // Counts toward the limit but leaves lastShootingTime unchanged.
                case TutorialBot.ShootingAbility.MeleeOnly:
                    ++countOfShoots;
                    base.Shoot(player, WeaponSlotEnum.Melee);
                    break;
                case TutorialBot.ShootingAbility.Disallow:
                    break;
            }
        }

        protected override void SendMove()
        {
            if (!IsAbleToMove)
            {
                return;
            }
		
            base.SendMove();
        }

        public override void TakeDamage(BasePlayer damager, Vector3 direction, float damage, DamageTypeEnum damageType, int StuffWeaponId, DamageHitInfo damageInfo)
        {
            if (IsNotTakingDamage)
            {
                // Example with nonDamageHits 8: hits counted 0 to 7 deal 1 damage, and hit number
                // 4 makes a bot that has not fired yet shoot back once. The hit that finds the
                // counter at 8, or any hit of type None or HandGrenade, deals 1000 and ends the
                // mode. The counter is never reset here, so enabling the mode again makes the next
                // hit lethal.
                if (nonDamageHitsTaken >= nonDamageHits || damageType == DamageTypeEnum.None || damageType == DamageTypeEnum.HandGrenade)
                {
                    damage = 1000f;
                    IsNotTakingDamage = false;
                }
                else
                {
                    damage = 1.0f;
                    if (nonDamageHitsTaken == nonDamageHits/2 && countOfShoots == 0)
                    {
                        ManualShoot();
                    }
                }
                ++nonDamageHitsTaken;
            }

            base.TakeDamage(damager, direction, damage, damageType, StuffWeaponId, damageInfo);
        }

        public override void Service(float delta)
        {
            if(desiredPosition != Vector2.zero)
            {
                // Arrival within 0.3 units stops sending moves. Through the setter it also clears
                // desiredPosition, so this check runs once per destination.
                if ((Position - desiredPosition).magnitude < 0.3)
                {
                    IsAbleToMove = false;
                }
            }
            base.Service(delta);
        }

        public enum ShootingAbility : int
        {
            Allow = 0,
            AllowWithCooldown = 1,
            MeleeOnly = 2,
            Disallow = 3
        }
    }
}
