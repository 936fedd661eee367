/*
 * Pursues a player handed in on entry. A timer aims the pathfinder at the player each tick, and a
 * second timer randomly abandons the chase. When the bot gets close enough it hands the player on
 * to the melee state.
 */
using UnityEngine;
using Random = UnityEngine.Random;
namespace DalriVex.FlatArmy
{
    public class ChaseState : MovingState
    {
		public BasePlayer target;
		public ChaseState(Pathfinder pathfinder, CombatBot bot) : base(pathfinder, bot)
		{
		}

		[TimersManager.Timer(1, false)]
		private void DontChaseTooLong()
		{
			// Random.value is in 0..1, so each timer tick quits the chase with a chance of about
			// one in four.
			if (Random.value > .75f)
			{
				Parent.ChangeState("MovingState");
			}
		}

		[TimersManager.Timer(0.5f, false)]
		private void Chase()
		{
			if (target == null || target.GameObject == null || !target.Alive || bot.Weapons[WeaponSlotEnum.Primary] == null)
			{
				Parent.ChangeState("MovingState");
				return;
			}

			bool success = true;
			// A visible target gets an attack position to shoot from, while a hidden one gets its
			// raw position.
			if (CanSee(target))
			{
				success = pathfinder.SetDesiredAttackPosition(target);
			}
			else
			{
				success = pathfinder.SetDesiredPosition(target.Position);
			}
			if (!success)
			{
				Parent.ChangeState("MovingState");
				return;
			}
			var distance = Vector2.Distance(target.Position, bot.Position);

			var damageType = bot.Weapons[WeaponSlotEnum.Primary].Item.StuffWeapon.DamageType;
			// Launcher and sniper bots at under 3 units switch to melee with a 30 percent chance
			// per tick.
			if ((damageType == DamageTypeEnum.Launcher || damageType == DamageTypeEnum.Sniper) && distance < 3 && Random.value > .7f)
			{
				Parent.ChangeState("MeleeState", target);
			}

			// Any weapon type under 1 unit goes to melee unconditionally.
			if (distance < 1)
			{
				Parent.ChangeState("MeleeState", target);
			}
		}

		public override string Exit(string nextState, params object[] args)
		{
			pathfinder.ClearDesiredPosition();
			// Clearing the shooting target keeps the pathfinder from aiming at this player after
			// the state is left.
			pathfinder.ShootingTarget = null;
			return base.Exit(nextState, args);
		}

	    public override string Enter(string prevState, params object[] args)
	    {
		    this.target = args[0] as BasePlayer;
		    return base.Enter(prevState, args);
	    }

		public override void Service()
		{
			// The green line from bot to target is only a debug aid and lasts 0.1 seconds.
			Debug.DrawLine(bot.Position + Vector2.up, target.Position + Vector2.up, Color.green, 0.1f);
			base.Service();
		}
	}
}
