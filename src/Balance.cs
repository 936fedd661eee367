/*
 * Produces reward items from level balance tables: fixed tutorial parts, randomized chest
 * contents, the part bundle granted for a level, and the item matching a shop purchase. Chest and
 * level rewards are first rolled into per-rarity candidate lists and then narrowed to what is
 * returned. The level reward also merges equal parts into stacked amounts. Shop purchases are
 * decoded from the numeric fields of the shop entry, and unknown chest codes throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

namespace DalriVex.FlatArmy
{
    public class Balance
    {
        /// <summary>
        /// Index 0 gives a common-type part, and any higher index maps to a weapon part one subtype
        /// lower, so index 3 yields weapon part subtype 2. Every result is Common rarity with
        /// amount 1.
        /// </summary>
        public static IRewardItem GetTutorChestItem(int index)
        {
            var item = new InventoryItem();
            item.ItemSubtype = index;
            if(index == 0)
            {
                item.ItemType = InventoryItem.InventoryItemTypeEnum.CommonPart;
            }
            else
            {
                item.ItemType = InventoryItem.InventoryItemTypeEnum.WeaponPart;
                item.ItemSubtype--;
            }
            item.Rarity = Rarity.Common;
            item.Amount = 1;
            return item;
        }

        /// <summary>
        /// Each rarity is rolled independently, so several candidates can exist at once, but only
        /// one of them is returned. The extra flag selects the second column of the level's part
        /// and currency tables.
        /// </summary>
        public static IRewardItem GetChestItem(bool extra)
        {
            var balance = StuffManager.Instance.GetBalanceInfo(CharacterData.Instance.Level);
            var allItemsDict = new Dictionary<Rarity, List<IRewardItem>>();
            foreach (Rarity rarity in Helper.GetEnumValues<Rarity>())
            {
                allItemsDict[rarity] = new List<IRewardItem>();
                // The table value is a percent: a value of 25 succeeds when the 0..1 roll times
                // 100 is below 25.
                if (UnityEngine.Random.value * 100f < balance.PartsForLevel[extra ? 1 : 0][rarity])
                {
                    // A coin flip chooses the boolean argument passed to the part generator.
                    if (UnityEngine.Random.value > 0.5f)
                        allItemsDict[rarity].Add(InventoryItem.Generate(rarity, true));
                    else
                        allItemsDict[rarity].Add(InventoryItem.Generate(rarity, false));
                }
                // Gold is offered only inside the Uncommon pass, so it goes into the Uncommon list
                // and competes with Uncommon parts in the final pick.
                if (rarity == Rarity.Uncommon)
                {
                    var amount = extra ? 10 : 5;
                    // The configured gold value is divided by the pack size, which is 10 for an
                    // extra chest and 5 otherwise, and the result is compared with a 0..1 roll.
                    float chanceForGold = balance.CurrencyForLevel[extra ? 1 : 0][CurrencyEnum.Gold] / amount;
                    if (UnityEngine.Random.value < chanceForGold)
                        allItemsDict[rarity].Add(new CurrencyItem(CurrencyEnum.Gold, amount));
                }
            }
            // When every roll failed, Tags are put in the Common list so the chest is not empty. A
            // table value of 100 gives an amount truncated from somewhere between 80 and 120.
            if (allItemsDict.Sum(p => p.Value.Count) == 0)
                allItemsDict[Rarity.Common].Add(
                    new CurrencyItem(CurrencyEnum.Tags, (int)(balance.CurrencyForLevel[extra ? 1 : 0][CurrencyEnum.Tags] * UnityEngine.Random.Range(0.8f, 1.2f))));

            // Rarities are visited in reverse declaration order, and the first non-empty list
            // decides. Within that list, one entry is picked by sorting on random keys.
            foreach (Rarity rarity in Helper.GetEnumValues<Rarity>().Reverse())
            {
                if (allItemsDict[rarity].Count > 0)
                {
                    return allItemsDict[rarity].OrderBy(p => UnityEngine.Random.value).FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// The level parameter is not read here. The reward is one Uncommon part plus both Common
        /// candidates.
        /// </summary>
        public static IEnumerable<InventoryItem> GetLevelItemsReward(int level)
        {
            var allItemsDict = new Dictionary<Rarity, List<InventoryItem>>();
            foreach (Rarity rarity in Helper.GetEnumValues<Rarity>())
            {
                var candidates = new List<InventoryItem>();
                candidates.Add(InventoryItem.GenerateRequired(rarity, true));
                candidates.Add(InventoryItem.GenerateRequired(rarity, false));
                allItemsDict.Add(rarity, candidates);
            }
            var result = new List<InventoryItem>();
            result.Add(allItemsDict[Rarity.Uncommon].OrderBy(o => UnityEngine.Random.value).FirstOrDefault());
            // Taking two of the two Common candidates keeps both of them; the shuffle only changes
            // their order.
            result.AddRange(allItemsDict[Rarity.Common].OrderBy(o => UnityEngine.Random.value).Take(2));

            var itemsArray = result.ToArray();
            var itemsForRequest = new List<InventoryItem>();
            foreach (var item in itemsArray)
            {
                // The copy gives the lambda its own variable for this iteration.
                var item2 = item;
                // Parts count as equal when subtype, type and rarity all match, and a match raises
                // the stacked amount. Two identical Common parts therefore become one entry with
                // Amount 2.
                var aItem = itemsForRequest.FirstOrDefault(o => o.ItemSubtype == item2.ItemSubtype && o.ItemType == item2.ItemType && o.Rarity == item2.Rarity);
                if (aItem != null)
                    aItem.Amount++;
                else
                    itemsForRequest.Add(new InventoryItem(item.Rarity, item.ItemType, item.ItemSubtype) { Amount = 1 });
            }
            return itemsForRequest; 
        }

        /// <summary>
        /// Returns null for any purchase type other than chests and Tags.
        /// </summary>
        public static IRewardItem GetPurchasedItem(ShopItem item)
        {
            switch (item.ItemType)
            {
                case PurchaseType.Chest:
                    // Custom carries the rarity as a number for both chest variants.
                    var rarity = (Rarity)item.Custom;
                    if (item.SaleType == 0) //weapon or armor chest
                    {
                        if (item.Value == 1) //weapon chest
                        {
                            return WeaponItem.Create(rarity, RangeItemType.All);
                        }
                        else if (item.Value == 0) //armor chest
                        {
                            return ArmorItem.Create(rarity);
                        }
                        else
                            throw new Exception("Wrong chest type = " + item.Value);
                    }
                    else if (item.SaleType == 1)
                    {
                        if (item.Value == 1) //weapon chest
                        {
                            // With SaleType 1, ValueType holds the exact weapon damage type, or
                            // the armor slot for armor chests, narrowed to a byte before the enum
                            // cast.
                            var weaponType = (DamageTypeEnum)(byte)item.ValueType;
                            return WeaponItem.Create(rarity, weaponType);
                        }
                        else if (item.Value == 0) //armor chest
                        {
                            var armorType = (ArmorSlotEnum)(byte)item.ValueType;
                            return ArmorItem.Create(rarity, armorType);
                        }
                        else
                            throw new Exception("Wrong chest type = " + item.Value);
                    }
                    else
                        throw new Exception("Wrong chest SaleType = " + item.SaleType);
                case PurchaseType.Tags:
                    var newItem = new CurrencyItem();
                    newItem.CurrencyType = CurrencyEnum.Tags;
                    // For Tags, Value is the amount credited, and the shop icon is copied onto the
                    // reward.
                    newItem.Amount = item.Value;
                    newItem.Icon = item.Icon;
                    return newItem;
                default:
                    return null;
            }
        }
    }
}
