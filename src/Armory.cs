/*
 * Keeps the player's owned weapons and armour, and records which item sits in each slot. Owned
 * items live in two lists and equipped ones in two slot-keyed maps. Adding an item broadcasts
 * "rebuild_armory", and removing an equipped item looks for a replacement. Equipped state is saved
 * as list positions by the GetEquiped*Indexes methods. RestoreEquippedItems brings it back by
 * first filling every slot with the best item and then overriding slots from those positions, so
 * the saved positions only hold while the lists keep their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalriVex.FlatArmy;
using UnityEngine;

namespace DalriVex.FlatArmy {
    public class Armory {
        /// <summary>
        /// A slot key exists only after EquipBestItems, a restore or an Equip call has written it,
        /// and its value may be null.
        /// </summary>
        Dictionary<WeaponSlotEnum, WeaponItem> equippedWeapons;
        Dictionary<ArmorSlotEnum, ArmorItem> equippedArmors;
        List<WeaponItem> guns;
        List<ArmorItem> armors;

        public Armory() {
            guns = new List<WeaponItem>();
            armors = new List<ArmorItem>();
            equippedWeapons = new Dictionary<WeaponSlotEnum, WeaponItem>();
            equippedArmors = new Dictionary<ArmorSlotEnum, ArmorItem>();
            WeaponPrefs = new PlayerWeaponPrefs();
        }
        public List<WeaponItem> Weapons { get { return guns; } }
        public List<ArmorItem> Armors { get { return armors; } }
        /// <summary>
        /// Returns at most one gun for each damage type from Helper.GetWeaponTypes, the one with
        /// the highest DPS, and skips types with no gun. OrderByDescending is stable, so on a DPS
        /// tie the earlier gun in the list wins.
        /// </summary>
        public List<WeaponItem> TopWeapons() {
            var res = new List<WeaponItem>();
            foreach (DamageTypeEnum damType in Helper.GetWeaponTypes()) {
                DamageTypeEnum damType1 = damType;
                var best = guns.Where(g => g.StuffWeapon.DamageType == damType1).OrderByDescending(g => g.DPS).FirstOrDefault();
                if (best != null)
                    res.Add(best);
            }
            return res;
        }
        public PlayerWeaponPrefs WeaponPrefs { get; private set; }
        public void Add(WeaponItem item) {
            guns.Add(item);
            Main.Send("rebuild_armory", null);
        }
        public void Add(ArmorItem item) {
            armors.Add(item);
            Main.Send("rebuild_armory", null);
        }
        public void RemoveItem(IArmoryItem item) {
            if (item is ArmorItem) {
                var armor = item as ArmorItem;
                armors.Remove(armor);
                if (IsEquipedItem(armor)) {
                    // With no other armour of that slot left, the slot is emptied.
                    var res = armors.FirstOrDefault(o => o.StuffArmor.Slot == armor.StuffArmor.Slot);
                    if (res == null) {
                        equippedArmors[armor.StuffArmor.Slot] = null;
                    } else {
                        // The candidate is only stored as the selected item, and the slot's map
                        // entry is left as it was.
                        Main.Instance.Data.Set("current_selected_item", res);
                    }
                }
            }
            if (item is WeaponItem) {
                var weapon = item as WeaponItem;
                guns.Remove(weapon);
                if (IsEquipedItem(weapon)) {
                    // Prefers another gun of the same damage type; falls back to the same slot,
                    // and empties the slot if neither exists.
                    var equip = guns.FirstOrDefault(o => o.StuffWeapon.DamageType == weapon.StuffWeapon.DamageType);
                    if (equip == null) {
                        equip = guns.FirstOrDefault(o => o.StuffWeapon.Slot == weapon.StuffWeapon.Slot);
                    }
                    if (equip == null) {
                        equippedWeapons[weapon.StuffWeapon.Slot] = null;
                    } else {
                        Main.Instance.Data.Set("current_selected_item", equip);
                    }
                }
            }
        }
        /// <summary>
        /// Takes the caller's lists themselves rather than copies. It sends no rebuild and leaves
        /// the equipped maps as they are.
        /// </summary>
        public void SetItems(List<WeaponItem> weapons, List<ArmorItem> armors) {
            guns = weapons;
            this.armors = armors;
        }
        public void EquipBestItems() {
            foreach (var slot in Helper.GetEnumValues<ArmorSlotEnum>()) {
                ArmorSlotEnum slot1 = slot;
                var best = armors.Where(a => a.StuffArmor.Slot == slot1).OrderByDescending(a => a.Armor).FirstOrDefault();
                equippedArmors[slot1] = best;
            }
            foreach (var slot in Helper.GetActualWeaponSlots()) {
                WeaponSlotEnum slot1 = slot;
                var best = guns.Where(g => g.StuffWeapon.Slot == slot1).OrderByDescending(g => g.DPS).FirstOrDefault();
                equippedWeapons[slot1] = best;
            }
        }
        /// <summary>
        /// Positions that are negative or out of range are dropped, because ElementAtOrDefault
        /// returns null for them. Example: weaponIndexes {2, -1} keeps only guns[2], which replaces
        /// the best-DPS pick in its own slot, while every other slot keeps the best pick.
        /// </summary>
        public void RestoreEquippedItems(int[] weaponIndexes, int[] armorIndexes) {
            EquipBestItems();
            var weapons = weaponIndexes.Select(o => guns.ElementAtOrDefault(o)).Where(o => o != null);
            var armors = armorIndexes.Select(o => this.armors.ElementAtOrDefault(o)).Where(o => o != null);
            foreach (var eSlotEnum in Helper.GetEnumValues<ArmorSlotEnum>()) {
                this.RestoreArmor(eSlotEnum, armors);
            }
            foreach (var eSlotEnum in Helper.GetActualWeaponSlots()) {
                this.RestoreWeapon(eSlotEnum, weapons);
            }
        }
        /// <summary>
        /// When several loaded items share a slot, the first in index order wins. With no match,
        /// the slot keeps its best-item pick.
        /// </summary>
        void RestoreWeapon(WeaponSlotEnum slot, IEnumerable<WeaponItem> loaded) {
            var item = loaded.FirstOrDefault(o => o.StuffWeapon.Slot == slot);
            if (item != null) {
                equippedWeapons[slot] = item;
            }
        }

        void RestoreArmor(ArmorSlotEnum slot, IEnumerable<ArmorItem> loaded) {
            var item = loaded.FirstOrDefault(o => o.StuffArmor.Slot == slot);
            if (item != null) {
                equippedArmors[slot] = item;
            }
        }
        public int[] GetEquipedArmorIndexes() {
            // Gives one entry for each map key, in the map's enumeration order. A null slot gives
            // -1 when the list holds no null.
            return equippedArmors.Select(o => armors.IndexOf(o.Value)).ToArray();
        }
        public int[] GetEquipedWeaponsIndexes() {
            return equippedWeapons.Select(o => guns.IndexOf(o.Value)).ToArray();
        }
        public WeaponItem GetEquippedWeapon(WeaponSlotEnum slot) {
            // Throws KeyNotFoundException if the slot was never written.
            return equippedWeapons[slot];
        }
        public ArmorItem GetEquippedArmor(ArmorSlotEnum slot) {
            return equippedArmors[slot];
        }
        public float GetTotalDurability() {
            // An empty slot (null, as EquipBestItems leaves it) adds nothing.
            return equippedArmors.Sum(o => o.Value == null ? 0 : o.Value.Armor);
        }
        public bool IsEquipedItem(WeaponItem item) {
            return equippedWeapons.ContainsValue(item);
        }
        public bool IsEquipedItem(ArmorItem item) {
            return equippedArmors.ContainsValue(item);
        }
        public void EquipWeapon(WeaponItem item) {
            // Null is ignored. Otherwise the item replaces whatever sat in its own slot, whether
            // or not it is in the owned list.
            if (item == null) return;
            equippedWeapons[item.StuffWeapon.Slot] = item;
        }
        public void EquipArmor(ArmorItem item) {
            if (item == null) return;
            equippedArmors[item.StuffArmor.Slot] = item;
        }
    }

}
