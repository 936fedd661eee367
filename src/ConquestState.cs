/*
 * Sends a bot to a capture flag handed in on entry. Each service step checks whether that flag now
 * belongs to the bot's team. If it does, the bot retargets the nearest flag held by another team,
 * or clears its destination if there is none, and then returns to the moving state.
 */
using UnityEngine;
using UniLinq;
namespace DalriVex.FlatArmy
{
	public class ConquestState : MovingState
	{
		private CaptureFlagInfo flag;

		public ConquestState(Pathfinder pathfinder, CombatBot bot) : base(pathfinder, bot)
		{
		}

		public override string Enter(string prevState, params object[] args)
		{
			this.flag = (CaptureFlagInfo)args[0];
			pathfinder.SetDesiredPosition(this.flag.transform.position);
			return string.Empty;
		}

		public override void Service()
		{
			base.Service();

			if (this.flag == null || this.flag.Team == bot.Team)
			{
				var room = Main.Instance.PhotonClient.CurrentRoom as ConquestRoom;
				// The flags are ordered by distance to the bot's smoothed position, and enemy or
				// neutral ones are kept. FirstOrDefault gives null when every flag is already
				// owned.
				var flag = room.Flags.OrderBy(o => Vector3.Distance(o.transform.position, bot.PositionSmooth)).Where(o => o.Team != bot.Team).FirstOrDefault();
				if (flag != null)
				{
					pathfinder.SetDesiredPosition(flag.transform.position);
				}
				else
				{
					pathfinder.ClearDesiredPosition();
				}
				Parent.ChangeState("MovingState");
				return;
			}
		}
	}
}
