/*
 * Rocket is a self-propelled charge that moves its own transform by Velocity each frame and
 * raycasts along the step against level and player layers. A grazing level hit ricochets, and any
 * other non-owner hit moves the rocket to the hit point and explodes it, unless that player can't
 * be hit. A short history of recent positions lets each raycast start a few frames back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Наследует логику большого взрыва
    /// </summary>
    public class Rocket : Charge
    {
        private List<Vector3> positions;

        #region MonoBehaviour
        protected override void Awake()
        {
            base.Awake();
        }
        #endregion

        public override void Set(Vector3 position, Vector3 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod)
        {
            base.Set(position, direction, shooter, instance, damageMod);
            positions = new List<Vector3>();
            positions.Add(position);
        }
        protected override void Explode()
        {
            try
            {
                // If the shared explosion throws, the error is logged and StopPath still runs, so
                // the rocket ends instead of staying live.
                base.Explode();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                StopPath();
            }
        }

        public override void Update()
        {
            base.Update();

            if (Visible == false)
                return;

            if (Owner == null)
                return;

            if (instance == null)
                return;

            if (exploded == true)
                return;

            var delta = Velocity * Time.deltaTime;
            // Casting from two stored positions back makes successive rays overlap, so a hit near
            // the end of an earlier step is checked again.
            Vector3 prevPos = GetPreviousPosition();
            var nextPos = transform.position + delta;
            var deltaPos = nextPos - prevPos;

            RaycastHit[] hits = Physics.RaycastAll(prevPos, deltaPos.normalized, deltaPos.magnitude, Helper.GetLayerMask(LayerEnum.Level, LayerEnum.Player));

            foreach (var hitInfo in hits)
            {
                if (IsRicochet(hitInfo, delta))
                {
                    // After a ricochet the frame ends without moving. The reflected Velocity is
                    // used from the next frame on.
                    return;
                }

                if (hitInfo.transform.gameObject != Owner.GameObject)
                {
                    transform.position = hitInfo.point;
                    DamageBody damageBody = hitInfo.transform.GetComponent<DamageBody>();
                    // A player that can't be hit is passed over and the next hit is checked,
                    // although the position has already been moved to its hit point.
                    if (damageBody != null && damageBody.Player.CanHitBy(Owner, false) == false)
                        continue;

                    Explode();
                }
            }

            transform.position += delta;

            positions.Add(transform.position);
            // Only the last 10 positions are kept, which is enough for GetPreviousPosition.
            if (positions.Count > 10)
                positions.RemoveAt(0);
        }

        private Vector3 GetPreviousPosition()
        {
            // Right after Set the list holds fewer than three entries, so the latest position is
            // used instead.
            if (positions.Count > 2)
                return positions[positions.Count - 3];
            else return positions.Last();
        }
    }
}
