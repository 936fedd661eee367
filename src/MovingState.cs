/*
 * Runs a combat bot's default roaming and fighting behaviour through methods tagged with Timer
 * attributes, each given its own period. SelectTargetUpdate picks a visible enemy within
 * shootDistance and stores it in pathfinder.ShootingTarget and canShoot, and ShootUpdate reads
 * both to fire once the target has stayed hittable for targetingDuration. The other timers hand
 * control to ChaseState, ConquestState or BonusState through Parent.ChangeState, or, in TDM rooms,
 * send the pathfinder toward a random ground waypoint near the map origin. Service moves the
 * pathfinder before the base state service runs.
 */
using System.Linq;
using UnityEngine;
using DalriVex.FSM;
using Random = UnityEngine.Random;

namespace DalriVex.FlatArmy
{
    public class MovingState : BaseBotState
    {
        #region Constructor/Destructor
        public MovingState(Pathfinder pathfinder, CombatBot bot) : base(pathfinder, bot)
        { }
        #endregion Constructor/Destructor

        #region Fields
        private float lastStop;
        private float lastGrenade;

        /// <summary>
        /// Set by SelectTargetUpdate from the line-of-sight test and read by ShootUpdate as the
        /// final gate before attacking.
        /// </summary>
        private bool canShoot;

        protected readonly float chaseDistance = 6f;
        protected readonly float shootDistance = 10f;
        protected readonly float stopCooldown = 15f;
        protected readonly float targetingDuration = 1f;
        /// <summary>
        /// Grows by 0.1 on each ShootUpdate tick while the target is hittable, and drops back to 0
        /// as soon as it is not.
        /// </summary>
        private float canSeeDuration;
        #endregion Fields


        #region Methods

        [Timer(0.5f)]
        protected void SelectTargetUpdate()
        {
            if (Main.Instance.PhotonClient == null || Main.Instance.PhotonClient.CurrentRoom == null)
            {
                return;
            }

            var nearestEnemies = GetNearestEnemies(shootDistance);
            // The current target is kept only while it is still among the enemies within
            // shootDistance. If it is in range but out of sight, canShoot becomes false and a new
            // target is searched for below.
            if (pathfinder.ShootingTarget != null && nearestEnemies.Contains(pathfinder.ShootingTarget))
            {
                canShoot = CanSee(pathfinder.ShootingTarget);
                if(canShoot)
                {
                    return;
                }
            }

            // While chasing or in melee, the target is not replaced, so the chased enemy stays set
            // even when it cannot be seen.
            if (Parent.StateName == "ChaseState" || Parent.StateName == "MeleeState")
            {
                return;
            }

            bool targetNotFound = true;

            // The first visible enemy, in the order GetNearestEnemies returns them, becomes the
            // target, and the loop stops there.
            foreach (var enemy in nearestEnemies)
            {
                if (CanSee(enemy))
                {
                    targetNotFound = false;
                    pathfinder.ShootingTarget = enemy;
                    canShoot = true;

                    // Chasing is skipped while capturing a flag. Outside conquest, an enemy closer
                    // than 6 units moves the bot to ChaseState with that enemy as the argument.
                    if (Parent.StateName != "ConquestState")
                    {
                        float distance = Vector2.Distance(enemy.Position, bot.Position);
                        if (distance < chaseDistance)
                        {
                            Parent.ChangeState("ChaseState", enemy);
                        }
                    }

                    break;
                }
            }

            // With no visible enemy the target is cleared, which also makes ShootUpdate reset
            // canSeeDuration on its next tick.
            if (targetNotFound)
            {
                pathfinder.ShootingTarget = null;
            }
        }

        [Timer(0.8f)]
        protected void SpecialsActionsUpdate()
        {
            if (Parent.StateName != "MovingState")
            {
                return;
            }

            if (Main.Instance.PhotonClient.CurrentRoom != null && Main.Instance.PhotonClient.CurrentRoom is ConquestRoom)
            {
                var room = Main.Instance.PhotonClient.CurrentRoom as ConquestRoom;

                // All flags are sorted by distance from the bot's smoothed position and then
                // filtered to other teams. The first result is therefore the nearest flag not held
                // by the bot's team.
                var nearestFlag = (from o in room.Flags
                                    orderby Vector3.Distance(o.transform.position, bot.PositionSmooth)
                                    select o)
                                    .Where(o => o.Team != bot.Team)
                                    .FirstOrDefault();

                if (nearestFlag != null && Vector3.Distance(bot.PositionSmooth, nearestFlag.transform.position) < 5f)
                {
                    Parent.ChangeState("ConquestState", nearestFlag);
                }
            }
        }

        [Timer(2.0f)]
        private void LongTimer()
        {
            // Applies only in TDM rooms while the bot has no target, so idle bots drift toward the
            // area around the map origin every two seconds.
            if (Main.Instance.PhotonClient.CurrentRoom != null && Main.Instance.PhotonClient.CurrentRoom is TDMRoom)
            {
                if (pathfinder.ShootingTarget == null)
                {
                    MoveToPosition(Vector2.zero, radius: 5f);
                }
            }
        }

        private void MoveToPosition(Vector2 patrolPosition, float radius)
        {
            // Keeps ground waypoints within radius of patrolPosition. The distance ordering here
            // is discarded by the random reordering below.
            var points = from o in Main.Instance.PhotonClient.CurrentRoom.Map.WayPoints
                where o.isGround
                orderby Vector3.Distance(patrolPosition, o.Position)
                where Vector3.Distance(patrolPosition, o.Position) <= radius
                select o;

            // Sorting on Random.value gives each point a random key, so FirstOrDefault returns a
            // random qualifying waypoint. If none qualifies, the pathfinder keeps its current
            // goal.
            var optimalPoint = from o in points
                orderby Random.value
                select o;

            var p = optimalPoint.FirstOrDefault();
            if (p != null)
            {
                var pos = p.Position;
                pathfinder.SetDesiredPosition(pos);
                Debug.DrawLine(bot.Position, pos, Color.blue, 3f);
            }
        }

        [Timer(0.5f)]
        protected void BonusUpdate()
        {
            if (Parent.StateName != "MovingState" || Main.Instance.PhotonClient.CurrentRoom == null)
            {
                return;
            }

            // Picks the nearest live bonus anywhere in the room, with no distance limit. Any
            // existing bonus pulls a moving bot into BonusState.
            var target = (from o in Main.Instance.PhotonClient.CurrentRoom.Bonuses
                where o != null && o.gameObject != null
                orderby Vector3.Distance(o.transform.position, bot.Position)
                select o).FirstOrDefault();

            if (target != null && Parent.StateName != "BonusState")
            {
                Parent.ChangeState("BonusState", target);
            }
        }

        [Timer(0.1f)]
        protected virtual void ShootUpdate()
        {
            // Example: with a 0.1 period, canSeeDuration reaches about 1.0 after ten consecutive
            // hittable ticks and passes targetingDuration around the tenth or eleventh tick. From
            // then on, TryAttack runs on every tick while canShoot holds.
            if (pathfinder.ShootingTarget != null && pathfinder.ShootingTarget.CanHitBy(bot))
            {
                canSeeDuration += 0.1f;
                if (canSeeDuration > targetingDuration)
                {
                    if(canShoot)
                    {
                        TryAttack(pathfinder.ShootingTarget);
                    }
                }
            }
            else
            {
                canSeeDuration = 0f;
            }
        }

        public override void Service()
        {
            // The pathfinder advances first so the base service sees this frame's position.
            pathfinder.Service();
            base.Service();
        }

        /// <summary>
        /// Casts a ray from the gun barrel toward the player, with a length equal to the distance
        /// from bot.Position to the player. Returns true only when no Level-layer collider lies
        /// along it.
        /// </summary>
        protected bool CanSee(BasePlayer player)
        {
            var vec = player.Position - bot.Position;
            var dist = vec.magnitude;
            vec.Normalize();
            var hit = Physics.Raycast(bot.GunBarrelPosition, vec, dist, Helper.GetLayerMask(LayerEnum.Level));
            return !hit;
        }
        #endregion Methods
    }
}
