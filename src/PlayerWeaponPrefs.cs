/*
 * Keeps a most-recent-first list of used weapon UniqueIds, saved as a ';'-joined string under
 * "weapons_usage" in P31Prefs. The list loads lazily on first access, and loading drops the ids of
 * weapons the character no longer owns.
 */
using System.Collections.Generic;
using UnityEngine;
using DalriVex.FlatArmy;
using Prime31;

namespace DalriVex.FlatArmy
{
    public class PlayerWeaponPrefs
    {
        const string weaponsUsageRecordId = "weapons_usage";
        List<int> usedWeaponIds;

        public List<int> UsedWeaponIds {
            get {
                // The field is set before Load runs, so Load's own use of this property does not
                // start loading again.
                if (usedWeaponIds == null) {
                    usedWeaponIds = new List<int>();
                    Load();
                }
                return usedWeaponIds;
            }
        }

        /// <summary>
        /// Moves the id to the front: using 3 and then 7 leaves [7, 3], saved as "7;3".
        /// </summary>
        public void SaveLastUsedWeapon(WeaponItem item) {
            var itemId = item.UniqueId;
            if (UsedWeaponIds.Contains(itemId)) {
                UsedWeaponIds.Remove(itemId);
            }
            UsedWeaponIds.Insert(0, itemId);
            Save();
        }

        void Save() {
            var res = string.Empty;
            foreach (var i in UsedWeaponIds) {
                res += i.ToString() + ";";
            }
            if (res.Length > 0)
                res = res.Remove(res.Length - 1);
            P31Prefs.setString(weaponsUsageRecordId, res);
        }
        public void Load() {
            var ownedIds = new List<int>();
            foreach (var i in CharacterData.Instance.ArmoryInfo.Weapons) {
                ownedIds.Add(i.UniqueId);
            }
            UsedWeaponIds.Clear();
            var record = P31Prefs.getString(weaponsUsageRecordId, string.Empty);
            // An empty record splits into one empty string, which fails to parse and adds nothing.
            foreach (var s in record.Split(';')) {
                int oid = 0;
                var result = int.TryParse(s, out oid);
                if (result && ownedIds.Contains(oid))
                    UsedWeaponIds.Add(oid);
            }
        }
    }
}
