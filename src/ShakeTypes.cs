/*
 * Shake kinds: Recoil, Explosion and SniperRecoil, valued 0 to 2.
 */
namespace DalriVex.FlatArmy
{
    public enum ShakeTypes
    {
        Recoil,
        Explosion,
        SniperRecoil,
    }
}
