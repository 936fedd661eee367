/*
 * Rarity tiers with values Common 0, Uncommon 1 and Rare 2.
 */
namespace DalriVex.FlatArmy
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare
    }
}
