// Craft and perks through Main: the hangar scene's craft and perk panels as the host makes them, clicked as the host does.
using System.Linq;
using DalriVex.FlatArmy;
using FlatArmy.Host;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class CraftTests
    {
        /// <summary>
        /// Id of the last message box shown, written by the listener Hangar adds to the running
        /// game's Main. Tests read it after a click to see which question or refusal came up.
        /// </summary>
        static string box;

        /// <summary>
        /// Call this after the game exists and any character fields are set. The three frames let
        /// the hangar scene build its panels from the character as it then stands.
        /// </summary>
        static CharacterData Hangar()
        {
            Main.Instance.Data.EventManager.AddEvent("messagebox_show", e => box = ((MessageContent)e.Args[0]).Id);
            Game.Frames(3);
            return CharacterData.Instance;
        }

        /// <summary>
        /// Counts common parts only, which is all these tests hand out.
        /// </summary>
        static int Part(InventoryItem.InventoryItemTypeEnum type, int subtype)
        {
            return CharacterData.Instance.GetInventoryItemsAmount(new InventoryItem(Rarity.Common, type, subtype));
        }

        [Fact]
        public void CraftSpendsPartsAndTagsAndIsRefusedWhenShort()
        {
            using var game = Game.Registered("Craft1");
            var data = Hangar();
            // One common weapon part of each subtype from 0 to 2, plus one common part below.
            for (int i = 0; i < 3; i++)
                data.ChangeInventoryItemsAmount(new InventoryItem(Rarity.Common, InventoryItem.InventoryItemTypeEnum.WeaponPart, i) { Amount = 1 });
            data.ChangeInventoryItemsAmount(new InventoryItem(Rarity.Common, InventoryItem.InventoryItemTypeEnum.CommonPart, 0) { Amount = 1 });
            int price = StuffManager.Instance.GetBalanceInfo(data.Level).RarityData[Rarity.Common].CraftPrice;
            int weapons = data.ArmoryInfo.Weapons.Count, armors = data.ArmoryInfo.Armors.Count;
            // Opens the craft panel with the common armor card selected.
            Game.Click("craft");

            // The common armor card lacks its two armor parts: buying them asks for more gold than there is.
            Game.SetCurrency(CurrencyEnum.Gold, 2 * ServerSettings.PartPrices[Rarity.Common] - 1);
            // Gold was just set one short of two common parts, so the purchase question is
            // followed by a refusal.
            Game.Click("do_craft");
            Assert.Equal("buy_parts", box);
            // Answers the buy_parts box with YES, as the host's message box would.
            Game.Click("messagebox_closed", "buy_parts", (int)MessageBoxResult.YES);
            Assert.Equal("isnt_enough_gold", box);
            // A refused purchase leaves the armor count and the gold unchanged.
            Assert.Equal(armors, data.ArmoryInfo.Armors.Count);
            Assert.Equal(2 * ServerSettings.PartPrices[Rarity.Common] - 1, data.GetCurrency(CurrencyEnum.Gold));

            // The common weapon card has all its parts; one tag short is refused.
            Assert.True(Program.Press("craft_card", 1));
            // One tag below the price: the craft is refused and nothing is spent, not even the
            // common part.
            Game.SetCurrency(CurrencyEnum.Tags, price - 1);
            Game.Click("do_craft");
            Assert.Equal("isnt_enough_tags", box);
            Assert.Equal(weapons, data.ArmoryInfo.Weapons.Count);
            Assert.Equal(price - 1, data.GetCurrency(CurrencyEnum.Tags));
            Assert.Equal(1, Part(InventoryItem.InventoryItemTypeEnum.CommonPart, 0));

            Game.SetCurrency(CurrencyEnum.Tags, price);
            object reward = null;
            // A successful craft shows up through show_reward_window.
            Main.Instance.Data.EventManager.AddEvent("show_reward_window", e => reward = e.Args[0]);
            Game.Click("do_craft");
            Assert.NotNull(reward);
            Assert.Equal(weapons + 1, data.ArmoryInfo.Weapons.Count);
            // Paying the exact price leaves 0 tags, and weapon part 2 and the common part are both
            // used up.
            Assert.Equal(0, data.GetCurrency(CurrencyEnum.Tags));
            Assert.Equal(0, Part(InventoryItem.InventoryItemTypeEnum.WeaponPart, 2) + Part(InventoryItem.InventoryItemTypeEnum.CommonPart, 0));
            Assert.True(data.TutorialCompleteCraft);
            // Sixty frames let the game's save run before the stored copy is read back.
            Game.Frames(60);
            Assert.Equal(weapons + 1, CharacterData.Manager.TryToLoadData().ArmoryInfo.Weapons.Count);
        }

        [Fact]
        public void PerksApplyRevertAndResetForGold()
        {
            using var game = Game.Registered("Perk1");
            // Level 3 and 6 points are set before Hangar so the perk panel is built with them. At
            // level 3, the locked perk stays out of reach.
            CharacterData.Instance.Level = 3;
            CharacterData.Instance.PerkPoints = 6;
            var data = Hangar();
            // Press indexes follow the perks ordered by RequiredLevel, so index 0 is this perk and
            // the locked perk's index is found in the same order.
            var first = StuffManager.Instance.Perks.OrderBy(p => p.RequiredLevel).First();
            var locked = StuffManager.Instance.Perks.First(p => p.RequiredLevel > 3);
            Main.Instance.Data.Set("panel", (int)PanelEnum.Perks); // the menu's perks button

            // Spending a point and then reverting must bring the shown points back to 6.
            Program.Press("perk", 0);
            Game.Click("revert_perks");
            Assert.Equal(6, Main.Instance.Data.GetInt("player_perks_points"));
            for (int i = 0; i < 6; i++)
                Program.Press("perk", 0); // the sixth is refused: the perk is at its max level
            // Pressing a perk above the character's level spends nothing.
            Program.Press("perk", StuffManager.Instance.Perks.OrderBy(p => p.RequiredLevel).ToList().IndexOf(locked));
            Assert.Equal(6 - first.MaxPerkLevel, Main.Instance.Data.GetInt("player_perks_points"));
            // Until apply, presses change only the panel's pending points; the character's perk
            // level is still 0.
            Assert.Equal(0, data.GetPerkLevel(first.PerkType));
            Game.Click("apply_perks");
            Assert.Equal(first.MaxPerkLevel, data.GetPerkLevel(first.PerkType));
            Assert.Equal(0, data.GetPerkLevel(locked.PerkType));
            Assert.Equal(6 - first.MaxPerkLevel, data.PerkPoints);

            // One gold short of the reset price: the confirmed reset is refused and perks, points
            // and gold stay as they were.
            Game.SetCurrency(CurrencyEnum.Gold, ServerSettings.PerkResetPrice - 1);
            Game.Click("reset_perks");
            Game.Click("messagebox_closed", "perks_reset", (int)MessageBoxResult.YES);
            Assert.Equal("isnt_enough_gold", box);
            Assert.Equal(first.MaxPerkLevel, data.GetPerkLevel(first.PerkType));
            Assert.Equal(6 - first.MaxPerkLevel, data.PerkPoints);
            Assert.Equal(ServerSettings.PerkResetPrice - 1, data.GetCurrency(CurrencyEnum.Gold));

            // At the exact price, the reset returns all spent points, zeroes the perk and leaves 0
            // gold.
            Game.SetCurrency(CurrencyEnum.Gold, ServerSettings.PerkResetPrice);
            Game.Click("reset_perks");
            Game.Click("messagebox_closed", "perks_reset", (int)MessageBoxResult.YES);
            Assert.Equal(0, data.GetPerkLevel(first.PerkType));
            Assert.Equal(6, data.PerkPoints);
            Assert.Equal(0, data.GetCurrency(CurrencyEnum.Gold));
            Game.Frames(60);
            Assert.Equal(6, CharacterData.Manager.TryToLoadData().PerkPoints);
        }
    }
}
