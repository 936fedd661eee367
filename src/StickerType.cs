/*
 * Sticker kinds with None as 0, then Moving, Shooting, Grenade and Melee.
 */
namespace DalriVex.FlatArmy
{
    public enum StickerType
    {
        None,
        Moving,
        Shooting,
        Grenade,
        Melee
    }
}
