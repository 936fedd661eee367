/*
 * Window identifiers, numbered 0 to 6 in declared order.
 */
namespace DalriVex.FlatArmy
{
    public enum WindowEnum
    {
        OldUserMessage,
        LevelUp,
        EloReward,
        RateUs,
        TutorialCraft,
        TutorialPerks,
        SpecialOffer,
    }
}
