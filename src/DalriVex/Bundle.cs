// The application bundle's identity and version numbers.
namespace DalriVex
{
    public static class Bundle
    {
        public const string identifier = "com.dalrivex.flatarmy";
        public const string version = "1.0.0";
        public const int buildNuimberAndroid = 1;
        public const int buildNuimberiOs = 1;
    }
}
