// ButtonControl: a click reaches Main's current state through Main.Send; its enabled/visible keys follow Main's data.
using DalriVex.FlatArmy;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace FlatArmy.Tests
{
    public class UiTests
    {
        static int Panel
        {
            get { return Main.Instance.Data.GetInt("panel"); }
        }

        [Fact]
        public void ButtonControlClickReachesTheHangarAndFollowsItsEnabledAndVisibleKeys()
        {
            using var game = Game.Registered("UiButton1");
            var events = new GameObject("EventSystem").AddComponent<EventSystem>();
            // Fields are set before the button is enabled, as a scene loads them.
            var go = new GameObject("armory_button");
            go.AddComponent<RectTransform>();
            go.SetActive(false);
            var button = go.AddComponent<ButtonControl>();
            button.dataName = "armory";
            go.SetActive(true);
            var inside = new PointerEventData(events) { position = go.transform.position };
            var outside = new PointerEventData(events) { position = new Vector2(500f, 500f) };

            // A release outside the button's rectangle is no click.
            button.OnPointerDown(inside);
            button.OnPointerUp(outside);
            Assert.NotEqual((int)PanelEnum.Armory, Panel);

            button.OnPointerDown(inside);
            button.OnPointerUp(inside);
            Assert.Equal((int)PanelEnum.Armory, Panel);

            Main.Instance.Data.Set("panel", (int)PanelEnum.MainScreen);
            Main.Instance.Data.Set(ButtonControl.GetEnabledKey("armory"), false);
            Assert.False(button.interactable);
            button.OnPointerDown(inside);
            button.OnPointerUp(inside);
            Assert.Equal((int)PanelEnum.MainScreen, Panel);

            Main.Instance.Data.Set(ButtonControl.GetVisibleKey("armory"), false);
            Assert.False(go.activeSelf);
            Main.Instance.Data.Set(ButtonControl.GetVisibleKey("armory"), true);
            Main.Instance.Data.Set(ButtonControl.GetEnabledKey("armory"), true);
            Assert.True(go.activeSelf);
            button.OnPointerDown(inside);
            button.OnPointerUp(inside);
            Assert.Equal((int)PanelEnum.Armory, Panel);
        }

        static void Line(string line)
        {
            FlatArmy.Host.Program.Line(line, line.Split(' '));
        }

        [Fact]
        public void TypedLinesReachOnlyTheShownWidgets()
        {
            using var game = Game.Registered("UiLines1");
            var data = CharacterData.Instance;
            Game.SetCurrency(CurrencyEnum.Tags, 5000);
            // The main screen shows no account selector, craft or armory item buttons; no button stores another's field.
            foreach (var line in new[] { "select_account_btn 1", "do_craft", "upgrade_item", "set btn_respawn_btn_enabled 1" })
                Line(line);
            Assert.Same(data, CharacterData.Instance);
            Assert.Equal(5000, data.GetCurrency(CurrencyEnum.Tags));
            Assert.Null(Main.Instance.Data.Get(ButtonControl.GetEnabledKey("respawn_btn")));

            // The options: the tutorial's checkbox writes the profile; the server slider dragged to its end switches and reloads.
            Line("set panel " + (int)PanelEnum.Options);
            Assert.Equal((int)PanelEnum.Options, Panel);
            bool craftTutorial = data.TutorialCompleteCraft;
            Line("tutorial_craft_toggle");
            Assert.NotEqual(craftTutorial, data.TutorialCompleteCraft);
            Line("server_select");
            Assert.True(Options.IsServerTest);
            Assert.Equal("LoadDataState", Game.State);
        }
    }
}
