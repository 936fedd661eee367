namespace DalriVex.FlatArmy
{
    // Keys of the player and room properties shared through Photon; every writer and reader uses these.
    public static class PropertyEnum
    {
        public const string LVL = "LVL";
        public const string S = "S";
        public const string Score = S;
        public const string T = "T";
        public const string MKS = "MKS";
        public const string PS = "PS";
        public const string Alive = "ALV";
        public const string BodyEffects = "BE";
        public const string FirstBlood = "FirstBlood";

        public static string Weapon(WeaponSlotEnum slot)
        {
            return "W" + (int)slot;
        }

        public static string Armor(ArmorSlotEnum slot)
        {
            return "A" + (int)slot;
        }
    }
}
