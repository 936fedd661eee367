/*
 * Tutorial state flags that combine bitwise; no member is zero, so an empty set has no name.
 */
namespace DalriVex.FlatArmy
{
    #region using

    using System;

    #endregion

    [Flags]
    public enum TutorStatesEnum
    {
        NeedRegistration = 1 << 0,
        Craft = 1 << 1,
        Perk = 1 << 2
    }
}
