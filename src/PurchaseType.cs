/*
 * Purchase kinds are numbered from 1, so the default value 0 matches no member.
 */
namespace DalriVex.FlatArmy
{
    public enum PurchaseType
    {
        Chest = 1,
        Tags = 2,
        Premium = 3,
    }
}
