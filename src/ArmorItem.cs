/*
 * Builds armour items and derives their display data and stats from the armour catalogue and the
 * per-level balance tables. The catalogue entry is looked up on first use and cached in a
 * non-serialized field, so a deserialized item fetches it again when first read. Armour value,
 * upgrade cap, upgrade price and salvage all reuse the shared formulas on WeaponItem. The Create
 * overloads pick a catalogue entry either by id or by rarity and slot, then roll the modifier from
 * the character's current level progress.
 */
using System;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    // An owned armour piece: a stuff id, its level, a rolled modifier (0..1) and upgrades; its armour comes from the balance data.
    [Serializable]
    public class ArmorItem : IArmoryItem, IRewardItem
    {
        /// <summary>
        /// Kept out of the save so only StuffId is stored; the StuffArmor getter refills it, and
        /// also refreshes it when StuffId has changed since it was cached.
        /// </summary>
        [NonSerialized]
        StuffArmor stuffArmor;

        /// <summary>
        /// Left empty for callers such as legacy loading that set the properties one by one.
        /// </summary>
        public ArmorItem()
        {
        }

        public ArmorItem(int stuffId, int level, float modifier, int upgrades)
        {
            StuffId = stuffId;
            Level = level;
            Modifier = modifier;
            Upgrades = upgrades;
        }

        public int StuffId { get; set; }
        public int Level { get; set; }
        public int Upgrades { get; set; }
        public float Modifier { get; set; }

        public StuffArmor StuffArmor
        {
            get
            {
                // First throws when no catalogue armour has this StuffId.
                if (stuffArmor == null || stuffArmor.StuffId != StuffId)
                    stuffArmor = StuffManager.Instance.Armors.First(o => o.StuffId == StuffId);
                return stuffArmor;
            }
        }

        public Rarity Rarity { get { return StuffArmor.Rarity; } }
        public string DisplayName { get { return StuffArmor.DisplayName; } }
        public string DisplayText { get { return DisplayName; } }
        public Sprite Icon { get { return StuffArmor.Icon; } }
        public GameObject Prefab { get { return StuffArmor.Prefab; } }

        /// <summary>
        /// Combines the rolled modifier with the upgrades applied, measured against the upgrade cap
        /// for this rarity and level.
        /// </summary>
        public float ModifierTotal { get { return WeaponItem.GetTotal(Modifier, Upgrades, MaximumUpgrades, Rarity); } }
        public float Armor { get { return WeaponItem.GetBalance(Level).Armor.GetValue(ModifierTotal); } }

        /// <summary>
        /// The cap is the number of upgrade prices listed for this rarity at this level.
        /// </summary>
        public int MaximumUpgrades { get { return WeaponItem.GetBalance(Level).RarityData[Rarity].UpgradePrices.Length; } }
        public int UpgradePrice { get { return WeaponItem.GetUpgradePrice(Level, Rarity, Upgrades); } }

        public IRewardItem Salvage()
        {
            return WeaponItem.GetSalvage(Level, Rarity, Upgrades);
        }

        public static ArmorItem Create(int stuffId)
        {
            return Create(stuffId, CharacterData.Instance.LevelProgress, CharacterData.Instance.Level);
        }

        static ArmorItem Create(int stuffId, float progress, int level)
        {
            // New items always start with zero upgrades.
            return new ArmorItem(stuffId, level, WeaponItem.Roll(progress), 0);
        }

        public static ArmorItem Create(Rarity rarity)
        {
            // Distinct keeps enum members that share a value from counting twice, so each slot
            // value has an equal chance.
            var slots = Helper.GetEnumValues<ArmorSlotEnum>().Distinct().ToList();
            return Create(rarity, slots[UnityEngine.Random.Range(0, slots.Count)]);
        }

        public static ArmorItem Create(Rarity rarity, ArmorSlotEnum slot)
        {
            return Create(rarity, slot, CharacterData.Instance.LevelProgress, CharacterData.Instance.Level);
        }

        public static ArmorItem Create(Rarity rarity, ArmorSlotEnum slot, float progress, int level)
        {
            var found = StuffManager.Instance.Armors.Where(o => o.Rarity == rarity && o.Slot == slot).ToList();
            // Prefers a random entry whose level interval contains the level, shuffling by random
            // sort keys. If none contains it, it takes the entry whose interval minimum is
            // nearest: at level 12, minimums 5 and 15 give distances 7 and 3, so the second is
            // chosen. First throws when no armour matches the rarity and slot at all.
            var stuff = found.Where(o => o.LevelInterval.Contain(level)).OrderBy(o => UnityEngine.Random.value).FirstOrDefault()
                ?? found.OrderBy(o => Mathf.Abs(o.LevelInterval.Min - level)).First();
            return Create(stuff.StuffId, progress, level);
        }
    }
}
