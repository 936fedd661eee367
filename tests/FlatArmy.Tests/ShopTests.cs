// The shop through Main: a chest bought with gold, an in-app purchase the store leaves unpaid, the free chest.
using System;
using System.Linq;
using System.Xml;
using DalriVex.FlatArmy;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FlatArmy.Tests
{
    public class ShopTests
    {
        static PopupShopWindow Popup()
        {
            var popup = new GameObject("PopupShopWindow").AddComponent<PopupShopWindow>();
            popup.header = new GameObject().AddComponent<Text>();
            popup.icon = new GameObject().AddComponent<Image>();
            popup.description = new GameObject().AddComponent<Text>();
            popup.price = new GameObject().AddComponent<Text>();
            popup.goldIcon = new GameObject();
            Game.Frames(2);
            return popup;
        }

        // Everything a reward can add to: items, parts and both currencies.
        static int Owned()
        {
            var data = CharacterData.Instance;
            var parts = (System.Collections.Generic.List<InventoryItem>)typeof(CharacterData).GetProperty("InventoryItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(data);
            return data.ArmoryInfo.Weapons.Count + data.ArmoryInfo.Armors.Count + parts.Sum(o => o.Amount)
                + data.GetCurrency(CurrencyEnum.Gold) + data.GetCurrency(CurrencyEnum.Tags);
        }

        static void SetGold(int gold)
        {
            CharacterData.Instance.ChangeCurrency(CurrencyEnum.Gold, gold - CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
        }

        [Fact]
        public void ChestBoughtWithGold()
        {
            using var game = Game.Registered("Shop1");
            Popup();
            var chest = StuffManager.Instance.Sales.First(o => o.ItemType == PurchaseType.Chest && o.Currency == CurrencyEnum.Gold);
            SetGold(chest.Price - 1);
            Game.Click("open_shop_item_window", chest);
            Game.Click("buy_item");
            Assert.Equal(chest.Price - 1, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));

            int items = CharacterData.Instance.ArmoryInfo.Weapons.Count + CharacterData.Instance.ArmoryInfo.Armors.Count;
            SetGold(chest.Price);
            Game.Click("buy_item");
            Game.Frames(5);
            Assert.Equal(0, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            Assert.Equal(items + 1, CharacterData.Instance.ArmoryInfo.Weapons.Count + CharacterData.Instance.ArmoryInfo.Armors.Count);
            Assert.False(Main.Instance.Data.GetBool("show_popup_window_state"));
        }

        [Fact]
        public void UnpaidInAppPurchaseGivesNoGold()
        {
            using var game = Game.Registered("Shop2");
            new GameObject("SGIAP").AddComponent<DalriVex.Center.SGIAP>(); // the first scene's billing object
            Popup();
            var iap = StuffManager.Instance.IAPs.First(o => o.Type == IAPType.GoldChest);
            int gold = CharacterData.Instance.GetCurrency(CurrencyEnum.Gold);
            Game.Click("open_shop_item_window", iap);
            Game.Click("buy_item");
            Game.Frames(20);
            Assert.Equal(gold, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            Assert.True(Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("buy_item")));
        }

        static GameObject Card()
        {
            var card = new GameObject("card");
            card.SetActive(false);
            card.AddComponent<CanvasGroup>();
            card.AddComponent<RewardCard>().mainIcon = new GameObject().AddComponent<Image>();
            return card;
        }

        [Fact]
        public void FreeChestGivesARewardOncePerInterval()
        {
            using var game = Game.Registered("Shop3");
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            CharacterData.Instance.WheelLastDate = DateTime.Now - ServerSettings.FreeChestInterval - TimeSpan.FromMinutes(1);
            var go = new GameObject("FreeChest");
            go.SetActive(false);
            var control = go.AddComponent<FreeChestControl>();
            control.chest = new GameObject("chest").AddComponent<Button>();
            control.chest.gameObject.AddComponent<Animator>();
            control.itemCardPrefab = Card();
            control.currencyCardPrefab = Card();
            control.particles = new GameObject();
            go.SetActive(true);
            Game.Frames(2);
            Assert.True(Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("free_chest_button")));

            int before = Owned();
            Game.Click("free_chest_button");
            control.chest.onClick.Invoke();
            Game.Frames(60);
            Assert.True(Owned() > before);
            Assert.False(Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("free_chest_button")));
        }
    }
}
