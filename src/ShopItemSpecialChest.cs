/*
 * A shop chest whose name and description come from an armor or weapon rarity localization key,
 * built from Custom and ValueType, when Value is 0 or 1; for any other Value they come from the
 * base item. It also reports the time until the next refill in a fixed cycle of
 * ServerSettings.TimedChestDuration seconds, counted from the start of the UTC year.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
	public class ShopItemSpecialChest : ShopItem
	{
		public ShopItemSpecialChest()
		{
			
		}

		public override string DisplayName 
		{
			get {
				if (Value == 1)
				{
					return L._(string.Format ("weapon_rarity_{0}_{1}", Custom, ValueType));
				}
				else if (Value == 0)
				{
					return L._(string.Format ("armor_rarity_{0}_{1}", Custom, ValueType));
				}
				
				return base.DisplayName;
			}
		}
		
		public override string DisplayDesc 
		{
			get {
				if (Value == 1)
				{
					return L._("special_chest_desc", L._(string.Format ("weapon_rarity_{0}_{1}", Custom, ValueType)));
				}
				else if (Value == 0)
				{
					return L._("special_chest_desc", L._(string.Format ("armor_rarity_{0}_{1}", Custom, ValueType)));
				}
				
				return base.DisplayDesc;
			}
		}
		
		TimeSpan GlobalTimeDelta
		{
			get{
				DateTime now = DateTime.UtcNow;
				// The cycle restarts on every new year, so the last cycle of a year can be cut
				// short.
				DateTime startOfYear = new DateTime(now.Year, 1, 1);
				return now - startOfYear;
			}
		}
		
		/// <summary>
		/// Gets time to next time chest refills
		/// </summary>
		/// <value>The time to refill.</value>
		public string TimeToRefillText
		{
			get{
				// With a duration of 86400 and 3600 seconds into the cycle, 82800 seconds remain,
				// shown as 23:00:00. Times of a day or more get a day prefix, as in 2.05:00:00.
				int secondsIntoCycle = (int)(GlobalTimeDelta.TotalSeconds % ServerSettings.TimedChestDuration);
				TimeSpan timeToRefill = TimeSpan.FromSeconds(ServerSettings.TimedChestDuration - secondsIntoCycle);
				if (timeToRefill.TotalDays < 1)
				{
					return string.Format("{0:D1}:{1:D2}:{2:D2}",
					                     timeToRefill.Hours, timeToRefill.Minutes, timeToRefill.Seconds);
				}
				return string.Format("{3:D1}.{0:D2}:{1:D2}:{2:D2}",
				                     timeToRefill.Hours, timeToRefill.Minutes, timeToRefill.Seconds, timeToRefill.Days);
			}
		}
		
		public override bool CanPurchase()
		{
			return true;
		}
	}
}
