/*
 * Base FSM state that owns a ZData bag and a Parent machine; its Enter, Event and Exit hooks
 * return null by default. Enter resets the inherited timers, so overriding states must call
 * base.Enter for their timers to restart. Service drives those timers.
 */
using UnityEngine;

namespace DalriVex.FSM
{
    public class State : TimersManager, IState
    {
        public State()
        {
            Data = new ZData();
        }

        /// <summary>
        /// Runs the parameterless constructor first; the fresh ZData it creates is then replaced by
        /// one built from the given dictionary.
        /// </summary>
        public State(System.Collections.Generic.Dictionary<string, object> data) : this()
        {
            Data = new ZData(data);
        }

        public StateMachine Parent { get; set; }
        public ZData Data { get; protected set; }

        public virtual string Enter(string prevState, params object[] args)
        {
            ResetTimers();
            return null;
        }

        public virtual string Event(string name, params object[] args)
        {
            return null;
        }

        public virtual string Exit(string nextState, params object[] args)
        {
            return null;
        }

        public override void Service()
        {
            base.Service();
        }
    }
}
