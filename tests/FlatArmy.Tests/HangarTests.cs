// The hangar through Main: equipping, upgrading and salvaging an item of a registered player.
using System.Linq;
using System.Xml;
using DalriVex.FlatArmy;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FlatArmy.Tests
{
    public class HangarTests
    {
        // The armory panel's item info as the scene holds it, and the model on its pedestal.
        static void Armory()
        {
            // Inactive until its fields are set, as a scene object is when Awake runs.
            var infoObject = new GameObject("EquipItemInfo");
            infoObject.SetActive(false);
            var info = infoObject.AddComponent<EquipItemInfoControl>();
            info.icon = new GameObject().AddComponent<Image>();
            info.rarity = new GameObject().AddComponent<Text>();
            info.upgradeStar = new GameObject();
            var row = new GameObject("row").AddComponent<ItemStatRowInfo>();
            row.Label = new GameObject().AddComponent<Text>();
            row.Value = new GameObject().AddComponent<Text>();
            row.BgBar = new GameObject().AddComponent<Image>();
            row.MainBar = new GameObject().AddComponent<Image>();
            row.BonusBar = new GameObject().AddComponent<Image>();
            info.rowInfo = row;
            infoObject.SetActive(true);
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            var model = new GameObject("CharacterModel");
            var pedestal = new GameObject("pedestal");
            pedestal.transform.SetParent(model.transform);
            new GameObject("base").transform.SetParent(pedestal.transform);
            model.AddComponent(typeof(Main).Assembly.GetType("DalriVex.FlatArmy.CharacterModelController"));
            Game.Frames(3);
        }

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
            Armory();
            Game.Click("armory");
            Assert.Equal((int)PanelEnum.Armory, Main.Instance.Data.GetInt("panel"));
            var weapon = SecondWeapon();
            Main.Instance.Data.Set("current_selected_item", weapon);
            Assert.Same(weapon, CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(weapon.StuffWeapon.Slot));
        }

        [Fact]
        public void UpgradeSpendsTagsAndIsRefusedWhenShort()
        {
            using var game = Game.Registered("Hangar2");
            Armory();
            var weapon = CharacterData.Instance.ArmoryInfo.Weapons[0];
            Main.Instance.Data.Set("current_selected_item", weapon);
            var data = CharacterData.Instance;
            data.ChangeCurrency(CurrencyEnum.Tags, weapon.UpgradePrice - 1 - data.GetCurrency(CurrencyEnum.Tags));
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
            Armory();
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
