// Model keys of the in-combat controls.
namespace DalriVex.FlatArmy
{
    public static class JoystickController
    {
        public const string WeaponSelectPanelState = "weapon_select_panel_state";
    }
}
