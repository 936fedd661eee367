/*
 * Defines what an armory item exposes: its level, upgrade counts and price, icon, rarity, name,
 * and salvaging into a reward.
 */
#region using

using UnityEngine;

#endregion

namespace DalriVex.FlatArmy
{
    public interface IArmoryItem
    {
        int Level { get; }
        int Upgrades { get; set; }
        int MaximumUpgrades { get; }

        int UpgradePrice { get; }

        Sprite Icon { get; }

        Rarity Rarity { get; }

        string DisplayName { get; }

        IRewardItem Salvage();
    }
}
