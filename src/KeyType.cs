/*
 * Key categories: Free, Promotional and Gold, with values 0, 1 and 2.
 */
namespace DalriVex.FlatArmy
{
    public enum KeyType
    {
        Free,
        Promotional,
        Gold
    }
}
