/*
 * Walks a bot toward a pickup bonus handed in on entry. A timer check keeps setting the pickup as
 * the pathfinder destination, and falls back to the plain moving state once the pickup is gone or
 * unreachable.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
namespace DalriVex.FlatArmy
{
    public class BonusState : MovingState
    {
		public MapPickupBonus target;
		public BonusState(Pathfinder pathfinder, CombatBot bot) : base(pathfinder, bot)
		{
		}

		[TimersManager.Timer(0.5f, false)]
		protected void UpdateExistTarget()
		{
			// A false result from SetDesiredPosition counts as unreachable and ends the state as
			// well.
			if (target == null || target.gameObject == null || !pathfinder.SetDesiredPosition(target.transform.position))
			{
				Parent.ChangeState("MovingState");
			}
		}

		public override string Exit(string nextState, params object[] args)
		{
			pathfinder.ClearDesiredPosition();
			return base.Exit(nextState, args);
		}

	    public override string Enter(string prevState, params object[] args)
	    {
		    // A non-bonus argument becomes null here, which the timer check treats as a missing
		    // target.
		    this.target = args[0] as MapPickupBonus;
		    return base.Enter(prevState, args);
	    }
	}
}
