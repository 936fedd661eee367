// ButtonControl: a click reaches Main's current state through Main.Send; its enabled/visible keys follow Main's data.
using System;
using System.Linq;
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
            var model = Main.Instance.Data;
            Game.SetCurrency(CurrencyEnum.Tags, 5000);
            Game.SetCurrency(CurrencyEnum.Gold, 1000);
            data.WheelLastDate = DateTime.Now - TimeSpan.FromMinutes(1); // the free chest on its cooldown
            var opened = data.WheelLastDate;
            var chest = StuffManager.Instance.Sales.First(o => o.ItemType == PurchaseType.Chest && o.SaleType == 1 && o.Custom == 1 && o.Currency == CurrencyEnum.Gold);
            string chestLine = chest.DisplayName.Replace(' ', '_') + " 0";
            bool music = Options.SoundMusic, perksTutorial = data.TutorialCompletePerk;
            object online = model.Get("selected_online_status"), picked = model.Get("current_selected_item");
            // The main screen shows no account selector, craft, armory item, shop or options widgets; the menu opens only the options
            // and the perks, the online tabs store 0-2, and no button stores another's field.
            foreach (var line in new[] { "select_account_btn 1", "do_craft", "upgrade_item", "set btn_respawn_btn_enabled 1", chestLine, "buy_item",
                "gold 999", "sound_music", "tutorial_perks_toggle", "locale_Russian", "server_select", "set panel 11", "chest 0",
                "set panel 15", "set panel 99", "set panel abc", "set selected_online_status 7", "item weapons 1" })
            {
                Line(line);
                Assert.Null(model.Get(MessageBox.Fields.CurrentId));
                Assert.Equal((int)PanelEnum.MainScreen, Panel);
                Assert.Equal(5000, data.GetCurrency(CurrencyEnum.Tags));
                Assert.Equal(1000, data.GetCurrency(CurrencyEnum.Gold));
            }
            Game.Frames(5);
            Assert.Same(data, CharacterData.Instance);
            Assert.Equal(opened, data.WheelLastDate);
            Assert.Equal(music, Options.SoundMusic);
            Assert.Equal(perksTutorial, data.TutorialCompletePerk);
            Assert.False(Options.IsServerTest);
            Assert.Equal(online, model.Get("selected_online_status"));
            Assert.Same(picked, model.Get("current_selected_item"));
            Assert.Null(model.Get(ButtonControl.GetEnabledKey("respawn_btn")));

            // On their panels the same lines act: the shop sells, the menu opens the perks and the options, whose input, toggles,
            // language button and server slider work.
            Line("shop");
            Line(chestLine);
            Line("buy_item");
            Assert.Equal(1000 - chest.Price, data.GetCurrency(CurrencyEnum.Gold));
            Line("set panel " + (int)PanelEnum.Perks);
            Assert.Equal((int)PanelEnum.Perks, Panel);
            Line("set panel " + (int)PanelEnum.Options);
            Assert.Equal((int)PanelEnum.Options, Panel);
            Line("gold 999");
            Assert.Equal(999, data.GetCurrency(CurrencyEnum.Gold));
            Line("sound_music");
            Assert.NotEqual(music, Options.SoundMusic);
            bool craftTutorial = data.TutorialCompleteCraft;
            Line("tutorial_craft_toggle");
            Assert.NotEqual(craftTutorial, data.TutorialCompleteCraft);
            Line("locale_Russian");
            Assert.True(Game.Pump(() => model.Get(MessageBox.Fields.CurrentId) as string == "change_language"));
            Line("messagebox_button_press 1");
            Assert.True(Game.Pump(() => model.Get(MessageBox.Fields.CurrentId) == null));
            Line("server_select");
            Assert.True(Options.IsServerTest);
            Assert.Equal("LoadDataState", Game.State);
        }
    }
}
