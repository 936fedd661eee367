/*
 * Acts as a dispatcher only. On entry it immediately picks the dead or moving state, depending on
 * whether the bot is alive.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
namespace DalriVex.FlatArmy
{
    public class IdleState : BaseBotState
    {
	    public IdleState(Pathfinder pathfinder, CombatBot bot) : base(pathfinder, bot)
	    {
	    }

	    public override string Enter(string prevState, params object[] args)
	    {
		    if (!bot.Alive)
		    {
			    Parent.ChangeState("DeadState");
		    }
		    else
		    {
			    Parent.ChangeState("MovingState");
		    }
		    return base.Enter(prevState, args);
	    }
	}
}
