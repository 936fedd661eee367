// The hangar through Main: equipping, upgrading and salvaging an item of a registered player; the promo banner's offers.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class HangarTests
    {
        /// <summary>
        /// Adds a common weapon of the first weapon's damage type to the armory and returns it.
        /// </summary>
        static WeaponItem SecondWeapon()
        {
            var armory = CharacterData.Instance.ArmoryInfo;
            var weapon = WeaponItem.Create(Rarity.Common, armory.Weapons[0].StuffWeapon.DamageType);
            armory.Add(weapon);
            return weapon;
        }

        /// <summary>
        /// Sixty frames let the game's save run. The result is the stored copy, a separate object
        /// from CharacterData.Instance.
        /// </summary>
        static CharacterData Saved()
        {
            Game.Frames(60);
            return CharacterData.Manager.TryToLoadData();
        }

        [Fact]
        public void EquipPutsTheItemInItsSlot()
        {
            using var game = Game.Registered("Hangar1");
            // The armory button must switch the shared panel value to Armory.
            Game.Click("armory");
            Assert.Equal((int)PanelEnum.Armory, Main.Instance.Data.GetInt("panel"));
            var weapon = SecondWeapon();
            // Selecting an item in the armory equips it into its slot without any further click.
            Main.Instance.Data.Set("current_selected_item", weapon);
            Assert.Same(weapon, CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(weapon.StuffWeapon.Slot));
            var saved = Saved().ArmoryInfo;
            // Loaded items are new objects, so the saved equip is checked by list position.
            Assert.Equal(CharacterData.Instance.ArmoryInfo.Weapons.IndexOf(weapon), saved.Weapons.IndexOf(saved.GetEquippedWeapon(weapon.StuffWeapon.Slot)));
        }

        [Fact]
        public void UpgradeSpendsTagsAndIsRefusedWhenShort()
        {
            using var game = Game.Registered("Hangar2");
            var weapon = CharacterData.Instance.ArmoryInfo.Weapons[0];
            Main.Instance.Data.Set("current_selected_item", weapon);
            var data = CharacterData.Instance;
            // One tag short of the upgrade price: the upgrade is refused with a message box and
            // upgrades stay at 0.
            Game.SetCurrency(CurrencyEnum.Tags, weapon.UpgradePrice - 1);
            string box = null;
            Main.Instance.Data.EventManager.AddEvent("messagebox_show", e => box = ((MessageContent)e.Args[0]).Id);
            Game.Click("upgrade_item");
            Assert.Equal("isnt_enough_tags", box);
            Assert.Equal(0, weapon.Upgrades);

            // The missing tag is added directly, so the second click pays exactly the price and
            // leaves 0.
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
            // The salvage happens only once the salvage_item box is answered YES.
            Game.Click("messagebox_closed", "salvage_item", (int)MessageBoxResult.YES);
            Assert.Equal(count - 1, data.ArmoryInfo.Weapons.Count);
            Assert.DoesNotContain(weapon, data.ArmoryInfo.Weapons);
            // Only a rise in tags is checked, not its amount.
            Assert.True(data.GetCurrency(CurrencyEnum.Tags) > tags);
            Assert.Equal(count - 1, Saved().ArmoryInfo.Weapons.Count);
        }

        [Fact]
        public void APromoImageThatDoesNotArriveInTimeKeepsItsOfferOffTheBanner()
        {
            // The server stand-in's data files, the offer's landscape image on a server that never answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 takes any free port. The listener takes connections but never reads or
            // answers them, so a request to it waits until the game gives up.
            silent.Start();
            // A fresh temp folder holds a copy of the test's Data files, so editing promo.xml
            // leaves the original files alone.
            string data = Path.Combine(Path.GetTempPath(), "flatarmy-data-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "promo"));
            foreach (var f in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Data"), "*", SearchOption.AllDirectories))
                File.Copy(f, Path.Combine(data, Path.GetRelativePath(Path.Combine(System.AppContext.BaseDirectory, "Data"), f)));
            var promo = XElement.Load(Path.Combine(data, "promo.xml"));
            promo.Element("offer").SetAttributeValue("landscape_image", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/1_landscape.png");
            promo.Save(Path.Combine(data, "promo.xml"));
            // The game reads its server data from the edited folder.
            using var game = new Game(serverData: data);
            // 100 s of game time: each image is waited for 30 s, the portrait one arrives, the landscape one never does.
            for (int i = 0; i < 1000; i++)
            {
                Game.Frames(1, 0.1f);
                // The real sleep gives the HTTP requests, which complete on other threads,
                // wall-clock time to finish, since frames alone advance only game time.
                System.Threading.Thread.Sleep(1);
            }
            Assert.False(DalriVex.Center.SGPromo.IsPromoReady);
            silent.Stop();
        }
    }
}
