/*
 * Runs the chest reward screen after a match. Each change of the end-game stats rebuilds four
 * chests and sets the key count to the keys the local player earned. Clicking an unopened chest
 * spends one key and picks a reward locally. It adds the reward to the character and to
 * "last_rewards", plays the open animation and shows a card shortly after. When keys run out while
 * chests remain, one extra key can be earned with a fully watched ad, on a cooldown kept in
 * PlayerPrefs, or bought for gold.
 */
namespace DalriVex.FlatArmy
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class RewardsWindow : BaseBindableBehaviour
	{
		public GameObject keyPrefab;

		public GameObject chestPrefab;

		public UIControl keysLeft;

		public UIControl moreKeys;

		public ButtonControl watchVideoButton;

		public GameObject orLabel;

		public ButtonControl buyKeyButton;

		public GameObject currencyCardPrefab;

		public GameObject itemCardPrefab;

		private List<GameObject> chests;

		private List<GameObject> keys;

		/// <summary>
		/// Indices of opened chests, which also stop the same chest from being opened twice.
		/// </summary>
		private List<int> opened;

		private EndGameStat stats;

		/// <summary>
		/// Once an extra key has been taken, the more-keys offer stays hidden until the next stats
		/// update.
		/// </summary>
		private bool extraChestOpened;

		private bool nextChestPaid;

		private TimersManager timer;

		private void Start()
		{
			timer = new TimersManager(this);
			chestPrefab.SetActive(false);
			keys = new List<GameObject>();
			chests = new List<GameObject>();
			opened = new List<int>();

			Model.Set("btn_key_for_gold_button_text", ServerSettings.ChestPrice.ToString());

			BindChangeField("update_end_game_stats", UpdateStats);
			BindEvent(watchVideoButton.dataName, WatchVideo);
			BindEvent(buyKeyButton.dataName, BuyKey);
			UpdateStats();
		}

		private void Update()
		{
			timer.Service();
		}

		/// <summary>
		/// Refreshes the ad button. When the cooldown since the last finished ad has passed, the
		/// button is enabled; otherwise it is disabled and the remaining time is shown as MM:SS.
		/// </summary>
		[TimersManager.Timer(1f, false)]
		private void WatchVideoUpdate()
		{
			if (!Model.GetBool("show_rewards"))
			{
				return;
			}

			// With no saved time, the default is 999 hours ago, so the cooldown counts as over.
			// Writing and parsing both use the invariant culture, so the stored text round-trips
			// regardless of the device's locale.
			var lastwatch = DateTime.Parse(PlayerPrefs.GetString("last_watched_video",
				DateTime.UtcNow.Subtract(new TimeSpan(999, 0, 0)).ToString(System.Globalization.CultureInfo.InvariantCulture)),
				System.Globalization.CultureInfo.InvariantCulture);

			var diff = lastwatch.AddSeconds(ServerSettings.ChestAdsDelay) - DateTime.UtcNow;

			if (diff.TotalSeconds <= 0)
			{
				Model.Set("watch_video_label", L._("key_for_ads_button"));
				Model.Set("watch_video_label_time", string.Empty);

				watchVideoButton.interactable = true;
			}
			else
			{
				Model.Set("watch_video_label", string.Empty);
				// For example, 75 seconds left shows "01:15".
				Model.Set("watch_video_label_time", string.Format("{0:D2}:{1:D2}", diff.Minutes, diff.Seconds));

				watchVideoButton.interactable = false;
			}
		}

		private void WatchVideo()
		{
			DalriVex.Center.SGAds.ShowVideo("end_combat", (result) =>
			{
				// Only a finished ad grants the key and restarts the cooldown; other results
				// change nothing.
				if (result == UnityEngine.Advertisements.ShowResult.Finished)
				{
					SetKeys(1);
					extraChestOpened = true;
					PlayerPrefs.SetString("last_watched_video", DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}


			});

		}

		private void BuyKey()
		{
			// SetKeys makes the buy button non-interactable whenever gold is below the chest
			// price.
			CharacterData.Instance.ChangeCurrency(CurrencyEnum.Gold, -ServerSettings.ChestPrice);

			SetKeys(1);

			extraChestOpened = true;

			// Only the chest this key opens is requested as paid; ChestOpened clears the flag.
			nextChestPaid = true;
		}

		/// <summary>
		/// Adds or removes key icons to match newKeys, removing from the front; going from 3 keys
		/// to 1 destroys the first two icons. It then sets the panels. When every chest is open,
		/// both panels are hidden. When keys are out and no extra key was taken, the more-keys
		/// offer is shown. Otherwise the keys-left panel is shown.
		/// </summary>
		private void SetKeys(int newKeys)
		{
			var oldKeys = keys.Count;

			if (newKeys > keys.Count)
			{
				for (int i = 0; i < newKeys - oldKeys; i++)
				{
					GameObject key = Instantiate(keyPrefab);
					key.SetActive(true);
					key.transform.SetParentClear(keyPrefab.transform.parent);

					keys.Add(key);
				}
			}

			if (newKeys < keys.Count)
			{
				for (int i = 0; i < oldKeys - newKeys; i++)
				{
					Destroy(keys[0]);
					keys.RemoveAt(0);
				}
			}

			if (keys.Count > 0)
			{
				Model.Set(ButtonControl.GetEnabledKey("reward_exit_button"), false);
			}

			if (opened.Count >= chests.Count)
			{
				Model.Set(keysLeft.dataName, false);
				Model.Set(moreKeys.dataName, false);
			}
			else if (keys.Count == 0
				&& !extraChestOpened)
			{
				Model.Set(keysLeft.dataName, false);
				Model.Set(moreKeys.dataName, true);

				// The ad option and its "or" label appear only when an "end_combat" ad is ready.
				if (!DalriVex.Center.SGAds.IsVideoReady("end_combat"))
				{
					orLabel.gameObject.SetActive(false);

					watchVideoButton.gameObject.SetActive(false);
				}
				else
				{
					orLabel.gameObject.SetActive(true);

					watchVideoButton.gameObject.SetActive(true);
				}

				if (CharacterData.Instance.GetCurrency(CurrencyEnum.Gold) < ServerSettings.ChestPrice)
				{
					buyKeyButton.interactable = false;
				}
				else
				{
					buyKeyButton.interactable = true;
				}
			}
			else
			{
				Model.Set(keysLeft.dataName, true);
				Model.Set(moreKeys.dataName, false);
			}
		}

		private void UpdateStats()
		{
			chests.ForEach(c => Destroy(c));
			chests.Clear();
			opened.Clear();

			stats = Model.Get("update_end_game_stats") as EndGameStat;
			if (stats == null)
			{
				SetKeys(0);
				Model.Set(keysLeft.dataName, false);
				Model.Set(moreKeys.dataName, false);
				return;
			}

			extraChestOpened = false;

			// The chests have not been rebuilt yet, so chests.Count is 0 here and SetKeys hides
			// both panels. The two lines after this restore the keys-left panel.
			SetKeys(stats.localPlayer.keys);

			Model.Set(keysLeft.dataName, true);
			Model.Set(moreKeys.dataName, false);

			for (var i = 0; i < 4; i++)
			{
				var chest = Instantiate(chestPrefab);
				chest.SetActive(true);
				chest.transform.SetParentClear(chestPrefab.transform.parent);

				// Copies the loop index, so each listener keeps its own chest number rather than
				// sharing the loop variable.
				var cIndex = i;
				chest.GetComponent<Button>().onClick.AddListener(() =>
				{
					ChestOpened(cIndex);
				});

				chests.Add(chest);
			}

			if (stats.localPlayer.keys > 0)
			{
				Model.Set(ButtonControl.GetEnabledKey("reward_exit_button"), false);
			}
			else
			{
				Model.Set(ButtonControl.GetEnabledKey("reward_exit_button"), true);
			}
		}

		private void ChestsInteractable(bool state)
		{
			foreach (var chest in chests)
			{
				chest.GetComponent<Button>().interactable = state;
			}
		}

		private void ChestOpened(int chestIndex)
		{
			if (opened.Contains(chestIndex))
			{
				return;
			}

			if (keys.Count == 0)
			{
				return;
			}

			opened.Add(chestIndex);

			// The key is spent before the request, so OpenRequest sees the reduced count when it
			// sets the exit button.
			SetKeys(keys.Count - 1);

			OpenRequest(chestIndex, nextChestPaid);
			nextChestPaid = false;
		}

		private void OpenRequest(int chestIndex, bool isPayedChest)
		{
			IRewardItem reward = null;

			// While the tutorial still needs registration, the reward depends on the chest index
			// instead of on the paid flag.
			if (CharacterData.Instance.TutorialNeedRegistration)
			{
				reward = Balance.GetTutorChestItem(chestIndex);
			}
			else
			{
				reward = Balance.GetChestItem(isPayedChest);
			}
			
			Model.Get<List<IRewardItem>>("last_rewards").Add(reward);
			CharacterData.Instance.AddRewardItem(reward);

			if (chests.Count == 0)
			{
				Debug.LogError("WebClient.OpenChest result failed to show animations");
			}
			else
			{
				GameObject prefab = itemCardPrefab;
				var rarity = Rarity.Common;
				var amount = 0;

				// Currency rewards use the currency card with their amount, and gold counts as
				// Uncommon while other currencies stay Common. Inventory items keep the item card
				// and take their own rarity.
				if (reward is CurrencyItem)
				{
					prefab = currencyCardPrefab;
					amount = (reward as CurrencyItem).Amount;
					if ( (reward as CurrencyItem).CurrencyType == CurrencyEnum.Gold)
					{
						rarity = Rarity.Uncommon;
					}
				}
				if (reward is InventoryItem)
				{
					rarity = (reward as InventoryItem).Rarity;
				}

				chests[chestIndex].GetComponent<Animator>().SetTrigger("open");
				EffectManager.PlayUISoundByName("openchest");

				StartCoroutine(ShowCard(prefab, reward.Icon, amount, chestIndex, rarity, reward));
			}

			// The exit button is enabled only once every key is spent.
			Model.Set(ButtonControl.GetEnabledKey("reward_exit_button"), keys.Count == 0);
		}

		private IEnumerator ShowCard(GameObject prefab, Sprite icon, int amount, int chestIndex, Rarity rarity, IRewardItem reward)
		{
			// The card appears 0.4 s after the chest's open trigger.
			yield return new WaitForSeconds(0.4f);
			try
			{
				var card = Instantiate(prefab);
				// The card is parented to the opened chest, and only non-currency icons are tinted
				// with the rarity color. Any exception while creating the card is logged as a
				// warning and ends the coroutine.
				card.GetComponent<RewardCard>().Set(chests[chestIndex].transform, icon, rarity, amount, !(reward is CurrencyItem));
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message);
			}
		}
	}
}
