namespace DalriVex.FlatArmy
{
    // Kind of in-app purchase, worked out from its content; None when it is neither.
    public enum IAPType
    {
        None,
        GoldChest,
        EquipPack,
    }
}
