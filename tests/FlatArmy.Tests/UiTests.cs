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
            // A weapon picked on the armory, which is then left: its upgrade and salvage go with it.
            Line("armory");
            Line("item weapons 1");
            Line("back");
            object online = model.Get("selected_online_status"), picked = model.Get("current_selected_item"), gameType = model.Get("mission_gametype");
            Assert.NotNull(picked);
            // The main screen shows no account selector, craft, armory item, shop, options or missions widgets, the burger menu is closed,
            // the online tabs store 0-2, no button stores another's field, and the game's own events are not the player's to send.
            foreach (var line in new[] { "select_account_btn 1", "select_account_btn x", "do_craft", "upgrade_item", "messagebox_closed salvage_item 0",
                "set btn_respawn_btn_enabled 1", chestLine, "buy_item", "gold 999", "sound_music", "tutorial_perks_toggle", "locale_Russian", "server_select",
                "set panel 11", "set panel 6", "chest 0", "set panel abc", "set selected_online_status 7", "item weapons 1", "play", "join_custom_room x",
                "mission_gametype_next", "shop_open_tab 3" })
            {
                Line(line);
                Assert.Null(model.Get(MessageBox.Fields.CurrentId));
                Assert.Equal("HangarState", Game.State);
                Assert.Equal((int)PanelEnum.MainScreen, Panel);
                Assert.Equal(5000, data.GetCurrency(CurrencyEnum.Tags));
                Assert.Equal(1000, data.GetCurrency(CurrencyEnum.Gold));
            }
            Game.Frames(5);
            Assert.Null(model.Get(MessageBox.Fields.CurrentId));
            Assert.False(model.GetBool("show_popup_window_state"));
            Assert.Same(data, CharacterData.Instance);
            Assert.Equal(opened, data.WheelLastDate);
            Assert.Equal(music, Options.SoundMusic);
            Assert.Equal(perksTutorial, data.TutorialCompletePerk);
            Assert.False(Options.IsServerTest);
            Assert.Equal(online, model.Get("selected_online_status"));
            Assert.Same(gameType, model.Get("mission_gametype"));
            Assert.Same(picked, model.Get("current_selected_item"));
            Assert.Contains(picked, data.ArmoryInfo.Weapons);
            Assert.Null(model.Get(ButtonControl.GetEnabledKey("respawn_btn")));

            // On their panels the same lines act: the shop sells and its tab shows the free gold; the missions' selector, online
            // tab and play (Friends mode without the chat: a notice); the menu opens the perks and the options, whose input,
            // toggles, language button and server slider work.
            Func<bool> freeGold = () => UnityEngine.Object.FindObjectsOfType<ShopListItem>().Any(i => i.name == "free_gold");
            Line("shop");
            Assert.False(freeGold());
            Line(chestLine);
            Line("buy_item");
            Assert.Equal(1000 - chest.Price, data.GetCurrency(CurrencyEnum.Gold));
            Line("shop_open_tab 3");
            Assert.True(freeGold());
            // The chest's reward window opens; back closes it once it is open, then leaves the shop.
            Assert.True(Game.Pump(() => model.GetBool("reward_window_state")));
            Assert.True(Game.Pump(() => { Line("back"); return Panel == (int)PanelEnum.MainScreen; }));
            Line("battle");
            Assert.True(Game.Pump(() => model.Get(MessageBox.Fields.CurrentId) as string == "blood_warning"));
            Line("messagebox_button_press 0");
            Assert.True(Game.Pump(() => Panel == (int)PanelEnum.Missions));
            Line("mission_gametype_next");
            Assert.NotSame(gameType, model.Get("mission_gametype"));
            Line("set selected_online_status " + (int)CombatModeEnum.Friends);
            Line("play");
            Assert.True(Game.Pump(() => model.Get(MessageBox.Fields.CurrentId) != null)); // the notice
            Line("messagebox_button_press 0");
            Assert.True(Game.Pump(() => model.Get(MessageBox.Fields.CurrentId) == null));
            Line("back");
            Line("back");
            Line("set panel " + (int)PanelEnum.Perks);
            Assert.Equal((int)PanelEnum.Perks, Panel);
            Assert.False(model.GetBool("main_menu"));
            Line("back");
            Line("back");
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
