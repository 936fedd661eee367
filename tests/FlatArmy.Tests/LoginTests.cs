// A returning player's login through Main: the save back in the hangar, a save conflict, an outdated client, pushes, a cloud restore on a fresh device.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using DalriVex.Center;
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Reads the account's save as the server now holds it. It starts an asynchronous load with
        /// the current credentials, pumps frames until the callback clears the flag, then parses
        /// the text of the reply's data element. The Pump assertion fails the test if no reply
        /// arrives. A reply without a data element makes the indexer return null, so reading its
        /// InnerText throws.
        /// </summary>
        static CharacterData ServerSave()
        {
            XmlNode saved = null;
            bool asking = true;
            // The callback runs on a later frame, which is why the flag exists for Pump to wait
            // on. The node is stored before the flag is cleared, so it is set once the wait ends.
            WebClient.LoadSavedData(Options.Credentials, node => { saved = node; asking = false; });
            Assert.True(Game.Pump(() => !asking));
            return CharacterData.Load(saved["data"].InnerText);
        }

        [Fact]
        public void ReturningPlayerPicksASaveAndReachesTheHangar()
        {
            // The using declaration disposes the game only when the method returns, so both starts
            // below run inside the same registered game and folder.
            using var game = Game.Register("Login1", 77);
            game.Start();
            Assert.True(Game.WaitState("HangarState"));
            Assert.Equal("Login1", CharacterData.Instance.Nickname);
            Assert.Equal(77, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            // The condition is never true, so this call only lets frames pass up to the given
            // bound. Its result is deliberately not asserted.
            Game.Pump(() => false, 1); // the login's upload lands

            // The server copy now comes from another device: the player is asked which save to keep.
            string file = Path.Combine(game.Folder, "server", Options.Credentials.Uid + ".xml");
            // The account file is edited on disk so that the next start finds a server save whose
            // device_id differs from this device's. The path joins the game's folder, the server
            // folder and the current uid.
            var account = XElement.Load(file);
            account.SetElementValue("device_id", "other-device");
            account.Save(file);
            object[] choice = null;
            // The handler is attached only after Start returns. The test therefore relies on the
            // selector event being raised on a later frame, which the Pump below waits for; an
            // event raised inside Start would be missed.
            game.Start();
            Main.Instance.Data.EventManager.AddEvent("show_account_selector_window", e => choice = e.Args);
            Assert.True(Game.Pump(() => choice != null));
            // The second event argument is the server's save. The same object is passed to the
            // click below, and Assert.Same then checks that this instance itself becomes the
            // current save.
            var web = (CharacterData)choice[1];
            Assert.Equal("other-device", web.DeviceId);
            // The registration window is hidden behind the selector: a typed name and register make no account.
            string uid = Options.Credentials.Uid;
            foreach (var line in new[] { "nick_name_to_register Sneaky Name", "register" })
                FlatArmy.Host.Program.Line(line, line.Split(' '));
            Game.Pump(() => false, 1);
            Assert.Equal(uid, Options.Credentials.Uid);
            Game.Click("select_account_btn", web);
            Assert.True(Game.WaitState("HangarState"));
            Assert.Same(web, CharacterData.Instance);
        }

        [Fact]
        public void LostCredentialsAreRestoredFromTheDevicesSave()
        {
            using var game = Game.Register("Login4", 33);
            // A reinstall: the game's prefs (credentials, local save) are gone, the device stays.
            PlayerPrefs.DeleteAll();
            game.Start();
            // The as cast yields null for a missing or non-string value, so the wait simply
            // continues until the restore question is the current box.
            Assert.True(Game.Pump(() => Main.Instance.Data.Get(MessageBox.Fields.CurrentId) as string == "create_or_restore_account"));
            // Index 1 is the answer that, as the asserts below show, brings back the old account
            // (nickname and 33 gold) rather than creating a new one.
            Game.Click("messagebox_closed", "create_or_restore_account", 1);
            Assert.True(Game.WaitState("HangarState"));
            Assert.Equal("Login4", CharacterData.Instance.Nickname);
            Assert.Equal(33, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            Assert.True(Options.Credentials.IsValid);
        }

        [Fact]
        public void TimersSaveAndUploadAndALongPauseReloads()
        {
            using var game = Game.Register("Login5", 10);
            game.Start();
            Assert.True(Game.WaitState("HangarState"));
            // Gold goes from 10 to 15. NeedSave only marks the data as changed; the 60 frames let
            // the save timer write it, and TryToLoadData then reads that local save back.
            CharacterData.Instance.ChangeCurrency(CurrencyEnum.Gold, 5);
            CharacterData.Manager.NeedSave();
            Game.Frames(60);
            Assert.Equal(15, CharacterData.Manager.TryToLoadData().GetCurrency(CurrencyEnum.Gold));
            // The longer run lets the upload timer fire, after which the server copy also holds
            // 15.
            Game.Frames(750);
            Assert.Equal(15, ServerSave().GetCurrency(CurrencyEnum.Gold));
            // The upload timer coming due right after a change, before the save timer.
            CharacterData.Instance.ChangeCurrency(CurrencyEnum.Gold, 5);
            CharacterData.Manager.NeedSave();
            // SaveUpload is private, so it is invoked by reflection straight after a change and
            // before the save timer. The server then holds 15 + 5 = 20, which shows the upload
            // carries the unsaved change.
            typeof(Main).GetMethod("SaveUpload", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Main.Instance, null);
            Game.Pump(() => false, 1);
            Assert.Equal(20, ServerSave().GetCurrency(CurrencyEnum.Gold));

            // The engine's pause message, the app coming back after 31 minutes.
            var pause = typeof(Main).GetMethod("OnApplicationPause", BindingFlags.NonPublic | BindingFlags.Instance);
            pause.Invoke(Main.Instance, new object[] { true });
            // The pause time is moved back 31 minutes after the pause call and before the resume.
            // The resume therefore sees a 31-minute absence without any real waiting.
            typeof(Main).GetField("pauseTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Main.Instance, System.DateTime.UtcNow.AddMinutes(-31));
            pause.Invoke(Main.Instance, new object[] { false });
            // The switch to LoadDataState happens inside the resume call itself, since the state
            // is read immediately. The reload then still shows 20 gold, the value that was
            // uploaded.
            Assert.Equal("LoadDataState", Game.State);
            Assert.True(Game.WaitState("HangarState"));
            Assert.Equal(20, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
        }

        [Fact]
        public void OutdatedClientAsksForAnUpdate()
        {
            // The server stand-in's data files, with a newer server version.
            string data = Path.Combine(Path.GetTempPath(), "flatarmy-data-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            foreach (var f in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Data")))
                File.Copy(f, Path.Combine(data, Path.GetFileName(f)));
            var settings = XElement.Load(Path.Combine(data, "settings.xml"));
            // This picks the first s element whose name attribute is server_verson and sets its
            // value to 2. First throws InvalidOperationException if no such element exists.
            settings.Elements("s").First(o => (string)o.Attribute("name") == "server_verson").SetAttributeValue("value", 2);
            settings.Save(Path.Combine(data, "settings.xml"));
            using var game = new Game(serverData: data);
            Assert.True(Game.WaitState("LoadFailedState"));
            Assert.True(Main.Instance.Data.Get<bool>("wrong_client_version_window_state"));
            // Console output is captured only around the click, so the captured text holds what
            // the update button printed. The original writer is restored immediately afterwards.
            var console = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            Game.Click("update_button");
            System.Console.SetOut(console);
            Assert.Contains("[OpenURL] " + Constants.MarketLink, output.ToString());
        }

        [Fact]
        public void SettingsLoadOnAPhoneWhoseDecimalsHaveACommaKeepTheServersDottedValues()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // In de-DE the dot is a group separator. A culture-dependent float.Parse of "0.2"
            // would therefore give 2, and "0.5" would give 5. The asserts below require the dotted
            // server values to survive this culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using var game = new Game();
                // Both InitState and LoadDataState must be left behind before ServerSettings can
                // hold the loaded values.
                Assert.True(Game.Pump(() => Game.State != "InitState" && Game.State != "LoadDataState"));
                Assert.Equal(0.2f, ServerSettings.UpgradeMultiplier);
                Assert.Equal(0.5f, ServerSettings.BotDifficultyElo.Min);
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is restored in finally, even after a
                // failed assert, to keep de-DE from leaking into later tests on that thread.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PushSetsValuesUnlessItsCheckRefusesThem()
        {
            using var game = Game.Register("Login3", 10);
            game.Start();
            Assert.True(Game.WaitState("HangarState"));
            var push = new OSNotification();
            // A single push sets both values. The hangar state is awaited again because receiving
            // the push can move the game out of it.
            push.payload.additionalData["set_gold"] = 500;
            push.payload.additionalData["set_level"] = 5;
            SGNotification.Receive(push);
            Assert.True(Game.WaitState("HangarState"));
            Assert.Equal(500, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            Assert.Equal(5, CharacterData.Instance.Level);

            push = new OSNotification();
            // A negative gold value is refused, so gold stays at the 500 set above.
            push.payload.additionalData["set_gold"] = -5;
            SGNotification.Receive(push);
            Assert.True(Game.WaitState("HangarState"));
            Assert.Equal(500, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
        }

        [Fact]
        public void CloudCredentialsRestoreALegacyAccountOnAFreshDeviceSignedInToTheAccount()
        {
            using var game = Game.Register("Login6");
            string file = Path.Combine(game.Folder, "server", Options.Credentials.Uid + ".xml");
            // This waits until the registration's upload has written a non-empty data element.
            // Only then is the data element emptied below, so the later restore must rely on the
            // legacy data alone.
            Assert.True(Game.Pump(() => (string)XElement.Load(file).Element("data") != "")); // the registration's upload landed
            var account = XElement.Load(file);
            account.SetElementValue("data", ""); // an account of the old game: no save, its legacy data instead (a gun and a knife: every player holds a primary gun)
            // The elo of 90.5 is later parsed while the culture is de-DE. A culture-dependent
            // parse would read it as 905, which the assert on 90.5 rules out.
            account.Add(XElement.Parse("<legacy><nickname>Login6</nickname><level>3</level><exp>0</exp><perk_points>6</perk_points><created>2015-01-01</created><support_id/><facebook_id/><max_elo>90.5</max_elo><wheel>2015-01-01</wheel><warnings>0</warnings><elo>90.5</elo><profile/><currencies><c id='2'>250</c></currencies><perks/><weapons><w stuff_item_id='10' level='3'/><w stuff_item_id='106' level='3'/></weapons><armors><a stuff_item_id='401' level='3'/></armors><inventory/></legacy>"));
            account.Save(file);
            // The account is set before UploadCredentials so that the credentials go to that
            // account's cloud. device_b, signed in to the same account, can then fetch them.
            SGStoreGameServices.Account = "pg-login6";
            CharacterData.Manager.UploadCredentials(); // as RegisterWindow does: the account's cloud keeps the credentials
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE"); // a phone whose decimals have a comma
            try
            {
                // A different device id means no local save or device match exists. The
                // credentials can then come only from the account's cloud.
                game.Start("device_b"); // a fresh device signed in to the same account
                Assert.True(Game.Pump(() => Main.Instance.Data.Get(MessageBox.Fields.CurrentId) as string == "create_or_restore_account"));
                Game.Click("messagebox_closed", "create_or_restore_account", 1);
                Assert.True(Game.WaitState("HangarState"));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            // 90.5 is exactly representable as a float, so plain equality is a valid check here.
            Assert.Equal(90.5f, (float)CharacterData.Instance.Rating.Elo);
            Assert.Equal("Login6", CharacterData.Instance.Nickname);
            Assert.Equal(250, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            Assert.True(Game.Pump(() => Main.Instance.Data.Get(ButtonControl.GetTextKey(OptionsControl.Events.Gpgs)) as string == DalriVex.L._("connected"))); // the options panel
            Assert.True(Game.Pump(() => Main.Instance.Data.Get("is_weapon_and_armor_loaded") != null));
            Assert.True(Main.Instance.Data.GetBool("is_weapon_and_armor_loaded")); // the hangar's model holds the restored items
            // Its one armour (legs) leaves the head and body slots empty: a round still lets the player in, armoured by the legs.
            var room = DeathmatchTests.StartRound();
            Assert.True(Game.Pump(() => Main.Instance.Data.GetBool("player_joined_to_room")));
            // The player's maximum hitpoints must exceed the level's base health. Only the leg
            // armour can supply the difference, since the head and body slots are empty.
            Assert.True(room.GameLocalPlayer.TotalHitpointsMax > StuffManager.Instance.GetBalanceInfo(CharacterData.Instance.Level).Health);
        }
    }
}
