// A new player's first run: the tutorial played through (its rewards' chests opened) or skipped, a nickname refused and one registered, then the hangar; a second run logs in.
using System.Linq;
using DalriVex;
using DalriVex.FlatArmy;
using UnityEngine;
using UnityEngine.UI;
using FlatArmy.Host;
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

        // Pushes a stick as the host's typed line does, until the step is done; then lets it go.
        static void Stick(StickerType type, string xy, System.Func<bool> done)
        {
            Assert.True(Game.Pump(() => StickWidget.Shown(type)));
            Program.Line("", ("stick " + type + " " + xy).Split(' '));
            Assert.True(Game.Pump(done, 60), type + " " + Main.Instance.PhotonClient.LocalPlayer.Position + " " + InGameInputControl.Instance.Vectors[type]);
            Program.Line("", new[] { "stick", type.ToString() });
        }

        [Fact]
        public void PlayTutorialThenRegister()
        {
            using var game = new Game();
            Assert.True(Game.WaitState("TutorialCombatState"));
            var data = Main.Instance.Data;
            System.Func<StickerType, bool> hidden = t => !StickWidget.Shown(t);
            Assert.True(Game.Pump(() => data.Get<GuideDirectionEnum>(StickerButtonControl.GetGuideDataname(StickerType.Moving)) == GuideDirectionEnum.Forward));
            Stick(StickerType.Moving, "1 0", () => hidden(StickerType.Moving)); // to waypoint 0
            Stick(StickerType.Moving, "0 -1", () => hidden(StickerType.Moving)); // sit down
            Stick(StickerType.Shooting, "1 0.5", () => hidden(StickerType.Shooting)); // the bot on the ledge
            Stick(StickerType.Moving, "1 0", () => hidden(StickerType.Moving)); // waypoints 1 and 2
            Stick(StickerType.Melee, "1 0", () => hidden(StickerType.Melee)); // the melee bot comes and falls
            Stick(StickerType.Moving, "1 0", () => hidden(StickerType.Moving)); // waypoint 3
            Stick(StickerType.Grenade, "1 0", () => { Game.Frames(10); return true; }); // a throw at the bot by the cover
            Assert.True(Game.WaitState("RewardState", 60));
            Game.Frames(3);
            for (int i = 0; i < 4; i++)
                Assert.True(Program.Press("chest", i));
            Game.Frames(30);
            Assert.Equal(4, data.Get<System.Collections.Generic.List<IRewardItem>>("last_rewards").Count);
            Game.Click("reward_exit_button");
            Assert.True(Game.WaitState("RegistrationState"));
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
