// CharacterData: the save round trip, levelling up, and the rewards of a finished match.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    /// <summary>
    /// Each test starts from Game.NewCharacter, so currencies, experience, Elo and game counts
    /// begin at a new character's values.
    /// </summary>
    public class CharacterDataTests
    {
        /// <summary>
        /// Sets score and realScore to the same value, so the expected rewards hold whichever of
        /// the two the reward code reads.
        /// </summary>
        static EndGamePlayerStat Player(int team, int score)
        {
            return new EndGamePlayerStat { team = team, score = score, realScore = score };
        }

        [Fact]
        public void SerializeThenDeserializeKeepsItemsCurrenciesAndEquippedSlots()
        {
            var cd = Game.NewCharacter(CombatModeEnum.Online);
            cd.ChangeCurrency(CurrencyEnum.Tags, 123);
            cd.ChangeCurrency(CurrencyEnum.Gold, 7);
            // The three parts arrive in one call, so the round trip must keep the stack count and
            // not just the presence of the item.
            var part = new InventoryItem(Rarity.Rare, InventoryItem.InventoryItemTypeEnum.WeaponPart, 2) { Amount = 3 };
            cd.ChangeInventoryItemsAmount(part);
            var sniper = WeaponItem.Create(Rarity.Rare, DamageTypeEnum.Sniper, 0.5f, 1);
            var head = ArmorItem.Create(Rarity.Rare, ArmorSlotEnum.Head, 0.5f, 1);
            cd.ArmoryInfo.Add(sniper);
            cd.ArmoryInfo.Add(head);
            cd.ArmoryInfo.EquipWeapon(sniper);
            cd.ArmoryInfo.EquipArmor(head);

            // Deserialize builds a separate object graph. The checks below therefore compare ids
            // and values, and they look the part up by a describing InventoryItem rather than by
            // reference.
            var back = CharacterData.Deserialize(cd.Serialize());

            Assert.Equal(cd.GetCurrency(CurrencyEnum.Tags), back.GetCurrency(CurrencyEnum.Tags));
            Assert.Equal(cd.GetCurrency(CurrencyEnum.Gold), back.GetCurrency(CurrencyEnum.Gold));
            Assert.Equal(3, back.GetInventoryItemsAmount(part));
            // Weapons are compared as ordered id sequences, so both the set of weapons and their
            // order must survive.
            Assert.Equal(cd.ArmoryInfo.Weapons.Select(o => o.UniqueId), back.ArmoryInfo.Weapons.Select(o => o.UniqueId));
            Assert.Equal(cd.ArmoryInfo.Armors.Select(o => o.StuffId), back.ArmoryInfo.Armors.Select(o => o.StuffId));
            // The sniper was equipped without naming a slot and is expected back in the primary
            // one, with its DPS rebuilt to the same value.
            Assert.Equal(sniper.UniqueId, back.ArmoryInfo.GetEquippedWeapon(WeaponSlotEnum.Primary).UniqueId);
            Assert.Equal(sniper.DPS, back.ArmoryInfo.GetEquippedWeapon(WeaponSlotEnum.Primary).DPS);
            Assert.Equal(head.Armor, back.ArmoryInfo.GetEquippedArmor(ArmorSlotEnum.Head).Armor);
        }

        [Fact]
        public void AddExpLevelsUpAndGrantsTheLevelUpItems()
        {
            var cd = Game.NewCharacter(CombatModeEnum.Online);

            // The level 2 cap plus 10 must lift the character exactly one level and leave the 10
            // over as the new Exp, so the cap is spent on the level up.
            cd.AddExp(CharacterData.GetExpCap(2) + 10);

            Assert.Equal(2, cd.Level);
            Assert.Equal(10, cd.Exp);
            // One level gained must leave exactly one level's worth of perk points on a new
            // character.
            Assert.Equal(ServerSettings.PerkPointsPerLevel, cd.PerkPoints);
            // The level-up window reads its content from Main's shared data under this key. The
            // three reward items it lists must also already sit in the inventory at their shown
            // amounts.
            var content = (LevelUpContent)Main.Instance.Data.Get("level_up_window_data");
            Assert.Equal(2, content.Level);
            Assert.Equal(3, content.RewardItems.Sum(o => (int)o.Amount));
            foreach (var item in content.RewardItems)
                Assert.Equal((int)item.Amount, cd.GetInventoryItemsAmount(item));
        }

        [Fact]
        public void ApplyCombatStatsGivesExpKeysAndEloForATeamGame()
        {
            var cd = Game.NewCharacter(CombatModeEnum.Online);
            // Teams 1 and 2 have two players each. The four scores 10, 6, 3 and 2 average 5.25,
            // which the expected exp below uses.
            var stat = new EndGameStat { gameType = GameRoom.GameTypeEnum.TeamDeathmatch, roomElo = 1000 };
            stat.localPlayer = Player(1, 10);
            stat.players = new List<EndGamePlayerStat> { stat.localPlayer, Player(1, 6), Player(2, 3), Player(2, 2) };

            cd.ApplyCombatStats(stat);

            // Score 10 against the average 5.25 nearly doubles the 90% share of the reward.
            Assert.Equal((int)(ServerSettings.RewardExp * 0.1f + ServerSettings.RewardExp * 0.9f * (10 / 5.25f)), stat.expChange);
            Assert.Equal(stat.expChange, cd.Exp);
            // Keys follow list order: the winning team 1 gets 3 each, and the losing team 2 gets 1
            // each.
            Assert.Equal(new[] { 3, 3, 1, 1 }, stat.players.Select(o => o.keys));
            // Equal team Elo: a win is worth half of the new player's coefficient of 140.
            Assert.Equal(70f, stat.localPlayer.eloChange);
            Assert.Equal(70f, (float)cd.Rating.Elo);
            // One finished match counts as one game on the profile.
            Assert.Equal(1, cd.Profile.games);

            // The favourite (1400 against 1000) gains little for a win: 140 * (1 - 1 / (1 + 10^(-400/400))) = 12.7.
            stat = new EndGameStat { gameType = GameRoom.GameTypeEnum.TeamDeathmatch, roomElo = 1000, localPlayer = Player(1, 10) };
            // The same character plays a second match here, so the expected 12.7 also shows that
            // the coefficient is still 140 after one game.
            stat.localPlayer.elo = 1400;
            stat.players = new List<EndGamePlayerStat> { stat.localPlayer, Player(2, 3) };
            cd.ApplyCombatStats(stat);
            Assert.InRange(stat.localPlayer.eloChange, 12.7f, 12.8f);
        }

        [Fact]
        public void ApplyCombatStatsGivesExpKeysAndEloForAFreeForAll()
        {
            var cd = Game.NewCharacter(CombatModeEnum.Online);
            var stat = new EndGameStat { gameType = GameRoom.GameTypeEnum.Deathmatch, roomElo = 1000 };
            stat.localPlayer = Player(0, 10);
            // Everyone is on team 0, so the match is scored player by player, and the two scores
            // of 6 tie.
            stat.players = new List<EndGamePlayerStat> { stat.localPlayer, Player(0, 6), Player(0, 6), Player(0, 2) };

            cd.ApplyCombatStats(stat);

            Assert.True(stat.expChange > 0);
            Assert.Equal(stat.expChange, cd.Exp);
            // Within the tie, places follow list order: the two players on 6 take places 2 and 3.
            Assert.Equal(new[] { 1, 2, 3, 4 }, stat.players.Select(o => o.place));
            // Tied scores share the keys of the better place.
            Assert.Equal(new[] { 3, 2, 2, 1 }, stat.players.Select(o => o.keys));
            // The free-for-all win is worth the same 70 as the team win in this setup.
            Assert.Equal(70f, stat.localPlayer.eloChange);
            Assert.Equal(70f, (float)cd.Rating.Elo);
        }
    }
}
