/*
 * Shows end-of-match team scores when the model's end game stats change. It is hidden when the
 * stats are missing or the game is not Team Deathmatch or Conquest. Otherwise the local team is
 * always blue and the enemy red. Which side each appears on depends on whether the local team
 * matches the first listed player's team.
 */
using UnityEngine;
using UnityEngine.UI;
using UniLinq;
using DalriVex.FSM;
using DalriVex.FlatArmy;

namespace DalriVex.FlatArmy
{
    public class EndgameTeamsHeader : BaseBindableBehaviour
    {
        public Text LeftText;
        public Image LeftImage;
        public Text RightText;
        public Image RightImage;

        Color red = new Color(1f, 0f, 0f, 1f);
        Color blue = new Color(0f, 0f, 1f, 1f);

        // Use this for initialization
        void Start()
        {
            BindChangeField("update_end_game_stats", UpdateEndGameStats);
            // Starts hidden; the call that follows shows it again if suitable stats are already in
            // the model.
            gameObject.SetActive(false);
            UpdateEndGameStats();
        }

        void UpdateEndGameStats()
        {
            EndGameStat egs = Model.Get("update_end_game_stats", null) as EndGameStat;
            // Cleared stats or a non-team mode hide it again.
            if (egs == null)
            {
                gameObject.SetActive(false);
                return;
            }

            if (egs.gameType != GameRoom.GameTypeEnum.TeamDeathmatch && egs.gameType != GameRoom.GameTypeEnum.Conquest)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            int team = egs.localPlayer.team;
            // Teams are numbered 1 and 2: team 1 faces 2, and any other value faces 1.
            int enemyTeam = egs.localPlayer.team == 1 ? 2 : 1;

            // Example: local team 2 with a first listed player on team 1 puts the enemy score on
            // the left in red and the local score on the right in blue.
            if (egs.localPlayer.team == egs.players.First().team)
            {
                LeftText.text = egs.teamScore[team].ToString();
                LeftImage.color = blue;
                RightText.text = egs.teamScore[enemyTeam].ToString();
                RightImage.color = red;
            }
            else
            {
                LeftText.text = egs.teamScore[enemyTeam].ToString();
                LeftImage.color = red;

                RightText.text = egs.teamScore[team].ToString();
                RightImage.color = blue;
            }
        }
    }
}
