// Model keys of the core components.
namespace DalriVex.FlatArmy
{
    public static class CoreComponent
    {
        public const string CloseSceneLoaderFader = "close_scene_loader_fader";
    }
}
