/*
 * Checks the framework pieces on objects built directly: ZData's change events and typed reads,
 * the state machine's chaining through the names that Enter and Event return, attribute timers and
 * tasks run by Service, and EventManager's fan-out to listeners. Only the timer test touches
 * shared state: it resets EngineLoop's clock and then steps it in 0.25 s frames, calling Service
 * after each one.
 */
using System;
using System.Collections.Generic;
using DalriVex;
using DalriVex.FSM;
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ZDataRaisesChangeEventOnlyWhenTheValueChanges()
        {
            var data = new ZData();
            var seen = new List<ZDataEventArgs>();
            // The listener is keyed by field name and receives ZDataEventArgs.
            data.AddChangeFieldEvent("panel", a => seen.Add((ZDataEventArgs)a));

            // Four sets give two events: the first set of panel fires, the repeat with the same
            // value does not, the other field is not seen here, and the change to Options fires.
            data.Set("panel", (int)PanelEnum.Shop);
            data.Set("panel", (int)PanelEnum.Shop);
            data.Set("other", 1);
            data.Set("panel", (int)PanelEnum.Options);

            Assert.Equal(2, seen.Count);
            Assert.Equal("change.panel", seen[1].EventName);
            Assert.Equal((int)PanelEnum.Shop, seen[1].Before);
            Assert.Equal((int)PanelEnum.Options, seen[1].Value);
            // Get<PanelEnum> reads the stored int back as the enum, and GetInt returns the given
            // default for a key that was never set.
            Assert.Equal(PanelEnum.Options, data.Get<PanelEnum>("panel"));
            Assert.Equal(5, data.GetInt("missing", 5));
        }

        /// <summary>
        /// Enter's return value names the next state, so entering this state hands straight on to
        /// EventState.
        /// </summary>
        class EnterState : State
        {
            public override string Enter(string prevState, params object[] args)
            {
                base.Enter(prevState, args);
                return "EventState";
            }
        }

        class EventState : State
        {
            public string Prev;

            public override string Enter(string prevState, params object[] args)
            {
                Prev = prevState;
                // The base result keeps the machine in this state, as the test shows.
                return base.Enter(prevState, args);
            }

            public override string Event(string name, params object[] args)
            {
                // Any event other than go returns null and leaves the state as it is.
                return name == "go" ? "EnterState" : null;
            }
        }

        [Fact]
        public void StateMachineFollowsNamesReturnedByEnterAndEvent()
        {
            var machine = new StateMachine();
            var eventState = new EventState();
            var changes = new List<string>();
            machine.Add(new EnterState());
            machine.Add(eventState);
            machine.OnStateChange += (from, to, args) => changes.Add(from + ">" + to);

            // One call makes two changes: first to EnterState, then to EventState from
            // EnterState's Enter.
            machine.ChangeState("EnterState");
            Assert.Equal("EventState", machine.StateName);
            Assert.Equal("EnterState", eventState.Prev);
            Assert.Same(machine, eventState.Parent);

            machine.Event("stay");
            Assert.Same(eventState, machine.CurrentState);

            machine.Event("go");
            // The first change has no previous state, so its from part is empty. The go event
            // re-enters EnterState, which again hands on to EventState.
            Assert.Equal(new[] { ">EnterState", "EnterState>EventState", "EventState>EnterState", "EnterState>EventState" }, changes);
        }

        class TimedBase
        {
            public int BaseCalls;

            /// <summary>
            /// A private timer method in a base class is found as well as the derived class's own.
            /// </summary>
            [TimersManager.Timer(0.5f)]
            private void BaseTick()
            {
                BaseCalls++;
            }
        }

        class Timed : TimedBase
        {
            public int Calls;

            [TimersManager.Timer(1f, false)]
            private void Tick()
            {
                Calls++;
            }
        }

        [Fact]
        public void TimerMethodsFireAtTheirIntervalThroughService()
        {
            // Resets the shared engine clock so that the 12 frames of 0.25 s make exactly 3 s.
            EngineLoop.Reset();
            var owner = new Timed();
            var timers = new TimersManager(owner);
            var taskRuns = 0;
            timers.AddTask(0.6f, () => taskRuns++);
            for (var i = 0; i < 12; i++)
            {
                EngineLoop.RunFrame(0.25f);
                timers.Service();
            }

            // In 3 s, the 1 s timer fires 3 times and the 0.5 s base timer fires 6 times, while
            // the 0.6 s task runs once.
            Assert.Equal(3, owner.Calls);
            Assert.Equal(6, owner.BaseCalls);
            Assert.Equal(1, taskRuns);
        }

        [Fact]
        public void EventManagerReachesEveryListenerDespiteThrowsAndRemovesFromEveryName()
        {
            var manager = new EventManager();
            var calls = new List<string>();
            DZEvent first = a => calls.Add("first " + a.Args[0]);
            DZEvent thrower = a => { throw new InvalidOperationException("listener failed"); };
            DZEvent second = a => calls.Add("second " + a.Args[0]);
            manager.AddEvent("hit", first);
            manager.AddEvent("hit", thrower);
            manager.AddEvent("hit", second);
            manager.AddEvent("miss", first);

            // The throwing listener does not stop the next one. The arguments after the sender
            // arrive as Args.
            manager.Invoke("hit", this, 7);
            Assert.Equal(2, calls.Count);
            Assert.Contains("first 7", calls);
            Assert.Contains("second 7", calls);

            // Given only the delegate, RemoveEvent drops it under every name: miss now reaches
            // nobody, and hit reaches only second, since the thrower's exception is still
            // swallowed.
            manager.RemoveEvent(first);
            calls.Clear();
            manager.Invoke("hit", this, 8);
            manager.Invoke("miss", this, 9);
            Assert.Equal(new[] { "second 8" }, calls);
        }
    }
}
