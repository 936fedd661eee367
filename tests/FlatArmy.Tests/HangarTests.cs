// The hangar through Main: equipping, upgrading and salvaging an item of a registered player.
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class HangarTests
    {
        static WeaponItem SecondWeapon()
        {
            var armory = CharacterData.Instance.ArmoryInfo;
            var weapon = WeaponItem.Create(Rarity.Common, armory.Weapons[0].StuffWeapon.DamageType);
            armory.Add(weapon);
            return weapon;
        }

        static CharacterData Saved()
        {
            Game.Frames(60);
            return CharacterData.Manager.TryToLoadData();
        }

        [Fact]
        public void EquipPutsTheItemInItsSlot()
        {
            using var game = Game.Registered("Hangar1");
            Game.Click("armory");
            Assert.Equal((int)PanelEnum.Armory, Main.Instance.Data.GetInt("panel"));
            var weapon = SecondWeapon();
            Main.Instance.Data.Set("current_selected_item", weapon);
            Assert.Same(weapon, CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(weapon.StuffWeapon.Slot));
            var saved = Saved().ArmoryInfo;
            Assert.Equal(CharacterData.Instance.ArmoryInfo.Weapons.IndexOf(weapon), saved.Weapons.IndexOf(saved.GetEquippedWeapon(weapon.StuffWeapon.Slot)));
        }

        [Fact]
        public void UpgradeSpendsTagsAndIsRefusedWhenShort()
        {
            using var game = Game.Registered("Hangar2");
            var weapon = CharacterData.Instance.ArmoryInfo.Weapons[0];
            Main.Instance.Data.Set("current_selected_item", weapon);
            var data = CharacterData.Instance;
            Game.SetCurrency(CurrencyEnum.Tags, weapon.UpgradePrice - 1);
            string box = null;
            Main.Instance.Data.EventManager.AddEvent("messagebox_show", e => box = ((MessageContent)e.Args[0]).Id);
            Game.Click("upgrade_item");
            Assert.Equal("isnt_enough_tags", box);
            Assert.Equal(0, weapon.Upgrades);

            data.ChangeCurrency(CurrencyEnum.Tags, 1);
            Game.Click("upgrade_item");
            Assert.Equal(1, weapon.Upgrades);
            Assert.Equal(0, data.GetCurrency(CurrencyEnum.Tags));
            Assert.Equal(1, Saved().ArmoryInfo.Weapons[0].Upgrades);
        }

        [Fact]
        public void SalvageRemovesTheItemAndGivesTags()
        {
            using var game = Game.Registered("Hangar3");
            var data = CharacterData.Instance;
            var weapon = SecondWeapon();
            Main.Instance.Data.Set("current_selected_item", weapon);
            int count = data.ArmoryInfo.Weapons.Count, tags = data.GetCurrency(CurrencyEnum.Tags);
            Game.Click("salvage_item");
            Game.Click("messagebox_closed", "salvage_item", (int)MessageBoxResult.YES);
            Assert.Equal(count - 1, data.ArmoryInfo.Weapons.Count);
            Assert.DoesNotContain(weapon, data.ArmoryInfo.Weapons);
            Assert.True(data.GetCurrency(CurrencyEnum.Tags) > tags);
            Assert.Equal(count - 1, Saved().ArmoryInfo.Weapons.Count);
        }
    }
}
