// A bonus lying on the map (prefab InGameBonuses/<type byte>): a trigger tagged "bonus", gone once a player touches it.
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class MapPickupBonus : MonoBehaviour
    {
        public GameRoom.BonusTypeEnum bonusType;

        private void Awake()
        {
            // The prefab is named after the type's byte; its clones keep that name in front.
            string digits = new string(name.TakeWhile(char.IsDigit).ToArray());
            byte type;
            if (byte.TryParse(digits, out type))
                bonusType = (GameRoom.BonusTypeEnum)type;
            gameObject.tag = "bonus";
            Collider col = GetComponent<Collider>();
            if (col != null)
                col.isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<DamageBody>() != null)
                Destroy(gameObject);
        }
    }
}
