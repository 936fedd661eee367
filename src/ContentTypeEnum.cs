namespace DalriVex.FlatArmy
{
    // Where a button's text comes from: the localization key or the data model.
    public enum ContentTypeEnum
    {
        Localized,
        Dynamic,
    }
}
