/*
 * Side values: None 0, Ally 1, Enemy 2; None is also the default.
 */
namespace DalriVex.FlatArmy
{
    public enum SideEnum
    {
        None,
        Ally,
        Enemy
    }
}
