/*
 * The data a reward exposes for display: text, icon and rarity.
 */
namespace DalriVex.FlatArmy
{
    #region using

    using UnityEngine;

    #endregion

    public interface IRewardItem
    {
        string DisplayText { get; }

        Sprite Icon { get; }

        Rarity Rarity { get; }
    }
}
