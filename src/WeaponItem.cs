using System;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    // An owned weapon: a stuff id, its level and rolled modifiers (0..1) plus upgrades; stats come from the stuff and balance data.
    [Serializable]
    public class WeaponItem : IArmoryItem, IRewardItem
    {
        [NonSerialized]
        StuffWeapon stuffWeapon;

        public WeaponItem()
        {
            UniqueId = Guid.NewGuid().GetHashCode();
        }

        public WeaponItem(int stuffId, int level, float accuracy, float cooldown, float dps, int upgrades) : this()
        {
            StuffId = stuffId;
            Level = level;
            AccuracyModifier = accuracy;
            RateOfFireModifier = cooldown;
            DpsModifier = dps;
            Upgrades = upgrades;
        }

        public int StuffId { get; set; }
        public int Level { get; set; }
        public int Upgrades { get; set; }
        public int UniqueId { get; private set; }
        public float AccuracyModifier { get; set; }
        public float DpsModifier { get; set; }
        public float RateOfFireModifier { get; set; }

        // Seconds between two shots. Set, it takes the cooldown modifier, as the legacy profile names RateOfFireModifier.
        public float Cooldown { get { return 1f / RateOfFire; } set { RateOfFireModifier = value; } }

        public StuffWeapon StuffWeapon
        {
            get
            {
                if (stuffWeapon == null || stuffWeapon.StuffId != StuffId)
                    stuffWeapon = StuffManager.Instance.Weapons.First(o => o.StuffId == StuffId);
                return stuffWeapon;
            }
        }

        public Rarity Rarity { get { return StuffWeapon.Rarity; } }
        public string DisplayName { get { return StuffWeapon.DisplayName; } }
        public string DisplayText { get { return DisplayName; } }
        public Sprite Icon { get { return StuffWeapon.Icon; } }
        public Sprite MeshIcon { get { return StuffWeapon.MeshIcon; } }
        public GameObject Prefab { get { return StuffWeapon.Prefab; } }

        public float AccuracyModifierTotal { get { return GetTotal(AccuracyModifier, Upgrades, MaximumUpgrades, Rarity); } }
        public float DpsModifierTotal { get { return GetTotal(DpsModifier, Upgrades, MaximumUpgrades, Rarity); } }
        public float DPS { get { return GetBalance(Level).DPS.GetValue(DpsModifierTotal); } }
        public float RateOfFire { get { return StuffWeapon.RateOfFireInterval.GetValue(RateOfFireModifier); } }

        // Damage of one shot; a weapon with fixed damage (the grenade) deals that share of the victim's full health.
        public float Damage { get { return float.IsNaN(StuffWeapon.FixedDamage) ? DPS / RateOfFire : StuffWeapon.FixedDamage; } }

        // Damage against the most one shot of this weapon can do at this level.
        public float DamageModifierTotal { get { return Mathf.Clamp01(Damage * StuffWeapon.RateOfFireInterval.Min / GetBalance(Level).DPS.Max); } }

        public int MaximumUpgrades { get { return GetBalance(Level).RarityData[Rarity].UpgradePrices.Length; } }
        public int UpgradePrice { get { return GetUpgradePrice(Level, Rarity, Upgrades); } }

        public IRewardItem Salvage()
        {
            return GetSalvage(Level, Rarity, Upgrades);
        }

        public static WeaponItem Create(int stuffId)
        {
            return Create(stuffId, CharacterData.Instance.LevelProgress, CharacterData.Instance.Level);
        }

        public static WeaponItem Create(int stuffId, float progress, int level)
        {
            return new WeaponItem(stuffId, level, Roll(progress), Roll(progress), Roll(progress), 0);
        }

        public static WeaponItem Create(Rarity rarity, RangeItemType type)
        {
            return Create(rarity, (DamageTypeEnum)byte.MaxValue);
        }

        public static WeaponItem Create(Rarity rarity, DamageTypeEnum type)
        {
            return Create(rarity, type, CharacterData.Instance.LevelProgress, CharacterData.Instance.Level);
        }

        // A type that is not one of the players' weapon types (255) means any of them.
        public static WeaponItem Create(Rarity rarity, DamageTypeEnum type, float progress, int level)
        {
            var types = Helper.GetWeaponTypes();
            var found = StuffManager.Instance.Weapons.Where(o => o.Rarity == rarity && (types.Contains(type) ? o.DamageType == type : types.Contains(o.DamageType))).ToList();
            var stuff = found.Where(o => o.LevelInterval.Contain(level)).OrderBy(o => UnityEngine.Random.value).FirstOrDefault()
                ?? found.OrderBy(o => Mathf.Abs(o.LevelInterval.Min - level)).First();
            return Create(stuff.StuffId, progress, level);
        }

        // A roll of 0..1 that grows with the progress through the level: the first half of 0..1 at its start, the second at its end.
        internal static float Roll(float progress)
        {
            return UnityEngine.Random.Range(0f, 0.5f) + 0.5f * Mathf.Clamp01(progress);
        }

        // The balance record of the level, or of the nearest level below it (the first one for lower levels).
        internal static BalanceRecord GetBalance(int level)
        {
            var list = StuffManager.Instance.BalanceList;
            return list.LastOrDefault(o => o.Level <= level) ?? list.First();
        }

        // The rolled modifier with the upgrades and the rarity added, against the most a rare item fully upgraded can have.
        internal static float GetTotal(float modifier, int upgrades, int maxUpgrades, Rarity rarity)
        {
            float step = ServerSettings.UpgradeMultiplier;
            float top = 1f + maxUpgrades * step + ServerSettings.RarityMultiplier.Values.Max();
            return Mathf.Clamp01((modifier + upgrades * step + ServerSettings.RarityMultiplier[rarity]) / top);
        }

        internal static int GetUpgradePrice(int level, Rarity rarity, int upgrades)
        {
            var prices = GetBalance(level).RarityData[rarity].UpgradePrices;
            return prices[Mathf.Clamp(upgrades, 0, prices.Length - 1)];
        }

        // Salvage gives back in tags half of what the item cost: its craft price and the upgrades paid for.
        internal static IRewardItem GetSalvage(int level, Rarity rarity, int upgrades)
        {
            var info = GetBalance(level).RarityData[rarity];
            var spent = info.CraftPrice + info.UpgradePrices.Take(Mathf.Max(0, upgrades)).Sum();
            return new CurrencyItem(CurrencyEnum.Tags, spent / 2);
        }
    }
}
