/*
 * Waits a short random delay after death, then respawns the bot and resumes moving.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
namespace DalriVex.FlatArmy
{
    public class DeadState : BaseBotState
    {
	    public DeadState(Pathfinder pathfinder, CombatBot bot) : base(pathfinder, bot)
	    {
	    }

	    public override string Enter(string prevState, params object[] args)
	    {
		    // Integer Random.Range excludes its upper bound, so the delay is 4, 5 or 6.
		    AddTask(4 + UnityEngine.Random.Range(0, 3), CheckForRespawn);
		    return string.Empty;
	    }

		private void CheckForRespawn()
		{
			bot.DoRespawn();
			Parent.ChangeState("MovingState");
		}
	}
}
