/*
 * A list button for one shop WindowItem, holding the UI references for its value, bonus, name,
 * price, icon, outer label and sale badge.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
	public class ShopListItem : BaseListButton
	{
		public ShopListItem()
		{
			
		}

		public WindowItem TargetItem { get; set; }
		public GameObject ValueObject;
		public Text ValueText;
		public Text ValueBonusText;
		public Image ValueIcon;
		public GameObject NameObject;
		public Text NameText;
		public Image Bg;
		public Text PriceText;
		public Image Icon;
		public GameObject PriceIcon;
		public Text OuterText;
		public Image OuterBg;
		public GameObject SaleBadge;
		public Text SaleText;
	}
}
