// Collect: besides the usual bonuses, collect bonuses appear every few seconds; each one picked up is a point to its player.
using ExitGames.Client.Photon.LoadBalancing;

namespace DalriVex.FlatArmy
{
    public class CollectRoom : GameRoom
    {
        public CollectRoom(string roomName, RoomOptions options) : base(roomName, options)
        {
        }

        protected override void UpdateBonuses()
        {
            base.UpdateBonuses();
            SpawnItem(BonusTypeEnum.Collect, "collect_spawn_time", 5);
        }
    }
}
