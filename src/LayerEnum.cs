/*
 * Named layer numbers with explicit values 8 through 14, one per name.
 */
namespace DalriVex.FlatArmy
{
    public enum LayerEnum
    {
        Player = 8,
        Level = 9,
        Bullets = 10,
        Ragdoll = 11,
        Phantom = 12,
        Trash = 13,
        Interactive = 14
    }
}
