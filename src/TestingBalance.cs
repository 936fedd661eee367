/*
 * Simulates progression for balance testing by playing randomized fake matches with the local
 * character. When triggered in the hangar, it resets the character to tutorial data and starts a
 * coroutine. Each game feeds rewards into the character through Playgame, and ManageItems then
 * spends them on crafting and salvaging. The run stops once the target level is reached or the
 * trigger is pressed again. Counters are reset at start, filled by the per-game steps, written to
 * the warning log, and then scene 2 is loaded.
 */
using UnityEngine;
using System.Collections;
using DalriVex.FSM;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UniLinq;

namespace DalriVex.FlatArmy
{
    class TestingBalance: BaseBindableBehaviour
    {
        /// <summary>
        /// The run ends as soon as the character's level reaches or exceeds this value.
        /// </summary>
        public int levelToReach = 19;
        /// <summary>
        /// Games simulated before yielding one frame; higher values finish sooner but make each
        /// frame longer.
        /// </summary>
        public int gamesPerFrame = 10;
        public bool doSalvage = true;
        /// <summary>
        /// Compared with a 0..1 roll, so 0 never grants an extra chest and 1 always does.
        /// </summary>
        public float openExtraChestChance = 0f;

        int chest = 0;
        int tags, tagsChestCount, goldChestCount;
        int gold;
        int tagsCraft, tagsUpgrades;
        
        int games = 0;
        float place = 0;
        /// <summary>
        /// Counts part rewards per rarity; currency rewards are tallied separately.
        /// </summary>
        Dictionary<Rarity, int> parts = new Dictionary<Rarity, int>();

        void Start()
        {
            BindEvent("start_autoplay", OnStartAutoplay);
        }

        bool isPlaying = false;
        void OnStartAutoplay()
        {
            // Outside the hangar state the trigger is ignored.
            if (Main.Instance.StateMachine.StateName == "HangarState")
            {
                if (!isPlaying)
                {
                    isPlaying = true;
                    Main.Instance.PanelSelect(PanelEnum.MainScreen);
                    StartCoroutine(Autogame());
                }
                else
                {
                    // Clearing the flag ends the loop once the current batch finishes, and the
                    // statistics are still logged.
                    isPlaying = false;
                }
            }
        }

        IEnumerator Autogame()
        {
            var nickname = CharacterData.Instance.Nickname;
            // Replaces the character with fresh tutorial data, so the nickname is saved beforehand
            // and restored afterwards.
            CharacterData.MakeTutorialData();
            CharacterData.Instance.Nickname = nickname;
            CharacterData.Instance.SupportId = Options.Credentials.Uid;
            CharacterData.Instance.TutorialNeedRegistration = false;
            CharacterData.Instance.TutorialCompletePerk = true;
            CharacterData.Instance.TutorialCompleteCraft = true;
            Main.Send("update_character_model", this);

            chest = 0;
            tags = 0;
            tagsChestCount = 0;
            gold = 0;
            games = 0;
            goldChestCount = 0;
            tagsCraft = 0;
            tagsUpgrades = 0;
            place = 0;
            // Every rarity gets a zero entry because Playgame increments by rarity key and the
            // logs read each key directly.
            parts = new Dictionary<Rarity, int>();
            foreach (Rarity r in Helper.GetEnumValues<Rarity>())
            {
                parts.Add(r, 0);
            }

            while (isPlaying)
            {
                for (int i = 0; i < gamesPerFrame; i++)
                {
                    Playgame();
                    games++;
                    ManageItems();
                    if (CharacterData.Instance.Level >= levelToReach)
                    {
                        isPlaying = false;
                        break;
                    }
                }
                // Yielding hands control back to Unity for one frame between batches.
                yield return null;
            }

            Debug.LogWarning("games played: " + games);
            Debug.LogWarning("total chests: " + chest);
            // Sum of finishing places divided by games played.
            Debug.LogWarning("avg place: " + (place / games));
            Debug.LogWarning("elo: " + CharacterData.Instance.Rating.Elo);

            // These divide as floats, so a run with zero chests prints NaN percentages. They count
            // part rewards by rarity, not chest tiers.
            Debug.LogWarningFormat("common chests: {0} ({1}%)", parts[Rarity.Common], parts[Rarity.Common] / (float)chest * 100f);
            Debug.LogWarningFormat("uncommon chests: {0} ({1}%)", parts[Rarity.Uncommon], parts[Rarity.Uncommon] / (float)chest * 100f);
            Debug.LogWarningFormat("rare chests: {0} ({1}%)", parts[Rarity.Rare], parts[Rarity.Rare] / (float)chest * 100f);

            Debug.LogWarningFormat("gold: {0:0,0} ({1} - {2}%)", gold, goldChestCount, goldChestCount / (float)chest * 100f);
            Debug.LogWarningFormat("tags: {0:0,0} ({1} - {2}%)", tags, tagsChestCount, tagsChestCount / (float)chest * 100f);

            Debug.LogWarningFormat("tags need craft: {0}", tagsCraft);
            Debug.LogWarningFormat("tags need upgrade 1: {0}", tagsUpgrades);
            Debug.LogWarningFormat("tags need total: {0}", tagsCraft + tagsUpgrades);

            SceneManager.LoadScene(2);
        }

        /// <summary>
        /// Tries to craft a weapon and an armor piece for each rarity, starting from the last
        /// declared one, and then optionally salvages extras.
        /// </summary>
        void ManageItems()
        {
            var hasEnoughTags = true;
            foreach (Rarity r in Helper.GetEnumValues<Rarity>().Reverse())
            {
                // CraftOne still runs after an earlier failure; the &= only records whether any
                // attempt was short of Tags.
                hasEnoughTags &= CraftOne(r, true);
                hasEnoughTags &= CraftOne(r, false);
            }

            if(doSalvage)
                SalvageItems();

            // hasEnoughTags drops to false when any craft lacked Tags; this early return is the
            // last step, so nothing follows it.
            if (!hasEnoughTags)
                return;
        }

        /// <summary>
        /// For each weapon damage type and each armor slot, keeps the single highest-level item,
        /// salvages the rest, and credits each salvage reward back to the character.
        /// </summary>
        private void SalvageItems()
        {
            foreach(DamageTypeEnum type in Helper.GetWeaponTypes())
            {
                // Sorting by level descending and skipping one leaves every item except the top
                // one, so with one item or none nothing is salvaged.
                var items = CharacterData.Instance.ArmoryInfo.Weapons.Where(o => o.StuffWeapon.DamageType == type).OrderByDescending(o => o.Level).Skip(1);
                foreach (WeaponItem item in items)
                {
                    CharacterData.Instance.ArmoryInfo.RemoveItem(item);
                    var salvageReward = item.Salvage();
                    CharacterData.Instance.AddRewardItem(salvageReward);
                }
            }
            foreach (ArmorSlotEnum slot in Helper.GetEnumValues<ArmorSlotEnum>())
            {
                var items = CharacterData.Instance.ArmoryInfo.Armors.Where(o => o.StuffArmor.Slot == slot).OrderByDescending(o => o.Level).Skip(1);
                foreach (ArmorItem item in items)
                {
                    CharacterData.Instance.ArmoryInfo.RemoveItem(item);
                    var salvageReward = item.Salvage();
                    CharacterData.Instance.AddRewardItem(salvageReward);
                }
            }
        }

        /// <summary>
        /// Returns false only when Tags are below the craft price. If the price is affordable but
        /// CraftControl refuses, nothing changes and true is still returned.
        /// </summary>
        bool CraftOne(Rarity rarity, bool isWeapons)
        {
            var balance = StuffManager.Instance.GetBalanceInfo(CharacterData.Instance.Level);
            // The price comes from the balance row for the character's current level, so it
            // changes as the run levels up.
            var craftPrice = balance.RarityData[rarity].CraftPrice;
            if (CharacterData.Instance.GetCurrency(CurrencyEnum.Tags) < craftPrice)
                return false;

            if (CraftControl.CanCraftWithMoney(rarity, isWeapons))
            {
                CharacterData.Instance.ChangeCurrency(CurrencyEnum.Tags, -craftPrice);
                // One part of each subtype below the count is consumed by passing an amount of -1,
                // for example subtypes 0, 1 and 2 for weapons.
                int count = isWeapons ? Constants.maxWeaponParts : Constants.maxArmorParts;
                for (int i = 0; i < count; i++)
                {
                    var item = new InventoryItem();
                    item.Rarity = rarity;
                    item.ItemSubtype = i;
                    item.ItemType = isWeapons ? InventoryItem.InventoryItemTypeEnum.WeaponPart : InventoryItem.InventoryItemTypeEnum.ArmorPart;
                    item.Amount = -1;
                    CharacterData.Instance.ChangeInventoryItemsAmount(item);
                }
                for (int i = 0; i < Constants.maxCommonParts; i++)
                {
                    var item = new InventoryItem();
                    item.Rarity = rarity;
                    item.ItemSubtype = i;
                    item.ItemType = InventoryItem.InventoryItemTypeEnum.CommonPart;
                    item.Amount = -1;
                    CharacterData.Instance.ChangeInventoryItemsAmount(item);
                }
                // Weapons are created with RangeItemType.All, while armor gets no type argument.
                IRewardItem reward = isWeapons ? (IRewardItem)WeaponItem.Create(rarity, RangeItemType.All) : (IRewardItem)ArmorItem.Create(rarity);
                CharacterData.Instance.AddRewardItem(reward);
                // tagsCraft sums the prices paid. tagsUpgrades sums each new item's upgrade price,
                // which is only tallied for the report and not paid here.
                tagsCraft += craftPrice;
                tagsUpgrades += isWeapons ? (reward as WeaponItem).UpgradePrice : (reward as ArmorItem).UpgradePrice;
            }
            return true;
        }

        /// <summary>
        /// Builds a fake deathmatch result with random stats and applies it to the character. It
        /// then opens one chest per key earned, plus possibly one extra, and tallies each reward.
        /// </summary>
        void Playgame()
        {
            var endGameStat = new EndGameStat();
            // Integer Random.Range excludes the upper bound, so kills fall in 3..9 and headshots
            // in 3..4.
            endGameStat.kills = UnityEngine.Random.Range(3, 10);
            endGameStat.deaths = UnityEngine.Random.Range(3, 10);
            endGameStat.killstreak = UnityEngine.Random.Range(3, 10);
            endGameStat.headshots = UnityEngine.Random.Range(3, 5);
            endGameStat.assists = UnityEngine.Random.Range(10, 20);
            endGameStat.gameType = GameRoom.GameTypeEnum.Deathmatch;

            endGameStat.localPlayer = new EndGamePlayerStat();
            endGameStat.localPlayer.nickname = CharacterData.Instance.Nickname;

            endGameStat.players = new List<EndGamePlayerStat>();
            endGameStat.players.Add(endGameStat.localPlayer);
            // Three unnamed opponents fill the rest of the four-player list.
            for (int i = 0; i < 3; i++)
                endGameStat.players.Add(new EndGamePlayerStat());

            foreach (var player in endGameStat.players)
            {
                player.score = UnityEngine.Random.Range(5, 20);
                player.realScore = player.score;
                if (player == endGameStat.localPlayer)
                    player.score += 4;
            }
            endGameStat.players = endGameStat.players.OrderByDescending(o => o.score).ToList();
            // The room rating is set to the player's own Elo.
            endGameStat.roomElo = (float)CharacterData.Instance.Rating.Elo;

            CharacterData.Instance.TutorialNeedRegistration = false;
            CharacterData.Instance.ApplyCombatStats(endGameStat);
            // The place is read only after ApplyCombatStats has run on this result.
            place += endGameStat.localPlayer.place;

            // The condition is rerolled on each iteration, but for i below keys it holds
            // regardless of the roll. Only the check at i equal to keys matters: a success there
            // opens one extra chest, and the check at keys plus 1 always fails.
            for (int i = 0; i < endGameStat.localPlayer.keys + (UnityEngine.Random.value < openExtraChestChance ? 1 : 0); i++)
            {
                chest++;
                // Chests beyond the earned keys are extra chests and use the extra balance column.
                var reward = Balance.GetChestItem(i >= endGameStat.localPlayer.keys);

                CharacterData.Instance.AddRewardItem(reward);
                if (reward is InventoryItem)
                    parts[((InventoryItem)reward).Rarity]++;
                if (reward is CurrencyItem)
                {
                    var c = reward as CurrencyItem;
                    if (c.CurrencyType == CurrencyEnum.Gold)
                    {
                        gold += c.Amount;
                        goldChestCount++;
                    }
                    if (c.CurrencyType == CurrencyEnum.Tags)
                    {
                        tags += c.Amount;
                        tagsChestCount++;
                    }
                }
                // A null reward is logged as an error and counted in none of the tallies.
                if (reward == null)
                    Debug.LogError("AHTUNG EMPTY CHEST");
            }
        }
    }
}
