namespace DalriVex.FlatArmy
{
    // Which weapon types a weapon chest may give.
    public enum RangeItemType
    {
        All,
    }
}
