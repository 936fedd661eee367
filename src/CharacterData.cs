/*
 * Holds the local player's saved account state and the progress rules that change it: currency,
 * inventory stacks, tutorial flags, perks, experience and levels, Elo rating and the end-of-match
 * reward pass. Most changes are mirrored into Main.Instance.Data under string keys for the UI to
 * read, and lasting ones are followed by Manager.NeedSave. ApplyCombatStats drives a match result
 * through AddExp, which may call OnLevelUp several times, and through CalcElo and AddElo, before
 * it updates the profile counters. Saving goes through GetObjectData, a BinaryFormatter and a
 * single-entry zip, then Base64 for strings. Loading reverses this through the serialization
 * constructor and OnDeserialization, which restores equipment and fills in defaults.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalriVex.Center;
using UnityEngine;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Application = UnityEngine.Application;
using Random = UnityEngine.Random;
using System;
using UnityEngine.UI;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Runtime.Serialization;
using Prime31;

namespace DalriVex.FlatArmy
{
    [Serializable]
    public partial class CharacterData : AccountInfo
    {
        /// <summary>
        /// Used as a bit set by HasFlag and SetFlag.
        /// </summary>
        [SaveValue]
        public int TutorialStage; //enum - TutorStatesEnum
        [SaveValue]
        public int PerkPoints;
        [SaveValue]
        public string SupportId;
        [SaveValue]
        public DateTime Created;
        [SaveValue]
        public DateTime WheelLastDate;
        /// <summary>
        /// Compared against ServerSettings.MaxWarning by IsCheater, and replaced by the server
        /// value in ReadParams.
        /// </summary>
        [SaveValue]
        public float Warnings;
        [SaveValue]
        public ProfileInfo Profile;
        /// <summary>
        /// Values are DateTime tick counts. OnDeserialization creates the table when it is missing
        /// and merges legacy preference entries into it.
        /// </summary>
        [SaveValue]
        public Hashtable IapsShowTime;
        /// <summary>
        /// Keyed by PerkTypeEnum with PerkInfo values. LoadLegacy rebuilds it, and AddPerk adds to
        /// it.
        /// </summary>
        [SaveValue]
        protected Hashtable PerkInfos;
        
        /// <summary>
        /// Shared UI data keys. PlayerCurrency is a prefix that is followed by the numeric
        /// CurrencyEnum value.
        /// </summary>
        public static class Fields
        {
            public static string RebuildPerks = "player_perks";
            public static string PlayerPerksPoints = "player_perks_points";
            public static string PlayerSupportId = "player_support_id";
            public static string LastCombatPictureUrl = "player_combat_picture_url";
            public static string PlayerCurrency = "player_currency_";
        }

        /// <summary>
        /// Experience within the current level, not a lifetime total: AddExp subtracts each cap as
        /// the player levels up.
        /// </summary>
        protected ProtectedInt exp;

        #region Singleton
        /// <summary>
        /// Settable so that MakeTutorialData can install a fresh profile.
        /// </summary>
        public static CharacterData Instance { get;set; }
        public bool IsReady { get; set; }
        #endregion Singleton

        public Armory ArmoryInfo { get; private set; }

        public int DayOfPlaying
        {
            get
            {
                // Counts calendar days, not 24-hour spans, because both times are cut to local
                // midnight. A profile created at 23:50 yesterday and read at 00:10 today gives 1.
                var created = Created.ToLocalTime();
                var createdDay = new DateTime(created.Year, created.Month, created.Day);
                var now = DateTime.Now;
                var today = new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day);

                return (int)(today - createdDay).TotalDays;
            }
        }

        #region items & currency
        protected List<InventoryItem> InventoryItems { get; set; }
        protected Dictionary<CurrencyEnum, ProtectedInt> Currency { get; set; }

        public int GetCurrency(CurrencyEnum type)
        {
            // The indexer throws for a type absent from the dictionary; the serialization
            // constructor fills in every CurrencyEnum value.
            return Currency[type];
        }	

        public void ChangeCurrency(CurrencyEnum type, int value)
        {
            // Adds the signed amount, then publishes the new total under that currency's UI key.
            Currency[type].Value += value;
            Main.Instance.Data.Set(Fields.PlayerCurrency + ((int)type).ToString(), Currency[type].Value);
        }
        #endregion items & currency

        #region Tutorial
        public bool TutorialCompleteCraft
        {
            get { return HasFlag(TutorStatesEnum.Craft); }
            set { SetFlag(TutorStatesEnum.Craft, value); }
        }

        public bool TutorialCompletePerk
        {
            get { return HasFlag(TutorStatesEnum.Perk); }
            set { SetFlag(TutorStatesEnum.Perk, value); }
        }

        public bool TutorialNeedRegistration
        {
            get { return HasFlag(TutorStatesEnum.NeedRegistration); }
            set { SetFlag(TutorStatesEnum.NeedRegistration, value); }
        }

        protected bool HasFlag(TutorStatesEnum flag)
        {
            return Extentions.HasFlag((long)TutorialStage, (long)flag);
        }

        protected void SetFlag(TutorStatesEnum flag, bool value)
        {
            // Only setting a flag logs an analytics event; clearing one is silent.
            if (value)
                SGAnalytics.LogEvent("Tutorial", flag.ToString());
            TutorialStage = (int)Extentions.SetFlag((long)TutorialStage, (long)flag, value);
        }
        #endregion Tutorial

        public int GetInventoryItemsAmount(InventoryItem item)
        {
            // Matches on type, subtype and rarity; amounts do not take part in the match.
            var items = InventoryItems.Where(i => i.ItemType == item.ItemType
                                               && i.ItemSubtype == item.ItemSubtype
                                               && i.Rarity == item.Rarity);

            if (items.Count() == 0)
                return 0;
            // More than one stack can exist for the same key, so amounts are summed;
            // ChangeInventoryItemsAmount merges such stacks the next time it touches that key.
            if (items.Count() > 1)
                return items.Sum(i => (int)i.Amount);
            return items.First().Amount;
        }

        public static int GetExpCap(int lvl)
        {
            // Integer division rounds down to whole thousands. Level 2 gives (400 + 800) / 1000 *
            // 1000 = 1000, level 3 gives (1200 + 1200) → 2000, level 5 gives (4000 + 2000) → 6000,
            // and level 1 gives 400 → 0.
            return (((lvl - 1) * lvl * 200 + lvl * 400)/1000)*1000;
        }

        public int CurExpCap
        {
            get
            {
                // The cap for moving from Level to Level + 1; at level 1 it is GetExpCap(2) =
                // 1000.
                return GetExpCap(Level + 1);
            }
        }

        public void AddElo(float amount)
        {
            Rating.Elo+= amount;

            // Elo is clamped to the range 0 to 8999 after the change.
            if (Rating.Elo < 0)
                Rating.Elo = 0;

            if (Rating.Elo > 8999)
                Rating.Elo = 8999;

            // The leaderboard receives the clamped value truncated to a whole number.
            SGStoreGameServices.SubmitScore("LEADERBOARD_ELO_ID", (long)(float)Rating.Elo);

            // The reward fires only when the rank index climbs above the best index reached so
            // far, and MaxRating then takes the current Elo.
            if (Rating.Index > this.MaxRating.Index)
            {
                this.MaxRating.Elo = Rating.Elo.Value;
                EloRewardContent rewardContent = new EloRewardContent();
                rewardContent.DisplayText = Rating.RankName;
                rewardContent.Icon = Rating.Icon;
                var ladderScore = StuffManager.Instance.LadderScores.FirstOrDefault(s => s.Index == Rating.Index);
                // A rank with no ladder entry still fills the window, but grants no currency.
                if (ladderScore != null)
                {
                    rewardContent.Tags = ladderScore.SoftReward;
                    Instance.ChangeCurrency(CurrencyEnum.Tags, ladderScore.SoftReward);
                    rewardContent.Gold = ladderScore.HardReward;
                    Instance.ChangeCurrency(CurrencyEnum.Gold, ladderScore.HardReward);
                }

                Main.Instance.Data.Set("elo_reward_window_data", rewardContent);
            }
        }

        public void AddExp(int value)
        {
            // The level of the last BalanceList entry is the cap; a character already above it
            // gains nothing.
            var lastLevel = StuffManager.Instance.BalanceList.Last().Level;
            if (Level > lastLevel)
                return;

            exp.Value += value;
            // Levels up as many times as the experience allows and carries the remainder. From
            // level 1 with 0 exp, adding 2500: the cap is 1000, 2500 exceeds it, so the level
            // becomes 2 and exp 1500. The next cap is 2000, which 1500 does not exceed, so the
            // loop stops. Exp exactly equal to the cap does not level up.
            while (true)
            {
                var currentExpCap = CurExpCap;
                // At the top level the excess is clamped to the cap, so progress shows as full but
                // never overflows.
                if (level >= lastLevel)
                {
                    level = lastLevel;
                    exp.Value = Mathf.Clamp(exp.Value, 0, currentExpCap);
                    break;
                }
                if (exp.Value > currentExpCap)
                {
                    level = level + 1;
                    // Runs before the subtraction but after the level has been raised, so rewards
                    // and the window use the new level.
                    OnLevelUp();
                    exp.Value -= currentExpCap;
                }
                else
                    break;
            }

            // Publishes the final state once, after all the level-ups.
            Main.Instance.Data.Set("player_level", Level);
            Main.Instance.Data.Set("player_exp", exp.Value);
            Main.Instance.Data.Set("player_max_exp", CurExpCap);
            Main.Instance.Data.Set("player_exp_progress", Mathf.Clamp01((float)exp.Value / (float)CurExpCap));
        }

        public void OnLevelUp()
        {
            // Grants perk points and the level's item rewards into the inventory, then fills the
            // level-up window. CountNewMaps counts only maps whose MinLevel equals the new level
            // exactly.
            PerkPoints += ServerSettings.PerkPointsPerLevel;
            var levelUpItems = Balance.GetLevelItemsReward(Level);

            foreach (var levelUpItem in levelUpItems)
            {
                ChangeInventoryItemsAmount(levelUpItem);
            }
            
            LevelUpContent newContent = new LevelUpContent();
            newContent.Level = Level;
            newContent.CountNewSkills = ServerSettings.PerkPointsPerLevel;
            newContent.CountNewMaps = StuffManager.Instance.Maps.Count(map => Level == map.MinLevel);
            newContent.RewardItems = levelUpItems.ToList();
            Main.Instance.Data.Set("level_up_window_data", newContent);
            Main.Instance.Data.Set(Fields.PlayerPerksPoints, PerkPoints);
            Main.Instance.Data.Set("level_up_is_showeed", true);

            // LEVEL ACHIVEMENTS
            if (Level >= 5)
                SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_LEVEL_5_ID", true);
            // The thresholds use >=, so every later level-up repeats the unlock calls for levels
            // already passed.
            if (Level >= 15)
                SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_LEVEL_15_ID", true);
            if (Level >= 30)
                SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_LEVEL_30_ID", true);
        }

        public EndGameStat ApplyCombatStats(EndGameStat stat)
        {
            // While registration is pending the result is fixed: full RewardExp, 4 keys and first
            // place. It returns early, so there is no Elo change and no profile or save update.
            if (TutorialNeedRegistration)
            {
                stat.expChange = ServerSettings.RewardExp;
                stat.localPlayer.keys = 4;
                stat.localPlayer.place = 1;
                AddExp(stat.expChange);
                return stat;
            }

            var gameType = StuffManager.Instance.GameTypes.FirstOrDefault(o => o.Type == stat.gameType);
            // An unknown game type logs an error and falls back to the first configured type.
            if (gameType == null)
            {
                Debug.LogError("Wrong game type " + stat.gameType);
                gameType = StuffManager.Instance.GameTypes.First();
            }

            if (gameType.GivesExp)
            {
                var averageScore = (float)stat.players.Average(o => o.realScore);
                var mod = 1f;

                // With an average score of 0 or below, mod stays 1.
                if (averageScore > 0)
                {
                    // mod is the player's share of the average, capped at 2. With RewardExp 100
                    // and mod 1.5 the gain is (int)(10 + 135) = 145; a score of 0 still gives 10.
                    mod = Mathf.Clamp(stat.localPlayer.realScore / averageScore, 0, 2);
                }

                stat.expChange = (int)(ServerSettings.RewardExp * 0.1f + ServerSettings.RewardExp * 0.9f * mod);
                if (PerkInfos.ContainsKey(PerkTypeEnum.Leader))
                {
                    // The Leader perk multiplies the gain by 1 + Power1: Power1 of 0.2 turns 145
                    // into 174.
                    stat.expChange = (int)(stat.expChange * (1 + GetPerk(PerkTypeEnum.Leader).Power1));
                }

                AddExp(stat.expChange);
            }

            int gamesPlayed = Profile.games;
            // The Elo factor shrinks as games accumulate: 140 under 10 games, 60 under 25, 20
            // under 100, then 10. Profile.games is incremented only after this match has been
            // scored.
            int EloCoeff = 10; //rebalance

            if (gamesPlayed < 10)
                EloCoeff = 140;
            else if (gamesPlayed < 25)
                EloCoeff = 60;
            else if (gamesPlayed < 100)
                EloCoeff = 20;

            var mode = Main.Instance.Data.Get<CombatModeEnum>("selected_online_status", CombatModeEnum.Offline);
            // Elo moves only in online mode and only for game types that give Elo; experience and
            // keys do not depend on the mode.
            var giveElo = gameType.GivesElo && mode == CombatModeEnum.Online;

            if (Helper.IsTeamGametype(stat.gameType))
            {
                var myPlayers = stat.players.Where(o => o.team == stat.localPlayer.team).ToList();
                // The enemy team is the other of teams 1 and 2; any local team other than 1 counts
                // team 1 as the enemy.
                var enemyPlayers = stat.players.Where(o => o.team == (stat.localPlayer.team == 1 ? 2 : 1)).ToList();

                float myAverage = 0;
                float enemyAverage = 0;

                // A side with no players uses the room Elo, and any player with no Elo counts as
                // the room Elo.
                float myAverageElo = stat.roomElo;
                float enemyAverageElo = stat.roomElo;

                if (myPlayers.Count > 0)
                {
                    myAverageElo = myPlayers.Average(o => o.elo ?? stat.roomElo);
                    myAverage = (float)myPlayers.Average(o => o.realScore);
                }
                if (enemyPlayers.Count > 0)
                {
                    enemyAverageElo = enemyPlayers.Average(o => o.elo ?? stat.roomElo);
                    enemyAverage = (float)enemyPlayers.Average(o => o.realScore);
                }

                // The result compares average scores, not totals: a 3-player team averaging 10
                // beats a 5-player team averaging 8.
                var advantage = myAverage - enemyAverage;
                var diffElo = CalcElo(myAverageElo, enemyAverageElo, advantage);
				
                // A draw also shows the defeat header.
                if (advantage > 0)
                    Main.Instance.Data.Set("combat_completed_header", L._("victory"));
                else if (advantage < 0)
                    Main.Instance.Data.Set("combat_completed_header", L._("defeat"));
                else
                    Main.Instance.Data.Set("combat_completed_header", L._("defeat"));

                if (gameType.GivesChestsKeys)
                {
                    // Winners get 3 keys and losers 1; on a draw both sides get 1.
                    if (advantage > 0)
                    {
                        myPlayers.ForEach(o => o.keys = 3);
                        enemyPlayers.ForEach(o => o.keys = 1);
                    }
                    else if (advantage < 0)
                    {
                        myPlayers.ForEach(o => o.keys = 1);
                        enemyPlayers.ForEach(o => o.keys = 3);
                    }
                    else
                    {
                        myPlayers.ForEach(o => o.keys = 1);
                        enemyPlayers.ForEach(o => o.keys = 1);
                    }
                }

                if (giveElo)
                {
                    // Example: with a factor of 60 and equal Elos the expected score is 0.5, so a
                    // win adds 30 and a loss takes away 30.
                    stat.localPlayer.eloChange = EloCoeff * diffElo;
                    AddElo(stat.localPlayer.eloChange);
                }
            }
            else
            {
                Main.Instance.Data.Set("combat_completed_header", L._("top_players"));
                // Place is list position plus one, so stat.players must already be in ranking
                // order.
                for (var p = 0; p < stat.players.Count; ++p)
                {
                    stat.players[p].place = p + 1;
                }

                if (gameType.GivesChestsKeys)
                {
                    // First place gets 3 keys, second 2, and the rest 1. A player tied in
                    // realScore with the one above copies that player's keys, so ties chain
                    // downward: scores 50, 50, 30 give keys 3, 3, 1 while places stay 1, 2, 3.
                    for (var p = 0; p < stat.players.Count; p++)
                    {
                        if (p > 0 && stat.players[p].realScore == stat.players[p - 1].realScore)
                        {
                            stat.players[p].keys = stat.players[p - 1].keys;
                        }
                        else
                        {
                            stat.players[p].keys = Mathf.Max(1, 4 - stat.players[p].place);
                        }
                    }
                }

                if (giveElo)
                {
                    // Each other player counts as a pairwise match decided by place, where
                    // finishing above them counts as a win. The change is the mean over the
                    // opponents: with a factor of 20, two equal-Elo opponents and first place,
                    // each pair gives 10 and the mean is 10.
                    var diffs = new List<float>();
                    var myElo = stat.localPlayer.elo ?? stat.roomElo;
                    for (var p = 0; p < stat.players.Count; ++p)
                    {

                        // The comparison is by reference, so stat.localPlayer must be the same
                        // object that is held in stat.players.
                        if (stat.players[p] == stat.localPlayer)
                            continue;

                        var enemyElo = stat.players[p].elo ?? stat.roomElo;
                        var myLocalPlayerAdvantage = stat.players[p].place - stat.localPlayer.place;
                        var diffElo = CalcElo(myElo, enemyElo, myLocalPlayerAdvantage);

                        diffs.Add(EloCoeff * diffElo);
                    }

					// With no opponent the rating is left unchanged.
					if (diffs.Count > 0 && stat.players.Count > 1)
					{
						stat.localPlayer.eloChange = diffs.Sum() / (stat.players.Count - 1);
						AddElo(stat.localPlayer.eloChange);
					}
                }
            }

            // These are read after every change, so the summary shows the state after the match.
            stat.newLevel = Level;
            stat.newElo = (float)Rating.Elo;
            stat.newExp = Exp;

            Profile.games++;
            Profile.assists += stat.assists;
            Profile.deaths += stat.deaths;
            Profile.headshots += stat.headshots;
            Profile.kills += stat.kills;
            // Kill streak keeps the best streak ever reached, not a sum.
            Profile.killstreak = Mathf.Max(Profile.killstreak, stat.killstreak);

            UpdateInterface();
            Manager.NeedSave(false);

            return stat;
        }

        /// <summary>
        /// Expected score is 1 / (1 + 10^((opponent - own) / 400)), and only the sign of the
        /// advantage matters: a win returns 1 - E, a loss returns -E and a draw returns 0. At 1200
        /// against 1000, E is about 0.76, so a win gives +0.24 and a loss -0.76.
        /// </summary>
        private float CalcElo(float localPlayerElo, float currentPlayerElo, float localPlayerAdvantage)
        {
            var powerRatio = Mathf.Pow(10f, (currentPlayerElo - localPlayerElo) / 400f);
            var expectedScore = 1f / (1f + powerRatio);

            if (localPlayerAdvantage < 0)
            {
                return 0 - expectedScore;
            }
            else if (localPlayerAdvantage > 0)
            {
                return 1 - expectedScore;
            }
            else
            {
                return 0;
            }
        }

        public void ChangeInventoryItemsAmount(InventoryItem item)
        {
            var items = InventoryItems.Where(i => i.ItemType == item.ItemType
                                               && i.ItemSubtype == item.ItemSubtype
                                               && i.Rarity == item.Rarity);

            var count = items.Count();
            // Found stacks are re-counted on every read of the query, so the count is taken once
            // here.
            if (count > 1) // clean up double states
			{
				// Duplicate stacks collapse into one new item holding their summed amounts plus
				// the added amount.
				var goodItem = new InventoryItem
				{
					ItemType = item.ItemType,
					ItemSubtype = item.ItemSubtype,
					Rarity = item.Rarity,
					Amount = items.Sum(i => (int)i.Amount) + item.Amount
				};

				InventoryItems.RemoveAll(i => i.ItemType == item.ItemType
                                           && i.ItemSubtype == item.ItemSubtype
											&& i.Rarity == item.Rarity);
				InventoryItems.Add(goodItem);

			}
            else if (count == 1)
            {
                var existingItem = items.FirstOrDefault();
                // Updates the stored stack in place.
                existingItem.Amount += item.Amount;
            }
            else
            {
                // A new item is stored rather than the caller's object, so later changes to item
                // do not reach the inventory.
                InventoryItems.Add(new InventoryItem(item.Rarity, item.ItemType, item.ItemSubtype){ Amount = item.Amount });
            }
            // The craft screen is notified after every change.
            Main.Send("rebuild_craft", null);
        }


        public void UpdateInterface()
        {
            var d = Main.Instance.Data;

            d.Set("player_nickname", Nickname);
            d.Set("player_level", Level);
            d.Set(Fields.PlayerSupportId, SupportId);
            d.Set("profile_data", Profile);
            d.Set(Fields.PlayerPerksPoints, PerkPoints);
            // The status flag is true in debug builds or when server-test mode is on.
            d.Set("player_status", Debug.isDebugBuild || Options.IsServerTest);
            d.Set("player_exp", Exp);
            d.Set("player_max_exp", CurExpCap);
            d.Set("player_exp_progress", Mathf.Clamp01((float)Exp / (float)CurExpCap));

            foreach (var c in Currency)
                d.Set(Fields.PlayerCurrency + ((int)c.Key).ToString(), c.Value.Value);
        }

        /// <summary>
        /// Clearing NeedRegistration ends the fixed rewards in ApplyCombatStats. Created is stamped
        /// in UTC and becomes day zero for DayOfPlaying.
        /// </summary>
        public void SetRegistrationsData(string nickname, string sid)
        {
            Nickname = nickname;
            SupportId = sid;
            TutorialNeedRegistration = false;
            Created = DateTime.UtcNow;
            IsReady = true;
         }

        /// <summary>
        /// Builds an in-memory profile and installs it as Instance. Armour and weapons are added
        /// before EquipBestItems so there is something to equip, and ChangeCurrency publishes each
        /// starting balance itself.
        /// </summary>
        public static void MakeTutorialData()
        {
            Instance = new CharacterData();
            Instance.Nickname = "Player";
            Instance.SupportId = string.Empty;
            Instance.TutorialStage = (int)TutorStatesEnum.NeedRegistration;

            Instance.AddDefaultArmor();
            Instance.AddDefaultWeapon();
            // A weapon with stuff id -10 is added here, on legacy load, and again by
            // OnDeserialization whenever it is missing.
            Instance.ArmoryInfo.Weapons.Add(new WeaponItem(-10, 1, 0,0,0,0));

            Instance.UpdateInterface();
            Instance.ArmoryInfo.EquipBestItems();
            Instance.ChangeCurrency(CurrencyEnum.Gold, ServerSettings.startGold);
            Instance.ChangeCurrency(CurrencyEnum.Tags, ServerSettings.startTags);
        }

        /// <summary>
        /// The result is the same for the same seed and account Id: count marks drawn from 1 to cap
        /// minus 2 (the upper bound of Next is exclusive), sorted ascending. A cap of 1000 gives
        /// marks from 1 to 998.
        /// </summary>
        public int[] GetRewardMap(int seed, int count)
        {
            var rand = new System.Random(seed + Id);
            var marks = new List<int>();
            var maxExp = CurExpCap;
            for (var i = 0; i < count; i++)
            {
                marks.Add(rand.Next(1, maxExp - 1));
            }

            return marks.OrderBy(i => i).ToArray();
        }

        /// <summary>
        /// Counts the marks that current Exp has reached. Because the map is sorted, it stops at
        /// the first mark not yet reached: marks {100, 400, 900} with Exp 450 give 2.
        /// </summary>
        public int GetRewardMapValue(int[] map)
        {
            var count = 0;
            foreach (var mark in map)
            {
                if (Exp < mark)
                    break;
                ++count;
            }
            return count;
        }

        /// <summary>
        /// Not clamped, unlike the UI progress value; the value is 1 when exp equals the cap.
        /// </summary>
        public float LevelProgress { get { return (float)Exp / (float)CurExpCap; } }

        public List<PerkInfo> GetAllPerks()
        {
            var perks = PerkInfos.Values.Cast<PerkInfo>().ToList();
            // Each stored level is clamped to its perk's maximum before the list is returned.
            perks.ForEach(o => o.level = Mathf.Clamp(o.level, 0, o.Perk.MaxPerkLevel));
            return perks;
        }

        public PerkInfo GetPerk(PerkTypeEnum type)
        {
            // No ContainsKey check is made here; ApplyCombatStats checks first, and GetPerkLevel
            // returns 0 for an absent perk instead.
            return (PerkInfo)PerkInfos[type];
        }

        public int GetPerkLevel(PerkTypeEnum type)
        {
            if (PerkInfos.ContainsKey(type))
                return ((PerkInfo)PerkInfos[type]).level;

            return 0;
        }

        public void AddPerk(PerkInfo perk)
        {
            // Hashtable.Add throws when this perk type is already present.
            PerkInfos.Add(perk.PerkType, perk);
        }

        public bool IsValid()
        {
            // A profile counts as valid only with at least one armour and one weapon.
            return ArmoryInfo.Armors.Count > 0 && ArmoryInfo.Weapons.Count > 0;
        }

        #region SERIALIZATION

        public static AccountManager Manager { get; set; }

        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public CredentialsInfo LinkedCredentials {get;set; }
        public string Email { get; set; }
        public string PushId { get; set; }
        public string PushToken { get; set; }
        public RatingInfo MaxRating{ get; set; }

        public int Exp { get { return exp; } }

        public bool NeedShowCheaterMessage { get; set; }
        public bool IsCheater
        {
            get
            {
                return Warnings >= ServerSettings.MaxWarning;
            }
        }

        public void ReadParams(XmlNode node)
        {
            var newWarnings = node.TryGetChildFloat("warnings_score");
            // The message flag is raised only when the count crosses from below MaxWarning to at
            // or above it, so it shows once per crossing.
            if (newWarnings >= ServerSettings.MaxWarning && Warnings < ServerSettings.MaxWarning)
            {
                NeedShowCheaterMessage = true;
            }
            Warnings = newWarnings;


            DeviceId = node.GetChildStr("device_id");
            DeviceName = node.GetChildStr("device_name");

            var nickname = node.TryGetChildStr("nickname", string.Empty);
            // An empty nickname from the server keeps the current one.
            if(!string.IsNullOrEmpty(nickname))
                Nickname = nickname;

            LinkedCredentials = new CredentialsInfo(node.GetChildStr("uid"), node.GetChildStr("pwd"));
        }

        public static CharacterData Load(string data)
        {
            return Deserialize(data);
        }

        public void SetExp(int value)
        {
            // Replaces the stored value without recalculating the level or updating the UI.
            exp = value;
        }

        /// <summary>
        /// Rebuilds a profile from the older XML layout. Tutorial flags are marked complete, and
        /// dates are parsed with the current culture while Elo values use the invariant culture.
        /// Equipment is chosen by EquipBestItems rather than read from the XML.
        /// </summary>
        public static CharacterData LoadLegacy(XmlNode node)
        {
            var result = new CharacterData();
            result.Nickname = node["nickname"].InnerText;
            result.level = int.Parse(node["level"].InnerText);
            result.exp.Value = int.Parse(node["exp"].InnerText);
            result.PerkPoints = int.Parse(node["perk_points"].InnerText);
            result.Created = DateTime.Parse(node["created"].InnerText);
            result.SupportId = node["support_id"].InnerText;
            result.FacebookId = node["facebook_id"].InnerText;
            result.TutorialNeedRegistration = false;
            result.TutorialCompleteCraft = true;
            result.TutorialCompletePerk = true;
            result.MaxRating.Elo = float.Parse(node["max_elo"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            result.WheelLastDate = DateTime.Parse(node["wheel"].InnerText);
            result.Warnings = int.Parse(node["warnings"].InnerText);
            result.Rating.Elo = float.Parse(node["elo"].InnerText, System.Globalization.CultureInfo.InvariantCulture);

            // profile
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            var fields = typeof (ProfileInfo).GetFields(flags);
            foreach (XmlNode defNode in node["profile"])
            {
                var capture = defNode;
                // A profile child fills the public field whose name equals the element name
                // without its first nine characters; elements with no matching field are skipped.
                var field = fields.FirstOrDefault(o => o.Name == capture.Name.Substring(9));
                if(field != null)
                    field.SetValue(result.Profile, int.Parse(capture.InnerText));
            }

            // currencies
            foreach (XmlNode currency in node["currencies"])
            {
                // Currencies are keyed by the numeric id attribute cast to CurrencyEnum.
                result.Currency[(CurrencyEnum) int.Parse(currency.Attributes["id"].Value)].Value = int.Parse(currency.InnerText);
            }

            // perks
            result.PerkInfos = new Hashtable();
            foreach (XmlNode perkNode in node["perks"])
            {
                var perkItem = new PerkInfo(perkNode.GetAttrInt("id"), perkNode.GetAttrInt("level"));
                // Indexer assignment, so a repeated perk id keeps the last entry instead of
                // throwing as AddPerk would.
                result.PerkInfos[perkItem.PerkType] = perkItem;
            }

            // weapons
            foreach (XmlNode weaponNode in node["weapons"])
            {
                var weapon = new WeaponItem();
                weapon.StuffId = weaponNode.GetAttrInt("stuff_item_id");
                weapon.Level = weaponNode.GetAttrInt("level");
                weapon.AccuracyModifier = weaponNode.GetAttrFloat("accuracy_modifier");
                weapon.Cooldown = weaponNode.GetAttrFloat("cooldown_modifier");
                weapon.DpsModifier = weaponNode.GetAttrFloat("damage_modifier");
                weapon.Upgrades = weaponNode.GetAttrInt("upgrades");

                result.ArmoryInfo.Weapons.Add(weapon);
            }

            // armors
            foreach (XmlNode armorNode in node["armors"])
            {
                var armor = new ArmorItem();
                armor.StuffId = armorNode.GetAttrInt("stuff_item_id");
                armor.Level = armorNode.GetAttrInt("level");
                armor.Modifier = armorNode.GetAttrFloat("modifier");
                armor.Upgrades = armorNode.GetAttrInt("upgrades");

                result.ArmoryInfo.Armors.Add(armor);
            }
            result.ArmoryInfo.Weapons.Add(new WeaponItem(-10, 1, 0, 0, 0, 0));
            result.ArmoryInfo.EquipBestItems();

            // inventory
            foreach (XmlNode itemNode in node["inventory"])
            {
                var item = new InventoryItem();
                // The stored type number is narrowed to a byte before the enum cast.
                item.ItemType = (InventoryItem.InventoryItemTypeEnum)(byte)itemNode.GetAttrInt("item_type");
                item.ItemSubtype = itemNode.GetAttrInt("item_subtype");
                item.Rarity = (Rarity)itemNode.GetAttrInt("rarity");
                item.Amount = itemNode.GetAttrInt("amount");

                result.InventoryItems.Add(item);
            }

            return result;
        }

        public void AddRewardItem(IEnumerable<IRewardItem> items)
        {
            // Each item goes through the single-item overload, so a save is requested once per
            // item.
            foreach (var item in items)
            {
                AddRewardItem(item);
            }
        }

        public void AddRewardItem(IRewardItem item)
        {
            // Dispatches on the runtime type; any other type throws, and every accepted item
            // requests a save.
            if (item is CurrencyItem)
            {
                var currency = item as CurrencyItem;
                ChangeCurrency(currency.CurrencyType, currency.Amount);
            }
            else if (item is WeaponItem)
            {
                // Each new weapon advances all three collection achievements by one step.
                SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_WEAPONS_5_ID", 1,5);
                SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_WEAPONS_25_ID", 1,25);
                SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_WEAPONS_50_ID", 1,50);

                var newWeapon = item as WeaponItem;
                if(newWeapon.Rarity == Rarity.Rare)
                    SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_RARE_WEAPON_ID", true);

                DamageTypeEnum[] types = Helper.GetWeaponTypes();
                // Only weapons of a regular weapon type are recorded as last used.
                if (types.Contains(newWeapon.StuffWeapon.DamageType))
                {
                    Instance.ArmoryInfo.WeaponPrefs.SaveLastUsedWeapon(newWeapon);
                }

                ArmoryInfo.Add(newWeapon);

                var lastTypes = Main.Instance.Data.Get<List<DamageTypeEnum>>("check_blink_new_weapons_state", new List<DamageTypeEnum>());
                // Each new damage type or slot is recorded once in the highlight list that the UI
                // reads.
                Helper.AddNewOnly(lastTypes, newWeapon.StuffWeapon.DamageType);
                Main.Instance.Data.Set("check_blink_new_weapons_state", lastTypes);

            }
            else if (item is ArmorItem)
            {
                var newArmor = item as ArmorItem;
                ArmoryInfo.Add(newArmor);
                var lastTypes = Main.Instance.Data.Get<List<ArmorSlotEnum>>("check_blink_new_armors_state", new List<ArmorSlotEnum>());
                Helper.AddNewOnly(lastTypes, newArmor.StuffArmor.Slot);
               Main.Instance.Data.Set("check_blink_new_armors_state", lastTypes);
            }
            else if (item is InventoryItem)
            {
                ChangeInventoryItemsAmount(item as InventoryItem);
            }
            else
            {
                throw new InvalidOperationException("AddRewardItem(): Value " + item + " is incorrect!");
            }
            Manager.NeedSave(false);
        }

        /// <summary>
        /// BinaryFormatter output, compressed into a single zip entry; SerializeToString and
        /// Load(string) add and remove a Base64 layer over it.
        /// </summary>
        public byte[] Serialize()
        {
            var formatter = new BinaryFormatter();
            byte[] result;
            using (var ms = new MemoryStream())
            {
                formatter.Serialize(ms, this);
                ms.Position = 0;
                var ziped = Zip(ms.ToArray());
                Debug.Log("[CharacterData] Serializations len: " + ziped.Length);

                result = ziped;
            }
            
           

            return result;
        }

        public string SerializeToString()
        {
            return Convert.ToBase64String(Serialize());
        }

        public static CharacterData Deserialize(byte[] data)
        {
            CharacterData result;
            using (var ms = new MemoryStream(Unzip(data)))
            {
                var formatter = new BinaryFormatter();
                result = (CharacterData)formatter.Deserialize(ms);
            }

            return result;
        }

        public static CharacterData Deserialize(string str)
        {
            return Deserialize(Convert.FromBase64String(str));
        }

        static byte[] Zip(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                using (var outputStream = new MemoryStream())
                {
                    using (var zipStream = new ZipOutputStream(outputStream))
                    {
                        zipStream.SetLevel(3); // 0-9, 9 being the highest level of compression
                        // Unzip reads back only the first entry, so one entry holds the whole
                        // graph.
                        var entry = new ZipEntry("data");
                        entry.DateTime = System.DateTime.Now;
                        zipStream.PutNextEntry(entry);

                        StreamUtils.Copy(ms, zipStream, new byte[4096]);
                        zipStream.CloseEntry();

                        // Must finish the ZipOutputStream before the stream is indirectly closed (hence the null parameter)
                        zipStream.IsStreamOwner = false;
                        zipStream.Close();
                    }

                    return outputStream.ToArray();
                }
            }
        }

        static byte[] Unzip(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                using (ZipInputStream zipInput = new ZipInputStream(ms))
                {
                    // Moves to the first entry; any further entries are ignored.
                    zipInput.GetNextEntry();
                    using (var outputStream = new MemoryStream())
                    {
                        StreamUtils.Copy(zipInput, outputStream, new byte[4096]);
                        return outputStream.ToArray();
                    }
                }
            }
        }

        #endregion

        #region ISerializable

        /// <summary>
        /// Runs after the whole object graph is rebuilt. It restores the -10 weapon if missing and
        /// re-equips items from the saved indexes, then copies show times from the legacy
        /// preference entries into IapsShowTime as ticks, overwriting existing keys. The preference
        /// entries stay in place, so each load copies them again; the base hook runs last.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            if (!ArmoryInfo.Weapons.Any(o => o.StuffId == -10))
            {
                ArmoryInfo.Weapons.Add(new WeaponItem(-10, 1, 0, 0, 0, 0)); 
            }

            ArmoryInfo.RestoreEquippedItems(equipedWeaponIndexes, equipedArmorIndexes);

			if (IapsShowTime == null)
				IapsShowTime = new Hashtable();
			// backward compatibility
			var legacyKeys = new[]{"ultrakillgpstarterpack", "show_time_ultrakillgpassault"};
			foreach (var legacyKey in legacyKeys)
			{
				if (P31Prefs.hasKey("show_time_" + legacyKey))
				{
					var result = new DateTime();
					var dataSerialized = P31Prefs.getString("show_time_" + legacyKey, string.Empty);
                    if (!string.IsNullOrEmpty(dataSerialized) && DateTime.TryParse(dataSerialized, out result))
					{
                        if (IapsShowTime.ContainsKey(legacyKey))
                            IapsShowTime[legacyKey] = result.Ticks;
                        else
                            IapsShowTime.Add(legacyKey, result.Ticks);
					}
				}
			}

            base.OnDeserialization(sender);
        }

        private void AddDefaultArmor()
        {
            // Adds one common armour per slot at the current level and progress.
            foreach (var type in Helper.GetEnumValues<ArmorSlotEnum>())
            {
                ArmoryInfo.Armors.Add(ArmorItem.Create(Rarity.Common, type, LevelProgress, Level));
            }
        }

        private void AddDefaultWeapon()
        {
            // The rifle slot always gets catalogue weapon 10; every other type gets a random
            // common weapon of that type.
            foreach (var type in Helper.GetWeaponTypes())
            {
                if (type == DamageTypeEnum.Rifle)
                    ArmoryInfo.Weapons.Add(WeaponItem.Create(10, LevelProgress, level));
                else
                    ArmoryInfo.Weapons.Add(WeaponItem.Create(Rarity.Common, type, LevelProgress, Level));
            }
        }

        /// <summary>
        /// Writes the protected and derived values explicitly. Equipment is saved as indexes into
        /// the item lists, and every CurrencyEnum value is written, with 0 for any that are absent,
        /// so the constructor always finds a full set.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("max_elo", MaxRating.Elo.Value);
            info.AddValue("elo", Rating.Elo.Value);
            info.AddValue("exp", exp.Value);
            info.AddValue("eq_weapons", ArmoryInfo.GetEquipedWeaponsIndexes());
            info.AddValue("eq_armors", ArmoryInfo.GetEquipedArmorIndexes());
            info.AddValue("weapons", ArmoryInfo.Weapons);
            info.AddValue("armors", ArmoryInfo.Armors);
            info.AddValue("inv_items", InventoryItems);
            foreach(var type in Helper.GetEnumValues<CurrencyEnum>())
            {
                if (Currency.ContainsKey(type))
                    info.AddValue("currency_" + type.ToString(), Currency[type].Value);
                else 
                    info.AddValue("currency_" + type.ToString(), 0);
            }
        }

        /// <summary>
        /// Missing keys fall back to defaults through GetValue, and empty weapon or armour lists
        /// are refilled with default items. The equip indexes are only stored here and are applied
        /// in OnDeserialization once the graph is complete.
        /// </summary>
        protected CharacterData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ArmoryInfo = new Armory();

            var weapons = GetValue("weapons", info, new List<WeaponItem>());
            var armors = GetValue("armors", info, new List<ArmorItem>());
            ArmoryInfo.SetItems(weapons, armors);

            if (ArmoryInfo.Weapons.Count == 0)
                AddDefaultWeapon();

            if (ArmoryInfo.Armors.Count == 0)
                AddDefaultArmor();
            
            InventoryItems = GetValue("inv_items", info, new List<InventoryItem>());

            Currency = new Dictionary<CurrencyEnum, ProtectedInt>();
            foreach (var type in Helper.GetEnumValues<CurrencyEnum>())
            {
                if (!Currency.ContainsKey(type))
                {
                    Currency[type] = new ProtectedInt();
                }
                Currency[type].Value = GetValue("currency_" + type.ToString(), info, 0);
            }
            equipedWeaponIndexes = GetValue("eq_weapons", info, new int[0]);
            equipedArmorIndexes = GetValue("eq_armors", info, new int[0]);
            exp = new ProtectedInt(GetValue("exp", info, 0));
            MaxRating = new RatingInfo(GetValue("max_elo", info, 0f));
            Rating = new RatingInfo(GetValue("elo", info, 0f));

        }

        /// <summary>
        /// Hold the equip indexes between the serialization constructor and OnDeserialization.
        /// </summary>
        private int[] equipedWeaponIndexes;
        private int[] equipedArmorIndexes;

        #endregion 

        /// <summary>
        /// Debug dump of the armory, used weapons, profile and IAP show times, followed by every
        /// public property and field whose value prints directly.
        /// </summary>
        public override string ToString()
        {
            var s = string.Empty;

            s += "\nArmoryInfo:";
            s += "\n    Weapons: " + "\n        " + Helper.ToStringCustom(ArmoryInfo.Weapons, "\n        ");
            s += "\n    Armors: " + " \n        " + Helper.ToStringCustom(ArmoryInfo.Armors, "\n        ");

            s += "\n    Used Weapons: ";
            // Used weapons are read from CharacterData.Instance, not from this object.
            foreach (var usedId in Instance.ArmoryInfo.WeaponPrefs.UsedWeaponIds)
            {
                var key = Instance.ArmoryInfo.Weapons.FirstOrDefault(i => i.UniqueId == usedId).StuffWeapon.Key;
                s += "'" + key + "', ";
            }
            
            s += "\nProfile:";
            s += ("\n" + Helper.ToStringFull(Profile)).Replace("\n", "\n\t");

            s += string.Format("\nIapsShowTime(count={0}):", IapsShowTime.Count);
            s += "\n    " + Helper.ToStringCustomDict(
                    IapsShowTime.Cast<DictionaryEntry>().ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                );

            var properties = GetType().GetProperties();
            var fields = GetType().GetFields();
            foreach (var propertyInfo in properties)
            {
                // A null property prints as (null), while a null field is skipped because null
                // matches none of the accepted types.
                var value = propertyInfo.GetValue(this, null) ?? "(null)";
                if (IsConvertableToString(value))
                    s += "\n" + propertyInfo.Name + ": " + value;
            }

            foreach (var fieldInfo in fields)
            {
                var value = fieldInfo.GetValue(this);
                if (IsConvertableToString(value))
                    s += "\n" + fieldInfo.Name + ": " + value;
            }

            s += "\nMaxElo: " + MaxRating.Elo;
            s += "\nElo: " + Rating.Elo;

            return s;
        }

        private bool IsConvertableToString(object value)
        {
            // Boxed enums and every other object fail these tests and are left out of the dump.
            if (value is bool ||
                value is byte ||
                value is sbyte ||
                value is short ||
                value is ushort ||
                value is int ||
                value is uint ||
                value is long ||
                value is ulong ||
                value is IntPtr ||
                value is UIntPtr ||
                value is char ||
                value is double ||
                value is float ||
                value is string ||
                value is DateTime)
                return true;
            return false;
        }
    }
}
