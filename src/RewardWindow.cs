/*
 * Shows reward items one at a time in a popup. The show event queues weapons and armor for a
 * showcase panel, served before the common queue. Each frame Update runs the current ContinuesPath
 * of steps; when it is empty, CheckForNextAction builds the next item's path or, once both queues
 * are empty, one fade-out that hides everything and sends the closed event. nowOpenedCoolWindow
 * lets consecutive showcase items skip the fade-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


namespace DalriVex.FlatArmy
{
    public class RewardWindow : BaseBindableBehaviour
    {
        public static class Events
        {
            public const string ShowRewardWindow = "show_reward_window";
            public const string CloseRewardWindow = "close_reward_window";
            public const string OnWindowClosedWindow = "on_closed_reward_window";
        }

        public static class Fields
        {
            public const string RewardWindowState = "reward_window_state";
        }

        private RewardWindowInfo commonInfo;
        private BeautyRewardWindowInfo beautyInfo;

        private ContinuesPath path = new ContinuesPath();
        private Queue<IRewardItem> commonQueue;
        private Queue<IRewardItem> beautyQueue;

        /// <summary>
        /// Set once a showcase item has faded in and cleared by a common item or by closing; while
        /// set, the next showcase item reuses the open panel without fading.
        /// </summary>
        private bool nowOpenedCoolWindow = false;
        private bool closed;

        private Canvas canvas;

        void Start()
        {
            canvas = GetComponent<Canvas>();
            canvas.enabled = false;

            commonQueue = new Queue<IRewardItem>();
            beautyQueue = new Queue<IRewardItem>();
            BindEvent(Events.ShowRewardWindow, GetRewardsData);
            BindEvent(Events.CloseRewardWindow, OnClose);

            commonInfo = gameObject.GetComponentInChildren<RewardWindowInfo>();
            commonInfo.gameObject.SetActive(false);

            beautyInfo = gameObject.GetComponentInChildren<BeautyRewardWindowInfo>();
            DisableParticles();
            beautyInfo.gameObject.SetActive(false);
        }

        void Update()
        {
            if (path != null)
            {
                try
                {
                    path.Update();
                }
                catch
                {
                    // Dropping the remaining steps keeps a failing step from running again every
                    // frame; the exception still propagates.
                    path.Clear();
                    throw;
                }
            }

            // An empty path means no animation is running, which is the only time a new item or
            // the close is started.
            if (path.Count == 0)
                CheckForNextAction();
        }

        private void OnClose()
        {
            // A close request is ignored while an item or close animation still has steps left.
            if(path.Count > 0)return;

            path.Add((p) =>
            {
                return ChangeState(p, false);
            });

            path.Add(() =>
            {
                Main.Instance.Data.Set(Fields.RewardWindowState, false);
                DisableObjects();
            });
        }

        private void GetRewardsData(FSM.ZEventArgs args)
        {
            var list = new List<IRewardItem>();
            var argObject = args.Args[0];
            // The first argument may be one item or a collection of items; anything else queues
            // nothing. Nothing starts here, since Update picks the queues up once the path is
            // empty.
            if (argObject is IRewardItem)
                list.Add(argObject as IRewardItem);
            if (argObject is IEnumerable<IRewardItem>)
                list.AddRange(argObject as IEnumerable<IRewardItem>);
            foreach (var content in list)
            {
                if (IsArmorOrWeapon(content))
                    beautyQueue.Enqueue(content);
                else
                    commonQueue.Enqueue(content);
            }
        }

        private void StartItemAnimation(IRewardItem content, bool isBeauty)
        {
            path = new ContinuesPath();

            path.Add(() =>
            {
                canvas.enabled = true;

                if(isBeauty)
                {
                    commonInfo.gameObject.SetActive(false);
                    SetupBeautyWindow(content);
                }
                else
                {
                    beautyInfo.gameObject.SetActive(false);
                    SetupCommonWindow(content);
                }

                Main.Instance.Data.Set(Fields.RewardWindowState, true);
            });

            path.Add((p) =>
            {
                // A showcase panel already faded in by the previous item stays visible, so the
                // fade is skipped.
                if(nowOpenedCoolWindow)
                {
                    beautyInfo.group.ChangeState(true);
                    return Statuses.Next;
                }

                return ChangeState(p, true);
            });

            if(isBeauty)
            {
                path.Add(() =>
                {
                    // Set after the fade-in step, so the first showcase item of a run still fades
                    // in and the ones after it do not.
                    nowOpenedCoolWindow = isBeauty;
                });

                path.Add((p) => BackgroundShift(p));
                path.Add((p) => Wait(p, 0.1f));
                path.Add((p) => ShowBeautyContent(p));
            }

            path.Add((p) => Wait(p, 1.0f));

            path.Add(() =>
            {
                DisableParticles();
            });
        }

        void DisableParticles()
        {
            beautyInfo.effects.ForEach((o) => o.SetActive(false));
        }

        private void CheckForNextAction()
        {
            // Showcase items go first even when queued with common ones: weapon, coin and armor
            // sent together show as weapon, armor, coin, then the close.
            if (beautyQueue.Count > 0)
            {   
                closed = false;
                StartItemAnimation(beautyQueue.Dequeue(), true);
            }
            else if (commonQueue.Count > 0)
            {
                closed = false;
                // Common items use the other panel, so the shared fade-in must run again.
                nowOpenedCoolWindow = false;
                StartItemAnimation(commonQueue.Dequeue(), false);
            }
            else if (!closed)
            {
                // Setting closed first keeps later empty frames from queuing the close again.
                closed = true;
                OnClose();
            }

        }

        private void SetupBeautyWindow(IRewardItem current)
        {
            EffectManager.PlayUISoundByName("big_reward", 1);

            // Text and icon start invisible so ShowBeautyContent can fade them in, and the
            // separators are reset to the values BackgroundShift and ShowBeautyContent animate
            // from.
            SetBeautyContentAlpha(0f);

            beautyInfo.gameObject.SetActive(true);
            if(!nowOpenedCoolWindow)beautyInfo.group.ChangeState(false);
            beautyInfo.itemInfo.Icon.sprite = current.Icon;
            beautyInfo.BackgroundSeparator.preferredHeight = 0.0f;
            beautyInfo.ItemSeparator.preferredWidth = beautyInfo.ItemSeparatorWidth;

            if(current is WeaponItem)
            {
                var item = (current as WeaponItem);
                beautyInfo.itemInfo.Content.text = ((int)item.DPS).ToString();
                // The key combines rarity and damage type as numbers, so rarity 2 with damage type
                // 1 looks up weapon_rarity_2_1.
                beautyInfo.Name.text = L._(string.Format("weapon_rarity_{0}_{1}", (int) item.Rarity, (int) item.StuffWeapon.DamageType));
                beautyInfo.Name.color = Helper.GetRarityColor(item.Rarity);
            }
            if(current is ArmorItem)
            {
                var item = (current as ArmorItem);
                beautyInfo.itemInfo.Content.text = ((int)item.Armor).ToString();
                beautyInfo.Name.text = L._(string.Format("armor_rarity_{0}_{1}", (int) item.Rarity, (int) item.StuffArmor.Slot));
                beautyInfo.Name.color = Helper.GetRarityColor(item.Rarity);
            }

            // The effect is picked with rarity as an index, rarity 2 taking the third entry; a
            // rarity past the end of the list falls back to the first effect.
            var effect = beautyInfo.effects.ElementAtOrDefault((int)current.Rarity);
            if (effect == null)
                effect = beautyInfo.effects.First();

            effect.SetActive(true);
            beautyInfo.ArmoryImage.SetActive(current is ArmorItem);
            beautyInfo.DamageImage.SetActive(current is WeaponItem);
        }

        private void SetupCommonWindow(IRewardItem current)
        {
            EffectManager.PlayUISoundByName("reward", 1);

            commonInfo.gameObject.SetActive(true);

            commonInfo.group.ChangeState(false);

            commonInfo.itemInfo.Icon.sprite = current.Icon;
            commonInfo.TextBrick.SetActive(!string.IsNullOrEmpty(current.DisplayText));
            commonInfo.Text.text = current.DisplayText;

            // Only inventory items take a rarity tint; everything else is set to white so an
            // earlier item's tint does not carry over.
            if(current is InventoryItem)
                commonInfo.itemInfo.Icon.color = Helper.GetRarityColor(current.Rarity);
            else
                commonInfo.itemInfo.Icon.color = Color.white;
        }

        private void DisableObjects()
        {
            // Returns both panels to the state the setup methods expect, so the next batch starts
            // hidden and unfaded.
            beautyInfo.gameObject.SetActive(false);
            beautyInfo.group.ChangeState(false);
            beautyInfo.BackgroundSeparator.preferredHeight = 0.0f;
            beautyInfo.ItemSeparator.preferredWidth = beautyInfo.ItemSeparatorWidth;
            
            SetBeautyContentAlpha(0f);

            commonInfo.gameObject.SetActive(false);
            commonInfo.group.ChangeState(false);

            canvas.enabled = false;
            // The next showcase opens fresh and fades in.
            nowOpenedCoolWindow = false;

            Main.Send(RewardWindow.Events.OnWindowClosedWindow, this);
        }

        private Statuses ChangeState(ContinuesPath p, bool state)
        {
            var maxTime = 0.2f;
            // Alpha follows DeltaF over 0.2 s: at 0.05 f is 0.25, giving alpha 0.25 when showing
            // and 0.75 when hiding.
            var f = Mathf.Clamp01(p.DeltaF / maxTime);
            if (!state)
                f = 1f - f;
            beautyInfo.group.alpha = f;
            commonInfo.group.alpha = f;

            if (p.DeltaF < maxTime)
                return Statuses.Wait;

            // Interactivity changes only once the fade is complete; raycast blocking is turned on
            // when showing but never turned off here.
            beautyInfo.group.interactable = state;
            commonInfo.group.interactable = state;

            if(state)
            {
                beautyInfo.group.blocksRaycasts = true;
                commonInfo.group.blocksRaycasts = true;
            }
            
            return Statuses.Next;
        }

        private Statuses BackgroundShift(ContinuesPath p)
        {
            var maxTime = 0.4f;
            // Over 0.4 s the background separator grows from 0 to BackgroundSeparatorHeight along
            // an ease-out curve; at DeltaF 0.2, f is 0.5 before easing.
            var f = Mathf.Clamp01(p.DeltaF / maxTime); 
            var e = Easings.QuarticEaseOut(f);
            var h = Mathf.Lerp(0, beautyInfo.BackgroundSeparatorHeight, e);
            beautyInfo.BackgroundSeparator.preferredHeight = h;

            if (p.DeltaF < maxTime)
                return Statuses.Wait;

            return Statuses.Next;
        }

        private Statuses Wait(ContinuesPath p, float duration)
        {
            if (p.DeltaF < duration)
                return Statuses.Wait;

            return Statuses.Next;
        }

        private Statuses ShowBeautyContent(ContinuesPath p)
        {
            var maxTime = 0.4f;
            var f = Mathf.Clamp01(p.DeltaF / maxTime); 
            var e = Easings.QuarticEaseOut(f);
            // The item separator shrinks from full width to 0 while text and icon fade in with the
            // same eased value, so both finish together at 0.4 s.
            beautyInfo.ItemSeparator.preferredWidth = Mathf.Lerp(
                beautyInfo.ItemSeparatorWidth, 0, e);

            SetBeautyContentAlpha(e);
            
            if (p.DeltaF < maxTime)
                return Statuses.Wait;

            return Statuses.Next;
        }

        private void SetBeautyContentAlpha(float alpha)
        {
            beautyInfo.TextGroup.alpha = alpha;
            beautyInfo.itemInfo.ContentGroup.alpha = alpha;

            var color = beautyInfo.itemInfo.Icon.color;
            color.a = alpha;
            beautyInfo.itemInfo.Icon.color = color;
        }

        private bool IsArmorOrWeapon(IRewardItem content)
        {
            // Decides which queue an item joins and which panel shows it.
            return content is WeaponItem || content is ArmorItem;
        }
    }
}
