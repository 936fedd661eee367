/*
 * A single leaderboard row that shows a player's head-armor icon or a dead icon, plus a score, and
 * slides between vertical slots. Every 0.1 s a coroutine refreshes the row from AttachedPlayer.
 * When the owner has set NewIndex to something other than CurrentIndex, it also queues a move on a
 * ContinuesPath that Update advances each frame. Slots stack downward from the anchor, one row
 * height plus Spacing per index, and InitPosition snaps a row to its slot without animating.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DalriVex.FSM;
using System.Collections.Generic;

namespace DalriVex.FlatArmy
{
    public class LeaderboardCard : MonoBehaviour
    {
        public Image PlayerIcon;
        public Sprite DeadIcon;
        public Text PlayerName;
        public Text PlayerKda;
        public LayoutElement elem;
        public GamePlayer AttachedPlayer;

        /// <summary>
        /// True while a move is queued or running; only the end of a move's slide step clears it.
        /// </summary>
        public bool isMoving = true;
        public int CurrentIndex;
        public int NewIndex;

        protected RectTransform rectTransform;
        protected CanvasGroup canvasGroup;
        protected ContinuesPath path = new ContinuesPath();
        /// <summary>
        /// Length of one slide, passed to StartMoving as the span over which the slide runs.
        /// </summary>
        private float movingDuration = 0.12f;

        public const float Spacing = 10;
        public const float RowHeight = 80;

        public void Awake()
        {
            rectTransform = transform as RectTransform;
            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Start()
        {
            StartCoroutine(CheckCoroutine());
        }

        private IEnumerator CheckCoroutine()
        {
            while (true)
            {
                Check();
                yield return new WaitForSeconds(0.1f);
            }
        }

        private void Check()
        {
            if (AttachedPlayer != null)
            {
                // The head armor icon stands for a living player; with no head armor, or when
                // dead, DeadIcon is shown.
                if (AttachedPlayer.Alive && AttachedPlayer.Armors[ArmorSlotEnum.Head] != null)
                {
                    PlayerIcon.sprite = AttachedPlayer.Armors[ArmorSlotEnum.Head].Icon;
                }
                else
                {
                    PlayerIcon.sprite = DeadIcon;
                }
                
                // In a ConquestRoom the row shows the player's team score, formatted without
                // decimals, instead of the personal Score.
                if (Main.Instance.PhotonClient.CurrentRoom != null && Main.Instance.PhotonClient.CurrentRoom is ConquestRoom)
                {
                    var scoreTeam = (Main.Instance.PhotonClient.CurrentRoom as ConquestRoom).ScoreTeam;
                    PlayerKda.text = scoreTeam[AttachedPlayer.Team].ToString("0");
                }
                else
                {
                    PlayerKda.text = AttachedPlayer.Score.ToString();
                }
            }

            // StartMoving copies NewIndex into CurrentIndex, so each index change queues exactly
            // one move.
            if (NewIndex != CurrentIndex)
            {
                StartMoving(movingDuration);
            }
        }

        private void Update()
        {
            if (path != null)
                path.Update();     
        }

        public void SetColor(Color color)
        {
            PlayerName.color = color;
            PlayerKda.color = color;
        }

        public void InitPosition(int index)
        {
            // Called directly because a clone of the inactive prefab has not yet run Awake, and
            // the code below needs rectTransform.
            Awake();

            // Height becomes RowHeight (80), so GetYFromIndex spaces slots 90 apart; the x part of
            // sizeDelta is set to 0.
            rectTransform.sizeDelta = Vector2.up * RowHeight;

            CurrentIndex = index;
            NewIndex = index;

            SetPositionByIndex(CurrentIndex);
            gameObject.SetActive(true);

            Check();
        }

        protected float GetYFromIndex(int index)
        {
            // Example: with an 80-high row, index 2 lies at 180; SetPosition negates it so that
            // rows go downward.
            return (rectTransform.rect.height + Spacing) * index;
        }

        protected void SetPositionByIndex(int index)
        {
            SetPosition(GetYFromIndex(index));
        }

        protected void SetPosition(float position)
        {
            rectTransform.anchoredPosition = new Vector2(0, -position);
        }

        protected void StartMoving(float time)
        {
            isMoving = true;

            // sign is -1 when moving to a lower or equal index and +1 toward a higher one.
            // needHide marks jumps of more than one slot, which fade out and back in.
            int sign = (NewIndex - CurrentIndex) <= 0 ? -1 : 1;
            bool needHide = Mathf.Abs(NewIndex - CurrentIndex) > 1;

            float currentPosition =  GetYFromIndex(CurrentIndex);
            float newPosition = GetYFromIndex(NewIndex);

            CurrentIndex = NewIndex;

            // An empty step that completes at once, ahead of the slide.
            path.Add((p) =>
            {
                return Statuses.Next;
            });

            path.Add((p) =>
            {
                // Trace for index 1 to 3 with an 80-high row: current 90, new 270, sign 1,
                // needHide. At k 0.25 the position is 112.5 and alpha 0.5; at k 0.75 it is 247.5
                // and alpha 0.5. The row jumps from 135 to 225 at k 0.5, where alpha is 0.
                var k = Mathf.Clamp01(p.DeltaF / time);
                if(k < 0.5f)
                {
                    SetPosition(currentPosition + (rectTransform.rect.height + Spacing) * k * sign);
                    if (needHide)
                    {
                        canvasGroup.alpha = 1 - k * 2;
                    }
                }
                else
                {
                    SetPosition(newPosition - (rectTransform.rect.height + Spacing) * (1-k) * sign);
                    if (needHide)
                    {
                        canvasGroup.alpha = k * 2 - 1;
                    }
                }

                // Clamp01 caps k at exactly 1, so this holds once DeltaF reaches time.
                if (k == 1)
                {
                    isMoving = false;
                    return Statuses.Next;
                }

                return Statuses.Wait;
            });
        }
    }
}
