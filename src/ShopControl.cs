/*
 * Builds the tabbed shop list. Start makes four tabs and fills each with cards from StuffManager
 * sales and IAPs, plus a free-gold video card on the last tab, then selects the first tab. Each
 * tab's toggle listener shows its cards when on, filtered by CanPurchase, and hides them when off.
 * Update keeps the content centred or left-aligned and services the timers. UpdateSecond, a timer
 * on the shop panel, tints the video card by ad readiness and re-applies the active tab so that
 * the visible cards follow CanPurchase again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using DalriVex.FSM;
using UnityEngine.UI;
using UnityEngine.Advertisements;

namespace DalriVex.FlatArmy {
	public class ShopControl : BaseBindableBehaviour {
		public RectTransform scrollRect;
		public RectTransform contentRect;

		public Sprite IconGold;
		public Sprite IconTags;
		public Sprite IconFreeGold;
		public ShopListItem itemPrefab;

		[Space(10)]
		public TabInfo tabPrefab;

		protected List<ShopListItem> cards;
		protected TimersManager timers;
		protected ShopListItem videoButton;
		protected List<TabInfo> tabs;

		void Start() {
			tabPrefab.gameObject.SetActive(false);
			timers = new TimersManager(this);
			tabs = new List<TabInfo>();
			itemPrefab.gameObject.SetActive(false);

			BindEvent("shop_open_tab", OnTabChange);
			BindEvent("update_iap_prices", UpdateIapPrices);
			cards = new List<ShopListItem>();
			AddTab("tab_chest_uncommon");
			AddTab("tab_chest_rare");
			AddTab("soft_name");
			AddTab("hard_name");

			// Chests with SaleType 1, ordered by Value ascending and then Price descending. The
			// deferred query runs once for each rarity filter below.
			var chests = from w
						 in StuffManager.Instance.Sales
						 where w.ItemType == PurchaseType.Chest
						 where w.SaleType == 1
						 orderby w.Value, w.Price descending
						 select w;
			// Tab indices follow the AddTab order: 0 uncommon chests, 1 rare chests, 2 tag packs,
			// 3 gold.
			AddList(tabs[0].Toggle, chests.Where(o => (o.Custom == (int)Rarity.Uncommon)).Cast<WindowItem>().ToList());
			AddList(tabs[1].Toggle, chests.Where(o => (o.Custom == (int)Rarity.Rare)).Cast<WindowItem>().ToList());
			AddList(tabs[2].Toggle, StuffManager.Instance.Sales.Where(w => w.ItemType == PurchaseType.Tags).Cast<WindowItem>().ToList());
			// Kept in a field so UpdateSecond can tint it.
			videoButton = AddFreeGoldItem(tabs[3].Toggle);
			AddList(tabs[3].Toggle, StuffManager.Instance.IAPs.Where(w => w.Type == IAPType.GoldChest).Cast<WindowItem>().ToList());

			// Turning tab 0 on fires its listener, which reveals its cards.
			SetToggle(0);

		}

		private void AddTab(string tabName) {
			var tab = tabPrefab.Clone() as TabInfo;
			tab.Text.text = L._(tabName);
			tabs.Add(tab);
		}

		private void UpdateIapPrices() {
			foreach (var card in cards) {
				// Called when IAP prices arrive, so every card shows its current DisplayPrice.
				card.PriceText.text = card.TargetItem.DisplayPrice;
			}
		}


		private void Update() {
			var rect = scrollRect.rect;
			var scrollSize = rect.size;


			// Content narrower than the view is centred horizontally; otherwise it is pinned left
			// so scrolling starts at the left edge. Only x changes.
			if (scrollSize.x > contentRect.rect.size.x) {
				contentRect.anchorMin = new Vector2(0.5f, contentRect.anchorMin.y);
				contentRect.anchorMax = new Vector2(0.5f, contentRect.anchorMax.y);
				contentRect.pivot = new Vector2(0.5f, contentRect.pivot.y);

			} else {
				contentRect.anchorMin = new Vector2(0f, contentRect.anchorMin.y);
				contentRect.anchorMax = new Vector2(0f, contentRect.anchorMax.y);
				contentRect.pivot = new Vector2(0f, contentRect.pivot.y);
			}

			timers.Service();
		}

		/// <summary>
		/// All tabs are switched off first, so the listeners hide every list, and then only the
		/// chosen tab shows its cards.
		/// </summary>
		private void SetToggle(int index) {
			tabs.ForEach(o => {
				o.Toggle.isOn = false;
			});
			tabs[index].Toggle.isOn = true;
		}

		private void OnTabChange(ZEventArgs args) {
			int index = (int)args.Args[0];
			SetToggle(index);
		}

		private void AddList(Toggle toggle, List<WindowItem> collection) {
			List<ShopListItem> items = new List<ShopListItem>();
			foreach (var card in collection) {
				var newitem = itemPrefab.Clone(card.DisplayName) as ShopListItem;
				newitem.TargetItem = card;
				newitem.Icon.sprite = card.Icon;
				newitem.PriceText.text = card.DisplayPrice;
				newitem.NameText.text = card.DisplayName;
				newitem.AddAction("open_shop_item_window", card);

				// Defaults are name shown, value hidden, price icon shown and no outer frame. The
				// type branches below override them.
				newitem.ValueObject.SetActive(false);
				newitem.NameObject.SetActive(true);
				newitem.PriceIcon.SetActive(true);
				newitem.OuterBg.gameObject.SetActive(false);

				if (card is ShopItem) {
					var sale = card as ShopItem;
					newitem.Bg.color = Helper.GetRarityColor(Rarity.Common);
					// A nonzero discount shows a badge such as "15%".
					if (sale.Discount != 0) {
						newitem.SaleText.text = sale.Discount.ToString() + "%";
						newitem.SaleBadge.SetActive(true);
					} else {
						newitem.SaleBadge.SetActive(false);
					}
					if (sale.ItemType == PurchaseType.Tags) {
						newitem.ValueText.text = sale.Value.ToString();
						newitem.ValueObject.SetActive(true);
						newitem.NameObject.SetActive(false);
						newitem.ValueIcon.sprite = Helper.GetCurrencyIcon(CurrencyEnum.Tags);
						if (sale.Custom > 0) {
							newitem.ValueBonusText.text = sale.Custom.ToString() + " " + L._("bonus");
						} else {
							newitem.ValueBonusText.text = string.Empty;
						}
					} else if (sale.ItemType == PurchaseType.Chest) {
						// The chest's Custom value is used as its rarity to colour both
						// backgrounds.
						newitem.Bg.color = Helper.GetRarityColor((Rarity)sale.Custom);
						newitem.OuterBg.color = Helper.GetRarityColor((Rarity)sale.Custom);
					}
				} else if (card is InApplicationPurchase) {
					newitem.Bg.color = Helper.GetRarityColor(Rarity.Rare);
					var iap = card as InApplicationPurchase;
					newitem.ValueText.text = iap.Amount.ToString();
					newitem.ValueObject.SetActive(true);
					newitem.NameObject.SetActive(false);
					newitem.ValueIcon.sprite = Helper.GetCurrencyIcon(CurrencyEnum.Gold);
					newitem.PriceIcon.SetActive(false);
					// A positive Meta adds a bonus line.
					if (iap.Meta > 0) {
						newitem.ValueBonusText.text = iap.Meta.ToString() + " " + L._("bonus");
					} else {
						newitem.ValueBonusText.text = string.Empty;
					}
				}

				newitem.gameObject.SetActive(false);
				items.Add(newitem);
			}

			// Each tab's listener captures only its own list.
			toggle.onValueChanged.AddListener(o => {
				items.ForEach(i => {
					i.gameObject.SetActive(o && i.TargetItem.CanPurchase());
				});
			});

			cards.AddRange(items);
		}

		/// <summary>
		/// The free-gold card is shown whenever its tab is on, with no CanPurchase check.
		/// </summary>
		private ShopListItem AddFreeGoldItem(Toggle toggle) {
			var listItem = itemPrefab.Clone("free_gold") as ShopListItem;

			listItem.Icon.sprite = IconFreeGold;
			listItem.PriceText.text = L._("free_gold");
			listItem.NameText.text = L._("get_gold_for_ads");
			listItem.AddAction(OnFreeItemPress);

			listItem.ValueObject.SetActive(true);
			listItem.NameObject.SetActive(false);
			listItem.PriceIcon.SetActive(false);
			listItem.Bg.color = Helper.GetRarityColor(Rarity.Rare);
			listItem.ValueText.text = ServerSettings.GoldForVideo.ToString();
			listItem.ValueIcon.sprite = Helper.GetCurrencyIcon(CurrencyEnum.Gold);
			listItem.PriceIcon.SetActive(false);
			listItem.ValueBonusText.text = L._("get_gold_for_ads");

			listItem.gameObject.SetActive(false);

			toggle.onValueChanged.AddListener(o => {
				listItem.gameObject.SetActive(o);
			});

			return listItem;

		}

		private void OnFreeItemPress() {
			if (Center.SGAds.IsVideoReady("hangar_shop")) {
				WatchVideo();
			} else {
				Main.Send("messagebox_show", this, MessageContent.GetWindow("notify", L._("ads_is_not_available_now"), "ok"));
			}
		}

		private void WatchVideo() {
			Center.SGAds.ShowVideo("hangar_shop", result => {
				// Gold is granted only for a finished video.
				if (result == ShowResult.Finished) {
					CharacterData.Instance.ChangeCurrency(CurrencyEnum.Gold, ServerSettings.GoldForVideo);
					CharacterData.Manager.NeedSave();
				}
			});
		}

		[TimersManager.Timer(1, false)]
		private void UpdateSecond() {
			// Does nothing unless the shop panel is open.
			if (Model.Get<PanelEnum>("panel") != PanelEnum.Shop) {
				return;
			}
			if (Center.SGAds.IsVideoReady("hangar_shop")) {
				videoButton.Icon.color = Color.white;
			} else {
				videoButton.Icon.color = new Color(0.7f, 0.5f, 0.5f, 0.5f);
			}
			// Re-selecting the active tab turns it off and on, which re-runs CanPurchase for every
			// card.
			SetToggle(tabs.IndexOf(tabs.First(o => o.Toggle.isOn)));
		}
	}
}
