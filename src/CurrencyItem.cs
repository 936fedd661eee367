/*
 * A reward entry for an amount of one currency that gives the reward UI its text, icon and rarity.
 * Only Tags and Gold are handled: DisplayText throws for any other currency, while Rarity falls
 * back to Common. GetFromTagsBundle builds a Tags item from an XML node's value and key
 * attributes.
 */
using System;
using UnityEngine;
using UniLinq;

namespace DalriVex.FlatArmy
{
	public class CurrencyItem : IRewardItem
	{
		public CurrencyItem()
		{
			
		}
		
		public CurrencyItem(CurrencyEnum type)
		{
			CurrencyType = type;
			Icon = Helper.GetCurrencyIcon(type);
		}
		
		/// <summary>
		/// Chains to the one-argument constructor, so the type and icon are set before the amount.
		/// </summary>
		public CurrencyItem(CurrencyEnum type, int amount) : this(type)
		{
			Amount = amount;
		}
		
		public CurrencyEnum CurrencyType { get; set; }
		
		public int Amount { get; set; }
		
		#region IRewardItem implementation
		public string DisplayText {
			get {
				string txt;
				
				switch(CurrencyType)
				{
				case CurrencyEnum.Tags:
					txt = string.Format("{0} {1}", Amount.ToString(), L._("soft_name"));
					break;
				case CurrencyEnum.Gold:
					txt = string.Format("{0} {1}", Amount.ToString(), L._("hard_name"));
					break;
				default:
					throw new Exception ("Wrong currency type in Reward");
				}
				
				return txt;
			}
		}
		
		public UnityEngine.Sprite Icon { get; set; }
		
		public Rarity Rarity
		{
			get{
				switch (CurrencyType)
				{
				case CurrencyEnum.Tags:
					return Rarity.Common;
				case CurrencyEnum.Gold:
					return Rarity.Rare;
				default:
					return Rarity.Common;
				}
			}
		}
		#endregion
		
		public static CurrencyItem GetFromTagsBundle(System.Xml.XmlNode node)
		{
			CurrencyItem result = new CurrencyItem();
			result.CurrencyType = CurrencyEnum.Tags;
			result.Amount = node.GetAttrInt("value");
			// The icon is the shop texture named by the node's key, not the currency icon that the
			// constructors use.
			result.Icon = Resources.Load<Sprite>("Textures/ShopItems/" + node.GetAttrStr("key"));
			
			return result;
		}
	}
}
