/*
 * Builds the end-of-game stats list from the "update_end_game_stats" model value. It recreates one
 * card per player whenever that value changes and shows a loading indicator while the value is
 * absent. It then shows the reward button or the exit button depending on whether the local player
 * earned keys. Reporting a player goes through a yes/no message box: the clicked card is
 * remembered and acted on when the box reports that it closed.
 */
namespace DalriVex.FlatArmy
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class EndGameStatsWindow : BaseBindableBehaviour
	{
		public GameObject playerCard;

		public GameObject loading;

		private List<GameObject> cards;
		
		private EndGamePlayerCard playerReportCard;

		private void Start()
		{
			cards = new List<GameObject>();

			BindChangeField("update_end_game_stats", UpdateEndGameStats);
			BindEvent("clear_end_game_stats", ClearEndGameStats);
			BindEvent("messagebox_closed", MessageBoxClosed);

			UpdateEndGameStats();
		}

		/// <summary>
		/// Destroys every card, shows the loading indicator and hides both buttons. It also runs at
		/// the start of each rebuild, so old cards never pile up.
		/// </summary>
		private void ClearEndGameStats()
		{
			cards.ForEach(c => Destroy(c));
			cards.Clear();

			loading.SetActive(true);

			Model.Set(ButtonControl.GetVisibleKey("stats_exit_button"), false);
			Model.Set(ButtonControl.GetVisibleKey("get_reward_button"), false);
		}

		private void OnReportPlayerClick(EndGamePlayerCard card)
		{
			playerReportCard = card;

			Main.Send("messagebox_show", this, 
				new object[] { MessageContent.GetWindow("ask_report", L._("ask_report"),
					new [] { "yes", "no" }) });
		}

		private void MessageBoxClosed(FSM.ZEventArgs args)
		{
			// The message box closing event is shared, so this handler only acts on the
			// "ask_report" window with a YES result.
			if (args.Args[0].ToString() != "ask_report")
			{
				return;
			}

			if ((int)args.Args[1] != (int)MessageBoxResult.YES)
			{
				return;
			}
			// Bots get no abuse report, but their button is still disabled, so the same card
			// cannot be reported twice.
			if (!playerReportCard.isBot)
				WebClient.Abuse(playerReportCard.nickname.text, Main.Instance.Data.GetString("last_game_room"));
			
			playerReportCard.reportButton.interactable = false;
		}

		private void UpdateEndGameStats()
		{
			ClearEndGameStats();

			var stats = Model.Get("update_end_game_stats") as EndGameStat;

			if (stats == null)
			{
				return;
			}

			loading.SetActive(false);

			foreach (EndGamePlayerStat stat in stats.players)
			{
				var playerCardIns = Instantiate(playerCard);
				playerCardIns.transform.SetParentClear(playerCard.transform.parent);
				playerCardIns.SetActive(true);

				var epc = playerCardIns.GetComponent<EndGamePlayerCard>();
				epc.Set(stats, stat, OnReportPlayerClick);

				cards.Add(playerCardIns);
			}

			// Earned keys are spent on chests, so the reward button takes the exit button's place.
			if (stats.localPlayer.keys > 0)
			{
				Model.Set(ButtonControl.GetVisibleKey("stats_exit_button"), false);
				Model.Set(ButtonControl.GetVisibleKey("get_reward_button"), true);
			}
			else
			{
				Model.Set(ButtonControl.GetVisibleKey("stats_exit_button"), true);
				Model.Set(ButtonControl.GetVisibleKey("get_reward_button"), false);
			}
		}
	}
}
