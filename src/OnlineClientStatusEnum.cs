/*
 * Online client states; Offline is 0, which is also the default for unset fields.
 */
#region using



#endregion

namespace DalriVex.FlatArmy
{
    #region using

    #endregion

    public enum OnlineClientStatusEnum
    {
        Offline,
        Connecting,
        BadConnection,
        Ready,
        Disabled
    }
}
