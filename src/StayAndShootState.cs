/*
 * A MovingState variant that keeps the inherited targeting and shooting timers but makes the bot
 * sit. It returns to MovingState once stopMaxTime seconds have passed since Enter, or when
 * CheckEnemies finds no visible enemy within shootDistance. Exit always clears the sitting flag so
 * the bot stands again whichever way the state ends.
 */
using UnityEngine;
using DalriVex.FSM;
using System.Linq;

namespace DalriVex.FlatArmy
{
    public class StayAndShootState : MovingState
    {
        #region Constructor/Destructor
        public StayAndShootState(Pathfinder pathfinder, CombatBot bot) : base(pathfinder, bot)
        { }
        #endregion Constructor/Destructor

        #region Fields
        private readonly float stopMaxTime = 4f;
        private float enterTime;
        #endregion Fields


        #region Methods
        public override string Enter(string prevState, params object[] args)
        {
            // The entry time is the reference for the 4-second limit checked in Service.
            enterTime = Time.time;
            bot.Sit = true;
            return base.Enter(prevState, args);
        }

        public override string Exit(string nextState, params object[] args)
        {
            bot.Sit = false;
            return base.Exit(nextState, args);
        }

        [Timer(1f)]
        protected void CheckEnemies()
        {
            var enemies = GetNearestEnemies(shootDistance);

            // Uses the same line-of-sight raycast as targeting, so enemies behind level geometry
            // count as not present.
            var canSeeEnemy = enemies.Any(p => CanSee(p));

            if (!canSeeEnemy)
            {
                Parent.ChangeState("MovingState");
            }
        }

        public override void Service()
        {
            // Requests the state change but still runs base.Service for this frame afterwards.
            if (Time.time > enterTime + stopMaxTime)
            {
                Parent.ChangeState("MovingState");
            }
            base.Service();
        }
        #endregion Methods
    }
}
