/*
 * Kinds of reward, numbered 0 to 4 in declared order.
 */
namespace DalriVex.FlatArmy
{
    public enum RewardType
    {
        PlayerCurrency,
        PlayerWeapon,
        PlayerArmor,
        StuffPremium,
        PlayerInventoryItem,
    }
}
