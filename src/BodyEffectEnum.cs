using System;

namespace DalriVex.FlatArmy
{
    // Effects on a player's body, sent as one int of flags.
    [Flags]
    public enum BodyEffectEnum
    {
        Berserk = 1,
        Godlike = 2,
        Invulnerable = 4,
        Regen = 8,
    }
}
