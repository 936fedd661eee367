/*
 * Fills one player's card on the end-of-game screen from the match and player stats. In team modes
 * the background shows team membership, and in other modes it marks the local player. The local
 * player's card is enlarged and shows rating and experience gains. The report button hands the
 * card to the callback given to Set, and one key icon is cloned for each key the player earned.
 */
namespace DalriVex.FlatArmy
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public class EndGamePlayerCard : MonoBehaviour
	{
		public LayoutElement layout;

		public Image backgroundImg;

		public Image avatarImg;

		public Text nickname;
	
		public Text score;

		public Image key;

		public Button reportButton;

		public GameObject mineStats;

		public Text mineElo;


		public Text mineExp;

		public bool isBot;

		private Color colorGold = new Color32(255, 218, 0, 255);

		private Color colorBlue = new Color32(0, 170, 255, 255);

		private Color colorRed = new Color32(255, 122, 122, 255);

		private Action<EndGamePlayerCard> reportCallback;

		private void Start()
		{
			if (reportButton != null)
			{
				reportButton.onClick.AddListener(ReportClick);
			}
		}

		private void ReportClick()
		{
			if (reportCallback != null)
			{
				reportCallback(this);
			}
		}

		public void Set(EndGameStat gameStat, EndGamePlayerStat stat, Action<EndGamePlayerCard> reportCallback)
		{
			// This is a reference comparison, so the card counts as the local player's only when
			// stat is the very object held in gameStat.localPlayer.
			var isMine = gameStat.localPlayer == stat;
			avatarImg.sprite = stat.avatar;

			if (gameStat.gameType == GameRoom.GameTypeEnum.TeamDeathmatch || gameStat.gameType == GameRoom.GameTypeEnum.Conquest)
			{
				// Teammates, including the local player, get blue and opponents get red.
				if (gameStat.localPlayer.team == stat.team)
					backgroundImg.color = colorBlue;
				else
					backgroundImg.color = colorRed;
			}
			else
			{
				if (isMine)
					backgroundImg.color = colorGold;
				else
					backgroundImg.color = colorBlue;
			}

			if (gameStat.gameType == GameRoom.GameTypeEnum.Conquest)
			{
				// Conquest shows the team total, indexed by the player's team, instead of the
				// player's own score.
				score.text = gameStat.teamScore[stat.team].ToString("0");
			}
			else
				score.text = stat.score.ToString("0");
			nickname.text = stat.nickname;

			this.reportCallback = reportCallback;

			this.isBot = stat.isBot;

			if (Main.Instance.IsOfflineMode)
				reportButton.gameObject.SetActive(false);

			if (isMine)
			{
				layout.preferredWidth *= 1.1f;
				layout.preferredHeight *= 1.1f;

				mineStats.SetActive(true);
				// A "+" is added for zero or positive changes, while negative values carry their
				// own minus sign: 12 shows "+12" and -5 shows "-5".
				mineElo.text = stat.eloChange < 0 ? string.Empty : "+";
				mineElo.text += stat.eloChange.ToString("0");

				mineExp.text = "+" + gameStat.expChange.ToString();

				nickname.color = colorGold;
				score.color = colorGold;

				reportButton.gameObject.SetActive(false);
			}
			else
			{
				nickname.color = Color.white;
				score.color = Color.white;

				mineStats.SetActive(false);
			}

			for (var i = 0; i < stat.keys; i++)
			{
				// The key image serves as a template: each clone is activated and placed under the
				// template's parent.
				var keyins = Instantiate(key);
				keyins.gameObject.SetActive(true);
				keyins.transform.SetParentClear(key.transform.parent);
				keyins.color = isMine ? colorGold : Color.white;
			}
		}
	}
}
