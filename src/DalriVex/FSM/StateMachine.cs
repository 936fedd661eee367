// Finite state machine over IStates named by their class name.
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FSM
{
    public class StateMachine
    {
        public delegate void StateChangeHandler(string fromState, string toState, params object[] args);

        /// <summary>
        /// Keyed by class name, so adding a second state with the same class name replaces the
        /// first.
        /// </summary>
        private readonly Dictionary<string, IState> states = new Dictionary<string, IState>();

        public event StateChangeHandler OnStateChange;

        public IState CurrentState { get; private set; }

        public string StateName { get; private set; }

        public void Add(IState state)
        {
            state.Parent = this;
            // The state is given this machine as its Parent, so it can call back into it.
            states[state.GetType().Name] = state;
        }

        public void ChangeState<T>(params object[] args) where T : IState
        {
            ChangeState(typeof(T).Name, args);
        }

        /// <summary>
        /// An unknown name is only logged and the current state stays. Entering the current state's
        /// own name runs Exit and Enter again.
        /// </summary>
        public void ChangeState(string name, params object[] args)
        {
            IState next;
            if (!states.TryGetValue(name, out next))
            {
                Debug.LogError("[StateMachine] no state " + name);
                return;
            }
            // The old state's Exit runs before the switch, and OnStateChange runs before the new
            // state's Enter, so listeners see the new name before Enter has run.
            var prevName = StateName;
            if (CurrentState != null)
                CurrentState.Exit(name, args);
            CurrentState = next;
            StateName = name;
            if (OnStateChange != null)
                OnStateChange(prevName, name, args);
            // Enter may return the name of another state, which is entered at once and without
            // args; a chain of such names recurses.
            Go(next.Enter(prevName, args));
        }

        /// <summary>
        /// The current state handles the event and may return the name of the next state; null or
        /// empty keeps the current state.
        /// </summary>
        public void Event(string name, params object[] args)
        {
            if (CurrentState != null)
                Go(CurrentState.Event(name, args));
        }

        public void Service()
        {
            if (CurrentState != null)
                CurrentState.Service();
        }

        private void Go(string next)
        {
            if (!string.IsNullOrEmpty(next))
                ChangeState(next);
        }
    }
}
