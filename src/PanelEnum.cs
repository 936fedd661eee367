/*
 * Panel identifiers in declared order; None has value 0, which is also the default of any unset
 * PanelEnum field.
 */
namespace DalriVex.FlatArmy
{
    public enum PanelEnum
    {
        None,

        MainScreen,

        Missions,

        Armory,

        Profile,

        TermsOfUse,

        Options,

        Shop,

        Perks,
        Craft,
        PrivacyPolicy,

        FreeChest,
        SpecialOffer,
        Friends,
        ReportBug,
        TeamSetupCombat
    }
}
