/*
 * Defines how weapon prefabs fire, plus a plain record of one shot. GunPrefabInfo prepares its
 * renderers on Awake and hands firing to its base. The grenade variant replaces firing with a
 * pooled GrenadeCharge. The launcher fires through the base and also launches a pooled Rocket
 * chosen by BulletId.
 */
using UnityEngine;
using DalriVex.FlatArmy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalriVex.FlatArmy {
    /// <summary>
    /// Plain data for one shot, with no behaviour.
    /// </summary>
    public class ShootInfo {
        public float ShootTime { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 Direction { get; set; }
        public float DamageMod { get; set; }
        public DamageTypeEnum DamageType { get; set; }
        public WeaponSlotEnum WeaponSlot { get; set; }
        public NpcPlayer Subject { get; set; }
    }

    public class GrenadePrefabInfo : DalriVex.FlatArmy.GunPrefabInfo {
        public override void Shoot(Vector2 position, Vector2 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod) {
            // Uses pool id 0 whatever BulletId holds, and does not call the base Shoot.
            var nade = BulletPool.Instance.GetFreeBullet<GrenadeCharge>(0);
            nade.Set(position, direction, shooter, instance, damageMod);
        }
    }

    public class GunPrefabInfo : WeaponPrefabInfo {
        public int BulletId;
        public Transform LaserRay;
        public GameObject RicochetEffectPrefab;
        public Renderer[] flares;
        public Vector2 barrel;

        /// <summary>
        /// Flares start hidden and are kept out of Renderers. A null flares array becomes an empty
        /// one so the Contains filter still works. Each RendererSettings keeps the sharedMaterial
        /// the renderer had at Awake.
        /// </summary>
        protected override void Awake() {
            if (flares != null) {
                foreach (var o in flares) {
                    o.enabled = false;
                }
            }
            else {
                flares = new Renderer[0];
            }

            Renderers = new List<RendererSettings>();
            var rends = GetComponentsInChildren<Renderer>();
            if (rends != null && rends.Length > 0) {
                Renderers.AddRange(rends.Where(o => !flares.Contains(o)).Select(o => new RendererSettings {
                        Renderer = o, Material = o.sharedMaterial
                    }));
            }
            if (GetComponent<Renderer>() != null)
                Renderers.Add(new RendererSettings {
                    Renderer = GetComponent<Renderer>(),
                    Material = GetComponent<Renderer>().sharedMaterial
                });
        }

        public override void Shoot(Vector2 position, Vector2 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod) {
            base.Shoot(position, direction, shooter, instance, damageMod);
        }
    }

    public class LauncherPrefabInfo : DalriVex.FlatArmy.GunPrefabInfo {
        public override void Shoot(Vector2 position, Vector2 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod) {
            base.Shoot(position, direction, shooter, instance, damageMod);
            // Runs after the base shot and draws from the pool entry that matches this prefab's
            // BulletId.
            var rocket = BulletPool.Instance.GetFreeBullet<Rocket>(BulletId);
            rocket.Set(position, direction, shooter, instance, damageMod);
        }
    }
}
