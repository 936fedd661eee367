/*
 * Describes one armor piece by key, id, level range, rarity and slot. Its prefab, icon and slot
 * icon are loaded from Resources by name on every access, with no caching.
 */
using System;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class StuffArmor
	{
		public StuffArmor ()
		{
			
		}

		public string Key { get; set; }

		public int StuffId { get; set; }

		public Interval LevelInterval { get; set; }

		public Rarity Rarity { get; set; }
		
		public ArmorSlotEnum Slot { get; set; }

		public string DisplayName
		{
			get { 
				// Uses the numeric rarity and slot, so rarity 2 and slot 1 give
				// "armor_rarity_2_1", the same pattern ShopItemSpecialChest builds from Custom and
				// ValueType.
				return L._(string.Format("armor_rarity_{0}_{1}", (int)Rarity, (int)Slot));
			}
		}

		public GameObject Prefab { 
			get {
				return Resources.Load<GameObject>("Armors/prefabs/" + Key);
			}
		}

		public Sprite Icon{ 
			get{
				return Resources.Load<Sprite>("Textures/ArmorIcons/" + Key);
			}
		}
		
		public Sprite SlotIcon{ 
			get{
				return Resources.Load<Sprite>("Textures/ArmorSlot/" + Slot.ToString().ToLower());
			}
		}

		public override string ToString ()
		{
			return string.Format ("[StuffArmor] Key:`{0}`, Slot:`{1}`", Key, Slot);
		}
	}
}
