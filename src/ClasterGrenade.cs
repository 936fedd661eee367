/*
 * ClasterGrenade is a grenade on a 3-unit fuse that, when it goes off, spawns five short-fuse
 * GrenadeCharges from the pool, each sent in a pseudo-random direction in the XY plane. The owner
 * can't set it off at first: the owner's overlap is ignored until the grenade has once been clear
 * of the owner and more than half a second has passed. Its own Explode override routes every
 * detonation, including timed ones, through the burst.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class ClasterGrenade : GrenadeCharge
    {
        private System.Random rand;
        private int seed;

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
            // This adds a second direction × BulletSpeed velocity change on top of the one
            // GrenadeCharge.Set already applied. Resetting timeElapsed to 3 also drops any fuse
            // extension the base added.
            rigidBody.AddForce(direction * instance.Item.StuffWeapon.BulletSpeed, ForceMode.VelocityChange);
            rigidBody.AddTorque(new Vector3(10, 0, 10));
            timeElapsed = 3;
            canHitOwner = false;

            // The seed comes from the spawn x coordinate: x = 1.234 gives CeilToInt(123.4) = 124.
            // Equal seeds give System.Random equal sequences, so grenades spawned at the same x
            // scatter the same way.
            seed = Mathf.CeilToInt(position.x * 100);
            rand = new System.Random(seed);
        }

        public override void Update()
        {
            base.Update();
            if (Visible == false)
                return;

            timeElapsed = Mathf.Clamp(timeElapsed - Time.deltaTime, 0, timeElapsed);
            if (timeElapsed == 0)
            {
                CustomExplode(Vector3.up);
                return;
            }

            var anyHits = false;
            foreach (var col in Physics.OverlapSphere(transform.position, 0.1f, Helper.GetLayerMask(LayerEnum.Player)))
            {
                if (Owner != null)
                {
                    if (Owner.GameObject != null)
                    {
                        // The owner is found by comparing GameObjects rather than through
                        // DamageBody. An overlap with the owner is skipped while canHitOwner is
                        // false or during the first 0.5 seconds of the fuse.
                        if (Owner.GameObject == col.gameObject)
                        {
                            anyHits = true;
                            if (canHitOwner == false || timeElapsed > 2.5f)
                                continue;
                        }
                    }
                }

                DamageBody damageBody = col.transform.GetComponent<DamageBody>();
                if (damageBody != null && damageBody.Player.CanHitBy(Owner))
                {
                    CustomExplode((transform.position - col.transform.position).normalized);
                }
                // Only the first collider that is not skipped is examined; the method returns
                // whether or not that collider detonated the grenade.
                return;
            }

            if (anyHits == false)
            {
                // Once a frame passes with no overlap with the owner, the owner becomes able to
                // trigger the grenade.
                canHitOwner = true;
            }
        }
        protected override void Explode()
        {
            CustomExplode(Vector3.up);
        }
        void CustomExplode(Vector3 normalDirection)
        {
            // The position is read before base.Explode, which may already have parked the charge
            // at z -999 if it has no trails.
            var pos = transform.position;
            base.Explode();

            float countBlasts = 5;

            List<Vector3> deltas = new List<Vector3>();
            for (var i = 0; i < countBlasts; i++)
            {
                // Next(-100, 100) returns -100 to 99 for x and y, and z stays 0, so each
                // sub-grenade flies in the 2D plane.
                var dir = new Vector3(rand.Next(-100, 100), rand.Next(-100, 100), 0);
                var delta = dir.normalized;
                deltas.Add(delta);
            }

            foreach (var delta in deltas)
            {
                var bullet = BulletPool.Instance.GetFreeBullet<GrenadeCharge>(100);
                bullet.Set(pos, delta, Owner, instance, 1);
                // The sub-grenades get full damageMod and a 0.4–0.6 second fuse, which replaces
                // the 3 seconds set by their own Set.
                bullet.timeElapsed = Random.Range(.4f, .6f);
            }
        }
    }
}
