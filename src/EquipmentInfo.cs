/*
 * Groups a loadout as armor items keyed by armor slot and weapon items keyed by weapon slot, one
 * item per slot, both starting empty.
 */
using System.Collections.Generic;

namespace DalriVex.FlatArmy
{
	public class EquipmentInfo
	{
		public EquipmentInfo()
		{
			Armor = new Dictionary<ArmorSlotEnum, ArmorItem>();
			Weapons = new Dictionary<WeaponSlotEnum, WeaponItem>();
		}

		public Dictionary<ArmorSlotEnum, ArmorItem> Armor { get; set; }

		public Dictionary<WeaponSlotEnum, WeaponItem> Weapons { get; set; }
	}
}
