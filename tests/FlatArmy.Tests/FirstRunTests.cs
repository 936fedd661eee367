// A new player's first run: the tutorial skipped, a nickname refused and one registered, then the hangar; a second run logs in.
using System.Linq;
using DalriVex;
using DalriVex.FlatArmy;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FlatArmy.Tests
{
    public class FirstRunTests
    {
        // A click on the index-th shown button of the message box.
        static void Press(int index)
        {
            Assert.True(Game.Pump(() => Buttons().Length > index));
            Main.Send("messagebox_button_press", Buttons()[index]);
        }

        static ButtonControl[] Buttons()
        {
            return Object.FindObjectsOfType<ButtonControl>().Where(b => b.dataName == "messagebox_button_press" && b.isActiveAndEnabled).ToArray();
        }

        static void TypeNick(string text)
        {
            Object.FindObjectsOfType<RegisterWindow>().First().nickname.InputFieldConponent.text = text;
        }

        [Fact]
        public void SkipTutorialThenRegister()
        {
            using var game = new Game();
            Assert.True(Game.WaitState("TutorialCombatState"));
            Assert.True(Game.Pump(() => Main.Instance.PhotonClient.CurrentRoom != null));
            Game.Click("open_exit_window");
            Press(0);
            Assert.True(Game.WaitState("RegistrationState"));
            Game.Frames(3);

            TypeNick("Al");
            Assert.False(Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("register")));
            Game.Click("register");
            Assert.True(Game.Pump(() => Main.Instance.Data.GetString("current_messagebox_id") == "notify"));
            Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == L._("nickname_error"));
            Press(0);

            TypeNick("Al  i''ce");
            Assert.Equal("Al i'ce", Main.Instance.Data.GetString("nick_name_to_register"));
            Game.Click("register");
            Assert.True(Game.WaitState("HangarState"));
            Assert.Equal("Al i'ce", CharacterData.Instance.Nickname);

            game.Start();
            Assert.True(Game.WaitState("HangarState"));
            Assert.Equal("Al i'ce", CharacterData.Instance.Nickname);
        }
    }
}
