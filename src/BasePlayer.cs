// A player of the room (human, remote or bot): its synced properties, position, team and the game events it receives.
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class BasePlayer : Player
    {
        /// <summary>
        /// Created in the constructor and advanced from Service every frame.
        /// </summary>
        protected TimersManager timersManager;

        protected BasePlayer(string name, int actorID, bool isLocal, Hashtable actorProperties)
            : base(name, actorID, isLocal, actorProperties)
        {
            // Both shooting vectors start pointing right, so a player with no input yet aims along
            // +x rather than along a zero vector.
            ShootingVector = Vector2.right;
            ShootingVectorSmooth = Vector2.right;
            timersManager = new TimersManager(this);
        }

        public GameRoom CurrentRoom
        {
            // Null when the player is in no room or the room is not a GameRoom.
            get { return RoomReference as GameRoom; }
        }

        public GameObject GameObject { get; protected set; }
        public int Team { get; protected set; }
        public Vector2 Position { get; protected set; }
        public Vector2 PositionSmooth { get; protected set; }
        public Vector2 MovingVector { get; protected set; }
        public Vector2 ShootingVector { get; protected set; }
        public Vector2 ShootingVectorSmooth { get; protected set; }
        public bool IsGrenadeInHand { get; protected set; }

        public BodyEffectEnum BodyEffects
        {
            // Body effects travel as an int custom property and are cast back to the flag enum; a
            // missing value reads as 0, so no flags are set.
            get { return (BodyEffectEnum)GetCustomProperty<int>(PropertyEnum.BodyEffects); }
        }

        public virtual bool Alive
        {
            get { return GetCustomProperty<bool>(PropertyEnum.Alive); }
            // Written through SetCustomProperties, which also runs the CacheProperties hook.
            set { SetCustomProperties(new Hashtable { { PropertyEnum.Alive, value } }); }
        }

        public virtual bool Invulnerable
        {
            get { return BodyEffects.HasFlag(BodyEffectEnum.Invulnerable); }
            set
            {
                // Toggles only the Invulnerable bit and writes back the whole mask, so other body
                // effects are kept.
                BodyEffectEnum effects = value ? BodyEffects | BodyEffectEnum.Invulnerable : BodyEffects & ~BodyEffectEnum.Invulnerable;
                SetCustomProperties(new Hashtable { { PropertyEnum.BodyEffects, (int)effects } });
            }
        }

        public T GetCustomProperty<T>(string key, T def = default(T))
        {
            object value = CustomProperties[key];
            // The type test fails both for null and for a value stored with another type, for
            // example an int where a bool is asked for, and def is returned in either case.
            return value is T ? (T)value : def;
        }

        /// <summary>
        /// Both a network update here and a local write in SetCustomProperties end in the
        /// parameterless hook, so subclasses refresh derived fields in one place.
        /// </summary>
        public override void CacheProperties(Hashtable properties)
        {
            base.CacheProperties(properties);
            CacheProperties();
        }

        protected virtual void CacheProperties()
        {
        }

        public override void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, bool webForward = false)
        {
            base.SetCustomProperties(propertiesToSet, expectedProperties, webForward);
            CacheProperties();
        }

        // Friendly fire is off in team games; a player hits itself only when self is allowed.
        public bool CanHitBy(BasePlayer damager, bool self = true)
        {
            // With no damager the hit always applies.
            if (damager == null)
                return true;
            if (damager == this)
                return self;
            // Blocks a hit only in a team game type when both players share a team above 0; team 0
            // is never protected. Example: a Team 2 player hit by another Team 2 player in a team
            // game returns false.
            return !(CurrentRoom != null && CurrentRoom.GameType.IsTeamGametype() && Team > 0 && damager.Team == Team);
        }

        public virtual void OnJoinRoom()
        {
        }

        public virtual void OnLeaveRoom()
        {
        }

        public virtual void OnNewPosition(Vector2 position, Vector2 inputVector, Vector2 fireVector, bool isGrenadeInHand)
        {
            // Only the raw values are stored here; the smoothed copies catch up in Service.
            Position = position;
            MovingVector = inputVector;
            ShootingVector = fireVector;
            IsGrenadeInHand = isGrenadeInHand;
        }

        public virtual void OnShoot(ShootInfo info)
        {
        }

        public virtual void OnDie(DeathInfo info)
        {
            // Movement is zeroed so a dead player does not appear to keep moving; the shooting
            // vector is kept.
            MovingVector = Vector2.zero;
            IsGrenadeInHand = false;
        }

        public virtual void OnKill(DeathInfo info)
        {
        }

        public virtual void OnAssist(DeathInfo info)
        {
        }

        public virtual void OnRespawn(Vector2 pos, Hashtable weapons)
        {
            // The smoothed position is snapped too, so Service does not glide from the death spot
            // to the spawn point.
            Position = PositionSmooth = pos;
            MovingVector = Vector2.zero;
        }

        public void TakeDamage(BasePlayer damager, Vector3 direction, float damage, DamageTypeEnum damageType)
        {
            // Forwards with stuff weapon id 0 and the direction as the hit velocity.
            TakeDamage(damager, direction, damage, damageType, 0, new DamageHitInfo { Velocity = direction });
        }

        public virtual void TakeDamage(BasePlayer damager, Vector3 direction, float damage, DamageTypeEnum damageType, int StuffWeaponId, DamageHitInfo damageInfo)
        {
        }

        // Positions arrive every 0.05 s; the smooth ones follow them, and a jump of over 3 units (a respawn) is taken at once.
        public virtual void Service(float delta)
        {
            if (timersManager != null)
                timersManager.Service();
            // k is delta times 15, clamped to 1. At 60 fps delta is about 0.0167, so k is about
            // 0.25 and each frame closes a quarter of the remaining gap. At delta of 1/15 s or
            // more, k is 1 and the values snap.
            float k = Mathf.Clamp01(delta * 15f);
            PositionSmooth = Vector2.Distance(PositionSmooth, Position) > 3f ? Position : Vector2.Lerp(PositionSmooth, Position, k);
            ShootingVectorSmooth = Vector2.Lerp(ShootingVectorSmooth, ShootingVector, k);
        }
    }
}
