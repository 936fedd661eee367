// The hangar's options through Main: the language change, debug values, the Facebook attach, a mailed report.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DalriVex;
using DalriVex.FlatArmy;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FlatArmy.Tests
{
    public class OptionsTests
    {
        static InputField Input(string label)
        {
            // This finds the first CustomInputField whose label text matches. The options panel
            // must already be shown, or First throws.
            return Object.FindObjectsOfType<CustomInputField>().First(o => o.LabelText.text == label).Input;
        }

        [Fact]
        public void LanguageChangeReloadsTheTexts()
        {
            using var game = Game.Registered("Options1");
            Assert.Equal("Connect", L._("connect"));
            Game.Click("locale_Russian");
            Assert.True(Game.Pump(() => Main.Instance.Data.Get(MessageBox.Fields.CurrentId) as string == "change_language"));
            // Index 0 accepts the language change, after which the locales are fetched again.
            Game.Click("messagebox_closed", "change_language", 0);
            Assert.True(Game.Pump(() => L._("connect") != "Connect")); // the locales came from the server again
            Assert.Equal("Подключить", L._("connect"));
            Assert.Equal(Options.LanguageEnum.Russian, Options.Language);
            Assert.Equal("russian", Localization.CurrentLanguage);
            Game.Frames(3);
            // A few frames let the scene load, which must end on build index 2 with the hangar
            // state.
            Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("HangarState", Game.State);
        }

        [Fact]
        public void DebugInputsSetValues()
        {
            using var game = Game.Registered("Options2");
            // The panel value is set directly instead of clicking, which shows the options inputs.
            Main.Instance.Data.Set("panel", (int)PanelEnum.Options); // the menu's options button
            Input("gold").text = "500";
            Input("level").text = "7";
            // The second value, 77, is refused, so the level stays at 7.
            Input("level").text = "77";
            Assert.Equal(500, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            Assert.Equal(7, CharacterData.Instance.Level);
            Game.Click(OptionsControl.Events.GetAllItems); // one of each item of the stuff: the save still loads
            Game.Frames(60);
            // The local save holds exactly as many armours as the stuff defines, so the full item
            // set survives a save and load.
            Assert.Equal(StuffManager.Instance.Armors.Count, CharacterData.Manager.TryToLoadData().ArmoryInfo.Armors.Count);
        }

        [Fact]
        public void FacebookLoginAttachesTheAccountAndFindsFriends()
        {
            using var game = Game.Registered("Options3");
            Main.Instance.Data.Set("panel", (int)PanelEnum.Options);
            string friendUid = null;
            // The friend's uid comes from the register reply. It names the server file whose
            // facebook_id is then set to fb-2, the id listed as a friend in FB.User.
            WebClient.Register("OptionsFriend", (s, node) => friendUid = node["id"].InnerText);
            Assert.True(Game.Pump(() => friendUid != null));
            string file = Path.Combine(game.Folder, "server", friendUid + ".xml");
            var friend = XElement.Load(file);
            friend.SetElementValue("facebook_id", "fb-2");
            friend.Save(file);
            Assert.False(FacebookManager.IsLoggedIn);
            var friends = new Dictionary<string, object> { { "data", new List<object> { new Dictionary<string, object> { { "id", "fb-2" }, { "name", "Ann" } } } } };
            FB.User = new Dictionary<string, object> { { "id", "fb-1" }, { "name", "Bob" }, { "email", "bob@mail.example" }, { "friends", friends } };
            // The first click logs in as fb-1 and attaches that id to the account, both locally
            // and in the server file. The same button then reads "Log out", and a second click
            // logs out.
            Game.Click(OptionsControl.Events.Facebook);
            Assert.True(Game.Pump(() => Main.Instance.Chat.IsHaveFriends));
            Assert.Equal("OptionsFriend", Main.Instance.Chat.Friends[0].Nickname);
            Assert.Equal("Ann", Main.Instance.Chat.Friends[0].FacebookName);
            Assert.Equal("fb-1", CharacterData.Instance.FacebookId);
            Assert.Equal("fb-1", (string)XElement.Load(Path.Combine(game.Folder, "server", Options.Credentials.Uid + ".xml")).Element("facebook_id"));
            Assert.Equal("Log out", Main.Instance.Data.Get(ButtonControl.GetTextKey(OptionsControl.Events.Facebook)));
            Game.Click(OptionsControl.Events.Facebook);
            Assert.False(FacebookManager.IsLoggedIn);
        }

        [Fact]
        public void APushErrorReportIsMailedToTheLocalSink()
        {
            using var game = Game.Registered("Options4");
            // This adds a second InGameLog to the scene. Per the comment, the first one keeps the
            // log that the report attaches.
            new GameObject("log").AddComponent<InGameLog>(); // a scene's second log object: the first one keeps the log
            var push = new OSNotification();
            push.payload.additionalData["set_gold"] = -5; // refused: the game mails a report without a player's email
            DalriVex.Center.SGNotification.Receive(push);
            string folder = Path.Combine(game.Folder, "server", "mail");
            // This waits up to the given bound for the report to appear as a file in the server's
            // mail folder.
            Assert.True(Game.Pump(() => Directory.GetFiles(folder).Length > 0, 10));
            string mail = File.ReadAllText(Directory.GetFiles(folder)[0]);
            Assert.Contains("Subject: Flat Army bug report from Options4", mail);
            // The attached log holds the refusal that the game logged just before the report.
            string log = Regex.Match(mail, @"name=output\.txt[\s\S]*?\r\n\r\n([\s\S]*?)\r\n--").Groups[1].Value;
            Assert.Contains("Condition was not met. key:set_gold", System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(log)));
        }
    }
}
