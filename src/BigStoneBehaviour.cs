/*
 * Handles a big stone's trigger contacts: interactive objects with BigStoneHit get their hit child
 * switched off and back on, and players take 10 damage with no source along the direction from the
 * stone to the player's collider centre.
 */
using UnityEngine;

namespace DalriVex.FlatArmy {
    public class BigStoneBehaviour : MonoBehaviour {
        private void OnTriggerEnter(Collider other) {
            var obj = other.gameObject;
            if (Helper.IsOnLayer(obj, LayerEnum.Interactive)) {
                var hit = obj.GetComponent<BigStoneHit>();
                if (hit != null) {
                    // Turning it off first means a child that is already active is reactivated, so
                    // its enable-time behaviour runs again.
                    hit.Switch(false);
                    hit.Switch(true);
                }
            }

            if (Helper.IsOnLayer(obj, LayerEnum.Player)) {
                var normal = (other.bounds.center - this.transform.position).normalized;
                var damageBody = obj.GetComponent<DamageBody>();
                if (damageBody != null) {
                    damageBody.Player.TakeDamage(null, normal, 10, DamageTypeEnum.Healthkit);
                }
            }
        }
    }
}
