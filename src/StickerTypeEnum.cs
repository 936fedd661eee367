/*
 * Sticker modes with values Static 0, Dynamic 1 and DynamicFloating 2.
 */
namespace DalriVex.FlatArmy
{
    #region using

    #endregion

    public enum StickerTypeEnum
    {
        Static,
        Dynamic,
        DynamicFloating,
    }
}
