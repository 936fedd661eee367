// Helper's game type test, both a static method and an extension of GameRoom.GameTypeEnum.
namespace DalriVex.FlatArmy
{
    public static partial class Helper
    {
        public static bool IsTeamGametype(this GameRoom.GameTypeEnum type)
        {
            return type == GameRoom.GameTypeEnum.TeamDeathmatch || type == GameRoom.GameTypeEnum.Conquest;
        }
    }
}
