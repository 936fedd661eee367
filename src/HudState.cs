// Model keys of the combat HUD.
namespace DalriVex.FlatArmy
{
    public static class HudState
    {
        public static class Key
        {
            public const string DebugInfo = "debug_info";
        }
    }
}
