// Stand-in for UnityEngine.ScreenOrientation (the values SGPromo names).
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        LandscapeLeft = 3
    }
}
