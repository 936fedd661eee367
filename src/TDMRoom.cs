/*
 * Sums player scores per team at game end and gives each player their team's total as realScore,
 * so teammates share one result.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalriVex.FlatArmy {
	public class TDMRoom : GameRoom {
		public TDMRoom(string roomName, ExitGames.Client.Photon.LoadBalancing.RoomOptions options) : base(roomName, options) {}

		protected override void FillScore (EndGameStat stat) {
			stat.teamScore = new Dictionary<int, int>();
			stat.teamScore[0] = 0;
			stat.teamScore[1] = stat.players.Where(o => o.team == 1).Sum(o => o.score);
			stat.teamScore[2] = stat.players.Where(o => o.team == 2).Sum(o => o.score);

			// Team 1 players scoring 3 and 5 both get 8; team 0 stays 0.
			foreach (var player in stat.players)
				player.realScore = stat.teamScore[player.team];
		}
	}
}
