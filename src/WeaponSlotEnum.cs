/*
 * Weapon slots stored as a byte, from Primary 0 to ExplosiveBelt 3.
 */
namespace DalriVex.FlatArmy
{
    public enum WeaponSlotEnum : byte
    {
        Primary,
        Melee,
        Grenade,
        ExplosiveBelt,
    }
}
