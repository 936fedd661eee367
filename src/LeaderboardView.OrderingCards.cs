// The leaderboard's ordering: twice a second the cards are ranked by score, coloured by side, and the leader is noted.
using System.Collections;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public partial class LeaderboardView
    {
        private IEnumerator OrderingCards()
        {
            // Runs until the coroutine is stopped; each pass waits first, so the first ranking
            // comes half a second after start.
            while (true)
            {
                yield return new WaitForSeconds(0.5f);
                if (isStopped || Main.Instance.PhotonClient == null || Main.Instance.PhotonClient.CurrentRoom == null)
                    continue;
                LocalPlayer local = Main.Instance.PhotonClient.LocalPlayer;
                bool teams = Main.Instance.PhotonClient.CurrentRoom.GameType.IsTeamGametype();
                // Highest score first; on equal scores the earlier LastChangeScoreTime ranks
                // higher. Cards without a player keep their old NewIndex.
                var ordered = Cards.Where(c => c.AttachedPlayer != null)
                    .OrderByDescending(c => c.AttachedPlayer.Score).ThenBy(c => c.AttachedPlayer.LastChangeScoreTime).ToList();
                for (int i = 0; i < ordered.Count; i++)
                {
                    GamePlayer player = ordered[i].AttachedPlayer;
                    ordered[i].NewIndex = i;
                    // The local player's card keeps its colour; outside team games every other
                    // card gets colorEnemy.
                    if (!player.IsLocal)
                        ordered[i].SetColor(teams && player.Team == local.Team ? colorAlly : colorEnemy);
                }
                GamePlayer top = ordered.Count > 0 ? ordered[0].AttachedPlayer : null;
                // lastChangeTopPlayer moves only when the leader changes, including to null when
                // no card has a player.
                if (top != topPlayer)
                {
                    topPlayer = top;
                    lastChangeTopPlayer = Time.time;
                }
            }
        }
    }
}
