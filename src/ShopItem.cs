/*
 * A shop entry priced with an integer Price and a currency. Its price text is just that number,
 * its icon is loaded from Textures/ShopItems by Key, and CanPurchase always allows buying.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
	public class ShopItem : WindowItem
	{
		public ShopItem()
		{

		}

		public PurchaseType ItemType { get; set; }

		public int Id { get; set; }

		public int Value { get; set; }

		public int ValueType { get; set; }

		public int TimePressIndex { get; set; }

		public int Custom { get; set; }
		
		public int SaleType { get; set; }
		
		public override string Key { get; set; }

		public override string DisplayPrice
		{
			get{
				return Price.ToString();
			}
		}

		public CurrencyEnum Currency { get; set; }
		
		public int Price { get; set; }

		public int Discount { get; set; }
		
		public bool Enabled { get; set; }

		public override UnityEngine.Sprite Icon {
			get { 
				return Resources.Load<Sprite>("Textures/ShopItems/" + Key);
			}
		}

		public override bool CanPurchase()
		{
			return true;
		}
	}
}
