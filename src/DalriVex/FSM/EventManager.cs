/*
 * Routes named events to registered listeners. AddEvent files each listener under an event name in
 * an EventTree's set, and Invoke calls every listener of that name with a ZEventArgs. RemoveEvent
 * drops a listener from every name. The name-to-tree dictionary is the only shared state:
 * RemoveEvent deletes trees left empty, and AddEvent creates them again when needed.
 */
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System;
using UnityEngine;
using System.Linq;

namespace DalriVex.FSM
{
    public class EventManager
    {
        /// <summary>
        /// Holds one event name's listener set. Its RemoveEvent only removes from this set; it
        /// never deletes the tree from the manager's dictionary.
        /// </summary>
        public class EventTree
        {
            public EventTree(EventManager parent)
            {
                Listeners = new HashSet<DZEvent>();
                Manager = parent;
            }

            public EventManager Manager { get; protected set; }
            public HashSet<DZEvent> Listeners { get; protected set; }

            public void RemoveEvent(DZEvent e)
            {
                Listeners.Remove(e);
            }
        }

        Dictionary<string, EventTree> _events;

        public EventManager()
        {
            _events = new Dictionary<string, EventTree>();
        }

        public void Invoke(string eventName)
        {
            Invoke(new ZEventArgs(eventName));
        }

        public void Invoke(string eventName, object sender, params object[] args)
        {
            Invoke(new ZEventArgs(eventName, sender, args));
        }

        /// <summary>
        /// Listeners are copied to an array first, so a pass is not disturbed when listeners are
        /// added or removed while handlers run, including the dead ones removed below. A handler's
        /// exception is logged and the remaining handlers still run.
        /// </summary>
        public void Invoke(ZEventArgs args)
        {
            if (_events.ContainsKey(args.EventName) == false) return;
            var hashSet = _events[args.EventName].Listeners;
            var array = new DZEvent[hashSet.Count];
            hashSet.CopyTo(array);
            if (array.Length == 0) return;
            var sw = new Stopwatch();
            sw.Start();
            foreach (var function in array)
            {
                if (function != null)
                {
                    // An instance method whose target is null is treated as dead. It is removed
                    // from every event name instead of being called.
                    if (function.Method.IsStatic || function.Target != null)
                    {
                        try
                        {
                            function.Invoke(args);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                    else
                    {
                        RemoveEvent(function);
                    }
                }
            }
            // Only whole passes slower than 1000 ms are logged; for example, a pass of 1200 ms
            // logs a warning with the event name.
            if (sw.ElapsedMilliseconds > 1000)
            {
                Debug.LogWarningFormat("Invoke {1} took time {0}ms", sw.ElapsedMilliseconds, args.EventName);
            }
            sw.Stop();
        }

        public void AddEvent(string eventName, DZEvent listener)
        {
            // The HashSet keeps each delegate once, so registering the same target and method
            // twice under one name is a no-op, and the listener is still called once per Invoke.
            if (_events.ContainsKey(eventName) == false) _events.Add(eventName, new EventTree(this));
            _events[eventName].Listeners.Add(listener);
        }

        public void RemoveEvent(DZEvent listener)
        {
            // Iterates a copy because trees are removed from _events inside the loop. Any tree
            // that is empty after the removal is deleted, even if it was already empty.
            foreach (var pair in new Dictionary<string, EventTree>(_events))
            {
                if (pair.Value.Listeners.Contains(listener))
                {
                    pair.Value.Listeners.Remove(listener);
                }
                if (pair.Value.Listeners.Count == 0)
                {
                    _events.Remove(pair.Key);
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[EventManager] Keys={0}", _events.Keys.Count);
        }
    }
}
