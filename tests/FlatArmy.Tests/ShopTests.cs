// The shop through Main: a chest bought with gold, an in-app purchase the store leaves unpaid, free gold for a video, the free chest.
using System;
using System.Linq;
using DalriVex.FlatArmy;
using FlatArmy.Host;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

namespace FlatArmy.Tests
{
    public class ShopTests
    {
        // Everything a reward can add to: items, parts and both currencies.
        static int Owned()
        {
            var data = CharacterData.Instance;
            // InventoryItems is not public, so it is read by reflection; summing Amount counts
            // every stacked part, not just distinct entries.
            var parts = (System.Collections.Generic.List<InventoryItem>)typeof(CharacterData).GetProperty("InventoryItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(data);
            // Item counts and currency amounts are added into one number, so only a rise in it
            // means anything, not its exact value.
            return data.ArmoryInfo.Weapons.Count + data.ArmoryInfo.Armors.Count + parts.Sum(o => o.Amount)
                + data.GetCurrency(CurrencyEnum.Gold) + data.GetCurrency(CurrencyEnum.Tags);
        }

        [Fact]
        public void ChestBoughtWithGold()
        {
            using var game = Game.Registered("Shop1");
            var chest = StuffManager.Instance.Sales.First(o => o.ItemType == PurchaseType.Chest && o.Currency == CurrencyEnum.Gold);
            // One gold short of the price, so the first buy_item must leave the balance untouched.
            Game.SetCurrency(CurrencyEnum.Gold, chest.Price - 1);
            Game.Click("open_shop_item_window", chest);
            Game.Click("buy_item");
            Assert.Equal(chest.Price - 1, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));

            // Counted before the paid purchase so that the single weapon or armor from the chest
            // shows as exactly one more.
            int items = CharacterData.Instance.ArmoryInfo.Weapons.Count + CharacterData.Instance.ArmoryInfo.Armors.Count;
            // Exactly the price, so a successful purchase takes the balance to 0.
            Game.SetCurrency(CurrencyEnum.Gold, chest.Price);
            Game.Click("buy_item");
            // A few frames let the purchase and its reward finish before the checks.
            Game.Frames(5);
            Assert.Equal(0, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            Assert.Equal(items + 1, CharacterData.Instance.ArmoryInfo.Weapons.Count + CharacterData.Instance.ArmoryInfo.Armors.Count);
            // After a successful purchase the popup window must be closed.
            Assert.False(Main.Instance.Data.GetBool("show_popup_window_state"));
        }

        [Fact]
        public void UnpaidInAppPurchaseGivesNoGold()
        {
            using var game = Game.Registered("Shop2");
            var iap = StuffManager.Instance.IAPs.First(o => o.Type == IAPType.GoldChest);
            int gold = CharacterData.Instance.GetCurrency(CurrencyEnum.Gold);
            // The purchase reaches the store, which answers unpaid.
            Game.Click("open_shop_item_window", iap);
            Game.Click("buy_item");
            // Twenty frames leave time for the store's unpaid answer to come back.
            Game.Frames(20);
            Assert.Equal(gold, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            // After the failed purchase buy_item is enabled again, so the player can retry.
            Assert.True(Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("buy_item")));
        }

        [Fact]
        public void FinishedVideoGivesFreeGold()
        {
            using var game = Game.Registered("Shop4");
            Game.Click("shop");
            // Opens shop tab index 3, where the free_gold button is pressed.
            Game.Click("shop_open_tab", 3);
            int gold = CharacterData.Instance.GetCurrency(CurrencyEnum.Gold);
            // Press still returns true when no video is ready, but the gold must not change.
            Assert.True(Program.Press("free_gold", 0)); // no video ready: a notice only
            Assert.Equal(gold, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            // Test hooks make a video ready and report it as watched to the end; the finally block
            // restores them so later tests see no ready video.
            Advertisement.TestVideoReady = true;
            Advertisement.TestShowResult = ShowResult.Finished;
            try
            {
                Program.Press("free_gold", 0);
            }
            finally
            {
                Advertisement.TestVideoReady = false;
                Advertisement.TestShowResult = ShowResult.Skipped;
            }
            // The finished video adds GoldForVideo exactly once.
            Assert.Equal(gold + ServerSettings.GoldForVideo, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
        }

        [Fact]
        public void FreeChestGivesARewardOncePerInterval()
        {
            using var game = Game.Registered("Shop3");
            // Last claim set one minute past the interval, e.g. a 24 h interval gives a claim 24 h
            // 1 min ago, so the chest is due.
            CharacterData.Instance.WheelLastDate = DateTime.Now - ServerSettings.FreeChestInterval - TimeSpan.FromMinutes(1);
            Assert.True(Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("free_chest_button")));

            int before = Owned();
            Game.Click("free_chest_button");
            Program.Press("chest", 0);
            // Sixty frames let the chest open and its reward be granted.
            Game.Frames(60);
            // Owned() compares totals, so any reward kind counts.
            Assert.True(Owned() > before);
            // Once claimed, the button stays disabled until the interval passes again.
            Assert.False(Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("free_chest_button")));
        }
    }
}
