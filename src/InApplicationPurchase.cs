/*
 * A store offer for a real-money product, loaded from XML and bought through SGIAP. Load reads the
 * attributes and content entries and infers the offer type from the content. The first OnShow
 * stores the show time in CharacterData under the offer key. CanPurchase and the duration
 * properties compare that stored time with TimePressing, so an offer stays buyable only for that
 * long after it is first shown. Purchase turns the content into reward items, shows and grants
 * them, then saves.
 */
using System;
using System.Collections.Generic;
using Prime31;
using DalriVex.Center;
using UnityEngine;
using System.Xml;
using UniLinq;

namespace DalriVex.FlatArmy
{
	public class InApplicationPurchase : WindowItem
	{
		public struct InAppContent
		{
			public int amount { get; set; }
			public int contentId { get; set; }
			public string contentType { get; set; }
		}

		public IAPType Type { get; set; }

		public int Amount { get; set; }

		public int Id { get; set; }

		public int Level { get; set; }

		public int Meta { get; set; }

		public int Discount { get; set; }

		public float Price { get; set; }

		public override string Key { get; set; }

		public DateTime EndTime { get; set; }

		public DateTime StartTime { get; set; }

		/// <summary>
		/// How long after its first show the offer stays purchasable.
		/// </summary>
		public TimeSpan TimePressing { get; set; }
		
		public int Custom { get; set; }

		public List<InAppContent> Content { get; set; }

		public override string DisplayPrice
		{
			get{ 
				return SGIAP.GetPrice(Key, "$" + Price.ToString());
			}
		}
		public override UnityEngine.Sprite Icon
		{
			get { 
				return Resources.Load<Sprite>("Textures/ShopItems/" + Key);
			}
		}

		/// <summary>
		/// Time left in the offer window: with TimePressing of 2h and a first show 30 minutes ago,
		/// this gives 1h30m. It turns negative once the window has passed, and before the first
		/// show it equals TimePressing.
		/// </summary>
		public TimeSpan ElapsedDuration
		{
			get{
				return TimePressing - ShowDuration;
			}
		}
		
		TimeSpan ShowDuration
		{
			get{
				return DateTime.UtcNow - ShowTime;
			}
		}
		
		/// <summary>
		/// The stored value is ticks. With no entry, this returns the current time, so ShowDuration
		/// is about zero. After Lock stores 0, this is the minimum DateTime, so ShowDuration
		/// becomes huge.
		/// </summary>
		DateTime ShowTime
		{
			get {
				if (CharacterData.Instance.IapsShowTime.ContainsKey(Key))
				{
					return new DateTime((long)CharacterData.Instance.IapsShowTime [Key]);
				}
				return DateTime.UtcNow;
			}
		}

		/// <summary>
		/// True once OnShow or Lock has stored an entry for Key.
		/// </summary>
		public bool IsOpened()
		{
			return CharacterData.Instance.IapsShowTime.ContainsKey(Key);
		}
		
		public override bool CanPurchase()
		{
			// Gold chests skip every time, level and window check.
			if (Type == IAPType.GoldChest)
				return true;

			if (StartTime > DateTime.UtcNow)
				return false;

			if (EndTime < DateTime.UtcNow)
				return false;

			// Before the first show the player's level must equal Level exactly; once the offer is
			// shown, level no longer matters.
			if (CharacterData.Instance.Level != Level && !IsOpened())
				return false;
			
			// For an offer never shown, ShowDuration is near zero, so this check passes.
			if (ShowDuration > TimePressing)
				return false;
			
			return true;
		}

		/// <summary>
		/// Locks trigger to never activate
		/// </summary>
		public void Lock()
		{
			// Zero ticks makes ShowDuration exceed any TimePressing. IsOpened also stays true, so
			// OnShow never overwrites the entry.
			CharacterData.Instance.IapsShowTime [Key] = 0L;
			CharacterData.Manager.NeedSave();
		}

		/// <summary>
		/// Call when offer is shown
		/// Initializes offer
		/// </summary>
		public void OnShow()
		{
			// Only the first show is recorded and logged, so the window is measured from that
			// moment.
			if (!IsOpened())
			{
				CharacterData.Instance.IapsShowTime [Key] = DateTime.UtcNow.Ticks;
				CharacterData.Manager.NeedSave();

				SGAnalytics.LogEvent("Offers", "Show", Key);
			}
		}
		
		public void Purchase(Action<bool> onComplete = null)
		{
			SGIAP.Buy(Key, true, (result, product, errorOrReceipt, signature) => {
				if (result)
				{
					if (Debug.isDebugBuild)
					{
						if (string.IsNullOrEmpty(errorOrReceipt))
						{
							errorOrReceipt = $"{{ \"packageName\":\"net.dalrivex.flatarmy\",\"productId\":\"net.dalrivex.flatarmy.{Key}\",\"purchaseTime\":1478621222175,\"purchaseState\":0,\"developerPayload\":\"consume\",\"purchaseToken\":\"PURCHASE_TOKEN_PLACEHOLDER\"}}";
						}
					}
					
					var rewardItems = new List<IRewardItem>();
					// Every "stuff currency" entry becomes a Gold reward of its amount, whatever
					// its contentId.
					foreach (var item in Content)
					{
						if (item.contentType == "stuff currency")
						{
							var reward = new CurrencyItem(CurrencyEnum.Gold);
							reward.Amount = item.amount;
							rewardItems.Add(reward);
						}
					}
					
					// Armor and weapon entries are granted only for these two product keys; for
					// any other key they are ignored.
					if (Key == "ultrakillgpstarterpack" || Key == "ultrakillgpassault")
					{
						foreach (var item in Content.Where(o => o.contentType == "stuff armor"))
						{
							rewardItems.Add(ArmorItem.Create(item.contentId));
						}
						
						foreach (var item in Content.Where(o => o.contentType == "stuff weapon"))
						{
							rewardItems.Add(WeaponItem.Create(item.contentId));
						}
					}
					
					// Throwing here leaves the callback before anything is granted or saved, and
					// onComplete is not called.
					if (rewardItems.Count == 0)
					{
						throw new Exception("IAP: Chest is empty " + Key);
					}
					
					Main.Send("show_reward_window", this, rewardItems);
					CharacterData.Instance.AddRewardItem(rewardItems);
					SGAnalytics.LogEvent("Shop", "BuyIAP", Key);
					
					CharacterData.Manager.NeedSave(true);

					if (onComplete != null)
						onComplete(true);
				}
				else
				{
					if (onComplete != null)
						onComplete(false);

					Debug.LogErrorFormat("IAP {0} Fail: {1}", Key, errorOrReceipt);
				}
			}, "default");
		}

		public void Load(XmlNode iapNode)
		{
			Id = iapNode.GetAttrInt("id");
			Level = iapNode.GetAttrInt("level");
			Meta = iapNode.GetAttrInt("meta");
			Discount = iapNode.GetAttrInt("discount");
			Price = iapNode.GetAttrFloat("price");
			Key = iapNode.GetAttrStr("product_id");
			EndTime = DateTime.Parse(iapNode.GetAttrStr("end_time"));
			StartTime = DateTime.Parse(iapNode.GetAttrStr("start_time"));
			// These values go through DateTime.Parse and TimeSpan.Parse, so malformed text throws.
			// Each child node then becomes one content entry.
			TimePressing = TimeSpan.Parse(iapNode.GetAttrStr("time_pressing"));
			
			Content = new List<InAppContent>();

			foreach(XmlNode node in iapNode.ChildNodes)
			{
				InAppContent content = new InAppContent();
				content.amount = node.GetAttrInt("amount");
				content.contentId = node.GetAttrInt("content_id");
				content.contentType = node.GetAttrStr("content_type");

				Content.Add(content);
			}

			// Type is set only for a single currency entry with contentId 2 (GoldChest) or for an
			// all-equipment list; otherwise it keeps its default. An empty list also satisfies
			// All, so it becomes EquipPack.
			if (Content.Count == 1)
			{
				var content = Content.First();
				if (content.contentType == "stuff currency")
				{
					// Amount is filled only in this single-currency case and stays 0 otherwise.
					Amount = content.amount;
					if (content.contentId == 2)
						Type = IAPType.GoldChest;
				}
			}
			else if (Content.All(o => o.contentType == "stuff weapon" || o.contentType == "stuff armor"))
			{
				Type = IAPType.EquipPack;
			}
		}
	}
}
