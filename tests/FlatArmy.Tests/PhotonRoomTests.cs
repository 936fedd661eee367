// The offline client: OpCreateRoom makes the room half a second later, with the local player inside as master.
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class PhotonRoomTests
    {
        [Fact]
        public void OfflineRoomIsMadeAfterHalfASecondWithTheLocalPlayerAsMaster()
        {
            // Bots are turned off so the room holds only the local player; the finally block turns
            // them back on so later tests keep the default.
            Options.DisableBotSpawn = true;
            try
            {
                Client client = CombatTests.StartOffline(GameRoom.GameTypeEnum.Deathmatch, "canyon");
                // 0.3 s is short of the half second, so no room exists yet.
                CombatTests.Tick(0.3f);
                Assert.Null(client.CurrentRoom);
                // Another 0.4 s brings the total to 0.7 s, which is past the half second.
                CombatTests.Tick(0.4f);
                Assert.IsType<GameRoom>(client.CurrentRoom);
                Assert.Equal(GameRoom.GameStatusEnum.Started, client.CurrentRoom.GameStatus);
                Assert.Equal(1, client.LocalPlayer.ID);
                Assert.True(client.LocalPlayer.IsMasterClient);
                // The room's player with ID 1 must be the very same object as the client's local
                // player.
                Assert.Same(client.LocalPlayer, client.CurrentRoom.GetPlayer(1));
            }
            finally
            {
                Options.DisableBotSpawn = false;
            }
        }
    }
}
