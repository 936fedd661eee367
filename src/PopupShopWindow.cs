/*
 * Popup that shows one shop entry and buys it. OnOpenWindow stores the entry from the event, fills
 * the texts and shows the window through "show_popup_window_state". On "buy_item", a sale item is
 * checked against gold before PurchaseItem. That call grants the reward and charges at once. An
 * in-app purchase instead disables the buy button until its callback closes the window, and
 * OnClose re-enables the button and hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using DalriVex.FSM;

namespace DalriVex.FlatArmy {
	public class PopupShopWindow : BaseBindableBehaviour {
		public Text header;
		public Image icon;
		public Text description;
		public GameObject goldIcon;
		public Text price;
		private WindowItem currentItem;

		void Start() {
			BindEvent("open_shop_item_window", OnOpenWindow);
			BindEvent("close_shop_item_window", OnClose);
			BindEvent("buy_item", OnBuyItemClick);

			OnClose();
		}

		private void OnBuyItemClick() {
			// For sale items, affordability is checked against the gold balance here.
			if ((currentItem as ShopItem) != null) {
				int gold = CharacterData.Instance.GetCurrency(CurrencyEnum.Gold);
				int price = (currentItem as ShopItem).Price;
				bool isEnough = price <= gold;
				if (!isEnough) {
					Main.Send("messagebox_show", this, MessageContent.GetWindow("isnt_enough_gold", L._("isnt_enough_gold"), new string[] { "yes", "no" }));
				} else {
					PurchaseItem();
				}


			} else if ((currentItem as InApplicationPurchase) != null) {
				PurchaseItem();
			}
		}

		private void PurchaseItem() {
			if ((currentItem as ShopItem) != null) {
				ShopItem purchItem = currentItem as ShopItem;
				IRewardItem reward = Balance.GetPurchasedItem(purchItem);
				// The popup is hidden before the reward is granted and the reward window is sent.
				OnClose();
				CharacterData.Instance.AddRewardItem(reward);
				CharacterData.Instance.ChangeCurrency(purchItem.Currency, -purchItem.Price);
				Main.Send("show_reward_window", this, reward);
				Center.SGAnalytics.LogEvent("Shop", "BuySale", purchItem.Key);
				CharacterData.Manager.NeedSave();
			}
			if ((currentItem as InApplicationPurchase) != null) {
				// This keeps further taps from starting another purchase while one is pending.
				// OnClose in the callback re-enables the button.
				Main.Instance.Data.Set(ButtonControl.GetEnabledKey("buy_item"), false);
				(currentItem as InApplicationPurchase).Purchase(o => {
					OnClose();
				});
			}
		}

		private void OnClose() {
			Main.Instance.Data.Set(ButtonControl.GetEnabledKey("buy_item"), true);
			Main.Instance.Data.Set("show_popup_window_state", false);
		}

		private void OnOpenWindow(ZEventArgs args) {
			// A non-WindowItem argument gives null here.
			currentItem = args.Args[0] as WindowItem;
			header.text = currentItem.DisplayName;
			description.text = currentItem.DisplayDesc;
			icon.sprite = currentItem.Icon;
			price.text = currentItem.DisplayPrice;
			if (currentItem is ShopItem) {
				var item = currentItem as ShopItem;
				// For tag packs, the description is replaced by the amount they contain.
				if (item.ItemType == PurchaseType.Tags) {
					description.text = string.Format("{0} {1} {2}", L._("contain"), item.Value, L._("soft_name"));
				}

			} else if (currentItem is InApplicationPurchase) {
				var iap = currentItem as InApplicationPurchase;
				description.text = string.Format("{0} {1} {2}", L._("contain"), iap.Amount, L._("hard_name"));

			}

			Model.Set(ButtonControl.GetTextKey("buy_item"), currentItem.DisplayPrice);
			// The gold icon appears for every item except in-app purchases.
			bool isSoft = !(currentItem is InApplicationPurchase);
			goldIcon.SetActive(isSoft);

			Main.Instance.Data.Set("show_popup_window_state", true);
		}


	}
}
