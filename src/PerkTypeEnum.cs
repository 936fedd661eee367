/*
 * Bit flags over a long that name perks, so one value can hold any combination, joined with | and
 * tested with &. None is 0, and no perk uses the lowest bit, value 1.
 */
#region using

using System;

#endregion

namespace DalriVex.FlatArmy
{
    [Flags]
    public enum PerkTypeEnum : long
    {
        None = 0,

        Berserk = 1 << 1,
        Radioactive = 1 << 2,
        KungFuMaster = 1 << 3,

        Leader = 1 << 4,
        BloodyMess = 1 << 5,
        Meditation = 1 << 6,
        Master = 1 << 7,

        ToughGuy = 1 << 8,
        Armored = 1 << 9,
        Butcher = 1 << 10,
        SpecOps = 1 << 11,

        Soldier = 1 << 12,
        Demolisher = 1 << 13,
        Sniper = 1 << 14,
        Immortal = 1 << 15,

        CollimatorSight = 1 << 16,

        LowRecoil = 1 << 17,

        Furios = 1 << 18,

        Wild = 1 << 19,

        StrongHand = 1 << 20,

        CoolingMaster = 1 << 21,

        Medic = 1 << 22,

        Mechanic = 1 << 23,

        DoubleGunpowder = 1 << 24,
        Bomber = 1 << 25,
        Shrapnel = 1 << 26,
        ColdBarrel = 1 << 27,
        Frenzy = 1 << 28,
        Pyro = 1 << 29,

        FastShellsReload = 1 << 30,

        /// <summary>
        /// From bit 31 up, the 1 is cast to long before shifting. As an int, 1 &lt;&lt; 31 is
        /// negative and would widen to a long with all upper bits set. 1 &lt;&lt; 32 would wrap
        /// around to 1, because an int shift count only uses its low five bits.
        /// </summary>
        JustRecovered = (long)1 << 31,
        ItsATrap = (long)1 << 32,
        BrainsLover = (long)1 << 33,
        CustomBullets = (long)1 << 34,
        Firework = (long)1 << 35,
        Tank = (long)1 << 36,
        ShortTemperedGuy = (long)1 << 37,
        EagleEye = (long)1 << 38,
        Engineer = (long)1 << 39
    }
}
