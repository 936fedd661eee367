/*
 * Squad member statuses Offline, Online and Ready, valued 0 to 2.
 */
#region using

#endregion

namespace DalriVex.FlatArmy
{
    public enum SquadPlayerStatusEnum
    {
        Offline,
        Online,
        Ready
    }
}
