/*
 * Runs a timed free-chest reward screen. A loop recomputes every second whether the chest is
 * ready, from the last open time plus a server interval, and writes the button's enabled and blink
 * flags and a countdown string to the model. Opening the chest records the current time, schedules
 * a notification, picks a reward and starts a coroutine that spawns a reward card, credits the
 * reward and then allows closing. The opened and canClose flags let the chest open once per visit,
 * and ClickButton resets them whenever the panel is shown again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class FreeChestControl : BaseBindableBehaviour
    {
        public UnityEngine.UI.Button chest;
        public GameObject itemCardPrefab;
        public GameObject currencyCardPrefab;
        public GameObject particles;

        /// <summary>
        /// opened stops a second open until ClickButton clears it; canClose is set only at the end
        /// of ShowCard, so a close click during the card animation does nothing.
        /// </summary>
        private bool opened = false;
        private bool canClose = false;
        GameObject currentRewardObj;
        private void Awake()
        {
            chest.onClick.AddListener(ChestClick);
            particles.SetActive(false);
        }

        void Start()
        {
            CheckChest();

            StartCoroutine(Tick());
            BindEvent("free_chest_button",(ClickButton));
            BindEvent("free_chest_bg_button", ClickBgButton);
        }

        void ClickBgButton()
        {
            if (canClose)
            {
                canClose = false;
                Model.Set("panel", PanelEnum.MainScreen);
            }
        }

        void ClickButton()
        {
            // Clearing any pending open trigger stops a queued open from replaying, so the chest
            // starts closed on each visit.
            chest.GetComponent<Animator>().ResetTrigger("open");
            chest.GetComponent<Animator>().SetTrigger("close");
            Model.Set("panel", PanelEnum.FreeChest);
            opened = false;
            canClose = false;
            if (currentRewardObj != null)
                Destroy(currentRewardObj);
        }

        private void ChestClick()
        {
            if (canClose)
            {
                Model.Set("panel", PanelEnum.MainScreen);
                return;
            }

            if (opened)
                return;
            opened = true;
            // Recording the open time makes the next CheckChest tick, at most a second later,
            // disable the button and start the countdown.
            CharacterData.Instance.WheelLastDate = DateTime.Now;
            // The notification is set for the interval plus ten minutes from now, so a four-hour
            // interval gives four hours ten minutes.
            var diff = ServerSettings.FreeChestInterval.Add(new TimeSpan(0, 10, 0));
            Center.SGNotification.UpdateNotification("free_chest_notify_id", L._("free_chest_description"),diff,0);
            chest.GetComponent<Animator>().ResetTrigger("close");
            chest.GetComponent<Animator>().SetTrigger("open");
            GameObject prefab=  itemCardPrefab;
            Rarity rarity = Rarity.Common;
            int amount = 0;
            // Currency rewards use the currency card and their amount, and gold ones are marked
            // Uncommon; inventory items keep their own rarity; any other reward stays a Common
            // item card with amount 0.
            var itemReward = Balance.GetChestItem(true);
            if (itemReward is CurrencyItem)
            {
                prefab = currencyCardPrefab;
                amount = (itemReward as CurrencyItem).Amount;
                if ((itemReward as CurrencyItem).CurrencyType == CurrencyEnum.Gold)
                    rarity = Rarity.Uncommon;
            }
            if (itemReward is InventoryItem)
            {
                rarity = (itemReward as InventoryItem).Rarity;
            }
            EffectManager.PlayUISoundByName("openchest");
            StartCoroutine(ShowCard(prefab, itemReward.Icon, amount, rarity, itemReward));
            // The save request runs before ShowCard credits the reward, which happens only after
            // its first 0.4-second wait.
            CharacterData.Manager.NeedSave(false);
        }

        IEnumerator ShowCard(GameObject prefab, Sprite icon, int amount,Rarity rarity,IRewardItem reward)
        {
            particles.SetActive(true);
            yield return new WaitForSeconds(0.4f);
            currentRewardObj = Instantiate(prefab);
            // The last argument is true for every reward that is not currency.
            currentRewardObj.GetComponent<RewardCard>().Set(chest.transform, icon, rarity, amount, !(reward is CurrencyItem));
            CharacterData.Instance.AddRewardItem(reward);
            yield return new WaitForSeconds(0.6f);
            canClose = true;
            particles.SetActive(false);
        }

        void CheckChest()
        {
            // During the tutorial the button is disabled and the timer is blank, while the blink
            // flag is left as it was.
            if (Model.GetBool("tutorial_in_progress"))
            {
                Model.Set(
                    ButtonControl.GetEnabledKey("free_chest_button"),
                    false);
                Model.Set("free_chest_timer", string.Empty);
                return;
            }
            // Worked example: last open at 10:00, a four-hour interval and a current time of 13:15
            // leave 45 minutes, shown as 00:45:00; days are not printed.
            var diff = (CharacterData.Instance.WheelLastDate + ServerSettings.FreeChestInterval) - DateTime.Now;
            if (diff.TotalSeconds > 0)
            {
                Model.Set(
                    ButtonControl.GetBlinkKey("free_chest_button"),
                    false);
                Model.Set(
                    ButtonControl.GetEnabledKey("free_chest_button"),
                    false);
                Model.Set(
                    "free_chest_timer", 
                    string.Format("{0:D2}:{1:D2}:{2:D2}", diff.Hours, diff.Minutes, diff.Seconds));
            }
            else
            {
                Model.Set(
                    ButtonControl.GetBlinkKey("free_chest_button"),
                    true);
                Model.Set(
                    ButtonControl.GetEnabledKey("free_chest_button"),
                    true);
                Model.Set("free_chest_timer", string.Empty);
            }
        }

        private IEnumerator Tick()
        {
            // Loops until the coroutine is stopped, refreshing the button state and countdown once
            // per second.
            while (true)
            {
                CheckChest();
                yield return new WaitForSeconds(1);
            }
        }
    }
     
}
