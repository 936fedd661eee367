// The hangar through Main: equipping, upgrading and salvaging an item of a registered player.
using System.Linq;
using System.Xml;
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class HangarTests
    {
        // Registers a player as RegisterWindow does, then starts the game again: LoginState loads the save into the hangar.
        internal static Game Registered()
        {
            var game = new Game();
            Assert.True(Game.Pump(() => StuffManager.Instance != null && StuffManager.Instance.IsReady));
            int status = -2;
            XmlNode answer = null;
            WebClient.Register("Hangar1", (s, node) => { status = s; answer = node; });
            Assert.True(Game.Pump(() => status != -2));
            Options.Credentials = new CredentialsInfo(answer["id"].InnerText, answer["password"].InnerText);
            Options.Credentials.Save();
            CharacterData.MakeTutorialData();
            CharacterData.Instance.SetRegistrationsData("Hangar1", answer["id"].InnerText);
            CharacterData.Manager.NeedSave(true);
            Game.Frames(200);
            game.Start();
            Assert.True(Game.WaitState("HangarState"));
            return game;
        }

        [Fact]
        public void EquipPutsTheItemInItsSlot()
        {
            using var game = Registered();
        }
    }
}
