/*
 * Keeps one LeaderboardCard per player in the current room and animates the cards' width between a
 * full and a partial view. Join and leave events from the Photon client each add a rebuild step to
 * LeaderBoardStatusPath. That is the same path that runs the width animations, and Update advances
 * it each frame. A rebuild compares the client's player list with currentPlayers, destroys the
 * cards of departed players and adds new cards. It then resizes this rect to fit and snaps every
 * card to its slot.
 */
using DalriVex.FSM;
using DalriVex.Center;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace DalriVex.FlatArmy
{
    public partial class LeaderboardView : BaseBindableBehaviour
    {
        /// <summary>
        /// Full widens cards to preferredWidth; Partial shrinks them to zero width.
        /// </summary>
        public enum LeaderBoardStatusEnum
        {
            Full, Partial
        }

        public LeaderboardCard playerCardPrefab;

        List<LeaderboardCard> Cards = new List<LeaderboardCard>();
        List<BasePlayer> currentPlayers = new List<BasePlayer>();
        ContinuesPath LeaderBoardStatusPath = new ContinuesPath();
        protected Color colorSelf = new Color32(243, 243, 76, 255);
        protected Color colorEnemy = new Color32(243, 76, 76, 255);
        protected Color colorAlly = new Color32(76, 76, 243, 255);
        /// <summary>
        /// Defaults to Full, the enum's first value, so "open_leaderboard_full" is ignored until
        /// Partial has been opened once.
        /// </summary>
        LeaderBoardStatusEnum status { get; set; }
        GamePlayer topPlayer;
        float lastChangeTopPlayer = 0;
        bool isStopped = false;

        public float preferredWidth = 255;

        private void Awake()
        {
            // Hides the template; clones copy this inactive state until InitPosition activates
            // them.
            playerCardPrefab.gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            isStopped = false;
            base.OnDestroy();
            // Unhooks the handlers attached in Start, only when the client still exists at
            // teardown.
            if (Main.Instance.PhotonClient != null)
            {
                Main.Instance.PhotonClient.OnPlayerJoined -= PhotonClient_OnPlayerJoined;
                Main.Instance.PhotonClient.OnPlayerLeave -= PhotonClient_OnPlayerLeave;
            }

        }

        void Update()
        {
            if (LeaderBoardStatusPath != null)
                LeaderBoardStatusPath.Update();     
        }

        public void Start()
        {
            Main.Instance.PhotonClient.OnPlayerJoined += PhotonClient_OnPlayerJoined;
            Main.Instance.PhotonClient.OnPlayerLeave += PhotonClient_OnPlayerLeave;

            BindEvent("open_leaderboard_full", OnOpenFull);
            BindEvent("open_leaderboard_partial", OnOpenPartial);
            BindEvent("change_leader_board_status", OnChangeLeaderBoardStatus);
            BindChangeField("show_end_game_stats", OnCheckEndGame);
            StartCoroutine(OrderingCards());
        }

        void OnCheckEndGame()
        {
            // Unlocks the achievement only when end-game stats are on, topPlayer is set and local,
            // and lastChangeTopPlayer is at most 10 s back.
            if (Main.Instance.Data.GetBool("show_end_game_stats", false) == true && topPlayer != null
                && topPlayer.IsLocal && Time.time - lastChangeTopPlayer <= 10)
            SGStoreGameServices.UnlockAchievement("YOUR_ACHIEVEMENT_ID", true);
        }

        private void PhotonClient_OnPlayerLeave(BasePlayer obj)
        {
            // The rebuild runs as a path step that finishes right after rebuilding, rather than
            // inside the event callback.
            LeaderBoardStatusPath.Add(new DContinueAction(() =>
            {
                UpdatePlayersCards();
                return Statuses.Next;
            }));
        }

        private void PhotonClient_OnPlayerJoined(BasePlayer obj)
        {
            LeaderBoardStatusPath.Add(new DContinueAction(() =>
            {
                UpdatePlayersCards();
                return Statuses.Next;
            }));
        }

        void UpdatePlayersCards()
        {
            // Without a client or room there is no list to mirror, so the cards stay as they are.
            if (Main.Instance.PhotonClient == null || Main.Instance.PhotonClient.CurrentRoom == null)
                return;

            isStopped = true;
            var players = Main.Instance.PhotonClient.Players;


            // Every card attached to a departed player is removed; ToList copies the matches first
            // because the inner loop removes from Cards.
            var removedPlayers = currentPlayers.Except(players).ToList();
            removedPlayers.ForEach((p) =>
            {
                Cards.Where((c) => c.AttachedPlayer == p)
                .ToList().ForEach((c) =>
                {
                    c.gameObject.SetActive(false);
                    Cards.Remove(c);
                    Destroy(c.gameObject);
                });
            });

            var addedPlayers = players.Except(currentPlayers).ToList();
            addedPlayers.ForEach((p) =>
            {
                // Each new card goes first in the hierarchy and starts at the width of the current
                // status: preferredWidth when Full, 0 when Partial.
                var card = Instantiate(playerCardPrefab);
                card.transform.SetParentClear(transform);
                card.transform.SetAsFirstSibling();
                var localPreferredWidth = 0f;
                if (status == LeaderBoardStatusEnum.Full) localPreferredWidth = preferredWidth;

                card.elem.preferredWidth = localPreferredWidth;
                card.AttachedPlayer = p as GamePlayer;
                card.PlayerName.text = card.AttachedPlayer.NickName;

                // Only the local player's card is recoloured here; other cards keep the prefab's
                // text colour.
                if (card.AttachedPlayer.IsLocal)
                {
                    card.SetColor(colorSelf);
                }
                // Index Cards.Count puts the card in the next free slot; the loop below re-snaps
                // all cards anyway.
                card.InitPosition(Cards.Count);
                Cards.Add(card);
            });

            var targetTransform = transform as RectTransform;
            // The height fits all rows with spacing between them; three cards give 3·80 + 2·10 =
            // 260.
            targetTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Cards.Count*LeaderboardCard.RowHeight + (Cards.Count-1)*LeaderboardCard.Spacing);
            // A copy, so the next comparison uses this moment's list rather than the client's live
            // one.
            currentPlayers = new List<BasePlayer>(players);

            // Re-snapping sets both CurrentIndex and NewIndex to list order, so no card starts a
            // slide.
            for(int i = 0; i < Cards.Count; i++)
                Cards[i].InitPosition(i);

            isStopped = false;
        }

        /// <summary>
        /// Sends the opposite open event instead of changing status directly, so the width
        /// animation runs through OnOpenFull or OnOpenPartial.
        /// </summary>
        public void OnChangeLeaderBoardStatus()
        {
            if (status == LeaderBoardStatusEnum.Full)
            {
                Main.Send("open_leaderboard_partial", this);
            }
            else
                if (status == LeaderBoardStatusEnum.Partial)
                {
                    Main.Send("open_leaderboard_full", this);
                }
        }

        void OnOpenFull()
        {
            if (status == LeaderBoardStatusEnum.Full)
                return;
            
            status = LeaderBoardStatusEnum.Full;
            AddPath(status);
        }

        void OnOpenPartial()
        {
            if (status == LeaderBoardStatusEnum.Partial)
                return;
            
            status = LeaderBoardStatusEnum.Partial;
            AddPath(status);
        }

        void AddPath(LeaderBoardStatusEnum state)
        {
            // Trace at DeltaF 0.075: f is 0.25. Full gives k 0.5, width 127.5 of 255, and Partial
            // gives k 0.5625, width about 143. Both curves change fastest at the start.
            var duration = 0.3f;

            LeaderBoardStatusPath.Add(new DContinueActionWithPath((p) =>
            {
                var f = Mathf.Clamp01(p.DeltaF / duration);
                var k = 1f;
                if (state == LeaderBoardStatusEnum.Full)
                {
                    k = Mathf.Sqrt(f);
                }
                else
                    if (state == LeaderBoardStatusEnum.Partial)
                    {
                        var g = 1 - f;
                        k = g * g;
                    }

                // Every card gets the same width, including any card added while this step is
                // running.
                var currentWidth = Mathf.Lerp(0, preferredWidth, k);
                foreach (var card in Cards)
                {
                    card.elem.preferredWidth = currentWidth;
                }

                if (f < 1)
                    return Statuses.Wait;

                return Statuses.Next;
            }));
        }
    }
}
