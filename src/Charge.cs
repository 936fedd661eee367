/*
 * Charge is a pooled projectile component. Set re-arms it with damage, explosion radius and
 * velocity taken from the weapon item and the owner's active perks. Update then steps two
 * ContinuesPath sequences each frame: one ends the flight once its DeltaF passes 20, and the other
 * restores trail lengths after the charge has moved away from its start. StopPath hides the
 * meshes, shrinks the trails over the longest trail's time, and then DisableCharge parks the
 * object and clears Visible. Explode damages players in range scaled by distance, sets off nearby
 * grenades and rockets, pushes physics objects and then stops the charge. Subclasses move the
 * charge and decide when to call Explode, Stop or IsRicochet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Базовый класс занимается взрывом сообщением об уроне объекту. Летит в заданную сторону или вниз
    /// </summary>
    public abstract class Charge : MonoBehaviour
    {
        public bool Visible { get; protected set; }
        public BasePlayer Owner { get; protected set; }
        public float Damage { get; set; }
        public Vector3 Velocity { get; set; }

        /// <summary>
        /// Holds the current step sequence: the flight timeout after Set, or the trail fade after
        /// StopPath. It is set to null once the charge is disabled.
        /// </summary>
        private ContinuesPath path = new ContinuesPath();
        protected List<MeshRenderer> meshes;
        protected Dictionary<TrailRenderer, float> trails;
        protected PlayerWeaponInstance instance;

        /// <summary>
        /// Restores the trails to their stored lengths after the charge has travelled 0.5 units
        /// from its start. Until then the trails keep whatever length the last fade left them at,
        /// which is 0.001 for a reused charge.
        /// </summary>
        private ContinuesPath enableTrails = new ContinuesPath();
        protected bool exploded;
        protected bool stopped;
        protected Rigidbody rigidBody;
        /// <summary>
        /// Rigidbodies already pushed by this shot, so each one gets the impulse and the flesh
        /// effect once. Set replaces the list on every reuse.
        /// </summary>
        private List<Rigidbody> hittedObjects;
        protected float explosionRadius;
        private Vector3 startPos;
        private float trailsDuration;

        protected virtual void Awake()
        {
            rigidBody = GetComponent<Rigidbody>();
            // Keeps each trail's original time as the value, because StopPath overwrites the trail
            // times and enableTrails has to put them back.
            trails = gameObject.GetComponentsInChildren<TrailRenderer>().ToDictionary(o => o, o => o.time);
            meshes = gameObject.GetComponentsInChildren<MeshRenderer>(true).ToList();
            // With no trails, trailsDuration stays 0. StopPath then disables the charge at once,
            // so the fade never divides by it.
            if (trails.Count > 0)
                trailsDuration = trails.Max(o => o.Value);
        }

        protected void Stop(Vector3 stopPos)
        {
            transform.position = stopPos;
            Velocity = Vector3.zero;
            StopPath();
        }
        public virtual void Update()
        {
            // A hidden charge is forced back to the parking spot every frame, even if something
            // else moves it.
            if (Visible == false)
                transform.position = new Vector3(0, 0, -999);

            if (path != null)
                path.Update();

            if (enableTrails != null)
                enableTrails.Update();
        }

        public virtual void SpawnHitEffect(RaycastHit hitInfo)
        {
            if (hittedObjects.Contains(hitInfo.rigidbody) == false)
            {
                hittedObjects.Add(hitInfo.rigidbody);
                // The impulse is half the charge velocity, so a velocity of (40, 0, 0) adds (20,
                // 0, 0) to the body's velocity.
                hitInfo.rigidbody.AddForce(Velocity * 0.5f, ForceMode.VelocityChange);

                if (hitInfo.IsOnLayer(LayerEnum.Ragdoll))
                {
                    EffectManager.SpawnFleshHit(hitInfo.point, Velocity.normalized, instance.Info.PlayerEffectPrefab);
                }
            }
        }

        protected bool IsRicochet(RaycastHit hitInfo, Vector3 delta)
        {
            // Only grazing hits on the Level layer ricochet: the dot product of direction and normal below
            // 0.2 means the path is within about 11.5 degrees of the surface.
            if (hitInfo.transform.gameObject.layer == (int)LayerEnum.Level && Mathf.Abs(Vector3.Dot(delta.normalized, hitInfo.normal)) < 0.2f)
            {
                // The cast assumes the weapon info is a GunPrefabInfo. After reflecting, both the
                // velocity and the facing follow the new direction, so the caller's next frame
                // moves along the bounce.
                EffectManager.SpawnRicochet(hitInfo.point, (instance.Info as GunPrefabInfo).RicochetEffectPrefab);
                Velocity = Vector3.Reflect(Velocity, hitInfo.normal);
                transform.rotation = Quaternion.LookRotation(Velocity.normalized, Vector3.up);
                return true;
            }
            return false;
        }

        public virtual void Set(Vector3 position, Vector3 direction, BasePlayer owner, PlayerWeaponInstance instance, float damageMod)
        {
            this.instance = instance;
            startPos = position;
            transform.localPosition = position;

            // Custom is used both as the explosion radius and, for shotguns, as the divisor of
            // damage on the next lines.
            explosionRadius = instance.Item.StuffWeapon.Custom;

            if (instance.Item.StuffWeapon.DamageType == DamageTypeEnum.Shotgun)
            {
                // Shotgun damage is split by Custom, so an item Damage of 60 with Custom 6 gives
                // 10 per charge before damageMod is applied.
                Damage = instance.Item.Damage / instance.Item.StuffWeapon.Custom;
            }
            else
            {
                Damage = instance.Item.Damage;
            }

            if (owner is GamePlayer)
            {
                if ((owner as GamePlayer).ActivePerks.HasFlag(PerkTypeEnum.Shrapnel) && instance.Item.StuffWeapon.DamageType == DamageTypeEnum.HandGrenade)
                {
                    // The perk widens the radius by a fraction. A radius of 3 with Power1 0.5
                    // becomes 3 × 1.5 = 4.5.
                    explosionRadius *= (1 + (owner as GamePlayer).Perks[PerkTypeEnum.Shrapnel].Power1);
                }

                if ((owner as GamePlayer).ActivePerks.HasFlag(PerkTypeEnum.Bomber) && instance.Item.StuffWeapon.DamageType == DamageTypeEnum.Launcher)
                {
                    explosionRadius *= (1 + (owner as GamePlayer).Perks[PerkTypeEnum.Bomber].Power1);
                }
            }

            // damageMod is applied after the shotgun split and is not affected by the perks.
            Damage *= damageMod;

            var speed = instance.Item.StuffWeapon.BulletSpeed;

            if (owner is GamePlayer)
            {
                if ((owner as GamePlayer).ActivePerks.HasFlag(PerkTypeEnum.DoubleGunpowder) &&
                    instance.Item.StuffWeapon.DamageType == DamageTypeEnum.Shotgun)
                {
                    // A BulletSpeed of 50 with Power1 0.2 becomes 60.
                    speed += speed * (owner as GamePlayer).Perks[PerkTypeEnum.DoubleGunpowder].Power1;
                }
            }

            Velocity = direction * speed;
            Visible = true;
            Owner = owner;
            hittedObjects = new List<Rigidbody>();

            exploded = false;
            stopped = false;

            // The meshes, scale and BulletScale components are reset here because a reused charge
            // still carries the hidden state from its last StopPath.
            meshes.ForEach(o => o.enabled = true);
            gameObject.GetComponentsInChildren<BulletScale>().ToList().ForEach(o => o.Reload());
            transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            transform.localScale = Vector3.one;
            // Replacing path drops any trail fade left over from the previous use. The new step
            // stops the flight once DeltaF exceeds 20 without an explosion.
            path = new ContinuesPath();
            path.Add(p =>
            {
                if (p.DeltaF > 20)
                {
                    StopPath();
                    return Statuses.Next;
                }
                return Statuses.Wait;
            });

            enableTrails = new ContinuesPath();
            enableTrails.Add(p =>
            {
                var dist = Vector3.Distance(transform.position, startPos);
                if (dist > 0.5f)
                {
                    foreach (var pair in trails)
                        pair.Key.time = pair.Value;

                    return Statuses.Next;
                }
                return Statuses.Wait;
            });
        }


        /// <summary>
        /// Every ending goes through here: Stop, Explode and the flight timeout. The stopped flag
        /// makes later calls do nothing, so the fade starts only once per use.
        /// </summary>
        protected void StopPath()
        {
            if (stopped)
                return;

            stopped = true;

            meshes.ForEach(o => o.enabled = false);
            if (trails.Count == 0)
            {
                DisableCharge();
                return;
            }

            path = new ContinuesPath();
            path.Add(p =>
            {
                // Shortens each trail in proportion to elapsed DeltaF. A trail with time 0.4 and
                // trailsDuration 0.4 is at about 0.2 halfway through, and reaches 0.001 at the
                // end.
                var progress = Mathf.Clamp01(p.DeltaF / trailsDuration);
                foreach (var pair in trails)
                    pair.Key.time = Mathf.Lerp(pair.Value, 0.001f, progress);

                if (p.DeltaF > trailsDuration)
                {
                    DisableCharge();
                    return Statuses.Next;
                }
                return Statuses.Wait;
            });
        }
        /// <summary>
        /// Nulls both paths so Update stops stepping them, and clears instance. It then moves the
        /// charge to z -999 and marks it not Visible.
        /// </summary>
        void DisableCharge()
        {
            path = null;
            enableTrails = null;
            instance = null;
            transform.position = new Vector3(0, 0, -999);
            Visible = false;
        }

        protected virtual void Explode()
        {
            // The guard matters because explosions set each other off. Without it, a charge caught
            // in another blast could run its damage again.
            if (exploded == true)
                return;

            exploded = true;
            if (instance.Info.WallEffectPrefab != null)
            {
                EffectPool.Instance.SpawnProjectorNoSpam(instance.Info.WallEffectPrefab, new Vector3(transform.position.x, transform.position.y, 5));
            }

            // The shake strength is fed the 2D distance from the explosion to the local player.
            var dist = Vector2.Distance(transform.position, Main.Instance.PhotonClient.LocalPlayer.Position);
            CombatCamera.Instance.Shake(ShakeTypes.Explosion, dist);

            foreach (var col in Physics.OverlapSphere(transform.position, explosionRadius,
                Helper.GetLayerMask(LayerEnum.Player, LayerEnum.Bullets)))
            {
                // The distance to the collider's nearest bound point is divided by half the radius
                // and clamped to 1..3, and Damage is divided by the result. With radius 4 and a
                // distance of 1.5, the ratio clamps to 1 and full damage is dealt. At a distance
                // of 3 the ratio is 1.5, so two thirds of the damage is dealt.
                float koef = Mathf.Clamp(Vector3.Distance(transform.position, col.ClosestPointOnBounds(transform.position)) /
                    (explosionRadius * 0.5f), 1f, 3f);
                koef = Damage / koef;
                DamageBody damageBody = col.transform.GetComponent<DamageBody>();
                if (damageBody != null)
                {
                    DamageHitInfo hitInfo = new DamageHitInfo();
                    if (damageBody.Player.CanHitBy(Owner))
                    {
                        damageBody.Player.TakeDamage(Owner, transform.position, koef, instance.Item.StuffWeapon.DamageType, instance.Item.StuffId, hitInfo);
                    }
                }

                var charge = col.transform.GetComponent<Charge>();
                if (charge != this && charge != null)
                {
                    // Only other grenades and rockets in range detonate in a chain. ClasterGrenade
                    // is excluded even though it is a GrenadeCharge.
                    if (charge is GrenadeCharge || charge is Rocket)
                    {
                        if ((charge is ClasterGrenade) == false)
                            charge.Explode();
                    }
                }
            }

            foreach (var col in Physics.OverlapSphere(transform.position, explosionRadius, Helper.GetLayerMask(LayerEnum.Ragdoll, LayerEnum.Trash, LayerEnum.Interactive)))
            {
                if (col.GetComponent<Rigidbody>() != null)
                {
                    // A fixed velocity change of 10 is applied, falling off across
                    // explosionRadius. The achievement counter is bumped once for every collider
                    // with a Rigidbody when the owner is local.
                    col.GetComponent<Rigidbody>().AddExplosionForce(10, transform.position, explosionRadius, 0, ForceMode.VelocityChange);

                    if (Owner.IsLocal)
                    {
                        DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress(
                            "ACHIEVEMENT_ID",
                            1,
                            1000);
                    }
                }

                if (col.gameObject.IsOnLayer(LayerEnum.Interactive))
                {
                    var wc = col.GetComponent<WeakCliff>();
                    if (wc != null)
                        wc.TakeDamage();
                }
            }
            // The body is frozen so a grenade does not keep rolling while its trail fades out.
            if (rigidBody != null)
            {
                rigidBody.velocity = Vector3.zero;
                rigidBody.isKinematic = true;
                rigidBody.useGravity = false;
            }
            StopPath();
        }
    }
}
