namespace DalriVex.FlatArmy
{
    // Armour slots, numbered as the stuff data's "armor_type"; the head piece is also the player's avatar.
    public enum ArmorSlotEnum : byte
    {
        Head,
        Body,
        Legs,
        Avatar = Head,
    }
}
