/*
 * Pairs a perk's stuff id with a level. The perk definition is looked up lazily from StuffManager.
 * Perk lists are converted to and from "id:level;id:level" strings, and the power values scale the
 * definition's values by level as a percentage.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace DalriVex.FlatArmy
{
	[System.Serializable]
	public class PerkInfo
	{
		public int stuffId;
		public int level;

		/// <summary>
		/// The cached definition is left out of serialization, and the Perk getter fills it in
		/// again on first use.
		/// </summary>
		[System.NonSerialized]
		StuffPerk perk;

		public PerkInfo(int stuffId, int level)
		{
			this.level = level;
			this.stuffId = stuffId;
		}
		
		public PerkTypeEnum PerkType
		{
			get { return GetPerkTypeById(stuffId); }
		}
		
		public float Power1
		{
			// For example, a Value1 of 10 at level 5 gives 10 * 5 * 0.01 = 0.5.
			get { return this.Perk.Value1 * level * 0.01f; }
		}
		
		public float Power2
		{
			get { return Perk.Value2 * level * 0.01f; }
		}
		
		public StuffPerk Perk
		{
			get
			{
				if (perk == null)
				{
					// First throws if no perk has this id.
					perk = StuffManager.Instance.Perks.First(o => o.Id == stuffId);
				}
				return perk;
			}
		}
		
		public static PerkTypeEnum GetPerkTypeById(int Id)
		{
			// Each id maps to a single bit, so id 3 gives 8.
			return (PerkTypeEnum)(1L << Id);
		}
		
		public static string SerializePerksPhoton(List<PerkInfo> infos)
		{
			var pairs = infos.Select(o => string.Format("{0}:{1}", o.Perk.Id, o.level)).ToArray();
			return string.Join(";", pairs);
		}
		
		public static Dictionary<PerkTypeEnum, PerkInfo> DeSerializePerksPhoton(string data)
		{
			var result = new Dictionary<PerkTypeEnum, PerkInfo>();
			if (data == null)
			{
				return result;
			}
			
			var rawPerks = data.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
			try
			{
				foreach (var rawInfo in rawPerks)
				{
					var items = rawInfo.Split(new string[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
					int stuffId = int.Parse(items[0]);
					int lvl = int.Parse(items[1]);
					PerkInfo perk = new PerkInfo(stuffId, lvl);
					// A later entry of the same perk type replaces an earlier one. A bad entry
					// ends the loop, but the perks read before it are still returned.
					result[perk.PerkType] = perk;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
			return result;
		}
	}
}
