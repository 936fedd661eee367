/*
 * Base for window items: subclasses supply Key, price text, icon and purchase check, while name
 * and description come from L._ with prefixed keys.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public abstract class WindowItem
	{
		public abstract string DisplayPrice
		{
			get;
		}
		
		public abstract string Key {get;set;}

		public virtual string DisplayName
		{
			get
			{
				return L._("item_name_" + Key);
			}
		}
		
		public virtual string DisplayDesc
		{
			get
			{
				return L._("item_desc_" + Key);
			}
		}
		
		public abstract Sprite Icon
		{
			get;
		}
		
		public abstract bool CanPurchase();
	}
}
