/*
 * A struct holding only const strings used as room property keys, read as RoomPropertyEnum.MapKey
 * and so on.
 */
#region using



#endregion

namespace DalriVex.FlatArmy
{
    #region using

    #endregion

    public struct RoomPropertyEnum
    {
        public const string MapKey = "MapKey";
        public const string GameType = "GameType";
        public const string Elo = "Elo";
        public const string Level = "Level";
        public const string EndTime = "EndTime";
        public const string FirstBlood = "FirstBlood";
        public const string Hash = "Hash";
        /// <summary>
        /// Some key strings differ from the constant names: the team scores are stored under
        /// T1Score and T2Score, and expected friends under EF.
        /// </summary>
        public const string TeamOneScore = "T1Score";
        public const string TeamTwoScore = "T2Score";
        public const string FlagStatuses = "FlagStatuses";
        public const string Opened = "Opened";
        public const string ExpectedFriends = "EF";
    }
}
