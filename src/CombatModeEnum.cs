namespace DalriVex.FlatArmy
{
    // The mode chosen in the hangar for the next match.
    public enum CombatModeEnum
    {
        Online,
        Offline,
        Friends,
    }
}
