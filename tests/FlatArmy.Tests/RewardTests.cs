// RewardState after a finished round: stats, chests opened with keys, the extra key refused when short, exit and report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DalriVex.FlatArmy;
using Xunit;

namespace FlatArmy.Tests
{
    public class RewardTests
    {
        [Fact]
        public void AFinishedRoundsChestsAreOpenedWithItsKeysAndTheExitReportsTheCombat()
        {
            using var game = Game.Registered("Rewards1");
            var data = Main.Instance.Data;
            var me = CharacterData.Instance;
            // Exp and level are read before the round so the check below still passes after a
            // level-up, when Exp no longer equals the old exp plus the round's gain.
            int exp = me.Exp, level = me.Level;
            var room = DeathmatchTests.StartRound();
            // Ending the round's clock now lets the next frames move the state machine into
            // RewardState.
            room.EndTime = DateTime.UtcNow;
            Assert.True(Game.WaitState("RewardState"));
            // The death screen's weapon list is under the stats: a typed row picks nothing.
            var gun = me.ArmoryInfo.Weapons.First(w => w != me.ArmoryInfo.GetEquippedWeapon(WeaponSlotEnum.Primary));
            // The weapon's key is typed as a one-word line; current_selected_item must not become
            // that weapon.
            FlatArmy.Host.Program.Line(gun.StuffWeapon.Key, new[] { gun.StuffWeapon.Key });
            Assert.NotSame(gun, data.Get("current_selected_item"));

            // Nobody scored: all share first place and its keys; the round's exp is in the save.
            var stats = data.Get<EndGameStat>("update_end_game_stats");
            Assert.Equal(3, stats.localPlayer.keys);
            Assert.True(stats.expChange > 0 && stats.newExp == me.Exp && (me.Exp == exp + stats.expChange || me.Level > level));
            Assert.Equal(1, me.Profile.games);
            // A card per player; offline nobody can be reported.
            var cards = UnityEngine.Object.FindObjectsOfType<EndGamePlayerCard>();
            // Four cards for the four players of this offline round.
            Assert.Equal(4, cards.Length);
            Assert.All(cards, c => Assert.False(c.reportButton.gameObject.activeSelf));
            // Before the rewards are taken, get_reward_button is visible and stats_exit_button is
            // hidden; ButtonControl shows or hides buttons by these data keys.
            Assert.True(data.GetBool(ButtonControl.GetVisibleKey("get_reward_button")) && !data.GetBool(ButtonControl.GetVisibleKey("stats_exit_button")));
            Game.Click("get_reward_button");
            Assert.True(data.GetBool("show_rewards"));

            // Three chests opened with the keys, each reward given; the gold for an extra key is short.
            var window = UnityEngine.Object.FindObjectsOfType<RewardsWindow>().Single();
            // With gold at zero, all gold afterwards comes from the chests, and the check below
            // expects that total to stay under ChestPrice.
            Game.SetCurrency(CurrencyEnum.Gold, 0);
            int gold = me.GetCurrency(CurrencyEnum.Gold), tags = me.GetCurrency(CurrencyEnum.Tags);
            // While keys remain, reward_exit_button stays disabled; each press opens one chest.
            for (int i = 0; i < 3; i++)
            {
                Assert.False(data.GetBool(ButtonControl.GetEnabledKey("reward_exit_button")));
                Assert.True(FlatArmy.Host.Program.Press("chest", i));
            }
            // Press still returns true for the fourth chest, because the press reaches it even
            // though the chest does not open.
            Assert.True(FlatArmy.Host.Program.Press("chest", 3)); // no key left: stays shut
            // The frames let the opened chests' rewards apply before last_rewards is read.
            Game.Frames(30);
            var rewards = data.Get<List<IRewardItem>>("last_rewards");
            Assert.Equal(3, rewards.Count);
            // Worked example: starting gold 0 with gold rewards of 50 and 30 gives an expected
            // balance of 80.
            Assert.Equal(gold + Amount(rewards, CurrencyEnum.Gold), me.GetCurrency(CurrencyEnum.Gold));
            Assert.Equal(tags + Amount(rewards, CurrencyEnum.Tags), me.GetCurrency(CurrencyEnum.Tags));
            foreach (var item in rewards.OfType<InventoryItem>())
                Assert.True(me.GetInventoryItemsAmount(item) >= item.Amount);
            // With every key spent, more_keys_state is on and the buy-key button cannot be
            // pressed.
            Assert.True(data.GetBool("more_keys_state"));
            Assert.True(me.GetCurrency(CurrencyEnum.Gold) < ServerSettings.ChestPrice && !window.buyKeyButton.interactable);
            Assert.True(data.GetBool(ButtonControl.GetEnabledKey("reward_exit_button")));

            // Back to the hangar: the combat is reported; the save holds the exp and the rewards.
            Game.Click("reward_exit_button");
            Assert.True(Game.WaitState("HangarState"));
            var account = Path.Combine(game.Folder, "server", Options.Credentials.Uid + ".xml");
            // The test pumps frames because the account file shows one game only after the combat
            // report arrives.
            Assert.True(Game.Pump(() => File.ReadAllText(account).Contains("<games>1</games>")));
            Assert.NotEmpty((string)XElement.Parse(File.ReadAllText(account)).Element("last_rewards"));
            int savedExp = me.Exp, savedGold = me.GetCurrency(CurrencyEnum.Gold);
            // These frames pass before Start resets the statics and relaunches the game on the
            // same folders.
            Game.Frames(100);
            game.Start();
            Assert.True(Game.WaitState("HangarState"));
            Assert.Equal(savedExp, CharacterData.Instance.Exp);
            Assert.Equal(savedGold, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            // The values after the restart come only from the saved data, so they must match what
            // was read before.
            Assert.Equal(1, CharacterData.Instance.Profile.games);
        }

        [Fact]
        public void AnOnlineWinGivesEloAndItsHumanPlayerCanBeReportedButNotItsBots()
        {
            // OnlineTests acts as the fixture, and is disposed together with the game at the end.
            using var online = new OnlineTests();
            using var game = online.Online("Reporter1");
            var me = CharacterData.Instance;
            me.Rating.Elo = 480; // a win takes the player to the next division and its reward
            int tags = me.GetCurrency(CurrencyEnum.Tags);
            // A second account is registered on the server, and Other opens a second client for
            // it.
            OnlineTests.Post(game, "register", "nickname", "Reported1");
            var other = online.Other("Reported1");
            Game.Click("play");
            Assert.True(Game.WaitState("CombatState"));
            // The other client joins only after the local room appears in its room list.
            Assert.True(online.Pump(() => Main.Instance.PhotonClient.CurrentRoom != null && other.RoomInfoList.ContainsKey(Main.Instance.PhotonClient.CurrentRoom.Name)));
            var room = Main.Instance.PhotonClient.CurrentRoom;
            other.OpJoinRoom(room.Name);
            // The room holds four players: two humans and two CombatBots.
            Assert.True(online.Pump(() => other.CurrentRoom != null && room.Players.Count == 4 && room.Players.Values.OfType<CombatBot>().Count() == 2));
            // One point for the local player gives him first place.
            room.GameLocalPlayer.IncScore();
            room.EndTime = DateTime.UtcNow;
            Assert.True(Game.WaitState("RewardState"));

            // First place: the Elo gained and the new division's reward, in the save on the server.
            var stats = Main.Instance.Data.Get<EndGameStat>("update_end_game_stats");
            Assert.True(stats.localPlayer.eloChange > 0 && stats.newElo == 480 + stats.localPlayer.eloChange && stats.newElo == me.Rating.Elo);
            var reward = Main.Instance.Data.Get<EloRewardContent>("elo_reward_window_data");
            Assert.True(reward.Tags > 0 && me.GetCurrency(CurrencyEnum.Tags) == tags + reward.Tags);
            var server = Path.Combine(game.Folder, "server");
            // Frames are pumped until the elo in the server's account file equals the new Elo.
            Assert.True(online.Pump(() => (float)XElement.Load(Path.Combine(server, Options.Credentials.Uid + ".xml")).Element("elo") == stats.newElo));

            // ask_report -> yes on the bot's card and the human's: only the human's report reaches the server.
            var cards = UnityEngine.Object.FindObjectsOfType<EndGamePlayerCard>();
            // The first bot's card and the human's card each go through ask_report and yes.
            foreach (var card in new[] { cards.First(c => c.isBot), cards.Single(c => c.nickname.text == "Reported1") })
            {
                card.reportButton.onClick.Invoke();
                Assert.True(Game.Pump(() => Main.Instance.Data.GetString("current_messagebox_id") == "ask_report"));
                Game.Frames(2);
                // The yes button is found among the active ButtonControls by its localization key
                // and passed with messagebox_button_press.
                Main.Send("messagebox_button_press", UnityEngine.Object.FindObjectsOfType<ButtonControl>().First(b => b.isActiveAndEnabled && b.localizationKey == "yes"));
                // After its report is sent, each card's report button can no longer be pressed.
                Assert.True(Game.Pump(() => !card.reportButton.interactable));
            }
            // The entry is expected as reported nickname, colon, reporter uid, @, room name.
            string report = "Reported1:" + Options.Credentials.Uid + "@" + Main.Instance.Data.GetString("last_game_room");
            // Across all account files there must be exactly this one report, so the bot's report
            // is stored nowhere.
            Assert.True(online.Pump(() => Directory.GetFiles(server, "*.xml").Select(XElement.Load)
                .SelectMany(a => a.Elements("report").Select(r => (string)a.Element("nickname") + ":" + r.Value)).SequenceEqual(new[] { report })));
        }

        /// <summary>
        /// Sums the CurrencyItem rewards of one currency, and gives 0 when there are none.
        /// </summary>
        static int Amount(List<IRewardItem> rewards, CurrencyEnum type)
        {
            return rewards.OfType<CurrencyItem>().Where(c => c.CurrencyType == type).Sum(c => c.Amount);
        }
    }
}
