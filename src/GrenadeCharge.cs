/*
 * GrenadeCharge is a physics-driven grenade. Set hands movement to the Rigidbody with gravity and
 * a launch force, and the base Velocity field is not used to move it. Each frame, Update counts
 * down a fuse and explodes at zero, or explodes early when it overlaps a player the owner can hit.
 * The owner is ignored until the grenade has been clear of them once and half a second of the
 * 3-second fuse has passed.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Наследует логику большого взрыва, добавляет таймер до взрыва
    /// и взрывается через время или в случае соприкосновения с ним
    /// </summary>
    public class GrenadeCharge : Charge
    {
        /// <summary>
        /// This is the remaining fuse in seconds, counted down in Update. Its value is public so
        /// other code can set it, as ClasterGrenade does for its sub-grenades.
        /// </summary>
        public float timeElapsed;
        protected bool canHitOwner;

        #region MonoBehaviour
        protected override void Awake()
        {
            rigidBody = GetComponent<Rigidbody>();
            base.Awake();
        }
        #endregion

        public override void Set(Vector3 position, Vector3 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod)
        {
            base.Set(position, direction, shooter, instance, damageMod);
            rigidBody.isKinematic = false;
            rigidBody.useGravity = true;
            timeElapsed = 3;

            var speed = instance.Item.StuffWeapon.BulletSpeed;
            if (shooter is GamePlayer)
            {
                var player = shooter as GamePlayer;
                if (player.ActivePerks.HasFlag(PerkTypeEnum.StrongHand))
                {
                    speed += speed * player.Perks[PerkTypeEnum.StrongHand].Power1;
                }

                if (player.ActivePerks.HasFlag(PerkTypeEnum.ItsATrap))
                {
                    // The perk adds Power1 × 100 seconds. With Power1 0.02 the fuse becomes 3 + 2
                    // = 5 seconds.
                    timeElapsed += player.Perks[PerkTypeEnum.ItsATrap].Power1 * 100;
                }
            }

            rigidBody.AddForce(direction * speed, ForceMode.VelocityChange);
            canHitOwner = false;
        }

        public override void Update()
        {
            base.Update();
            if (Visible == false)
                return;

            // The clamp stops the countdown at exactly 0, which is the value the next check
            // compares against.
            timeElapsed = Mathf.Clamp(timeElapsed - Time.deltaTime, 0, timeElapsed);
            if (timeElapsed == 0)
            {
                Explode();
                return;
            }

            var anyHits = false;
            foreach (var col in Physics.OverlapSphere(transform.position, 0.1f, Helper.GetLayerMask(LayerEnum.Player)))
            {
                DamageBody damageBody = col.transform.GetComponent<DamageBody>();
                if (damageBody != null && damageBody.Player == Owner)
                {
                    anyHits = true;
                    // With a 3-second fuse, timeElapsed above 2.5 means less than half a second
                    // has passed since the throw.
                    if (canHitOwner == false || timeElapsed > 2.5f)
                        continue;
                }

                if (damageBody != null && damageBody.Player.CanHitBy(Owner))
                {
                    Explode();
                }
                // The method returns after the first collider that is not skipped, even when that
                // player cannot be hit.
                return;
            }

            if (anyHits == false)
            {
                canHitOwner = true;
            }
        }
    }
}
