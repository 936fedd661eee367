/*
 * Close-combat variant of the chase. It keeps moving onto the target and strikes with the melee
 * weapon on a faster timer.
 */
using UnityEngine;
namespace DalriVex.FlatArmy
{
	public class MeleeState : ChaseState
	{
		public MeleeState(Pathfinder pathfinder, CombatBot bot) : base(pathfinder, bot)
		{
		}

		[TimersManager.Timer(0.5f, false)]
		private void Chase()
		{
			var distance = Vector2.Distance(target.Position, bot.Position);
			if (!target.Alive)
			{
				Parent.ChangeState("MovingState");
				return;
			}

			// Beyond 3 units melee is pointless, so the bot returns to chasing the same target.
			if (distance > 3.0f)
			{
				Parent.ChangeState("ChaseState", target);
				return;
			}

			pathfinder.SetDesiredPosition(target.Position);
		}

		public override void Service()
		{
			base.Service();
		}

		[TimersManager.Timer(0.1f, false)]
		protected override void ShootUpdate()
		{
			if (bot.CanShootNow(WeaponSlotEnum.Melee))
			{
				bot.Shoot(target, WeaponSlotEnum.Melee);
			}
		}
	}
}
