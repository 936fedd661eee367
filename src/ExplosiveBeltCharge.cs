/*
 * ExplosiveBeltCharge is an explosion attached to the owner's avatar. Set does not launch
 * anything; instead it schedules ExplodeBelt on a TimersManager that Update services each frame.
 * When the timer fires, the charge jumps to the avatar body, splatters blood and runs the shared
 * Explode.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class ExplosiveBeltCharge : Charge
    {
        private TimersManager timer;

        #region MonoBehaviour
        protected override void Awake()
        {
            base.Awake();
            timer = new TimersManager(this);
        }
        public override void Update()
        {
            base.Update();
            timer.Service();
        }
        #endregion

        /// <summary>
        /// base.Set is not called, so no velocity, paths or trail reset happen here. Damage is
        /// fixed at 0.5, the radius is twice Custom, and damageMod is passed to the timer as its
        /// delay.
        /// </summary>
        public override void Set(Vector3 position, Vector3 direction, BasePlayer owner, PlayerWeaponInstance instance, float damageMod)
        {
            this.instance = instance;
            Damage = 0.5f;
            explosionRadius = instance.Item.StuffWeapon.Custom * 2f;
            Visible = true;
            Owner = owner;
            exploded = false;
            stopped = false;

            transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            transform.localScale = Vector3.one;

            var player = owner as GamePlayer;
            timer.AddTask(damageMod, () => ExplodeBelt(player.AttachedAvatar.Body));
        }
        private void ExplodeBelt(Transform target)
        {
            // If the avatar body is gone, nothing explodes and the charge stays Visible.
            if (target == null)
                return;

            transform.localPosition = target.position;
            EffectPool.Instance.SpawnBloodOnWall(target.transform.position);
            Explode();
        }
    }
}
