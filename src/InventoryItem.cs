/*
 * An inventory stack of crafting parts, identified by type, subtype and rarity, that is saved
 * through BaseSaveObject and can be given as a reward. Amount is a ProtectedInt written and read
 * by hand under the name "Amount", while the fields marked SaveValue are left to the base class.
 * Generate chooses between a part the player lacks and a random part, and the chance of a random
 * part rises with the player's level.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using UniLinq;
using System.Collections.Generic;

namespace DalriVex.FlatArmy
{
	[Serializable]
	public class InventoryItem : BaseSaveObject, IRewardItem
	{
		[SaveValue]
		public InventoryItemTypeEnum ItemType;
		
		[SaveValue]
		public int ItemSubtype;
		
		[SaveValue]
		public Rarity Rarity;
		
		/// <summary>
		/// Not marked SaveValue: GetObjectData and the serialization constructor handle it,
		/// defaulting to 0.
		/// </summary>
		public ProtectedInt Amount;
		
		public enum InventoryItemTypeEnum : byte 
		{
			/// <summary>
			/// The lowercased names of these values become part of Key and of the localization key.
			/// </summary>
			CommonPart = 0,
			ArmorPart,
			WeaponPart,
		}

		public InventoryItem() 
		{
		}

		protected InventoryItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			Amount = GetValue("Amount", info, 0);
		}

		public InventoryItem(Rarity rarity, InventoryItemTypeEnum itemType, int itemSubtype)
		{
			Rarity = rarity;
			ItemType = itemType;
			ItemSubtype = itemSubtype;
		}

		Rarity IRewardItem.Rarity { get {
				return Rarity;
		} }

		public string DisplayText 
		{
			get { 
				return L._(ItemType.ToString().ToLower());
			}
		}

		public string Key 
		{
			get { 
				// A WeaponPart of subtype 2 and rarity Rare gives "weaponpart_2_rare", which Icon
				// uses as the texture name.
				return string.Format("{0}_{1}_{2}", ItemType.ToString().ToLower(), ItemSubtype, Rarity.ToString().ToLower());
			}
		}

		public Sprite Icon
		{
			get{ 
				return Resources.Load<Sprite>(string.Format("Textures/Inventory/{0}", Key));
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("Amount", Amount.Value);
		}
		
		public static InventoryItem Generate(Rarity rarity, bool isWeapon)
		{
			// At level 3 reqPercent is 0.5, so half the results are random parts. From level 6 on,
			// reqPercent is at least 1, so GenerateRequired is never chosen.
			float reqPercent = CharacterData.Instance.Level / 6f;
			if (UnityEngine.Random.value > reqPercent)
				return InventoryItem.GenerateRequired(rarity, isWeapon);
			else
				return InventoryItem.GenerateRandom(rarity, isWeapon);
		}

		public static InventoryItem GenerateRandom(Rarity rarity, bool isWeapon)
		{
			var result = new InventoryItem();
			result.Rarity = rarity;
			if (isWeapon == true)
			{
				result.ItemType = InventoryItemTypeEnum.WeaponPart;
				// Integer Range excludes its upper bound, so weapons get -1..2 and armor gets
				// -1..1.
				result.ItemSubtype = UnityEngine.Random.Range (-1, 3);
			}
			else
			{
				result.ItemType = InventoryItemTypeEnum.ArmorPart;
				result.ItemSubtype = UnityEngine.Random.Range (-1, 2);
			}

			if (result.ItemSubtype < 0)
			{
				result.ItemType = InventoryItemTypeEnum.CommonPart;
				// Only -1 reaches this branch, so it always becomes common part 0. A weapon roll
				// is then weapon part 0, 1, 2 or common part 0, each with equal chance.
				result.ItemSubtype = -result.ItemSubtype - 1;
			}

			result.Amount = 1;

			return result;
		}

		public static InventoryItem GenerateRequired(Rarity rarity, bool isWeapon)
		{
			// Collects the parts of this rarity the player owns none of: the weapon or armor
			// parts, plus every common part. If all of them are owned, it falls back to a random
			// part.
			List<InventoryItem> requiredItems = new List<InventoryItem>();
			if (isWeapon == true)
			{
				for (var i = 0; i < Constants.maxWeaponParts; i++)
				{
					InventoryItem item = new InventoryItem (rarity, InventoryItemTypeEnum.WeaponPart, i) { Amount = 1 };
					int amount = CharacterData.Instance.GetInventoryItemsAmount (item);
					if (amount == 0)
						requiredItems.Add (item);
				}
			}
			else
			{
				for (var i = 0; i < Constants.maxArmorParts; i++)
				{
					InventoryItem item = new InventoryItem(rarity, InventoryItemTypeEnum.ArmorPart, i){
						Amount = 1
					};
					int amount = CharacterData.Instance.GetInventoryItemsAmount (item);
					if (amount == 0)
						requiredItems.Add (item);
				}
			}

			for (var i = 0; i < Constants.maxCommonParts; i++)
			{
				InventoryItem item = new InventoryItem(rarity, InventoryItemTypeEnum.CommonPart, i){
					Amount = 1
				};
				int amount = CharacterData.Instance.GetInventoryItemsAmount (item);
				if (amount == 0)
					requiredItems.Add (item);
			}
			
			if (requiredItems.Count == 0)
				return GenerateRandom (rarity, isWeapon);

			// Ordering by a fresh random value per element shuffles the list, so any missing part
			// is equally likely.
			return requiredItems.OrderBy(i => UnityEngine.Random.value).First ();
		}
	}
}
