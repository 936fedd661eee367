/*
 * Holds the balance numbers for one level: base upgrade price, armor and DPS ranges, health, craft
 * and upgrade prices per rarity, and parts and currency amounts per level. The constructor creates
 * every dictionary empty, so callers can add entries without null checks.
 */
using System.Collections.Generic;
using UniLinq;

namespace DalriVex.FlatArmy
{
	public class BalanceRecord
	{
		public class RarityInfo
		{
			public RarityInfo()
			{
				
			}
			
			public RarityInfo(int[] upgradePrices, int craftPrice)
			{
				UpgradePrices = upgradePrices;
				CraftPrice = craftPrice;
			}
			
			public int[] UpgradePrices { get; set; }
			public int CraftPrice { get; set; }
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BalanceRecord"/> class.
		/// </summary>
		public BalanceRecord()
		{
			RarityData = new Dictionary<Rarity, RarityInfo>();
			// Both arrays always hold exactly two dictionaries, so 0 and 1 are the only valid
			// indexes.
			PartsForLevel = new Dictionary<Rarity, float>[2] { new Dictionary<Rarity, float>(), new Dictionary<Rarity, float>() };
			CurrencyForLevel = new Dictionary<CurrencyEnum, float>[2] { new Dictionary<CurrencyEnum, float>(), new Dictionary<CurrencyEnum, float>() };
		}
			
		public int BaseUpgradePrice { get; set; }
		
		public Interval Armor { get; set; }
		public Interval DPS { get; set; }
		
		public float Health { get; set; }
		
		public Dictionary<Rarity, RarityInfo> RarityData { get; set; }
		
		public int Level { get; set; }
		
		public Dictionary<Rarity, float>[] PartsForLevel { get; set; }
		
		public Dictionary<CurrencyEnum, float>[] CurrencyForLevel { get; set; }
	}
}
