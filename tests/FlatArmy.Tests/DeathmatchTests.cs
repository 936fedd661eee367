// Deathmatch: an offline round against bots, started from the hangar through Main.
using System.Linq;
using DalriVex.FlatArmy;
using Xunit;

namespace FlatArmy.Tests
{
    public class DeathmatchTests
    {
        [Fact]
        public void AnOfflineRoundAgainstBotsStartsFromTheHangar()
        {
            using var game = Game.Registered("Deathmatch1");
            var data = Main.Instance.Data;
            data.Set("selected_online_status", CombatModeEnum.Offline);
            data.Set("mission_gametype", StuffManager.Instance.GameTypes.First(t => t.Type == GameRoom.GameTypeEnum.Deathmatch));
            data.Set("current_selected_map", StuffManager.Instance.Maps.First(m => m.Key == "canyon"));
            Game.Click("play");
            Assert.True(Game.WaitState("CombatState"));
            // The combat scene's camera, as the scene holds it.
            new UnityEngine.GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<UnityEngine.Camera>().gameObject.AddComponent<UnityEngine.AudioListener>();
            new UnityEngine.GameObject("Camera").AddComponent<CombatCamera>();
            Game.Frames(200, 0.05f);
            var room = Main.Instance.PhotonClient.CurrentRoom;
            Assert.NotNull(room);
            Assert.True(room.Players.Count > 1);
        }
    }
}
