// Calls the owner's [Timer] methods every given number of seconds, and delayed tasks, while Service runs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DalriVex
{
    public class TimersManager
    {
        [AttributeUsage(AttributeTargets.Method)]
        public class TimerAttribute : Attribute
        {
            /// <summary>
            /// Seconds is the interval; with once set, the method fires a single time, Seconds
            /// after the start or the last ResetTimers.
            /// </summary>
            public TimerAttribute(float seconds, bool once = false)
            {
                Seconds = seconds;
                Once = once;
            }

            public float Seconds { get; private set; }
            public bool Once { get; private set; }
        }

        private class Entry
        {
            /// <summary>
            /// For timers this is the method name; for unique tasks it is their key; plain tasks
            /// have none.
            /// </summary>
            public string Name;
            public float Interval;
            /// <summary>
            /// The Time.time at which the entry is next due; Time.time follows Time.timeScale.
            /// </summary>
            public float Next;
            public bool Once;
            public Action Action;
        }

        private readonly List<Entry> timers = new List<Entry>();
        private readonly List<Entry> tasks = new List<Entry>();

        /// <summary>
        /// Scans this object itself, for subclasses that declare their own [Timer] methods.
        /// </summary>
        public TimersManager()
        {
            Init(this);
        }

        public TimersManager(object owner)
        {
            Init(owner);
        }

        /// <summary>
        /// Private methods are listed only on the type that declares them, so each base type is
        /// scanned as well.
        /// </summary>
        private void Init(object owner)
        {
            // Private methods are only seen on the type that declares them, so every base type is walked.
            var seen = new HashSet<RuntimeMethodHandle>();
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = method.GetCustomAttribute<TimerAttribute>();
                    // An override and the method it overrides share a base definition, and the
                    // most derived type is scanned first, so an overridden timer is registered
                    // only once.
                    if (attr == null || !seen.Add(method.GetBaseDefinition().MethodHandle))
                        continue;
                    // The method must take no parameters and return void, or CreateDelegate
                    // throws.
                    var action = (Action)Delegate.CreateDelegate(typeof(Action), owner, method);
                    timers.Add(new Entry { Name = method.Name, Interval = attr.Seconds, Once = attr.Once, Action = action });
                }
            }
            // The first firing comes one interval after construction.
            ResetTimers();
        }

        /// <summary>
        /// Restarts every interval from now, which also re-arms once-only timers that have already
        /// fired.
        /// </summary>
        public void ResetTimers()
        {
            foreach (var timer in timers)
                timer.Next = Time.time + timer.Interval;
        }

        public void AddTask(float seconds, Action action)
        {
            tasks.Add(new Entry { Next = Time.time + seconds, Action = action });
        }

        public void AddUniqueTask(string name, float seconds, Action action)
        {
            // A pending task with the same name is replaced, so the delay starts over.
            tasks.RemoveAll(t => t.Name == name);
            tasks.Add(new Entry { Name = name, Next = Time.time + seconds, Action = action });
        }

        public virtual void Service()
        {
            var now = Time.time;
            foreach (var timer in timers.ToArray())
            {
                if (now < timer.Next)
                    continue;
                // Next is counted from now, not from the old due time, so a late frame pushes
                // later ticks back instead of catching up; due at 10 and run at 10.3 gives 11.3.
                // Once-only timers are set to float.MaxValue so they never fire again.
                timer.Next = timer.Once ? float.MaxValue : now + timer.Interval;
                timer.Action();
            }
            // Due tasks are found before any of them runs; a task is run only if it can still be
            // removed, so one replaced by an earlier action is skipped, and tasks added by an
            // action wait for the next Service.
            foreach (var task in tasks.FindAll(t => now >= t.Next))
                if (tasks.Remove(task))
                    task.Action();
        }
    }
}
