/*
 * Holds game-wide tuning values as static fields with built-in defaults, which Load overwrites
 * from an XML node whose children each carry a name and a value attribute. The rarity tables are
 * edited in place by key, so other code holding those dictionaries sees the new values.
 * CalcBotDifficulty reads the bot fields at call time, so its results depend on whether Load has
 * already run.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public static class ServerSettings
    {
        public static int
            ChestPrice;
        public static System.TimeSpan
            FreeChestInterval;
        public static int
            PerkResetPrice;
        public static int
            SocialAttachReward;

        /// <summary>
        /// Each curve is fed a 0..1 fraction by CalcBotDifficulty, and Load can replace its Min and
        /// Max ends.
        /// </summary>
        public static Interval
            BotDifficultyElo = new Interval(1f, 1f),
            BotDifficultyLevel = new Interval(1f, 1f);

        public static int
            ReminderNotificationDelay = 48,
            TimedChestDuration = 86400,
            ChestAdsDelay = 300,
            LockRoomTime = 30;

        /// <summary>
        /// BotEloLimit and BotLevelLimit are the divisors that map raw elo and level onto 0..1, so
        /// they must not be zero.
        /// </summary>
        public static float
            MaxWarning = 3f,
            BotEloLimit = 9000,
            BotLevelLimit = 9,
            BotTrainingDifficulty = 1f;

        public static int startTags = 0;
        public static int startGold = 0;
        public static int serverVersion = 0;

        public static int
            CollectInterval = 10;

        public static float
            UpgradeMultiplier = 0.2f;

        public static Dictionary<Rarity, float>
            RarityMultiplier = new Dictionary<Rarity, float>()
        {
            { Rarity.Common, 0f },
            { Rarity.Uncommon, .4f },
            { Rarity.Rare, 1f },
        };

        public static Dictionary<Rarity, int>
            PartPrices = new Dictionary<Rarity, int>()
            {
                { Rarity.Common, 10 },
                { Rarity.Uncommon, 40 },
                { Rarity.Rare, 100 },
            };

        public static int
            PerkPointsPerLevel = 3;

        public static int
            GoldForVideo = 1;

        public static int RewardExp = 1;
        public static byte secretKey = 0;

        /// <summary>
        /// Example: elo 4500 with a limit of 9000 gives 0.5 to the elo curve, and level 12 with a
        /// limit of 9 is clamped to 1. The two curve values are multiplied, and in offline mode the
        /// product is also scaled by BotTrainingDifficulty.
        /// </summary>
        public static float CalcBotDifficulty(float elo, float level)
        {
            float eloValue = BotDifficultyElo.GetValue(Mathf.Clamp01(elo / BotEloLimit));
            float levelValue = BotDifficultyLevel.GetValue(Mathf.Clamp01(level / BotLevelLimit));



            float result = 1f;

            if (Main.Instance.IsOfflineMode)
            {
                result = eloValue * levelValue * BotTrainingDifficulty;
            }
            else
            {
                result = eloValue * levelValue;
            }

            return result;
        }

        public static void Load(XmlNode node)
        {
            // Fields are set as they are read, so a duplicate name keeps its last value. A value
            // that fails to parse throws out of the loop after the earlier fields were already
            // applied.
            foreach (XmlNode settingNode in node.ChildNodes)
            {

                string stringValue = settingNode.GetAttrStr("value");
                string stringName = settingNode.GetAttrStr("name");
                switch (stringName)
                {
                    // Integers use int.Parse with the current culture, while the floats use the
                    // invariant culture, so a dot decimal separator is read the same way on any
                    // locale.
                    case "remonder_notification_delay": ReminderNotificationDelay = int.Parse(stringValue); break;
                    case "timed_chest_duration": TimedChestDuration = int.Parse(stringValue); break;
                    case "lock_room_time": LockRoomTime = int.Parse(stringValue); break;
                    case "max_warning": MaxWarning = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "social_attach_reward": SocialAttachReward = int.Parse(stringValue); break;
                    // The value is in seconds: 3600 becomes a one-hour TimeSpan.
                    case "free_chest_interval": FreeChestInterval = new System.TimeSpan(0, 0, int.Parse(stringValue)); break;
                    case "upgrade_modifier_add": UpgradeMultiplier = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    // Rarity entries are written through the indexer, so a key missing from the
                    // defaults is added rather than rejected.
                    case "rarity_modifier_add_0": RarityMultiplier[Rarity.Common] = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "rarity_modifier_add_1": RarityMultiplier[Rarity.Uncommon] = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "rarity_modifier_add_2": RarityMultiplier[Rarity.Rare] = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "bot_difficulty_elo_min": BotDifficultyElo.Min = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "bot_difficulty_elo_max": BotDifficultyElo.Max = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "bot_difficulty_level_min": BotDifficultyLevel.Min = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "bot_difficulty_level_max": BotDifficultyLevel.Max = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "bot_elo_limit": BotEloLimit = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "bot_level_limit": BotLevelLimit = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "bot_training_difficulty": BotTrainingDifficulty = float.Parse(stringValue, CultureInfo.InvariantCulture); break;
                    case "chest_price": ChestPrice = int.Parse(stringValue); break;
                    case "perks_reset_price": PerkResetPrice = int.Parse(stringValue); break;
                    case "perk_points_per_level": PerkPointsPerLevel = int.Parse(stringValue); break;
                    case "chest_ads_timer": ChestAdsDelay = int.Parse(stringValue); break;
                    case "gold_for_video": GoldForVideo = int.Parse(stringValue); break;
                    case "reward_exp": RewardExp = int.Parse(stringValue); break;
                    case "craft_part_price_common": PartPrices[Rarity.Common] = int.Parse(stringValue); break;
                    case "craft_part_price_uncommon": PartPrices[Rarity.Uncommon] = int.Parse(stringValue); break;
                    case "craft_part_price_rare": PartPrices[Rarity.Rare] = int.Parse(stringValue); break;
                    case "start_gold": startGold = int.Parse(stringValue); break;
                    case "start_tags": startTags = int.Parse(stringValue); break;
                    case "server_verson": serverVersion = int.Parse(stringValue); break;

                    // Unknown names are logged and skipped, so an extra setting does not stop the
                    // load.
                    default:
                        UnityEngine.Debug.LogWarningFormat("[ServerSettings] NotImplemented field '{0}':'{1}'", stringName, stringValue);
                        break;
                }

            }

            // The check counts every child node, recognised or not, against the 29 cases above and
            // only logs the result; the loaded values are kept either way.
            const int webServerCount = 29;
            if (node.ChildNodes.Count != webServerCount)
                UnityEngine.Debug.LogWarningFormat("[ServerSettings] wrong fieds count {0}/{1}", node.ChildNodes.Count, webServerCount);
            else
                UnityEngine.Debug.Log("[ServerSettings] loaded clear");
        }
    }
}
